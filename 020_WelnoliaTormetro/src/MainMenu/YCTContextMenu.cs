/*
 * Adds one item to the AutoCAD right-click menu for block references and opens the
 * region-selection dialog for the drawing frame that was right-clicked. Initialize registers the
 * menu and wires its two handlers. Each popup re-reads the current selection and tests it through
 * ExtractFrame. It then caches the frame, rectangle, rotation, geometry and object id in instance
 * fields. The click handler reads only those fields, so it relies on a popup having run first and
 * works on whatever the last popup stored.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using System;
using System.Linq;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Properties;
using Welnolia.Tormetro.Views.Window;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Welnolia.Tormetro.MainMenu
{
    /// <summary>
    /// 右键菜单
    /// </summary>
    internal class YCTContextMenu
    {
        /// <summary>
        /// Created on the first read of Instance and then reused, so every caller shares the same
        /// cached frame state.
        /// </summary>
        private static YCTContextMenu _instance;
        public static YCTContextMenu Instance
        {
            get
            {
                if(_instance is null)
                {
                    _instance = new YCTContextMenu();
                }
                return _instance;
            }
        }

        private FrameCollection _frames;
        /// <summary>
        /// Set by the latest popup; null means the last right-click was not on a single recognised
        /// frame, and the click handler then does nothing.
        /// </summary>
        private Frame _selectedFrame;
        private Point3D _framePosition;
        private FrameGeometry _frameGeometry;
        private Core.Geometry.Rectangle _frameRect;
        private Rotation _frameRotation;
        /// <summary>
        /// Kept from the last popup that saw exactly one selected object; the popup does not clear
        /// it when it clears the other frame fields.
        /// </summary>
        private ObjectId _selectedID;

        private YCTContextMenu()
        {
        }

        public void Initialize()
        {
            try
            {
                // Keep the shared frame definitions; ExtractFrame matches blocks against them and
                // the dialog receives them too.
                _frames = FrameCollection.Instance;

                ContextMenuExtension menuExt = new ContextMenuExtension()
                {
                    Title = Resources.main_menu_name
                };

                MenuItem mi0 = new MenuItem(Resources.selectNameAndSize);
                menuExt.MenuItems.Add(mi0);

                mi0.Click += SelectRegion_Click;

                menuExt.Popup += ContextMenu_Popup;

                // Registering against the BlockReference class ties the extension to selected
                // block references rather than to every entity type.
                AcAp.AddObjectContextMenuExtension(RXObject.GetClass(typeof(BlockReference)), menuExt);
            }
            catch (System.Exception ex)
            {
                // A failure is logged and reported but not rethrown; if registration did not
                // complete, the menu simply does not appear.
                Logger.Default.Error("右键菜单初始化失败", ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex, "右键菜单初始化", true).UploadAsync();
            }
        }

        private void ContextMenu_Popup(object sender,EventArgs e)
        {
            // Clear the previous frame first, so a popup that finds no frame cannot leave stale
            // data for the click handler.
            _selectedFrame = null;
            _framePosition = null;
            _frameGeometry = null;

            try
            {
                var menu = sender as ContextMenuExtension;
                if (menu != null)
                {
                    // The item is found by its displayed text; if it is missing the handler
                    // returns without touching the item.
                    var mi0 = menu.MenuItems.FirstOrDefault(i => i.Text == Resources.selectNameAndSize);

                    if (mi0 is null)
                    {
                        return;
                    }

                    bool bEnable = false;

                    //如果存在当前选择集
                    Document acDoc = AcAp.DocumentManager.MdiActiveDocument;

                    // The popup runs outside a command, so the document is locked before its
                    // database is read.
                    using (acDoc.LockDocument())
                    {
                        // SelectImplied returns the pick-first selection, i.e. what was already
                        // selected when the user right-clicked.
                        PromptSelectionResult selRes = acDoc.Editor.SelectImplied();

                        if (selRes.Status == PromptStatus.OK)
                        {
                            ObjectId[] ids = selRes.Value.GetObjectIds();

                            // Only a single selected object can enable the item; with zero or two
                            // or more selected, bEnable stays false.
                            if (ids.Length == 1)
                            {
                                ObjectId fristObj = ids[0];
                                _selectedID = fristObj;

                                using (Transaction tx = acDoc.Database.TransactionManager.StartTransaction())
                                {
                                    // Opened read-only, with erased objects and objects on locked
                                    // layers included, so a frame on a locked layer can still
                                    // qualify.
                                    using (DBObject ent = tx.GetObject(fristObj, OpenMode.ForRead, true, true))
                                    {
                                        //这个时候才获取图框信息，用于后续操作

                                        ExtractFrame(ent, tx, ref bEnable);
                                        // Nothing is modified; committing just ends the read
                                        // transaction.
                                        tx.Commit();
                                    }
                                }
                            }
                        }
                    }

                    // Enabled only when exactly one object was selected and ExtractFrame
                    // recognised it as a frame.
                    mi0.Enabled = bEnable;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("右键菜单弹出失败", ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex, "右键菜单弹出", true).UploadAsync();

                // Clearing the fields here makes a later click return at once instead of working
                // on partly filled data.
                _selectedFrame = null;
                _framePosition = null;
                _frameGeometry = null;
                return;
            }
        }

        private void ExtractFrame(DBObject ent, Transaction tx, ref bool bEnable)
        {
            if (!(ent is BlockReference))
            {
                return;
            }

            var br = ent as BlockReference;
            // On a match the out parameters fill the cached frame, position, rotation and
            // rectangle; the scale factor is discarded.
            if (DwgDatabase.IsFrameBlock(br, _frames, tx, out _selectedFrame, out double scaleFactor,
                         out _framePosition, out _frameRotation,
                         out _frameRect))
            {
                _frameGeometry = DwgDatabase.GetMarkedFrameGeometry(ent as BlockReference, _frames, tx);
                bEnable = true;
            }
        }

        private void SelectRegion_Click(object sender, EventArgs e)
        {
            if (_selectedFrame is null)
            {
                return;
            }

            SelectionOperation.Instance.HideRectInFrame(_selectedID);

            var selectRegionForm = new SelectRegionForm(new DwgDatabase(), new Jigger(), 
                _selectedFrame, _frames, _frameRect, _frameRotation, _frameGeometry);
            selectRegionForm.ShowInTaskbar = true;
            selectRegionForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            // Modal, with the AutoCAD main window as owner, so CenterParent centres the dialog
            // over it and this handler waits until it closes.
            selectRegionForm.ShowDialog(new WinWrap(AcAp.MainWindow.Handle));
        }
    }
}

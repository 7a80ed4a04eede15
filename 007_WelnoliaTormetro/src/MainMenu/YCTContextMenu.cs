/*
 * Adds a right-click menu for block references and enables its single item only when the
 * pick-first selection is exactly one frame block. Each popup clears the cached frame fields,
 * reads the implied selection under a document lock, and lets ExtractFrame fill the frame,
 * position, rotation, rectangle and geometry. The click handler then reuses those cached values to
 * hide the frame's rectangle and open the region dialog, so a popup must run before a click can
 * act. Initialize must run first, because it sets the frame collection that both handlers read.
 * Failures in Initialize and in the popup are logged and uploaded rather than thrown.
 */
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Windows;
using System;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Views.Window;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.MainMenu
{
    internal class YCTContextMenu
    {
        private static YCTContextMenu _instance;
        /// <summary>
        /// Set by Initialize from FrameCollection.Instance; ExtractFrame and the dialog both read
        /// it.
        /// </summary>
        private FrameCollection _frames;

        /// <summary>
        /// Filled during the popup by ExtractFrame; while it is null, a click does nothing.
        /// </summary>
        private Frame _selectedFrame;
        private Point3D _framePosition;
        private FrameGeometry _frameGeometry;
        private Rectangle _frameRect;
        private Rotation _frameRotation;
        /// <summary>
        /// Stored for any single implied selection, even one that turns out not to be a frame; the
        /// click reads it only when _selectedFrame is set.
        /// </summary>
        private ObjectId _selectedID;

        /// <summary>
        /// 获取单例实例
        /// </summary>
        public static YCTContextMenu Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new YCTContextMenu();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 私有构造函数
        /// </summary>
        private YCTContextMenu()
        {
        }

        /// <summary>
        /// 初始化内部菜单项
        /// </summary>
        public void Initialize()
        {
            try
            {
                this._frames = FrameCollection.Instance;

                // One menu object with one item; the Popup handler decides on each right-click
                // whether that item is enabled.
                ContextMenuExtension menu = new ContextMenuExtension();
                menu.Title = Resources.main_menu_name;
                MenuItem item = new MenuItem(Resources.selectNameAndSize);
                menu.MenuItems.Add(item);
                item.Click += SelectRegion_Click;
                menu.Popup += ContextMenu_Popup;

                // 为块参照注册右键菜单
                Application.AddObjectContextMenuExtension(EvnoTec.ZaldeLix.Runtime.RXObject.GetClass(typeof(BlockReference)), menu);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("右键菜单初始化失败", ex);
                new ExceptionAnalyticsItem(ex, "右键菜单初始化", true).UploadAsync();
            }
        }

        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            // Clears the previous popup's results first, so a selection that is not a frame cannot
            // leave an older frame behind for the click handler.
            _selectedFrame = null;
            _framePosition = null;
            _frameGeometry = null;

            try
            {
                ContextMenuExtension _menu = sender as ContextMenuExtension;
                if (_menu != null)
                {
                    MenuItem targetItem = null;
                    // Finds the item by its text, which must match the resource string used when
                    // it was created.
                    foreach (MenuItem item in _menu.MenuItems)
                    {
                        if (item.Text == Resources.selectNameAndSize)
                        {
                            targetItem = item;
                            break;
                        }
                    }

                    if (targetItem == null) return;

                    bool bEnable = false;
                    Document doc = Application.DocumentManager.MdiActiveDocument;
                    using (doc.LockDocument())
                    {
                        var result = doc.Editor.SelectImplied();
                        // Zero or several selected objects leave bEnable false, so the item stays
                        // disabled.
                        if (result.Status == PromptStatus.OK)
                        {
                            ObjectId[] objIds = result.Value.GetObjectIds();
                            if (objIds.Length == 1)
                            {
                                ObjectId id = objIds[0];
                                _selectedID = id;
                                using (Transaction transaction = doc.Database.TransactionManager.StartTransaction())
                                {
                                    try
                                    {
                                        using (DBObject dbObj = transaction.GetObject(id, OpenMode.ForRead, true, true))
                                        {
                                            ExtractFrame(dbObj, transaction, ref bEnable);
                                        }
                                    }
                                    finally
                                    {
                                        // Commits in finally, so the read-only transaction ends
                                        // even when ExtractFrame throws; that exception then
                                        // reaches the outer catch.
                                        transaction.Commit();
                                    }
                                }
                            }
                        }
                    }

                    targetItem.Enabled = bEnable;
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("右键菜单弹出失败", ex);
                new ExceptionAnalyticsItem(ex, "右键菜单弹出", true).UploadAsync();
                // After a failure the click handler sees no frame and returns at once.
                _selectedFrame = null;
                _framePosition = null;
                _frameGeometry = null;
            }
        }

        /// <summary>
        /// Leaves bEnable unchanged unless the object is a block reference that IsFrameBlock
        /// accepts; the geometry is fetched only in that case.
        /// </summary>
        private void ExtractFrame(DBObject ent, Transaction tx, ref bool bEnable)
        {
            if (ent is BlockReference)
            {
                double nLocY;
                if (DwgDatabase.IsFrameBlock(ent as BlockReference, _frames, tx,
                    out _selectedFrame,
                    out nLocY, // dummy variable
                    out _framePosition,
                    out _frameRotation,
                    out _frameRect))
                {
                    _frameGeometry = DwgDatabase.GetMarkedFrameGeometry(ent as BlockReference, _frames, tx);
                    bEnable = true;
                }
            }
        }

        private void SelectRegion_Click(object sender, EventArgs e)
        {
            if (_selectedFrame == null) return;

            // Hides the frame's rectangle using the stored object id before the dialog opens.
            SelectionOperation.Instance.HideRectInFrame(_selectedID);

            var frm = new SelectRegionForm(new DwgDatabase(), new Jigger(),
                                            _selectedFrame,
                                            _frames,
                                            _frameRect, _frameRotation,
                                            _frameGeometry);

            frm.ShowInTaskbar = true;
            frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            // Shows the dialog modally, with the host's main window as owner.
            frm.ShowDialog(new WinWrap(Application.MainWindow.Handle));
        }
    }
}

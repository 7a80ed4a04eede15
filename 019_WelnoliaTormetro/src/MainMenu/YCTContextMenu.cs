/*
 * Adds a right-click menu entry for block references in the CAD application and opens a
 * region-selection dialog for the frame block the user picked. Initialize registers the menu once.
 * Each popup then inspects the current implied selection and caches the matched frame data in
 * instance fields. The click handler reads those cached fields, so a popup must always run before
 * a click. YCTMenuItem is a menu item tagged with an id, and it takes its icon from the theme
 * manager's appearance for that id.
 */
#region

using System;
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using GrxCAD.GraphicsInterface;
using GrxCAD.Runtime;
using GrxCAD.Windows;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Properties;
using Welnolia.Tormetro.Views.Window;
using Point3D = Welnolia.Tormetro.Core.Geometry.Point3D;
using Rectangle = Welnolia.Tormetro.Core.Geometry.Rectangle;

#endregion

namespace Welnolia.Tormetro.MainMenu
{
    internal class YCTContextMenu
    {
        /// <summary>
        /// Created on first access to Instance, and the private constructor prevents other
        /// instances.
        /// </summary>
        private static YCTContextMenu _instance;
        private FrameCollection _frames;
        /// <summary>
        /// These fields are written during a popup by ExtractFrame and read by SelectRegion_Click.
        /// </summary>
        private Frame _selectedFrame;
        private Point3D _framePosition;
        private FrameGeometry _frameGeometry;
        private Rectangle _frameRect;
        private Rotation _frameRotation;
        private ObjectId _selectedID;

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

        private YCTContextMenu()
        {
        }

        /// <summary>
        /// 初始化右键菜单
        /// </summary>
        public void Initialize()
        {
            try
            {
                // This must be set before any popup, because ExtractFrame passes _frames to
                // IsFrameBlock.
                _frames = FrameCollection.Instance;

                var contextMenu = new ContextMenuExtension
                {
                    Title = Resources.main_menu_name
                };
                var itmSelect = new MenuItem(Resources.selectNameAndSize);
                contextMenu.MenuItems.Add(itmSelect);

                itmSelect.Click += SelectRegion_Click;
                contextMenu.Popup += ContextMenu_Popup;

                // The menu is registered for the BlockReference class, so it appears only when
                // block references are right-clicked.
                Application.AddObjectContextMenuExtension(RXObject.GetClass(typeof(BlockReference)), contextMenu);
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("右键菜单初始化失败", ex);
                new ExceptionAnalyticsItem(ex, "右键菜单初始化", true).UploadAsync();
            }
        }

		private void ContextMenu_Popup(object sender, EventArgs e)
		{
			// Clearing these first makes the click handler do nothing when this popup finds no
			// frame, rather than reuse a frame from an earlier popup.
			_selectedFrame = null;
			_framePosition = null;
			_frameGeometry = null;
			try
			{
				var contextMenu = sender as ContextMenuExtension;
				if (contextMenu!=null)
				{
					MenuItem menuItem = null;
					// The item is found by its text, so its title must stay equal to
					// Resources.selectNameAndSize. If no item matches, the method returns and the
					// Enabled state is left unchanged.
					foreach (MenuItem menuTemp in contextMenu.MenuItems)
					{
						if (menuTemp.Text== Resources.selectNameAndSize)
						{
							menuItem = menuTemp;
							break;
						}
					}
					if (menuItem==null)
					{
						return;
					}
					var bEnable = false;
					var document = Application.DocumentManager.MdiActiveDocument;
					using (document.LockDocument())
					{
						var promptSelectionResult = document.Editor.SelectImplied();
						if (promptSelectionResult.Status == PromptStatus.OK)
						{
							var ids = promptSelectionResult.Value.GetObjectIds();
							// Only a single selected object can enable the item. Selecting two or
							// more leaves it disabled.
							if (ids.Length == 1)
							{
								var id = ids[0];
								_selectedID = id;
								using (var tr = document.Database.TransactionManager.StartTransaction())
								{
									try
									{
										// The two true arguments open the object even if it is
										// erased or on a locked layer.
										using (var ent = tr.GetObject(id, OpenMode.ForRead, true, true))
										{
											ExtractFrame(ent, tr,ref bEnable);
										}
									}
									finally
									{
										// The object is only read, so committing in finally just
										// ends the transaction, even when extraction throws.
										tr.Commit();
									}
								}
							}
						}
					}
					menuItem.Enabled = bEnable;
				}
			}
			catch (System.Exception ex)
			{
				Logger.Default.Error("右键菜单弹出失败", ex);
				new ExceptionAnalyticsItem(ex, "右键菜单弹出", true).UploadAsync();
				// After a failure the cached frame is cleared, so a later click returns at once.
				_selectedFrame = null;
				_framePosition = null;
				_frameGeometry = null;
			}
		}

		/// <summary>
		/// IsFrameBlock fills the frame, position, rotation and rectangle through out parameters,
		/// and the scale is discarded. bEnable becomes true only on a match and is never reset
		/// here.
		/// </summary>
		private void ExtractFrame(DBObject ent, Transaction tx, ref bool bEnable)
        {
            if (!(ent is BlockReference br))
            {
                return;
            }
            double frameScale;
            if (DwgDatabase.IsFrameBlock(br, _frames, tx, out _selectedFrame, out frameScale, out _framePosition, out _frameRotation, out _frameRect))
            {
                _frameGeometry = DwgDatabase.GetMarkedFrameGeometry(br, _frames, tx);
                bEnable = true;
            }
        }

        private void SelectRegion_Click(object sender, EventArgs e)
        {
            // No frame was cached by the last popup, so the click is ignored.
            if (_selectedFrame == null)
            {
                return;
            }
            SelectionOperation.Instance.HideRectInFrame(_selectedID);
			SelectRegionForm _selectRegionForm = new SelectRegionForm(new DwgDatabase(), new Jigger(), _selectedFrame, _frames, _frameRect, _frameRotation, _frameGeometry);
			_selectRegionForm.ShowInTaskbar = true;
			_selectRegionForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			// The dialog is modal, with the CAD main window wrapped as its owner.
			_selectRegionForm.ShowDialog(new WinWrap(Application.MainWindow.Handle));
		}
    }

    class YCTMenuItem : MenuItem, IYCTThemeItem
    {
        public YCTContextMenuItemId ItemId { get; private set; }

        public YCTMenuItem(YCTContextMenuItemId itemId, string text)
            : base(text)
        {
            ItemId = itemId;
        }

        void IYCTThemeItem.AddToThemeManager()
        {
            YCTThemeManager.Instance.AddItem(this);
        }

        void IYCTThemeItem.RemoveFromThemeManager()
        {
            YCTThemeManager.Instance.RemoveItem(this);
        }

        void IYCTThemeItem.ApplyTheme()
        {
            try
            {
                YCTContextMenuItemAppearance itemAppearance;
                // If the theme has no appearance for this id, the icon stays as it is. Errors are
                // logged and reported instead of thrown.
                if (YCTThemeManager.Instance.Appearance.ContextMenuItemAppearances.TryGetValue(ItemId, out itemAppearance))
                {
                    Icon = itemAppearance.Icon;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("ApplyTheme Error", ex);
                new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
            }
        }
    }
}

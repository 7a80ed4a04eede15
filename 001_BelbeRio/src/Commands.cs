/*
 * Static entry points for showing or hiding the GIS catalogue and contents palettes, reading a
 * geographic location from a modal window, adding built-in or custom map services, and assigning,
 * removing or creating the drawing's coordinate system. The palette methods go through
 * ZwGeoServices: they request the palette set first and then set Visible, while the Close methods
 * only hide a set that already exists. Drawing reads and edits run in a transaction on the active
 * document's database, and GeoLocationData is the object that holds the drawing's coordinate
 * system. The window results read here are used only when the window returns true.
 */
namespace BelbeRio
{
    using EvnoTec.ZaldeLix.Runtime;
    using EvnoTec.ZaldeLix.Windows;
    using EvnoTec.ZaldeLix.DatabaseServices;
    using EvnoTec.ZaldeLix.Geometry;
    using EvnoTec.ZaldeLix.ApplicationServices;
    using EvnoTec.ZaldeLix.ApplicationServices.Core;
    using ViewModel.GeoLocationWindow;
    using System.Windows;
    using System;
    using System.Collections.Generic;
    using ZwGeoManaged;
    using EvnoTec.ZaldeLix.EditorInput;
    using BelbeRio.ViewModel;
    using BelbeRio.Utility;
    using BelbeRio.ViewModel.AddMapWindow;
    using BelbeRio.View;

    public class Commands
    {

        /// <summary>
        /// Holds the choices made in the geographic location window. GetGeoGraphicLocationArg fills
        /// it when the window returns true, and the two InScreen flags are copied from the window's
        /// SelectInTheScreen options.
        /// </summary>
        public class GeoGraphicLocationArg
        {
            public bool InsertPointInScreen { get; set; }
            public bool NorthAngelInScreen { get; set; }

            public double Longitude { get; set; }

            public double Latitude { get; set; }

            public double InsertPointX { get; set; }
            public double InsertPointY { get; set; }
            public double InsertPointZ { get; set; }
            public string CoorSysId { get; set; }

            /// <summary>
            /// An argument built elsewhere starts at 90, but GetGeoGraphicLocationArg always
            /// overwrites this with the window's angle.
            /// </summary>
            public double NorthAngle { get; set; } = 90;

            public double Test { get; set; }
        }
        /// <summary>
        /// Opens the coordinate system window with false passed to its view model; the window's
        /// result is not read.
        /// </summary>
        static public void SetCoordinate()
        {
            VM_SetCoordinate vm = new VM_SetCoordinate(false);
            vm.ShowModalWindow();
        }
        /*GIS列表打开/关闭*/
        static public void MapCatalogue()
        {
            // The set is requested before every show; if it is still null afterwards, nothing is
            // shown and no null is dereferenced.
            ZwGeoServices.CreateMapCataloguePaletteSet();
            if (ZwGeoServices.MapCataloguePaletteSet != null)
            {
                ZwGeoServices.MapCataloguePaletteSet.Visible = true;
            }
        }
        static public void MapContents()
        {
            ZwGeoServices.CreateMapContentPaletteSet();
            if (ZwGeoServices.MapContentPaltetteSet != null)
            {
                ZwGeoServices.MapContentPaltetteSet.Visible = true;
            }
        }
        /// <summary>
        /// The contents palette set must exist before a refresh. If it cannot be created the
        /// refresh is skipped; otherwise the shared view model instance refreshes its UI whether or
        /// not the palette is visible.
        /// </summary>
        static public void RefreshMapContent()
        {
            if (null == ZwGeoServices.MapContentPaltetteSet)
            {
                ZwGeoServices.CreateMapContentPaletteSet();
                if (null == ZwGeoServices.MapContentPaltetteSet)
                {
                    return;
                }
            }
            //刷新界面
            ViewModel.GISContentManagePalette.GISContentManagePaletteVM vw = ViewModel.GISContentManagePalette.GISContentManagePaletteVM.Instance;
            vw.RefreshUI();
        }

        /// <summary>
        /// This only hides an existing set and never creates one, so closing a palette that was
        /// never opened does nothing.
        /// </summary>
        static public void MapCatalogueClose()
        {
            if (null != ZwGeoServices.MapCataloguePaletteSet)
            {
                ZwGeoServices.MapCataloguePaletteSet.Visible = false;
            }
        }
        static public void MapContentsClose()
        {
            if (null != ZwGeoServices.MapContentPaltetteSet)
            {
                ZwGeoServices.MapContentPaltetteSet.Visible = false;
            }
        }

        /// <summary>
        /// Opens the geographic location window, seeded with the drawing's current coordinate
        /// system, and returns the user's input. It returns null when the window gives false or
        /// null. When the drawing has no GeoLocationData, or the object is not one, csInit keeps
        /// its starting id.
        /// </summary>
        static public GeoGraphicLocationArg GetGeoGraphicLocationArg()
        {
            string csInit = "3857";
            //初始化
            Database db = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            // This transaction is only read from, and it is disposed without a commit once the
            // coordinate system string has been copied.
            using (var trans = db.TransactionManager.StartTransaction())
            {
                ObjectId locationDataId = GeoLocationData.GetGeoLocationObjId(db);
                if (!locationDataId.IsNull)
                {
                    GeoLocationData locationData = trans.GetObject(locationDataId, OpenMode.ForRead) as GeoLocationData;
                    if (locationData != null)
                    {
                        csInit = locationData.CoordinateSystem;
                    }
                }
            }

            GeoLocationWindowVM vm = new GeoLocationWindowVM(csInit);
            BelbeRio.View.GeoLocationWindow wnd = new BelbeRio.View.GeoLocationWindow();
            wnd.DataContext = vm;
            bool? ret = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.ShowModalWindow(EvnoTec.ZaldeLix.ApplicationServices.Core.Application.MainWindow.Handle,
                wnd);
            // ret is nullable, so both false and null (a window closed without a result) lead to
            // the null return below.
            if (true == ret)
            {
                GeoGraphicLocationArg arg = new GeoGraphicLocationArg();
                arg.InsertPointInScreen = vm.InputInsertPoint.SelectInTheScreen;
                // Each input value is cast to double, and X, Y and Z are copied even when
                // SelectInTheScreen is set.
                arg.InsertPointX = (double)vm.InputInsertPoint.X.Value;
                arg.InsertPointY = (double)vm.InputInsertPoint.Y.Value;
                arg.InsertPointZ = (double)vm.InputInsertPoint.Z.Value;

                arg.NorthAngelInScreen = vm.InputNorthAngle.SelectInTheScreen;
                arg.NorthAngle = (double)vm.InputNorthAngle.Angle.Value;

                arg.Longitude = (double)vm.InputLatitudeAndLongitude.Longitude.Value;
                arg.Latitude = (double)vm.InputLatitudeAndLongitude.Latitude.Value;
                arg.CoorSysId = vm.InputCoordiante.Id;
                return arg;
            }
            return null;
        }

        static public void AddGeoMap()
        {
            List<FavoriteLayerManaged> maps = new List<FavoriteLayerManaged>();
            string ret = ZwMapServiceIOManaged.ReadBuiltInMaps(ref maps);
            // A non-empty return string means the read failed. The user is told, yet the window
            // still opens with whatever maps holds, which may be nothing.
            if (ret != string.Empty)
            {
                System.Windows.MessageBox.Show(BelbeRio.Properties.BelbeRioRes.IDS_ADDMAP_CONFIG_READ_FAIL);
            }
            AddMapWindow wnd = new AddMapWindow(maps);
            // vm is null if the window's DataContext is not an AddMapWindowVM, and then the zoom
            // step below is skipped.
            AddMapWindowVM vm = wnd.DataContext as AddMapWindowVM;
            bool? result = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.ShowModalWindow(EvnoTec.ZaldeLix.ApplicationServices.Core.Application.MainWindow.Handle,
               wnd);
            if (result.HasValue)
            {
                if (result.Value == true)
                {
                    if (null != ViewModel.GISLinkManagePalette.GISLinkManagePaletteVM.Instance)
                    {

                        string zoomToMap = "";
                        ZwMapServiceUtilityManaged.GetZwMapConfig("ZWMAPZOOMTOMAP", ref zoomToMap);
                        // Only the exact text "1" in the ZWMAPZOOMTOMAP config value gives true.
                        // An empty or unread value leaves zoomToMap as "" and gives false.
                        ViewModel.GISLinkManagePalette.GISLinkManagePaletteVM.Instance.ZoomToMap = null != zoomToMap && zoomToMap == "1";
                    }
                    // Zooming needs both the window's own ZoomToMap choice and a selected map. The
                    // map's coordinate text and the corners of its extent form the bounding box
                    // passed to ZoomTo, for example the min and max points of the map's Extent.
                    if (null != vm && vm.ZoomToMap && null != vm.SelectedMap)
                    {
                        EvnoTec.ZaldeLix.DatabaseServices.TransactionManager tm = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager;
                        using (Transaction trans = tm.StartTransaction())
                        {
                            Utility.Utility.ZoomTo(new ZwMapBoundingBoxManaged(vm.SelectedMap.CoordinateText, new ZwMapRectangleManaged(vm.SelectedMap.Extent.MinPoint, vm.SelectedMap.Extent.MaxPoint)));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when QuestionMessageWindow returns true for the remove question, and
        /// false otherwise.
        /// </summary>
        static public bool GeoRemove()
        {
            if (!BelbeRio.ViewModel.WindowManager.QuestionMessageWindow(Properties.BelbeRioRes.IDS_GEOREMOVE_QUESTION_LOCALNAME))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// When the drawing has no GeoLocationData, this prints a message to the command line and
        /// returns false without asking. Otherwise it returns the user's answer in the question
        /// window.
        /// </summary>
        static public bool MapCSRWindow()
        {
            Database db = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            // The transaction covers only the lookup and is left before the question window is
            // shown.
            using (var trans = db.TransactionManager.StartTransaction())
            {
                if (GeoLocationData.GetGeoLocationObjId(db).IsNull)
                {
                    EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(Properties.BelbeRioRes.IDS_GEO_REMOVE_CS_NOT_FOUND);
                    return false;
                }
            }
            if (!BelbeRio.ViewModel.WindowManager.QuestionMessageWindow(Properties.BelbeRioRes.IDS_MAPCS_R_QUESTION_LOCALNAME))
            {
                return false;
            }
            return true;
        }

        /*新建GIS服务*/
        static public void AddGeoService()
        {
            //如果创建了GIS服务，则打开GIS列表管理器
            if (BelbeRio.ViewModel.GISLinkManagePalette.GISLinkManagePaletteVM.Instance.addCustomServices(null, MapLayerType.Unknown))
            {
                // MapCatalogue requests the catalogue palette set and shows it. Nothing opens when
                // addCustomServices returns false.
                MapCatalogue();
            }

        }
        /// <summary>
        /// Prompts on the command line for Assign or Remove. Assign opens the coordinate system
        /// window, and Remove erases the drawing's GeoLocationData after a yes/no confirmation. Any
        /// other prompt status does nothing.
        /// </summary>
        static public void MapCS()
        {
            EvnoTec.ZaldeLix.EditorInput.Editor ed = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptKeywordOptions pkop = new PromptKeywordOptions(Properties.BelbeRioRes.IDS_GEO_MAPCS_COMMAND_TEXT, "Assign Remove");
            PromptResult sResult = ed.GetKeywords(pkop);
            if (sResult.Status == PromptStatus.Keyword)
            {
                string result = sResult.StringResult;
                // string.Equals is an ordinal, case-sensitive match against the keyword text the
                // prompt returns.
                if (result.Equals("Assign"))
                {
                    //编辑
                    BelbeRio.ViewModel.VM_SetCoordinate set = new BelbeRio.ViewModel.VM_SetCoordinate(false);
                    set.ShowModalWindow();

                }
                else if (result.Equals("Remove"))
                {
                    //查找，并清除GEO
                    Database db = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        ObjectId locationDataId = GeoLocationData.GetGeoLocationObjId(db);
                        // With no GeoLocationData, nothing is asked and the transaction is
                        // committed with no change made.
                        if (locationDataId.IsNull == false)
                        {
                            if (MessageBoxResult.No == System.Windows.MessageBox.Show(Properties.BelbeRioRes.IDS_GEO_REMOVE_CS_YESNO, "ZWCAD",
                               MessageBoxButton.YesNo, MessageBoxImage.Question))
                            {
                                // Returning here leaves the using block, so the transaction is
                                // disposed without Commit being called.
                                return;
                            }
                            else
                            {
                                // The erase is made inside trans on an object opened ForWrite, and
                                // the Commit below follows it.
                                using (GeoLocationData locationData = (GeoLocationData)trans.GetObject(locationDataId, OpenMode.ForWrite))
                                {
                                    locationData.eraseFromDb();
                                }
                            }
                        }
                        trans.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the coordinate switch window; its result is not read here.
        /// </summary>
        static public void SwitchCoordinate()
        {
            VM_SwitchCoordinate vm = new VM_SwitchCoordinate();
            vm.ShowModalWindow();
        }
        /// <summary>
        /// Forwards to PaletteDocReactor. UnInitPaletteRector makes the matching UnInit call.
        /// </summary>
        public static void InitPaletteRector()
        {
            Reactor.PaletteDocReactor.InitImportLayerDocReactor();
        }

        public static void UnInitPaletteRector()
        {
            Reactor.PaletteDocReactor.UnInitImportLayerDocReactor();
        }

        /*SRS封装功能*/

        public static void NewGeoCS()
        {
            Editor ed = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // NewGeoCS and NewProjCS differ only in the flag passed here, false in this method and
            // true in NewProjCS.
            ViewModel.VM_NewCoordinate vm = new ViewModel.VM_NewCoordinate(false);
            bool? ret = vm.ShowModalWindow();
            if ( ret.Value)
            {
                // The window's WKT text and name are stored under the key ZWGIS_CRS, and the next
                // line reads back that same key.
                ZwDatabaseHelper.SetCoordianteSystem(vm.GetCurrentCSWKT(), vm.Name, "ZWGIS_CRS");
                ZwDatabaseHelper.GetCoordianteSystem("ZWGIS_CRS");
            }          
        }

        public static void NewProjCS()
        {
            Editor ed = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ViewModel.VM_NewCoordinate vm = new ViewModel.VM_NewCoordinate(true);
            bool? ret = vm.ShowModalWindow();
            if (ret.Value)
            {
                ZwDatabaseHelper.SetCoordianteSystem(vm.GetCurrentCSWKT(), vm.Name, "ZWGIS_CRS");
                ZwDatabaseHelper.GetCoordianteSystem("ZWGIS_CRS");
            }
        }


    }
}

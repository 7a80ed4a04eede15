/*
 * Backs a WPF dialog for choosing a geographic or projected coordinate system and applying it to
 * the active drawing. A constructor loads rows into CoordinateSystems from one of two sources: all
 * library categories plus a custom JSON file, or only the systems available at a given longitude
 * and latitude. It then selects the first row and, if the drawing already has a geolocation
 * object, the matching row. The TextType, TextCategory, TextUnit and TextSearch setters each call
 * Refresh, which reapplies one filter over the default collection view. Selecting a row rebuilds a
 * GeoCoordinateSystem and fills the CSDetail panel. Outside selection-only mode, the OK command
 * writes units and a geolocation object to the drawing under a document lock and a transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;

using GalaSoft.MvvmLight.Messaging;

using BelbeRio.Model;
using BelbeRio.Properties;
using BelbeRio.Utility;
using BelbeRio.View.Windows;
using Newtonsoft.Json;

using Application = EvnoTec.ZaldeLix.ApplicationServices.Application;

namespace BelbeRio.ViewModel
{
    /// <summary>
    /// Each instance creates its own SetCoordinateSystemWindow in the constructor and binds it to
    /// itself, so one view model serves one dialog.
    /// </summary>
    public class VM_SetCoordinate : BaseViewModel
    {
        /// <summary>
        /// Each call asks WPF for the collection's default view, which WPF shares for a given
        /// collection, so the filter set in Refresh and the current item persist across calls.
        /// After CoordinateSystems is replaced, the view follows the new collection.
        /// </summary>
        public ICollectionView CSCollectionView
        {
            get => CollectionViewSource.GetDefaultView(CoordinateSystems);
        }

        /// <summary>
        /// Holds the system built from the selected row. It is null when no row is selected, and
        /// CommandOK_Excute writes nothing to the drawing while it is null.
        /// </summary>
        public GeoCoordinateSystem CurrentCSInfo;

        public ObservableCollection<CSDataGridModel> CoordinateSystems { get; set; } = new ObservableCollection<CSDataGridModel>();

        private const double USSurveyFeetToMeter = 0.3048006096012192;
        private const double kMmPerInch = 25.4;
        /// <summary>
        /// Geographic systems handed to the new projected system dialog. Only InitGeographaCSList
        /// appends to it, and nothing in this class creates the list.
        /// </summary>
        public List<GeoCoordinateSystem> m_listGeographaCS { get; set; }
        /// <summary>
        /// Unit entries looked up by display name against CurrentUnitsName when OK writes the
        /// drawing's insertion units. Both init methods fill it from UnitsModel.g_ListUnits.
        /// </summary>
        public List<UnitsModel> ListUnitValues { get; set; }

        /// <summary>
        /// Both start at the "not defined" resource text. They are replaced only when the drawing
        /// carries a readable geolocation or a unit found in the unit dictionary.
        /// </summary>
        private string _currentCSName = BelbeRioRes.IDS_GEO_CURRENT_CS_NOT_DEFINED;//"not defined";
        private string _currentUnitsName = BelbeRioRes.IDS_GEO_CURRENT_UNIT_NOT_DEFINED;//"not defined";



        /// <summary>
        /// Builds one predicate from the current type, category, unit and search values, applies it
        /// to the shared view, then moves the current item back to the first visible row. A row
        /// passes only if it clears every test in order.
        /// </summary>
        public void Refresh()
        {
            CSCollectionView.Filter = e =>
            {
                var obj = (CSDataGridModel)e;
                // A type of Unknown skips these three checks, so every type passes. Each of the
                // other three values keeps only rows of that exact type.
                if (TextType.Equals(GeoCSType.Geographic) && obj.Type != GeoCSType.Geographic)
                { return false; }
                if (TextType.Equals(GeoCSType.Projection) && obj.Type != GeoCSType.Projection)
                { return false; }
                if (TextType.Equals(GeoCSType.Custom) && obj.Type != GeoCSType.Custom)
                { return false; }
                // Category and unit tests are skipped while set to the All text. Otherwise they
                // compare case-insensitively, so rows need a non-null Category or Unit whenever a
                // specific value is chosen.
                if (!TextCategory.Equals(BelbeRioRes.IDS_GEO_TYPE_ALL) && !obj.Category.Equals(TextCategory, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                if (!TextUnit.Equals(BelbeRioRes.IDS_GEO_TYPE_ALL) && !obj.Unit.Equals(TextUnit, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                // Both sides are lowered, so a search of "utm" matches a Code or Name containing
                // "UTM". An empty or null search keeps every row that passed the tests above.
                return (string.IsNullOrEmpty(TextSearch) || (obj.Code.ToLower().Contains(TextSearch.ToLower()) || obj.Name.ToLower().Contains(TextSearch.ToLower()))) ? true : false;
            };
            CSCollectionView.Refresh();
            // The first visible row becomes current, and that item is sent under the "ScrollTable"
            // token so a listener can bring it into view. With no visible rows, CurrentItem is
            // null and nothing is sent.
            CSCollectionView.MoveCurrentToFirst();
            if (CSCollectionView.CurrentItem != null)
            {
                Messenger.Default.Send(CSCollectionView.CurrentItem, "ScrollTable");
            }
            // Count walks the filtered view, so IsNoCSFound reflects only the rows the filter left
            // visible.
            if (CSCollectionView.Cast<object>().Count() == 0)
            {
                IsNoCSFound = true;
            }
            else
            {
                IsNoCSFound = false;
            }
        }

        /// <summary>
        /// Maps each type filter value to its display text. Unknown stands for All, and Refresh
        /// treats it as no type restriction.
        /// </summary>
        public Dictionary<GeoCSType, string> ListType { get; set; }
        /// <summary>
        /// ListCategory is rebuilt by the TextType setter. ListUnit is built once by the init
        /// methods, sorted, with the All text at index 0.
        /// </summary>
        public ObservableCollection<string> ListCategory { get; set; }
        public List<string> ListUnit { get; set; }

        /// <summary>
        /// When true, OK only reports the selection through DialogResult and leaves the drawing
        /// untouched. The point constructor always sets it.
        /// </summary>
        public bool IsSelectCS { get; set; }

        /// <summary>
        /// These three are set only by the point constructor and keep their default false and zero
        /// values otherwise.
        /// </summary>
        public bool IsSelectByPoint { get; }

        public double SelectLongitude { get; }

        public double SelectLatitude { get; }

        private string _textSearch;
        /// <summary>
        /// Each change reapplies the whole filter at once, so the list narrows as the user types.
        /// </summary>
        public string TextSearch
        {
            get => _textSearch;
            set
            {

                _textSearch = value;
                Refresh();

                RaisePropertyChanged("TextSearch");
            }
        }

        private bool _isNoCSFound;
        public bool IsNoCSFound
        {
            get => _isNoCSFound;
            set
            {

                _isNoCSFound = value;
                RaisePropertyChanged("IsNoCSFound");
            }
        }

        private bool _isNoCSSelected = true;
        public bool IsNoCSSelected
        {
            get => _isNoCSSelected;
            set
            {

                _isNoCSSelected = value;
                RaisePropertyChanged("IsNoCSSelected");
            }
        }
        private GeoCSType _textType;
        /// <summary>
        /// Changing the type rebuilds the category choices for that type, resets the category to
        /// All and refreshes the view.
        /// </summary>
        public GeoCSType TextType
        {
            get => _textType;
            set
            {
                _textType = value;

                // ListCategory must exist and CoordinateSystems must be filled before this setter
                // runs, which is why both init methods assign TextType only after loading rows.
                ListCategory.Clear();
                List<string> listCategory = new List<string>();
                // Unknown offers every distinct non-empty category. Custom offers none, leaving
                // only All, since custom rows share one fixed category. Any other type offers only
                // the categories of its own rows.
                if (_textType == GeoCSType.Unknown)
                {
                    listCategory = CoordinateSystems.Where(cs => cs.Category != string.Empty).Select(cs => cs.Category).Distinct().ToList();
                }
                else if (_textType != GeoCSType.Custom)
                {
                    listCategory = CoordinateSystems.Where(cs => (cs.Type == TextType) && cs.Category != string.Empty).Select(cs => cs.Category).Distinct().ToList();
                }
                listCategory.Sort();
                foreach (string cat in listCategory)
                {
                    ListCategory.Add(cat);
                }
                ListCategory.Insert(0, BelbeRioRes.IDS_GEO_TYPE_ALL);
                // Resetting to All stops a category chosen under the previous type from hiding
                // every row. The TextCategory setter already refreshes the view once before the
                // call below.
                TextCategory = ListCategory[0];
                Refresh();

                RaisePropertyChanged("TextType");
            }
        }

        private string _textCategory = BelbeRioRes.IDS_GEO_TYPE_ALL;
        /// <summary>
        /// Starts at All so an unset category filter lets every row through. Each change reapplies
        /// the filter.
        /// </summary>
        public string TextCategory
        {
            get => _textCategory;
            set
            {
                _textCategory = value;


                Refresh();

                RaisePropertyChanged("TextCategory");
            }
        }

        private string _textUnit = BelbeRioRes.IDS_GEO_TYPE_ALL;
        /// <summary>
        /// Starts at All like the category filter. The first Refresh during loading therefore
        /// passes every unit even before ListUnit is finished.
        /// </summary>
        public string TextUnit
        {
            get => _textUnit;
            set
            {
                _textUnit = value;

                Refresh();

                RaisePropertyChanged("TextUnit");
            }
        }
        #region 当前使用图形信息
        /// <summary>
        /// 当前使用的单位：图形文件使用的单位
        /// </summary>
        public string CurrentUnitsName
        {
            get => _currentUnitsName;
            set
            {
                // Besides being shown, this name is the key CommandOK_Excute uses to find the unit
                // code. A name absent from ListUnitValues writes Undefined.
                _currentUnitsName = value;

                RaisePropertyChanged("CurrentUnitsName");
            }
        }
        /// <summary>
        /// 当前使用的坐标系统：图形文件使用坐标系统
        /// </summary>
        public string CurrentCSName
        {
            get => _currentCSName;
            set
            {
                _currentCSName = value;

                RaisePropertyChanged("CurrentCSName");
            }
        }
        #endregion

        /// <summary>
        /// Each get builds a new command that wraps the handler. The handler receives the row the
        /// view passes as its parameter.
        /// </summary>
        public BaseCommand CSSelectionChangedCommand
        {
            get
            {
                return new BaseCommand(CS_SelectionChange);
            }
        }

        public void CS_SelectionChange(object sender)
        {
            // A null parameter casts to null and clears the selection. Any other object must be a
            // CSDataGridModel, or the cast throws.
            var info = (CSDataGridModel)sender;
            if (info == null)
            {
                CurrentCSInfo = null;
                IsNoCSSelected = true;
            }
            else
            {
                // The system is rebuilt from the row's authority and id joined by a colon, so
                // authority X and id 100 give "X:100".
                GeoCoordinateSystem csinfo = GeoCoordinateSystem.Create(info.AuthName + ":" + info.Id);
                if (csinfo == null)
                {
                    // If the library cannot build the system, the previous CurrentCSInfo, detail
                    // panel and IsNoCSSelected are left unchanged.
                    return;
                }
                CurrentCSInfo = csinfo;
                InitCSDetail(CurrentCSInfo);
                IsNoCSSelected = false;
            }
        }
        #region 坐标系统信息
        private bool _showPopup;
        /// <summary>
        /// Set to true only by CommandNewCSPopup_Excuse. Nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool ShowPopup
        {
            get => _showPopup;
            set
            {

                _showPopup = value;
                RaisePropertyChanged("ShowPopup");
            }
        }
        private VM_CSDetail _csDetail;
        /// <summary>
        /// Created once in each constructor, then overwritten field by field by InitCSDetail for
        /// each new selection.
        /// </summary>
        public VM_CSDetail CSDetail
        {
            get => _csDetail;
            set
            {

                _csDetail = value;
                RaisePropertyChanged("CSDetail");
            }
        }
        #endregion

        public BaseCommand CommandNewCSPopup
        {
            get
            {
                return new BaseCommand(CommandNewCSPopup_Excuse);
            }
        }

        public void CommandNewCSPopup_Excuse(object sender)
        {
            ShowPopup = true;
        }
        public BaseCommand CommandOK
        {
            get
            {
                return new BaseCommand(CommandOK_Excute);
            }
        }
        /// <summary>
        /// 确定：将所选坐标系统应用到当前图形
        /// </summary>
        /// <param name="sender"></param>
        public void CommandOK_Excute(object sender)
        {
            // UI is cast to Window without a check, so this relies on UI being the window created
            // in the constructor.
            var win = UI as Window;
            // The drawing changes only in drawing mode with a selection. Otherwise control falls
            // through to set DialogResult from whether a system is selected.
            if ((CurrentCSInfo != null) && !IsSelectCS)
            {
                var db = Application.DocumentManager.MdiActiveDocument.Database;
                // The lock is released by the Dispose call in the finally block after the
                // transaction block.
                var docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();
                try
                {
                using (var trans = db.TransactionManager.StartTransaction())
                {
                    // The unit shown as current is written as the drawing's insertion units before
                    // any geolocation work. The new object below copies this value into both of
                    // its unit fields.
                    var cUnit = ListUnitValues.FirstOrDefault(item => item.Name.Equals(CurrentUnitsName));
                    if (cUnit != null)
                    {
                        db.Insunits = cUnit.UnitCode;
                    }
                    else
                    {
                        db.Insunits = UnitsValue.Undefined;
                    }

                    // 获取地理数据对象
                    var gldID = GeoLocationData.GetGeoLocationObjId(db);

                    // 当前数据库中已存在地理数据信息
                    if (!gldID.IsNull)
                    {
                        GeoLocationData gld = (GeoLocationData)trans.GetObject(gldID, OpenMode.ForWrite);
                        // If the existing geolocation object's system string equals the selected
                        // system's Id, only its coordinate type is set and the dialog closes. The
                        // return still runs the finally block, so the document lock is released.
                        if ((gld != null) && (gld.CoordinateSystem == CurrentCSInfo.Id))
                        {
                            gld.CoordType = CoordinateType.Additional;
                            win.DialogResult = true;
                            trans.Commit();
                            Close();
                            return;
                        }
                    }

                    // Otherwise a new geolocation object is bound to model space. The block table
                    // and its record are opened only for reading, to get that id.
                    BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);

                    using (var gld = new GeoLocationData())
                    {
                        gld.BlockId = btr.Id;
                        // The system is stored in the same "AuthName:Id" form that
                        // CS_SelectionChange passes to GeoCoordinateSystem.Create.
                        gld.CoordinateSystem = CurrentCSInfo.AuthName + ":" + CurrentCSInfo.Id;
                        gld.HorizontalUnits = gld.VerticalUnits = db.Insunits;
                        gld.CoordType = CoordinateType.Additional;
                        // For projected systems the design point is divided by the vertical unit
                        // scale, so a point (5000, 2000, 0) with a scale of 1000 becomes (5, 2,
                        // 0).
                        if (CurrentCSInfo.Type == GeoCSType.Projection)
                        {
                            gld.DesignPoint /= gld.VerticalUnitsScale;
                        }

                        // The matrix is updated only after units, system and design point are
                        // final. The object is posted and registered with the transaction before
                        // it converts the design point.
                        gld.UpdateTransformationMatrix();
                        gld.postToDb();
                        trans.AddNewlyCreatedDBObject(gld, true);

                        // The converted design point supplies the drawing's Longitude from X and
                        // Latitude from Y. The north direction is copied from NorthDirectionRad.
                        Point3d geo = gld.TransformToLonLatAlt(gld.DesignPoint);
                        db.Longitude = geo.X;
                        db.Latitude = geo.Y;
                        db.NorthDirection = gld.NorthDirectionRad;
                    }

                    trans.Commit();


                }
                }
                finally
                {
                    // Disposing the lock runs on every path out of the try, including the early
                    // return and any exception.
                    docLock.Dispose();
                }
            }
            // In selection-only mode this is the only result, true exactly when a system is
            // selected.
            win.DialogResult = CurrentCSInfo != null;
            Close();
        }
        public BaseCommand CommandCancel
        {
            get
            {
                return new BaseCommand(CommandCancel_Excute);
            }
        }
        public void CommandCancel_Excute(object sender)
        {
            var win = UI as Window;
            // Cancel always reports false, whatever row is selected.
            win.DialogResult = false;
            Close();
        }

        public BaseCommand CommandHelp
        {
            get
            {
                return new BaseCommand(CommandHelp_Execute);
            }
        }

        private void CommandHelp_Execute(object sender)
        {
            Application.InvokeHelp(null, null);
        }

        /// <summary>
        /// 创建新的坐标系统
        /// </summary>
        public BaseCommand CommandNewCS
        {
            get
            {
                return new BaseCommand(CommandNewCS_Excute);
            }
        }
        /// <summary>
        /// Opens a dialog for a new custom system, seeded from a library system. A parameter of
        /// "Geograph" opens the geographic dialog, and any other value opens the projected one.
        /// </summary>
        public void CommandNewCS_Excute(object sender)
        {
            if ((sender as string) == "Geograph")
            {
                var geocs = GeoCoordinateSystem.Create("GCS_WGS_1984");
                if (geocs != null)
                {
                    VM_NewGeoCoordinate vm = new VM_NewGeoCoordinate(geocs);
                    bool? dialogOK = vm.ShowModalWindow();
                    // The new system is stored with AddToCustomCoordinate only when the dialog
                    // returns true. This method does not reload the grid afterwards.
                    if (dialogOK.Value == true)
                    {
                        vm.GeoCs.AddToCustomCoordinate();
                    }
                }
            }
            else
            {
                var prjcs = GeoCoordinateSystem.Create("WGS_1984_Web_Mercator_Auxiliary_Sphere");
                if (prjcs != null)
                {
                    // The projected dialog also receives m_listGeographaCS along with the seed
                    // system.
                    VM_NewProjCoordinate vm = new VM_NewProjCoordinate(prjcs, m_listGeographaCS);
                    bool? dialogOK = vm.ShowModalWindow();
                    if (dialogOK.Value == true)
                    {
                        vm.ProjectionCS.AddToCustomCoordinate();
                    }
                }
            }
        }
        public BaseCommand CommandImportCS
        {
            get
            {
                return new BaseCommand(CommandImportCS_Excute);
            }
        }

        public void CommandImportCS_Excute(object sender)
        {
        }
        #region 构造函数
        /// <summary>
        /// 获取坐标系信息
        /// </summary>
        /// <param name="isSelectCS">isSelectCS:判断是为此图形创建坐标系,还是创建通用坐标系</param>
        public VM_SetCoordinate(bool isSelectCS = false)
        {
            // Drawing mode unless isSelectCS is true. The window, the detail model and a fresh row
            // collection are created before any loading, because loading and selection write to
            // them.
            IsSelectCS = isSelectCS;
            UI = new SetCoordinateSystemWindow();
            ((Window)UI).DataContext = this;
            CSDetail = new VM_CSDetail();

            CoordinateSystems = new ObservableCollection<CSDataGridModel>();

            // Rows must be loaded before the first row is selected. The detail panel then starts
            // on the first row, or stays empty when no system loaded.
            InitCoordinateSystem();

            CS_SelectionChange(CoordinateSystems.Count > 0 ? CoordinateSystems[0] : null);
            #region 初始化当前坐标系统
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            // This transaction is never committed. It is used only to read the drawing's
            // geolocation object and insertion units.
            using (var trans = db.TransactionManager.StartTransaction())
            {
                var gldID = GeoLocationData.GetGeoLocationObjId(db);

                // 获取当前使用的坐标系
                if (!gldID.IsNull)
                {
                    try
                    {
                        GeoLocationData gld = (GeoLocationData)trans.GetObject(gldID, OpenMode.ForRead);
                        GeoCoordinateSystem geoCS = GeoCoordinateSystem.Create(gld.CoordinateSystem);
                        if (geoCS != null)
                        {
                            CurrentCSName = geoCS.Name;
                            string code = geoCS.Code;
                            // The matching row must have both Code and Name equal to the drawing's
                            // system. When found, it replaces the first-row selection made above.
                            object csitem = CoordinateSystems.Where(item => item.Code == code && item.Name == CurrentCSName).FirstOrDefault();
                            if (csitem != null)
                            {
                                CSCollectionView.MoveCurrentTo(csitem);
                                Messenger.Default.Send(csitem, "ScrollTable");
                                CS_SelectionChange(csitem);
                            }
                        }
                    }
                    catch (Exception e)
                    {

                        // Any failure while reading is sent as a message with the exception text
                        // as its token. The constructor then continues with the units.
                        Messenger.Default.Send(e, e.Message);
                    }
                }
                UnitsValue units = db.Insunits;
                // Units missing from g_dicUnits leave the "not defined" text in place.
                if (UnitsModel.g_dicUnits.ContainsKey(units))
                { CurrentUnitsName = UnitsModel.g_dicUnits[units].Name; }
            }
            #endregion
        }
        /// <summary>
        /// 获取指定经纬度处可用的坐标系信息
        /// </summary>
        /// <param name="longitude">经度</param>
        /// <param name="latitude">纬度</param>
        public VM_SetCoordinate(double longitude, double latitude)
        {
            // Point mode always runs in selection-only mode, so OK never writes the drawing here.
            // Longitude becomes X and latitude becomes Y of the query point.
            IsSelectCS = true;
            IsSelectByPoint = true;
            SelectLongitude = longitude;
            SelectLatitude = latitude;

            UI = new SetCoordinateSystemWindow();
            ((Window)UI).DataContext = this;
            CSDetail = new VM_CSDetail();

            CoordinateSystems = new ObservableCollection<CSDataGridModel>();

            InitCoordinateSystemByPoint(new Point3d(longitude, latitude, 0));

            CS_SelectionChange(CoordinateSystems.Count > 0 ? CoordinateSystems[0] : null);
            #region 初始化当前坐标系统
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            using (var trans = db.TransactionManager.StartTransaction())
            {
                var gldID = GeoLocationData.GetGeoLocationObjId(db);

                // 获取当前使用的坐标系
                if (!gldID.IsNull)
                {
                    try
                    {
                        GeoLocationData gld = (GeoLocationData)trans.GetObject(gldID, OpenMode.ForRead);
                        GeoCoordinateSystem geoCS = GeoCoordinateSystem.Create(gld.CoordinateSystem);
                        if (geoCS != null)
                        {
                            CurrentCSName = geoCS.Name;
                            string code = geoCS.Code;
                            // Here the drawing's system is matched by Code alone, so the first row
                            // with that code is chosen.
                            object csitem = CoordinateSystems.Where(item => item.Code == code).FirstOrDefault();
                            if (csitem != null)
                            {
                                CSCollectionView.MoveCurrentTo(csitem);
                                Messenger.Default.Send(csitem, "ScrollTable");
                                CS_SelectionChange(csitem);
                            }
                        }
                    }
                    catch (Exception e)
                    {

                        Messenger.Default.Send(e, e.Message);
                    }
                }
                UnitsValue units = db.Insunits;
                if (UnitsModel.g_dicUnits.ContainsKey(units))
                { CurrentUnitsName = UnitsModel.g_dicUnits[units].Name; }
            }
            #endregion
        }

        /// <summary>
        /// Loads only the systems GeoCoordinateSystem.CreateAll returns for the point. No custom
        /// systems from the JSON file are added in this mode.
        /// </summary>
        private void InitCoordinateSystemByPoint(Point3d point)
        {
            ListType = new Dictionary<GeoCSType, string>()
            {
                {GeoCSType.Unknown,BelbeRioRes.IDS_GEO_TYPE_ALL},
                {GeoCSType.Geographic,BelbeRioRes.IDS_GEO_CS_TYPE_GEOGRAPHIC},
                {GeoCSType.Projection,BelbeRioRes.IDS_GEO_CS_TYPE_PROJECTED},
                {GeoCSType.Custom,BelbeRioRes.IDS_GEO_CS_TYPE_CUSTOM},
            };

            ListCategory = new ObservableCollection<string>();

            ListUnit = new List<string>();

            foreach(var cs in GeoCoordinateSystem.CreateAll(point))
            {
                CSDataGridModel info = new CSDataGridModel();
                info.Name = cs.Name;
                info.Code = cs.Code;
                info.Id = cs.Id;
                info.Category = cs.CatMajor;
                info.AuthName = cs.AuthName;
                info.Type = cs.Type;
                info.Unit = cs.StringUnit;
                info.Datum = cs.Datum.desc;
                CoordinateSystems.Add(info);
                // Each distinct, non-empty unit text is kept once. Unit texts B, A, B end up as
                // All, A, B after the sort and insert below.
                if (!string.IsNullOrEmpty(info.Unit) && !ListUnit.Contains(info.Unit))
                {
                    ListUnit.Add(info.Unit);
                }
            }

            ListUnit.Sort();
            ListUnit.Insert(0, BelbeRioRes.IDS_GEO_TYPE_ALL);
            // Setting TextType to Unknown builds the category list from the rows just loaded and
            // applies the first filter.
            TextType = GeoCSType.Unknown;
            ListUnitValues = UnitsModel.g_ListUnits;
        }

        /// <summary>
        /// Fills CoordinateSystems with every built-in system, category by category, then with the
        /// custom systems stored in the JSON resource file. It finishes by resetting the filters so
        /// all rows show.
        /// </summary>
        public void InitCoordinateSystem()
        {
            ListType = new Dictionary<GeoCSType, string>()
            {
                {GeoCSType.Unknown,BelbeRioRes.IDS_GEO_TYPE_ALL},
                {GeoCSType.Geographic,BelbeRioRes.IDS_GEO_CS_TYPE_GEOGRAPHIC},
                {GeoCSType.Projection,BelbeRioRes.IDS_GEO_CS_TYPE_PROJECTED},
                {GeoCSType.Custom,BelbeRioRes.IDS_GEO_CS_TYPE_CUSTOM},
            };

            ListCategory = new ObservableCollection<string>();

            ListUnit = new List<string>();
            // Systems are read from each category by index, from 0 to NumOfCoordinateSystem minus
            // one.
            foreach (var cat in GeoCoordinateSystemCategory.createAll())
            {
                int count = cat.NumOfCoordinateSystem();
                for (int i = 0; i < count; i++)
                {
                    var cs = cat.getCoordinateSystemAt(i);
                    CSDataGridModel info = new CSDataGridModel();
                    info.Name = cs.Name;
                    info.Code = cs.Code;
                    info.Id = cs.Id;
                    info.Category = cs.CatMajor;
                    info.AuthName = cs.AuthName;
                    info.Type = cs.Type;
                    info.Unit = cs.StringUnit;
                    info.Datum = cs.Datum.desc;
                    CoordinateSystems.Add(info);
                    if (!string.IsNullOrEmpty(info.Unit) && !ListUnit.Contains(info.Unit))
                    {
                        ListUnit.Add(info.Unit);
                    }
                }
            }
            string fileJsonName = "CustomCoordinateSystem.json";
            // The file name is appended by plain concatenation, so the resource path must already
            // end with a separator.
            string fileJsonPath = ResourceFilePath.GetResourceFilePath() + fileJsonName;
            string jsonFileContent = null;
            if (File.Exists(fileJsonPath))
            {
                using (StreamReader file = new StreamReader(fileJsonPath))
                {
                    jsonFileContent = file.ReadToEnd();
                }
                // Each entry's Content is handed to GeoCoordinateSystem.Create, and entries it
                // cannot build are skipped silently. A file that deserializes to null adds
                // nothing.
                var customCSs = JsonConvert.DeserializeObject<List<CustomCSModel>>(jsonFileContent);
                if (customCSs != null)
                {
                    foreach (var customCS in customCSs)
                    {
                        var cs = GeoCoordinateSystem.Create(customCS.Content);
                        if (cs != null)
                        {
                            CSDataGridModel info = new CSDataGridModel();
                            info.Name = cs.Name;
                            info.Code = cs.Code;
                            info.Id = cs.Id;
                            // Custom rows get a fixed category and Type Custom, whatever the
                            // parsed system reports. This is why the Custom type filter offers no
                            // categories.
                            info.Category = "Custom Coordinate System";
                            info.AuthName = cs.AuthName;
                            info.Type = GeoCSType.Custom;
                            info.Unit = cs.StringUnit;
                            info.Datum = cs.Datum.desc;
                            CoordinateSystems.Add(info);
                            if (!string.IsNullOrEmpty(info.Unit) && !ListUnit.Contains(info.Unit))
                            {
                                ListUnit.Add(info.Unit);
                            }
                        }

                    }
                }
            }

            //默认显示所有坐标系统
            TextType = GeoCSType.Unknown;
            // ListUnit is sorted and given its All entry after the first Refresh. That Refresh is
            // unaffected because TextUnit still holds All.
            ListUnit.Sort();
            ListUnit.Insert(0, BelbeRioRes.IDS_GEO_TYPE_ALL);
            ListUnitValues = UnitsModel.g_ListUnits;


        }
        /// <summary>
        /// Copies the display values of one system into CSDetail. Values from an earlier selection
        /// are overwritten, except Projection, which is set only when new projection details exist.
        /// </summary>
        public void InitCSDetail(GeoCoordinateSystem csinfo)
        {
            CSDetail.Name = csinfo.Name;


            CSDetail.Code = csinfo.Code;
            CSDetail.AuthName = csinfo.AuthName;
            CSDetail.Unit = csinfo.StringUnit;
            CSDetail.UnitScale = csinfo.UnitScale;

            CSDetail.GeoCSName = csinfo.GeoCSName;
            CSDetail.Datum = csinfo.Datum.desc;
            CSDetail.Primem = csinfo.Primem;

            // Ellipsoid values are copied as given: the equatorial radius to LongHalfAxis, the
            // polar radius to ShortHalfAxis and the flattening to Oblateness.
            GeoEllipsoid ploy = csinfo.Ellipsoid;
            CSDetail.SpheroId = ploy.desc;
            CSDetail.LongHalfAxis = ploy.equatorialRadius;
            CSDetail.ShortHalfAxis = ploy.polarRadius;
            CSDetail.Oblateness = ploy.flatteningRatio;

            // Projection details show only for projected systems with at least one parameter.
            // Otherwise IsProjection is false and Projection keeps its previous text.
            if (csinfo.Type == GeoCSType.Projection)
            {
                CSDetail.ProjectionParas = new ObservableCollection<GeoProjectionParameter>(csinfo.GetProjectionParameters(true));
                if (CSDetail.ProjectionParas.Count > 0)
                {
                    CSDetail.IsProjection = true;
                    CSDetail.Projection = csinfo.ProjectionCode.ToString();
                }
                else
                {
                    CSDetail.IsProjection = false;
                }

            }
            else
            {
                CSDetail.IsProjection = false;
            }
        }
        #endregion
        /// <summary>
        /// Builds a two-level tree for one category: one parent per distinct CatMajor, in order of
        /// first appearance, each holding one leaf per system named by its Id with the system in
        /// CSInfo. Parents carry no CSInfo. Majors A, B, A give parent A with two leaves and parent
        /// B with one.
        /// </summary>
        public List<CoodinateTreeViewModel> ConverCateGoryToTree(GeoCoordinateSystemCategory cat)

        {
            List<CoodinateTreeViewModel> coordinateSystem = new List<CoodinateTreeViewModel>();
            List<GeoCoordinateSystem> all = new List<GeoCoordinateSystem>();
            int count = cat.NumOfCoordinateSystem();
            for (int i = 0; i < count; i++)
            {
                var cs = cat.getCoordinateSystemAt(i);
                all.Add(cs);
            }
            foreach (var categroup in all.GroupBy(x => x.CatMajor))
            {

                CoodinateTreeViewModel model = new CoodinateTreeViewModel();
                model.Name = categroup.Key;
                model.DisplayName = categroup.Key;

                foreach (var catminor in categroup.ToList())
                {
                    CoodinateTreeViewModel modelSub = new CoodinateTreeViewModel();
                    modelSub.Name = catminor.Id;
                    modelSub.CSInfo = catminor;
                    modelSub.DisplayName = catminor.Id;
                    model.Children.Add(modelSub);
                }
                coordinateSystem.Add(model);

            }

            return coordinateSystem;

        }
        /// <summary>
        /// Walks the tree depth first and appends every node whose CSInfo is geographic. Parents
        /// from ConverCateGoryToTree have null CSInfo, so only leaves count. m_listGeographaCS must
        /// already exist, and walking the same tree twice adds each system twice.
        /// </summary>
        public void InitGeographaCSList(ObservableCollection<CoodinateTreeViewModel> node)
        {
            foreach (var item in node)
            {
                if (item.CSInfo != null)
                {
                    if (item.CSInfo.Type == GeoCSType.Geographic)
                    {
                        m_listGeographaCS.Add(item.CSInfo);
                    }
                }

                // for true foreach grand children
                if (item.Children != null && item.Children.Count > 0)
                {
                    InitGeographaCSList(item.Children);
                }
            }
        }
    }
}

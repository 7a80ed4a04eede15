/*
 * Converts a saved copy of the current drawing from one coordinate reference system to another on
 * a background worker, and backs a window that binds to its properties and commands.
 * StartConvert_Excute checks the output path and both systems, saves the active drawing to that
 * path and starts the worker. ConvertDwg then reopens the saved file in a separate database,
 * passes each model-space entity through TransformEntity and saves over the same path. Points go
 * through TransfromPoint, which chains the drawing's geo-location data with the geoTransformer
 * built at start. Per-type tallies gather in ConvertLogs during the run, and
 * worker_WorkerCompleted turns them into the log text and a result message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using WinForms = System.Windows.Forms;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using PointCoor = System.Collections.Generic.KeyValuePair<EvnoTec.ZaldeLix.Geometry.Point3d, int>;
using BelbeRio.View.Windows;
using BelbeRio.Utility;
using BelbeRio.Model;
using BelbeRio.Properties;
using EvnoTec.ZaldeLix.ApplicationServices;
using System.ComponentModel;
using System.Windows.Threading;
using EvnoTec.ZaldeLix.Runtime;

namespace BelbeRio.ViewModel
{
    /// <summary>
    /// UI state is held in change-notifying properties. The ConvertingBtnEnable and
    /// SelectInputCrsEnable pair gates user input while a conversion runs. The input system comes
    /// from the drawing itself when it holds a usable definition, otherwise from SelectCS_Excuse.
    /// </summary>
    public class VM_SwitchCoordinate : BaseViewModel
    {
        /// <summary>
        /// Outcome of one ConvertDwg run, and worker_WorkerCompleted shows one message per value.
        /// kNoEntity means model space held no entities. kPartialSuccess means some but not all
        /// entities succeeded. kFail means none did or the output file was missing. kCanceled means
        /// cancellation was seen between two entities.
        /// </summary>
        private enum SwitchStatus
        {
            kSuccess,
            kPartialSuccess,
            kFail,
            kNoEntity,
            kCanceled
        }

        /// <summary>
        /// Built in StartConvert_Excute from the "4326" definition to OutputCrsDef. While it is
        /// null, TransfromPoint returns false, so no point can move before a conversion has been
        /// started.
        /// </summary>
        private GeoCoordinateSystemTransformer geoTransformer;
        /// <summary>
        /// Geo-location object of whichever database is being worked on. It is set from the active
        /// drawing in the constructor or in SelectCS_Excuse, then replaced in ConvertDwg by the one
        /// found in the saved copy, if any. TransfromPoint uses it for the first step of every
        /// point transform.
        /// </summary>
        private GeoLocationData geoLocationData;
        private bool _showLog = false;
        /// <summary>
        /// Toggled by ViewLog_Excute; the view uses it to show or hide the conversion log.
        /// </summary>
        public bool ShowLog
        {
            get { return _showLog; }
            set
            {
                this._showLog = value;
                this.RaisePropertyChanged("ShowLog");
            }
        }

        private bool _selectInputCrsEnable = false;
        /// <summary>
        /// Set to true in the constructor, then back to false there when the drawing already
        /// carries a usable coordinate system, so the input system cannot be changed in that case.
        /// </summary>
        public bool SelectInputCrsEnable
        {
            get { return _selectInputCrsEnable; }
            set
            {
                this._selectInputCrsEnable = value;
                this.RaisePropertyChanged("SelectInputCrsEnable");
            }
        }
        private bool _convertingBtnEnable = true;
        public bool ConvertingBtnEnable
        {
            get { return _convertingBtnEnable; }
            set
            {
                this._convertingBtnEnable = value;
                if (value == false)
                {
                    SelectInputCrsEnable = value;
                }
                this.RaisePropertyChanged("ConvertingBtnEnable");
            }
        }
        /// <summary>
        /// Set to true by SelectCS_Excuse once it has written a new geo-location object into the
        /// active drawing.
        /// </summary>
        public bool UpdateCrs = false;
        /// <summary>
        /// WKT text of the input and output systems, taken from the dialog's WktRepresentation or,
        /// for the input, from the drawing's CoordinateSystem. StartConvert_Excute refuses to run
        /// while either is empty.
        /// </summary>
        private string InputCrsDef;
        private string OutputCrsDef;
        private string _outputPath;

        /// <summary>
        /// Target file. StartConvert_Excute may rewrite it with a .dwg extension. The active
        /// drawing is saved there first, and the worker then reopens that file and overwrites it.
        /// </summary>
        public string OutputPath
        {
            get { return _outputPath; }
            set
            {
                _outputPath = value;
                this.RaisePropertyChanged("OutputPath");
            }
        }

        /// <summary>
        /// Last path the user already agreed to write. It is set when the path is chosen in the
        /// save dialog or confirmed in the overwrite question, so StartConvert_Excute asks about an
        /// existing file only once per path.
        /// </summary>
        private string CurrentOutPath = "";

        private int _transformProcess;
        /// <summary>
        /// Progress percentage from 0 to 100, set in worker_ProgressChanged from the worker's
        /// reports.
        /// </summary>
        public int TransformProcess
        {
            get { return _transformProcess; }
            set
            {
                _transformProcess = value;
                this.RaisePropertyChanged("TransformProcess");
            }
        }

        private string _inputCSName;

        public string InputCSName
        {
            get { return _inputCSName; }
            set
            {
                _inputCSName = value;
                this.RaisePropertyChanged("InputCSName");
            }
        }

        private string _outputCSName;

        public string OutputCSName
        {
            get { return _outputCSName; }
            set
            {
                _outputCSName = value;
                this.RaisePropertyChanged("OutputCSName");
            }
        }

        private string _convertLog;

        /// <summary>
        /// Log text. ConvertDwg clears it at the start of a run, and worker_WorkerCompleted appends
        /// one formatted line per ConvertLogs entry.
        /// </summary>
        public string ConvertLog
        {
            get { return _convertLog; }
            set
            {
                _convertLog = value;
                this.RaisePropertyChanged("ConvertLog");
            }
        }

        /// <summary>
        /// Creates and binds the window, then reads the active drawing's geo-location object. A
        /// definition that GeoCoordinateSystem.Create accepts becomes the input system and locks
        /// input selection. Otherwise geoLocationData may still be set, but the user has to pick
        /// the input system. The transaction is only read from and is never committed. Worker
        /// handlers are wired last, with progress reports and cancellation enabled.
        /// </summary>
        public VM_SwitchCoordinate()
            : base()
        {
            UI = new SwitchCoordinateSystemWindow();
            UI.DataContext = this;
            SelectInputCrsEnable = true;
            // Uses the document that is active when the window is built; the input system is read
            // from that drawing only.
            Database db = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                ObjectId geoId = GeoLocationData.GetGeoLocationObjId(db);
                if (!geoId.IsNull)
                {
                    geoLocationData = trans.GetObject(geoId, OpenMode.ForRead) as GeoLocationData;
                    // The geo-location object is kept even when its definition is rejected. Only a
                    // definition that GeoCoordinateSystem.Create turns into a system fills
                    // InputCrsDef and InputCSName.
                    var crsDef = geoLocationData.CoordinateSystem;
                    var crs = GeoCoordinateSystem.Create(crsDef);
                    if (crs != null)
                    {
                        InputCrsDef = crsDef;
                        InputCSName = crs.Name;
                        SelectInputCrsEnable = false;
                    }
                }
            }
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.RunWorkerCompleted += worker_WorkerCompleted;
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
        }
        /// <summary>
        /// One worker for the lifetime of this view model. ConvertDwg runs on it, against a
        /// separate database read from disk.
        /// </summary>
        BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// When a run is already busy, cancellation is requested first. CancelAsync only sets
        /// CancellationPending, which ConvertDwg checks after each entity, so the earlier run does
        /// not stop at once.
        /// </summary>
        public void startWorker()
        {
            if (worker.IsBusy)
            {
                if (worker.WorkerSupportsCancellation)
                {
                    worker.CancelAsync();
                }
            }
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The SwitchStatus from ConvertDwg becomes e.Result. e.Cancel is never set, so a cancelled
        /// run still completes normally with kCanceled, and its result can be read in
        /// worker_WorkerCompleted.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = ConvertDwg(sender);
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context that started the worker, so
        /// the bound progress property is updated from there and not from the worker thread.
        /// </summary>
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            TransformProcess = e.ProgressPercentage;
        }

        /// <summary>
        /// The log lines are built before the error check, so whatever tallies a failed run
        /// gathered are still shown. The button is re-enabled before any message box appears. When
        /// DoWork threw, e.Error is set and e.Result is not read, because reading it would rethrow
        /// that error.
        /// </summary>
        void worker_WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            foreach(var vLog in ConvertLogs)
            {
                // Format arguments are total, display name, locked, succeeded and failed, in that
                // order. Example: a Line tally with 12 entities, of which 2 were on locked layers
                // and 10 converted, gives 12, the name, 2, 10 and 2.
                ConvertLog += string.Format(BelbeRioRes.IDS_GEO_SWITCH_CS_LOG_FORMAT, vLog.Value.TotalCount, vLog.Value.Name, vLog.Value.LockCount, vLog.Value.SuccessCount, vLog.Value.FailureCount);
            }
            ConvertingBtnEnable = true;
            if (e.Error != null)
            {
                WindowManager.OkMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_FAIL);
                return;
            }
            // The cast holds because worker_DoWork stores ConvertDwg's SwitchStatus as the result
            // of every run that did not throw.
            SwitchStatus vStatus = (SwitchStatus)e.Result;
            switch(vStatus)
            {
                case SwitchStatus.kSuccess:
                    WindowManager.OkMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_SUCCESS);
                    break;
                case SwitchStatus.kPartialSuccess:
                    WindowManager.OkMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_PARTIAL_SUCCESS);
                    break;
                case SwitchStatus.kFail:
                    WindowManager.OkMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_FAIL);
                    break;
                case SwitchStatus.kNoEntity:
                    WindowManager.OkMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_NO_ENTITY);
                    break;
                case SwitchStatus.kCanceled:
                    WindowManager.OkMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_CANCEL);
                    break;
            }
        }

        /// <summary>
        /// Names checked by TransformEntityByExtent before it scales a block definition's attribute
        /// heights; a block reference's name is added after scaling.
        /// </summary>
        List<string> Blocks = new List<string>();

        /// <summary>
        /// Estimates how lengths change under the transform, using the drawing extents. It compares
        /// the plan diagonal before and after moving both corners through TransfromPoint. Example:
        /// extents from (0,0) to (300,400) give 500; if the transformed corners lie 30 by 40 apart,
        /// the scale is 50/500 = 0.1. A corner whose transform fails keeps its old value, so when
        /// both fail the ratio is 1. Any exception is shown in a message box and 1.0 is returned.
        /// </summary>
        private double GetTransformScale(Database db)
        {
            double vScale = 1.0;
            try
            {
                Point3d vExtMax = db.Extmax;
                Point3d vExtMin = db.Extmin;
                Vector3d vVec = vExtMax - vExtMin;
                // Subtracting a pure Z vector zeroes the Z component, so only the plan (XY)
                // diagonal is measured.
                vVec -= new Point3d(0, 0, vVec.Z) - new Point3d(0, 0, 0);

                TransfromPoint(geoLocationData, ref vExtMax);
                TransfromPoint(geoLocationData, ref vExtMin);
                Vector3d vGeoVec = vExtMax - vExtMin;
                vGeoVec -= new Point3d(0, 0, vGeoVec.Z) - new Point3d(0, 0, 0);

                vScale = vGeoVec.Length / vVec.Length;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return vScale;
        }
        /// <summary>
        /// Runs on the worker thread. It edits the file that StartConvert_Excute has just written,
        /// not the open drawing, and counts successes to pick the SwitchStatus. A missing file
        /// gives kFail before ConvertLogs is cleared, so the previous tallies remain.
        /// </summary>
        private SwitchStatus ConvertDwg(object sender)
        {
            int vTotalCount = 0;
            int vSuccessCount = 0;
            int vCurrentIndex = 0;
            if (!File.Exists(OutputPath))
            {
                return SwitchStatus.kFail;
            }
            // Tallies and log text start fresh for each run. CheckEnt and TransformEntity fill
            // ConvertLogs as entities are processed.
            ConvertLogs.Clear();
            ConvertLog = string.Empty;
            using (Database db = new Database(false, true))
            {
                // The file is read back from disk into a separate database, not the live document.
                // This lets the worker thread edit it without touching the editor's database. It is
                // read in full and released, as it is saved back to the same path below.
                db.ReadDwgFile(OutputPath, FileShare.ReadWrite, false, null);
                db.CloseInput(true);
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                    // Model space is opened for write because TransfromAsPolyline appends
                    // replacement polylines to it.
                    BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                    // The saved copy's own geo-location object, when there is one, replaces the
                    // field, so point transforms use the data stored in the file. When there is
                    // none, the object read earlier from the active drawing stays in use.
                    ObjectId vGeoId = GeoLocationData.GetGeoLocationObjId(db);
                    if (!vGeoId.IsNull)
                    {
                        geoLocationData = trans.GetObject(vGeoId, OpenMode.ForRead) as GeoLocationData;
                    }
                    // Computed once per run and passed to every TransformEntity call, where it
                    // scales widths and attribute heights.
                    double vTransScale = GetTransformScale(db);
                    // IDs are copied first so the loop runs over a fixed set. Polylines appended
                    // during the loop are not in the list and are never visited.
                    List<ObjectId> ids = new List<ObjectId>();
                    foreach (ObjectId id in btr)
                    {
                        ids.Add(id);
                    }
                    // Erased entities are counted as well, since they are opened with openErased
                    // set to true and TransformEntity returns false for them.
                    vTotalCount = ids.Count;
                    foreach (ObjectId id in ids)
                    {
                        try
                        {
                            // Opened for read; TransformEntity takes write access itself when it
                            // edits the entity.
                            using ( Entity ent = trans.GetObject(id, OpenMode.ForRead, true) as Entity)
                            {
                                if(TransformEntity(trans, ent, btr, vTransScale))
                                {
                                    ++vSuccessCount;
                                }
                                // Cancellation is checked only after an entity has finished.
                                // Returning here leaves the transaction uncommitted and skips
                                // SaveAs, so the file on disk keeps the state written by
                                // StartConvert_Excute.
                                BackgroundWorker vWorker = sender as BackgroundWorker;
                                if(vWorker.CancellationPending)
                                {
                                    return SwitchStatus.kCanceled;
                                }
                                // Integer percentage of entities done. With 8 entities, the 3rd
                                // reports 3*100/8 = 37 and the 8th reports 100.
                                vWorker.ReportProgress(++vCurrentIndex * 100 / vTotalCount);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // An exception for one entity is shown, and the loop moves on. That
                            // entity is not counted as a success, and no progress is reported for
                            // it.
                            MessageBox.Show(ex.Message);
                        }
                    }
                    // A new geo-location object carrying the output system is attached to model
                    // space, so the saved file records its new coordinate system.
                    using (GeoLocationData geodata = new GeoLocationData())
                    {
                        geodata.CoordinateSystem = OutputCrsDef;
                        geodata.BlockId = btr.Id;
                        geodata.postToDb();
                        trans.AddNewlyCreatedDBObject(geodata, true);
                    }
                    trans.Commit();
                }
                // Writes over the same path in the AC1027 format, after the transaction has been
                // committed.
                db.SaveAs(OutputPath, DwgVersion.AC1027, true);
            }
            // Status from the counts. No entities gives kNoEntity. With 10 entities, 10 successes
            // give kSuccess, 7 give kPartialSuccess and 0 give kFail. A cancelled run has already
            // returned before this point.
            if (vTotalCount == 0)
            {
                return SwitchStatus.kNoEntity;
            }
            else if (vSuccessCount == vTotalCount)
            {
                return SwitchStatus.kSuccess;
            }
            else if (vSuccessCount > 0 && vSuccessCount < vTotalCount)
            {
                return SwitchStatus.kPartialSuccess;
            }
            return SwitchStatus.kFail;
        }

        /// <summary>
        /// Exact runtime type names (Type.Name) that TransformEntity edits directly, each mapped to
        /// the display name used in the log. A subtype with a different name does not match here
        /// and is named through getEntityName instead.
        /// </summary>
        Dictionary<string, string> SwitchableEntity = new Dictionary<string, string>()
        {
            { "DBPoint",                    BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_POINT },
            { "Line",                       BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_LINE },
            { "Polyline",                   BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_POLYLINE },
            { "Polyline2d",                 BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_POLYLINE2D },
            { "Polyline3d",                 BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_POLYLINE3D },
            { "Arc",                        BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_ARC },
            { "Ellipse",                    BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_ELLIPSE },
            { "Circle",                     BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_CIRCLE },
            { "Spline",                     BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_SPLINE },
            { "DBText",                     BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_TEXT },
            { "MText",                      BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_MTEXT },
            { "AttributeDefinition",        BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_ATTRTRIBUTEDEFINITION }
        };
        /// <summary>
        /// Names returned by getEntityName whose entities are only tallied. TransformEntity counts
        /// them, including any lock, as failures and leaves them unchanged.
        /// </summary>
        Dictionary<string, string> SwitchUnableEntity = new Dictionary<string, string>()
        {
            { "BlockBegin",                     BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_BLOCKBEGIN },
            { "BlockEnd",                       BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_BLOCKEND },
            { "Dimension",                      BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_DIMENSION },
            { "Body",                           BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_BODY },
            { "FeatureControlFrame",            BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_FEATURECONTROLFRAME },
            { "ProxyEntity",                    BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_PROXYENTITY },
            { "Section",                        BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_SECTION },
            { "SequenceEnd",                    BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_SEQUENCEEND },
            { "Surface",                        BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_SURFACE },
            { "UnderlayReference",              BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_UNDERLAYREFERENCE },
            { "Vertex",                         BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_VERTEX },
            { "Viewport",                       BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_VIEWPORT },

            { "Table",                          BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_TABLE },
            { "Mline",                          BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_MLINE },
            { "Solid",                          BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_SOLID },
            { "Trace",                          BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_TRACE },
            { "Leader",                         BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_LEADER },
            { "Ray",                            BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_RAY },
            { "Xline",                          BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_XLINE },
            { "AttributeReference",             BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_ATTRTRIBUTEREFERENCE },
            { "BlockReference",                 BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_BLOCKREFERENCE },
            { "Curve",                          BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_Curve },
            { "Face",                           BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_FACE },
            { "Hatch",                          BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_HATCH },
            { "Image",                          BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_IMAGE },
            { "MLeader",                        BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_MLEADER },
            { "Shape",                          BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_SHAPE },
            { "PolyFaceMesh",                   BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_POLYFACEMESH },
            { "PolygonMesh",                    BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_POLYGONMESH },
            { "Solid3d",                        BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_SOLID3D },
            { "Ole2Frame",                      BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_OLE2FRAME }
        };
        /// <summary>
        /// Names returned by getEntityName whose entities are moved as a whole through
        /// TransformEntityByExtent. The dictionary starts empty.
        /// </summary>
        Dictionary<string, string> SwitchExtEntity = new Dictionary<string, string>();

        
        /// <summary>
        /// Each command property builds a new BaseCommand around its handler on every access.
        /// </summary>
        public BelbeRio.Utility.BaseCommand CloseingCommand
        {
            get
            {
                return new Utility.BaseCommand(Closeing_Excuse);
            }
        }
        /// <summary>
        /// Only requests cancellation of a running conversion; the worker stops after its current
        /// entity.
        /// </summary>
        public void Closeing_Excuse(object sender)
        {
            if(worker.IsBusy)
            {
                if(worker.WorkerSupportsCancellation)
                {
                    worker.CancelAsync();
                }
            }
        }
        public BelbeRio.Utility.BaseCommand CommandCancel
        {
            get
            {
                return new Utility.BaseCommand(CommandCancel_Excuse);
            }
        }
        /// <summary>
        /// Closes the window through the base class. A running worker is not cancelled here.
        /// </summary>
        public void CommandCancel_Excuse(object sender)
        {
            Close();
        }
        public BelbeRio.Utility.BaseCommand SelectPathCommand
        {
            get
            {
                return new Utility.BaseCommand(SelectPath_Excuse);
            }
        }
        /// <summary>
        /// The chosen name goes into both OutputPath and CurrentOutPath. Choosing a file here
        /// therefore counts as agreeing to overwrite it, and StartConvert_Excute will not ask
        /// again.
        /// </summary>
        public void SelectPath_Excuse(object sender)
        {
            WinForms.SaveFileDialog vOfd = new WinForms.SaveFileDialog();
            vOfd.Filter = BelbeRioRes.IDS_GEO_SWITCH_CS_SAVE_FILE_FILTER;
            vOfd.RestoreDirectory = true;
            if(vOfd.ShowDialog() == WinForms.DialogResult.OK)
            {
                CurrentOutPath = OutputPath = vOfd.FileName;
            }
        }
        public BelbeRio.Utility.BaseCommand SelectCSCommand
        {
            get
            {
                return new Utility.BaseCommand(SelectCS_Excuse);
            }
        }
        /// <summary>
        /// The command parameter tells which system is being picked: the string "input" sets the
        /// input system, and any other string sets the output system. Unless the dialog returns
        /// true, nothing changes.
        /// </summary>
        public void SelectCS_Excuse(object sender)
        {
            string vSeletDes = sender as string;
            VM_SetCoordinate vCSVM = new VM_SetCoordinate(true);
            var vDialogRet = vCSVM.ShowModalWindow();
            if (vDialogRet.Value)
            {
                if (vSeletDes.Equals("input"))
                {
                    // For the input system, a new geo-location object with the chosen WKT is
                    // written into model space of the live drawing and committed.
                    // StartConvert_Excute later saves that drawing, so ConvertDwg finds this
                    // object in the copy.
                    InputCrsDef = vCSVM.CurrentCSInfo.WktRepresentation;
                    InputCSName = vCSVM.CurrentCSInfo.Name;
                    Database db = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
                    geoLocationData = new GeoLocationData();
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                        BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        UpdateCrs = true;
                        geoLocationData.CoordinateSystem = InputCrsDef;
                        geoLocationData.BlockId = btr.Id;
                        geoLocationData.UpdateTransformationMatrix();
                        geoLocationData.postToDb();
                        trans.AddNewlyCreatedDBObject(geoLocationData, true);
                        trans.Commit();
                    }
                }
                else
                {
                    // The output system is only stored here. StartConvert_Excute uses it to build
                    // geoTransformer, and ConvertDwg stamps it on the converted file.
                    OutputCrsDef = vCSVM.CurrentCSInfo.WktRepresentation;
                    OutputCSName = vCSVM.CurrentCSInfo.Name;
                }
            }

        }
        public BelbeRio.Utility.BaseCommand CommandHelp
        {
            get
            {
                return new Utility.BaseCommand(Help_Execute);
            }
        }
        public void Help_Execute(object sender)
        {
            EvnoTec.ZaldeLix.ApplicationServices.Application.InvokeHelp((string)null, "SWITCHCOORDINATE_dia");
        }

        public BelbeRio.Utility.BaseCommand CommandViewLog
        {
            get
            {
                return new Utility.BaseCommand(ViewLog_Excute);
            }
        }

        public void ViewLog_Excute(object sender)
        {
            // Flips the flag the view uses to show or hide the log.
            ShowLog = !ShowLog;
        }

        public BelbeRio.Utility.BaseCommand CommandStartConvert
        {
            get
            {
                return new Utility.BaseCommand(StartConvert_Excute);
            }
        }

        /// <summary>
        /// Checks run in this order, and each failure shows its own message and stops: empty path,
        /// invalid path, file held open, declined overwrite, missing input system, missing output
        /// system, and a transformer that cannot be built. Only when all checks pass is the button
        /// disabled, the active drawing saved to the output path and the worker started.
        /// </summary>
        public void StartConvert_Excute(object sender)
        {
            if (string.IsNullOrEmpty(OutputPath))
            {
                WindowManager.ErrorMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_SAVE_PATH_NULL);
                return;
            }
            string vPath = OutputPath;
            // IsValidFolderPath may append .dwg, so the later checks and OutputPath use the
            // adjusted path in vPath.
            if (!IsValidFolderPath(ref vPath))
            {
                WindowManager.ErrorMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_SAVE_PATH_INVALID);
                return;
            }
            if (IsFileInUse(vPath))
            {
                WindowManager.ErrorMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_SAVE_PATH_INUSE);
                return;
            }
            OutputPath = vPath;
            // Asks about overwriting only when the file exists and differs from the path already
            // accepted, compared ignoring case. After a yes the path is remembered, so a second
            // run to the same file does not ask again.
            if (File.Exists(OutputPath)
                && !OutputPath.Equals(CurrentOutPath, StringComparison.OrdinalIgnoreCase))
            {
                if (!WindowManager.QuestionMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_SAVE_PATH_EXIST))
                {
                    return;
                }
                CurrentOutPath = OutputPath;
            }
            if (string.IsNullOrEmpty(InputCSName) || string.IsNullOrEmpty(InputCrsDef))
            {
                WindowManager.ErrorMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_DLG_INPUT_CS_NULL);
                return;
            }
            if (string.IsNullOrEmpty(OutputCSName) || string.IsNullOrEmpty(OutputCrsDef))
            {
                WindowManager.ErrorMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_DLG_OUTPUT_CS_NULL);
                return;
            }
            // Converts from the "4326" definition to the output system. TransfromPoint feeds it
            // points that have already passed through TransformToLonLatAlt.
            geoTransformer = GeoCoordinateSystemTransformer.Create("4326", OutputCrsDef);
            if(geoTransformer == null)
            {
                WindowManager.ErrorMessageWindow(BelbeRioRes.IDS_GEO_SWITCH_CS_PARAMETERS_ERROR);
                return;
            }
            // Through the ConvertingBtnEnable setter, this also disables input-system selection.
            ConvertingBtnEnable = false;
            // Writes the current drawing to the output path in AC1027 format, including any
            // geo-location object added by SelectCS_Excuse. ConvertDwg reads this file back and
            // returns kFail if it does not exist.
            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.SaveAs(OutputPath, DwgVersion.AC1027);
            startWorker();
        }

        /// <summary>
        /// Transforms a point in two steps: the drawing point goes through the geo-location data's
        /// TransformToLonLatAlt, then through geoTransformer. It returns false with pt unchanged
        /// when either object is null or the first step throws a runtime exception. If the second
        /// step throws, pt already holds the first step's result. Exceptions of other types reach
        /// the caller.
        /// </summary>
        public bool TransfromPoint(GeoLocationData geoLocationData, ref Point3d pt)
        {
            if (geoLocationData == null || geoTransformer == null)
            {
                return false;
            }
            try
            {
                pt = geoLocationData.TransformToLonLatAlt(pt);
                pt = geoTransformer.transformPoint(pt);
                return true;
            }
            catch (EvnoTec.ZaldeLix.Runtime.Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// An entity counts as locked when its layer is locked or frozen. A layer id that does not
        /// open as a LayerTableRecord counts as unlocked.
        /// </summary>
        public bool Islocked(Entity ent)
        {
            ObjectId id = ent.LayerId;
            LayerTableRecord pLayer = id.GetObject(OpenMode.ForRead) as LayerTableRecord;
            return (pLayer != null && (pLayer.IsLocked || pLayer.IsFrozen));
        }
        /// <summary>
        /// Tallies per log key, each with its display name. A key is a type name, a getEntityName
        /// result, "ProxyEntity" or "Other". ConvertDwg clears it at the start of a run, and
        /// worker_WorkerCompleted reads it.
        /// </summary>
        Dictionary<string, ConvertLogModel> ConvertLogs = new Dictionary<string, ConvertLogModel>();
        /// <summary>
        /// Finds or creates the tally for keyWord, naming a new one with name, and adds the entity
        /// to TotalCount. A locked or frozen layer also adds to LockCount and returns false. log is
        /// set in every case, so callers can add the success or failure afterwards. Example: a Line
        /// on a locked layer leaves the Line tally at total 1 and locked 1, and TransformEntity
        /// then adds failure 1.
        /// </summary>
        public bool CheckEnt(Entity ent, string keyWord, string name, out ConvertLogModel log)
        {
            if (ConvertLogs.ContainsKey(keyWord))
            {
                log = ConvertLogs[keyWord];
            }
            else
            {
                log = new ConvertLogModel();
                log.Name = name;
                ConvertLogs.Add(keyWord, log);
            }
            ++log.TotalCount;
            if (Islocked(ent))
            {
                ++log.LockCount;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Replaces a curve by a lightweight polyline of straight segments through points sampled
        /// on it, each transformed with TransfromPoint. On success, the polyline is appended to btr
        /// and the curve is erased. On any failure, it returns false before appending, so the new
        /// polyline is disposed and the curve is left as it was.
        /// </summary>
        public bool TransfromAsPolyline(Transaction trans, GeoLocationData geoLocationData, Curve curve, BlockTableRecord btr)
        {
            double vStart = curve.StartParam;
            double vEnd = curve.EndParam;
            var geCurve = curve.GetGeCurve();
            if (geCurve == null)
            {
                return false;
            }
            // The parameter span decides the sample count; a negative span is wrapped by adding
            // 2π.
            double vLength = vEnd - vStart;
            if (vLength < 0)
            {
                vLength = vLength + Math.PI * 2;
            }
            // About 100 samples per 2π of parameter, capped at 200 and raised to at least 3.
            // Example: a full circle (span 2π) gives 100 and a quarter arc (π/2) gives 25. A span
            // of 0.05 gives 0 and is raised to 3, and a span of 20 gives 318 and is capped at 200.
            int vVertexCount = Math.Min(200, (int)(100 * vLength / Math.PI / 2));
            vVertexCount = Math.Max(vVertexCount, 3);
            var points = geCurve.GetSamplePoints(vVertexCount);
            if (points.Length < 2)
            {
                return false;
            }
            // Only circles and arcs carry their thickness over; other curves give a polyline of
            // thickness 0.
            double vThickness = 0;
            Circle circle = curve as Circle;
            if (circle != null)
            {
                vThickness = circle.Thickness;
            }
            else
            {
                Arc arc = curve as Arc;
                if (arc != null)
                {
                    vThickness = arc.Thickness;
                }
            }
            using (Polyline polyline = new Polyline())
            {
                // Display properties are copied from the source curve so the replacement looks the
                // same apart from its shape.
                polyline.Color = curve.Color;
                polyline.LayerId = curve.LayerId;
                polyline.Linetype = curve.Linetype;
                polyline.LinetypeScale = curve.LinetypeScale;
                polyline.LineWeight = curve.LineWeight;
                polyline.Transparency = curve.Transparency;
                polyline.Thickness = vThickness;
                for (int i = 0; i < points.Length; ++i)
                {
                    var point3d = points[i].Point;
                    if (TransfromPoint(geoLocationData, ref point3d))
                    {
                        // Only X and Y of each transformed point are kept, with zero bulge and
                        // zero widths, so curved parts become straight chords.
                        polyline.AddVertexAt(i, new Point2d(point3d.X, point3d.Y), 0, 0, 0);
                    }
                    else
                    {
                        return false;
                    }
                }
                // A closed source curve, such as a circle, gives a closed polyline.
                if(curve.Closed)
                {
                    polyline.Closed = true;
                }
                btr.AppendEntity(polyline);
                trans.AddNewlyCreatedDBObject(polyline, true);
                // Erasing needs the curve to be open for write, which TransformEntity has already
                // arranged with UpgradeOpen.
                curve.Erase();
                return true;
            }
        }
        /// <summary>
        /// Maps an entity to a category name by testing types in a fixed order, and the first match
        /// wins. A subtype must therefore stay above its base type, and any Curve not matched
        /// earlier becomes "Curve". Types that match nothing give an empty string, which
        /// TransformEntity logs under "Other".
        /// </summary>
        private string getEntityName(Entity ent)
        {
            string vStr = "";
            if (ent is Table)
            {
                vStr = "Table";
            }
            else if (ent is BlockReference)
            {
                vStr = "BlockReference";
            }
            else if (ent is Face)
            {
                vStr = "Face";
            }
            else if (ent is Hatch)
            {
                vStr = "Hatch";
            }
            else if (ent is Ole2Frame)
            {
                vStr = "Ole2Frame";
            }
            else if (ent is Image)
            {
                vStr = "Image";
            }
            else if (ent is MLeader)
            {
                vStr = "MLeader";
            }
            else if (ent is Shape)
            {
                vStr = "Shape";
            }
            else if (ent is PolyFaceMesh)
            {
                vStr = "PolyFaceMesh";
            }
            else if (ent is PolygonMesh)
            {
                vStr = "PolygonMesh";
            }
            else if (ent is Region)
            {
                vStr = "Region";
            }
            else if (ent is Solid3d)
            {
                vStr = "Solid3d";
            }
            else if (ent is Curve)
            {
                vStr = "Curve";
            }
            else if (ent is BlockBegin)
            {
                vStr = "BlockBegin";
            }
            else if (ent is BlockEnd)
            {
                vStr = "BlockEnd";
            }
            else if (ent is Body)
            {
                vStr = "Body";
            }
            else if (ent is FeatureControlFrame)
            {
                vStr = "FeatureControlFrame";
            }
            else if (ent is ProxyEntity)
            {
                vStr = "ProxyEntity";
            }
            else if (ent is Section)
            {
                vStr = "Section";
            }
            else if (ent is Dimension)
            {
                vStr = "Dimension";
            }
            else if (ent is SequenceEnd)
            {
                vStr = "SequenceEnd";
            }
            else if (ent is EvnoTec.ZaldeLix.DatabaseServices.Surface)
            {
                vStr = "Surface";
            }
            else if (ent is UnderlayReference)
            {
                vStr = "UnderlayReference";
            }
            else if (ent is Vertex)
            {
                vStr = "Vertex";
            }
            else if (ent is Viewport)
            {
                vStr = "Viewport";
            }
            return vStr;
        }
        /// <summary>
        /// Converts one entity and records the outcome in ConvertLogs. Erased entities return false
        /// without any tally, and proxy entities are counted as failures at once. An exact type
        /// name in SwitchableEntity is edited in place unless CheckEnt finds its layer locked or
        /// frozen. Other entities are named with getEntityName, then either moved by their extents
        /// or only counted as failures. An exception returns false without adding a success or
        /// failure.
        /// </summary>
        public bool TransformEntity(Transaction trans, Entity ent, BlockTableRecord btr, double scale)
        {
            bool vSuccess = true;
            try
            {
                // Placeholder tally. Every path that reaches the final count has replaced it with
                // an entry of ConvertLogs, through CheckEnt or the proxy branch.
                ConvertLogModel vLog = new ConvertLogModel();
                System.Type vType = ent.GetType();
                if (ent.IsErased)
                {
                    return false;
                }
                // Proxy entities get no layer check: total and failure both go up by one, and the
                // entity is left untouched.
                if (ent is ProxyEntity)
                {
                    if (ConvertLogs.ContainsKey("ProxyEntity"))
                    {
                        vLog = ConvertLogs["ProxyEntity"];
                    }
                    else
                    {
                        vLog = new ConvertLogModel();
                        vLog.Name = BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_PROXYENTITY;
                        ConvertLogs.Add("ProxyEntity", vLog);
                    }
                    ++vLog.TotalCount;
                    ++vLog.FailureCount;
                    return false;
                }
                if (SwitchableEntity.ContainsKey(vType.Name))
                {
                    if(CheckEnt(ent, vType.Name, SwitchableEntity[vType.Name], out vLog))
                    {
                        // ConvertDwg opened the entity for read. Write access is taken here and
                        // handed back at DowngradeOpen after the edit.
                        ent.UpgradeOpen();
                        DBPoint point = ent as DBPoint;
                        if (point != null)
                        {
                            var vPos = point.Position;
                            if (TransfromPoint(geoLocationData, ref vPos))
                            {
                                point.Position = vPos;
                            }
                            else
                            {
                                vSuccess = false;
                            }
                        }
                        else
                        {
                            Line line = ent as Line;
                            if (line != null)
                            {
                                var startPt = line.StartPoint;
                                var endPt = line.EndPoint;
                                if (TransfromPoint(geoLocationData, ref startPt) && TransfromPoint(geoLocationData, ref endPt))
                                {
                                    line.StartPoint = startPt;
                                    line.EndPoint = endPt;
                                }
                                else
                                {
                                    vSuccess = false;
                                }
                            }
                            else
                            {
                                Polyline polyline = ent as Polyline;
                                if (polyline != null)
                                {
                                    // Constant width is scaled by the drawing-wide scale, and a
                                    // result under 0.001 is set to 0. Example: width 0.5 with
                                    // scale 0.001 gives 0.0005, stored as 0; with scale 2 it
                                    // becomes 1.0.
                                    double vWidth = polyline.ConstantWidth * scale;
                                    if(vWidth < 0.001)
                                    {
                                        polyline.ConstantWidth = 0.0;
                                    }
                                    else
                                    {
                                        polyline.ConstantWidth = vWidth;
                                    }

                                    // Each vertex is transformed, and only its X and Y are written
                                    // back. The first failure stops the loop, so earlier vertices
                                    // keep their new positions and the entity counts as failed.
                                    for (int i = 0; i < polyline.NumberOfVertices; ++i)
                                    {
                                        var point3d = polyline.GetPoint3dAt(i);
                                        if (TransfromPoint(geoLocationData, ref point3d))
                                        {
                                            polyline.SetPointAt(i, new Point2d(point3d.X, point3d.Y));
                                        }
                                        else
                                        {
                                            vSuccess = false;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    Polyline2d polyline2d = ent as Polyline2d;
                                    if (polyline2d != null)
                                    {
                                        // Vertices are separate objects reached through the
                                        // enumerator and opened for write one at a time. Width is
                                        // scaled the same way as for a lightweight polyline.
                                        var enumerator = polyline2d.GetEnumerator();
                                        double vWidth = polyline2d.ConstantWidth * scale;
                                        if(vWidth < 0.001)
                                        {
                                            polyline2d.ConstantWidth = 0.0;
                                        }
                                        else
                                        {
                                            polyline2d.ConstantWidth = vWidth;
                                        }
                                        while (enumerator.MoveNext())
                                        {
                                            ObjectId vertexId = (ObjectId)(enumerator.Current);
                                            Vertex2d vertex = (Vertex2d)trans.GetObject(vertexId, OpenMode.ForWrite);
                                            var position = vertex.Position;
                                            if (TransfromPoint(geoLocationData, ref position))
                                            {
                                                vertex.Position = position;
                                            }
                                            else
                                            {
                                                vSuccess = false;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Same as the 2D case, but all three coordinates are kept
                                        // and there is no width to scale.
                                        Polyline3d polyline3d = ent as Polyline3d;
                                        if (polyline3d != null)
                                        {
                                            var enumerator = polyline3d.GetEnumerator();
                                            while (enumerator.MoveNext())
                                            {
                                                ObjectId vertexId = (ObjectId)(enumerator.Current);
                                                PolylineVertex3d vertex = (PolylineVertex3d)trans.GetObject(vertexId, OpenMode.ForWrite);
                                                var position = vertex.Position;
                                                if (TransfromPoint(geoLocationData, ref position))
                                                {
                                                    vertex.Position = position;
                                                }
                                                else
                                                {
                                                    vSuccess = false;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Arcs, circles, ellipses and splines are replaced by
                                            // sampled polylines instead of being edited in place.
                                            Arc arc = ent as Arc;
                                            if (arc != null)
                                            {
                                                if (!TransfromAsPolyline(trans, geoLocationData, arc, btr))
                                                {
                                                    vSuccess = false;
                                                }
                                            }
                                            else
                                            {
                                                Circle circle = ent as Circle;
                                                if (circle != null)
                                                {
                                                    if (!TransfromAsPolyline(trans, geoLocationData, circle, btr))
                                                    {
                                                        vSuccess = false;
                                                    }
                                                }
                                                else
                                                {
                                                    Ellipse ellipse = ent as Ellipse;
                                                    if (ellipse != null)
                                                    {
                                                        if (!TransfromAsPolyline(trans, geoLocationData, ellipse, btr))
                                                        {
                                                            vSuccess = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Spline spline = ent as Spline;
                                                        if (spline != null)
                                                        {
                                                            if (!TransfromAsPolyline(trans, geoLocationData, spline, btr))
                                                            {
                                                                vSuccess = false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Leader leader = ent as Leader;
                                                            if (leader != null)
                                                            {
                                                                // Moves each vertex in turn and stops at the first
                                                                // failure.
                                                                int vNumVertices = leader.NumVertices;
                                                                for (int i = 0; i < vNumVertices; ++i)
                                                                {
                                                                    var vPt = leader.VertexAt(i);
                                                                    if (TransfromPoint(geoLocationData, ref vPt))
                                                                    {
                                                                        leader.SetVertexAt(i, vPt);
                                                                    }
                                                                    else
                                                                    {
                                                                        vSuccess = false;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Rays and construction lines are redefined by their
                                                                // base point and a second point. Both points must
                                                                // transform, or neither is written.
                                                                Ray ray = ent as Ray;
                                                                if (ray != null)
                                                                {
                                                                    var startPt = ray.BasePoint;
                                                                    var endPt = ray.SecondPoint;
                                                                    if (TransfromPoint(geoLocationData, ref startPt) && TransfromPoint(geoLocationData, ref endPt))
                                                                    {
                                                                        ray.BasePoint = startPt;
                                                                        ray.SecondPoint = endPt;
                                                                    }
                                                                    else
                                                                    {
                                                                        vSuccess = false;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    Xline xline = ent as Xline;
                                                                    if (xline != null)
                                                                    {
                                                                        var startPt = xline.BasePoint;
                                                                        var endPt = xline.SecondPoint;
                                                                        if (TransfromPoint(geoLocationData, ref startPt) && TransfromPoint(geoLocationData, ref endPt))
                                                                        {
                                                                            xline.BasePoint = startPt;
                                                                            xline.SecondPoint = endPt;
                                                                        }
                                                                        else
                                                                        {
                                                                            vSuccess = false;
                                                                        }
                                                                    }
                                                                    else if (ent is DBText)
                                                                    {
                                                                        // Text is moved, scaled and rotated as a whole by
                                                                        // TransformEntityByExtent. Its height therefore
                                                                        // follows the scale found from its own box, not the
                                                                        // drawing-wide scale.
                                                                        if (!TransformEntityByExtent(trans, geoLocationData, ent, scale))
                                                                        {
                                                                            vSuccess = false;
                                                                        }
                                                                    }
                                                                    else if (ent is MText)
                                                                    {
                                                                        if (!TransformEntityByExtent(trans, geoLocationData, ent, scale))
                                                                        {
                                                                            vSuccess = false;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        Mline mline = ent as Mline;
                                                                        if (mline != null)
                                                                        {
                                                                            // Each vertex is moved with MoveVertexAt, and the
                                                                            // first failure stops the loop.
                                                                            int vNumVertices = mline.NumberOfVertices;
                                                                            for (int i = 0; i < vNumVertices; ++i)
                                                                            {
                                                                                mline.Scale = mline.Scale * scale;
                                                                                var vPt = mline.VertexAt(i);
                                                                                if (TransfromPoint(geoLocationData, ref vPt))
                                                                                {
                                                                                    mline.MoveVertexAt(i, vPt);
                                                                                }
                                                                                else
                                                                                {
                                                                                    vSuccess = false;
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            Solid solid = ent as Solid;
                                                                            if (solid != null)
                                                                            {
                                                                                // The four corner points are transformed one by one,
                                                                                // and the first failure stops the loop; Trace below
                                                                                // does the same.
                                                                                for (int i = 0; i < 4; ++i)
                                                                                {
                                                                                    var vPt = solid.GetPointAt((short)i);
                                                                                    if (TransfromPoint(geoLocationData, ref vPt))
                                                                                    {
                                                                                        solid.SetPointAt((short)i, vPt);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        vSuccess = false;
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                Trace trace = ent as Trace;
                                                                                if (trace != null)
                                                                                {
                                                                                    for (int i = 0; i < 4; ++i)
                                                                                    {
                                                                                        var vPt = trace.GetPointAt((short)i);
                                                                                        if (TransfromPoint(geoLocationData, ref vPt))
                                                                                        {
                                                                                            trace.SetPointAt((short)i, vPt);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            vSuccess = false;
                                                                                            break;
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Hands back the write access taken by UpgradeOpen, whichever branch ran.
                        ent.DowngradeOpen();
                    }
                    else
                    {
                        // Locked or frozen layer: CheckEnt has already counted the entity, and
                        // here it is logged as failed.
                        vSuccess = false;
                    }
                }
                else
                {
                    // Types not edited directly are grouped by getEntityName. Its result picks the
                    // dictionary that decides whether the entity is moved by extents, counted as
                    // not convertible, or counted under "Other".
                    string vScopeName = getEntityName(ent);
                    if (SwitchExtEntity.ContainsKey(vScopeName))
                    {
                        if (CheckEnt(ent, vScopeName, SwitchExtEntity[vScopeName], out vLog))
                        {
                            if(!TransformEntityByExtent(trans, geoLocationData, ent, scale))
                            {
                                vSuccess = false;
                            }
                        }
                        else
                        {
                            vSuccess = false;
                        }
                    }
                    else if (SwitchUnableEntity.ContainsKey(vScopeName))
                    {
                        // Counted, including any lock, and always logged as a failure; the entity
                        // itself is not changed.
                        vSuccess = false;
                        CheckEnt(ent, vScopeName, SwitchUnableEntity[vScopeName], out vLog);
                    }
                    else
                    {
                        vSuccess = false;
                        // Anything unnamed or listed in neither dictionary, for example a Region,
                        // is tallied under the shared "Other" key.
                        CheckEnt(ent, "Other", BelbeRioRes.IDS_GEO_SWITCH_CS_ENTITY_OTHER, out vLog);
                    }
                }
                // Exactly one success or failure is added per counted entity. For each tally,
                // SuccessCount plus FailureCount therefore equals TotalCount unless an exception
                // cut a call short.
                if (vSuccess)
                {
                    ++vLog.SuccessCount;
                }
                else
                {
                    ++vLog.FailureCount;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return vSuccess;
        }
        /// <summary>
        /// Moves an entity as a whole. Its XY extents box is transformed by its two corners, and
        /// the entity is scaled, rotated and shifted so the box centre and diagonal follow. For a
        /// block reference, the attribute definitions of its block are first scaled by scale. It
        /// returns false for empty extents, a failed corner transform or any exception.
        /// </summary>
        public bool TransformEntityByExtent(Transaction trans, GeoLocationData geoLocationData, Entity ent, double scale)
        {
            try
            {
                BlockReference blk = ent as BlockReference;
                if(blk != null)
                {
                    var btr = trans.GetObject(blk.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    // The definition's name is checked against Blocks before its attribute heights
                    // are scaled, and the reference's name is then recorded.
                    if (!Blocks.Contains(btr.Name))
                    {
                        Blocks.Add(blk.Name);
                        foreach (ObjectId id in btr)
                        {
                            Entity entity = trans.GetObject(id, OpenMode.ForRead) as Entity;
                            if (entity != null)
                            {
                                AttributeDefinition attr = entity as AttributeDefinition;
                                if (attr != null)
                                {
                                    attr.UpgradeOpen();
                                    // Example: height 2.5 with scale 0.1 becomes 0.25.
                                    attr.Height = attr.Height * scale;
                                    attr.DowngradeOpen();
                                }
                            }
                        }
                    }
                }
                Extents3d extent = ent.GeometricExtents;
                // Extents equal to a default-constructed Extents3d are treated as empty and give
                // false.
                if (extent.IsEqualTo(new Extents3d()))
                {
                    return false;
                }
                var oldMaxPt = extent.MaxPoint;
                var oldMinPt = extent.MinPoint;
                // A zero-size box is only moved: its one point is transformed, and the entity is
                // displaced by the difference. If that transform fails, the general path below
                // tries the same point again.
                if(oldMaxPt == oldMinPt)
                {
                    var newPt = oldMaxPt;
                    if (TransfromPoint(geoLocationData, ref newPt))
                    {
                        Matrix3d matrix = Matrix3d.Displacement(newPt - oldMaxPt);
                        ent.TransformBy(matrix);
                        return true;
                    }
                }
                // Old centre of the box on the XY plane, with Z set to 0, and its plan diagonal.
                Point3d originPoint = new Point3d((oldMaxPt.X + oldMinPt.X) / 2, (oldMaxPt.Y + oldMinPt.Y) / 2, 0);
                Vector3d oldVec = oldMaxPt - oldMinPt;
                oldVec -= new Point3d(0, 0, oldVec.Z) - new Point3d(0, 0, 0);
                var newMaxPt = oldMaxPt;
                var newMinPt = oldMinPt;
                if(TransfromPoint(geoLocationData, ref newMaxPt) && TransfromPoint(geoLocationData, ref newMinPt))
                {
                    var newOriginPoint = new Point3d((newMaxPt.X + newMinPt.X) / 2, (newMaxPt.Y + newMinPt.Y) / 2, 0);
                    var newVec = newMaxPt - newMinPt;
                    newVec -= new Point3d(0, 0, newVec.Z) - new Point3d(0, 0, 0);
                    // Scale is the ratio of the new plan diagonal to the old one. Rotation below
                    // uses the negated angle between the two diagonals.
                    double vScale = newVec.Length / oldVec.Length;

                    // Worked example: the box (0,0)-(10,10) has centre (5,5) and diagonal (10,10).
                    // Corners transformed to (100,200) and (120,220) give centre (110,210),
                    // diagonal (20,20), scale 2, angle 0 and a displacement of (105,205).
                    Matrix3d mat1 = Matrix3d.Displacement(newOriginPoint - originPoint);
                    Matrix3d mat2 = Matrix3d.Scaling(vScale, originPoint);
                    Matrix3d mat3 = Matrix3d.Rotation(-oldVec.GetAngleTo(newVec), Vector3d.ZAxis, originPoint);
                    // Entities coming from the SwitchableEntity branch are already open for write.
                    // Otherwise write access is taken here and handed back afterwards.
                    bool vUpgraded = !ent.IsWriteEnabled;
                    if (vUpgraded)
                    {
                        ent.UpgradeOpen();
                    }

                    // Order matters. Scaling and rotating about the old centre keep that centre
                    // fixed, so the final displacement lands it on the new centre.
                    ent.TransformBy(mat2);
                    ent.TransformBy(mat3);
                    ent.TransformBy(mat1);

                    if (vUpgraded)
                    {
                        ent.DowngradeOpen();
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks that val names a .dwg file in an existing folder, and may rewrite val. The
        /// characters &lt; &gt; | and " are rejected anywhere. The folder from
        /// Path.GetDirectoryName must exist, so a bare file name, whose folder is empty, fails.
        /// There must be a separator with a name after it, and that name must not contain / : * ? "
        /// &lt; &gt; |.
        /// </summary>
        public bool IsValidFolderPath(ref string val)
        {
            string pattern = "[<>|\"]";
            if (Regex.IsMatch(val, pattern))
            {
                return false;
            }
            if (!Directory.Exists(Path.GetDirectoryName(val)))
            {
                return false;
            }
            // The later of the last backslash and the last forward slash marks where the file name
            // begins; the index is -1 when neither appears.
            int lastSeparatorIndex =
                val.LastIndexOf(@"\") > val.LastIndexOf("/")
                ? val.LastIndexOf(@"\")
                : val.LastIndexOf("/");
            if (-1 == lastSeparatorIndex || val.Length - 1 == lastSeparatorIndex)
            {
                return false;
            }
            string sFileName =
                  val.Substring(lastSeparatorIndex + 1, val.Length - lastSeparatorIndex - 1);
            if (string.IsNullOrEmpty(sFileName))
            {
                return false;
            }

            pattern = "[/:*?\"<>|]";
            if (Regex.IsMatch(sFileName, pattern))
            {
                return false;
            }
            // Without a .dwg extension (in any case), dots are trimmed from both ends of the whole
            // path and .dwg is appended. "D:\maps\site" and "D:\maps\site." both become
            // "D:\maps\site.dwg", while "D:\maps\site.txt" becomes "D:\maps\site.txt.dwg".
            if (!Path.GetExtension(sFileName).ToLower().EndsWith(".dwg"))
            {
                val = val.Trim('.');
                val += ".dwg";
            }
            return true;
        }
        /// <summary>
        /// Tries to open an existing file for reading with no sharing allowed. A missing file
        /// counts as not in use. Any exception while opening, such as a lock held by another
        /// process or denied access, counts as in use.
        /// </summary>
        public bool IsFileInUse(string file)
        {
            try
            {
                if (!File.Exists(file))
                {
                    return false;
                }
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                }
                return false;
            }
            catch (System.Exception)
            {
                return true;
            }
        }
    }
}

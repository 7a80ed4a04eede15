/*
 * Backs the geographic location dialog. It collects a latitude/longitude pair, an insertion point
 * and a north angle, each held in a validating model whose changes recompute IsOk. The constructor
 * loads a coordinate system from the given id, falling back to "3857". It then fills the inputs
 * from any geolocation data already in the active drawing and only afterwards subscribes to their
 * changes. OK re-checks failing inputs and shows the first error; otherwise it messages the dialog
 * view. InsertPoint and NorthAngle can be picked on screen, which turns their validation off and
 * counts as valid, or typed, which turns it on.
 */
using System;
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using System.ComponentModel;

namespace BelbeRio.ViewModel.GeoLocationWindow
{
    public class GeoLocationWindowVM : ViewModelBase
    {
        /// <summary>
        /// Set by canNextChangedHandler to whether all three inputs are valid; starts false.
        /// </summary>
        private bool _isOk;
        private LatitudeAndLongitude _inputLongitudeAndLatitude = new LatitudeAndLongitude();
        private InsertPoint _inputInsertPoint = new InsertPoint();
        private NorthAngle _inputNorthAngle = new NorthAngle();
        private SelectedCoordiante _inputCoordiante = new SelectedCoordiante();
        /// <summary>
        /// Handlers are attached after initCoordinate, so loading the stored values does not set
        /// IsOk. It stays false until an input changes, and okClicked then re-checks each input
        /// itself.
        /// </summary>
        public GeoLocationWindowVM(string csId)
        {
            SetCoordinateCommand = new RelayCommand(setCoordinateCommand);
            OkCommand = new RelayCommand(okClicked);
            HelpCommand = new RelayCommand(help);
            GeoCoordinateSystem cs = GeoCoordinateSystem.Create(csId);
            if (cs == null)
            {
                cs = GeoCoordinateSystem.Create("3857");
            }
            InputCoordiante.InitCSDetail(cs);
            initCoordinate();
            _inputLongitudeAndLatitude.PropertyChanged += canNextChangedHandler;
            _inputInsertPoint.PropertyChanged += canNextChangedHandler;
            _inputNorthAngle.PropertyChanged += canNextChangedHandler;
        }
        /// <summary>
        /// Copies stored values only when the drawing already has geolocation data; otherwise the
        /// inputs keep their defaults. Latitude and longitude come from the database and are
        /// clamped into range. The north direction is in radians and converted to degrees, so π/2
        /// gives 90.
        /// </summary>
        private void initCoordinate()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                ObjectId geoDataObjId = GeoLocationData.GetGeoLocationObjId(db);
                if (!geoDataObjId.IsNull)
                {
                    GeoLocationData geoData = (GeoLocationData)trans.GetObject(geoDataObjId, OpenMode.ForRead);
                    InputLatitudeAndLongitude.Longitude = db.Longitude;
                    InputLatitudeAndLongitude.Latitude = db.Latitude;
                    InputLatitudeAndLongitude.ConverToInRange();
                    InputInsertPoint.X = geoData.DesignPoint.X;
                    InputInsertPoint.Y = geoData.DesignPoint.Y;
                    InputInsertPoint.Z = geoData.DesignPoint.Z;
                    InputNorthAngle.Angle = (geoData.NorthDirection.Angle * (180 / Math.PI));
                    // Commit runs only on this branch; without geolocation data the read-only
                    // transaction is disposed uncommitted.
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// InputCoordiante is not watched and has no effect on IsOk.
        /// </summary>
        private void canNextChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            IsOk = InputLatitudeAndLongitude.IsValidated && InputInsertPoint.IsValid() && InputNorthAngle.IsValid();
        }
        public LatitudeAndLongitude InputLatitudeAndLongitude
        {
            get
            {
                return _inputLongitudeAndLatitude;
            }
        }


        public InsertPoint InputInsertPoint
        {
            get
            {
                return _inputInsertPoint;
            }
        }

        public NorthAngle InputNorthAngle
        {
            get
            {
                return _inputNorthAngle;
            }
        }

        public SelectedCoordiante InputCoordiante
        {
            get
            {
                return _inputCoordiante;
            }
        }

        public bool IsOk
        {
            get { return _isOk; }

            set
            {
                Set(ref _isOk, value);
            }
        }

        public RelayCommand SetCoordinateCommand { get; }

        /// <summary>
        /// Opens the coordinate picker, seeded with the current longitude and latitude, only when
        /// that pair is valid. The chosen system replaces InputCoordiante only when the dialog
        /// returns true; null and false leave it unchanged.
        /// </summary>
        private void setCoordinateCommand()
        {
            if (InputLatitudeAndLongitude.IsValidated)
            {
                double longitude = (double)InputLatitudeAndLongitude.Longitude;
                double latitude = (double)InputLatitudeAndLongitude.Latitude;
                VM_SetCoordinate second_VM = new VM_SetCoordinate(longitude, latitude);
                bool? isClosed = second_VM.ShowModalWindow();
                if (true == isClosed)
                {
                    InputCoordiante.InitCSDetail(second_VM.CurrentCSInfo);
                }
            }
        }

        public RelayCommand OkCommand { get; }

        /// <summary>
        /// When IsOk is false, each input is checked in turn, and the first failure shows its
        /// message and stops. Longitude and latitude ranges are checked only when the pair fails
        /// validation, longitude first. If no check fails, for example with loaded values never
        /// edited, the message is still sent.
        /// </summary>
        private void okClicked()
        {
            if (!IsOk)
            {
                if (!InputLatitudeAndLongitude.IsValidated)
                {
                    /// 经度不在 [-180.0, 180] 范围内
                    if (!InputLatitudeAndLongitude.IsLongitudeInRange())
                    {
                        WindowManager.ErrorMessageWindow(Properties.BelbeRioRes.IDS_GEOLOCATION_LONGITUDE_OUT_OF_RANGE_LOCALNAME);
                        return;
                    }
                    /// 纬度不在 [-90.0, 90] 范围内
                    if (!InputLatitudeAndLongitude.IsLatitudeInRange())
                    {
                        WindowManager.ErrorMessageWindow(Properties.BelbeRioRes.IDS_GEOLOCATION_LATITUDE_OUT_OF_RANGE_LOCALNAME);
                        return;
                    }
                }
                if (!InputInsertPoint.IsValid())
                {
                    WindowManager.ErrorMessageWindow(Properties.BelbeRioRes.IDS_GEOLOCATION_INPUT_INSERT_POINT_LOCALNAME);
                    return;
                }
                if (!InputNorthAngle.IsValid())
                {
                    WindowManager.ErrorMessageWindow(Properties.BelbeRioRes.IDS_GEOLOCATION_INPUT_NORTH_ANGLE_LOCALNAME);
                    return;
                }
            }


            // Sent only to registered recipients of type View.GeoLocationWindow.
            Messenger.Default.Send<string, BelbeRio.View.GeoLocationWindow>("closeOk");
        }

        public RelayCommand HelpCommand { get; }

        private void help()
        {

            Application.InvokeHelp(null, null);

        }
    }

    /// <summary>
    /// Point input with X, Y and Z defaulting to 0; it starts in screen-pick mode with validation
    /// off.
    /// </summary>
    public class InsertPoint : ValidateModelBase
    {
        public InsertPoint()
        {
            // The field already holds true, so the setter below sees no change from Set and never
            // stops validation; this explicit call is what turns it off.
            StopValidate();
            SelectInTheScreen = true;
        }
        private bool _selectInTheScreen = true;
        public bool SelectInTheScreen
        {
            get { return _selectInTheScreen; }
            set
            {
                // Only a real change runs this body. Picking on screen stops validation and typed
                // input starts it; X, Y and Z are then re-raised so bound fields re-read them.
                if (Set(ref _selectInTheScreen, value))
                {
                    if (SelectInTheScreen)
                    {
                        StopValidate();
                    }
                    else
                    {
                        StartValidate();
                    }
                    raiseChange();
                }
            }
        }
        private double? _x = 0.0;

        /// <summary>
        /// Required fails only on null, so the default 0.0 passes.
        /// </summary>
        [Required]
        public Double? X
        {
            get { return _x; }
            set
            {
                Set(ref _x, value);
            }
        }
        private double? _y = 0.0;

        [Required]
        public double? Y
        {
            get { return _y; }

            set
            {
                Set(ref _y, value);
            }
        }
        private double? _z = 0.0;

        [Required]
        public double? Z
        {
            get { return _z; }
            set
            {
                Set(ref _z, value);
            }
        }
        /// <summary>
        /// 通知被继承属性的更新
        /// </summary>
        private void raiseChange()
        {
            RaisePropertyChanged(() => X);
            RaisePropertyChanged(() => Y);
            RaisePropertyChanged(() => Z);
        }

        /// <summary>
        /// Screen picking counts as valid whatever X, Y and Z hold.
        /// </summary>
        public bool IsValid()
        {
            return IsValidated || SelectInTheScreen;
        }
    }

    /// <summary>
    /// Geographic input whose Required and Range attributes match the inclusive bounds checked by
    /// IsLongitudeInRange and IsLatitudeInRange.
    /// </summary>
    public class LatitudeAndLongitude : ValidateModelBase
    {
        private double? _latitude;
        [Required(ErrorMessage = "请输入纬度")]
        [Range(-90.0, 90, ErrorMessage = "纬度超出范围")]
        public double? Latitude
        {
            get { return _latitude; }
            set
            {
                Set(ref _latitude, value);
                // Every assignment turns validation on, so even the nulls set by the parameterless
                // constructor leave it active.
                StartValidate();
            }
        }

        private double? _longitude;

        [Required(ErrorMessage = "请输入经度")]
        [Range(-180.0, 180, ErrorMessage = "经度超出范围")]
        public double? Longitude
        {
            get { return _longitude; }
            set
            {
                Set(ref _longitude, value);
                StartValidate();
            }
        }
        /// <summary>
        /// Arguments are latitude first, then longitude.
        /// </summary>
        public LatitudeAndLongitude(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public LatitudeAndLongitude()
        {
            Latitude = null;
            Longitude = null;
        }


        /// <summary>
        /// Null counts as out of range. Bounds are inclusive, so 180.0 passes and 180.5 fails.
        /// </summary>
        public bool IsLongitudeInRange()
        {
            if (!Longitude.HasValue)
            {
                return false;
            }
            double longitude = (double)Longitude;
            if (longitude < -180.0 || longitude > 180.0)
            {
                return false;
            }
            return true;
        }

        public bool IsLatitudeInRange()
        {
            if (!Latitude.HasValue)
            {
                return false;
            }
            double latitude = (double)Latitude;
            if (latitude < -90.0 || latitude > 90.0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clamps each value to its bound; for example, longitude 190 becomes 180 and latitude -95
        /// becomes -90. Comparisons with null are false, so absent values stay null. Each change
        /// goes through the setters and so turns validation on.
        /// </summary>
        public void ConverToInRange()
        {
            if (Longitude > 180.0)
            {
                Longitude = 180.0;
            }
            if (Longitude < -180.0)
            {
                Longitude = -180.0;
            }
            if (Latitude > 90.0)
            {
                Latitude = 90.0;
            }
            if (Latitude < -90.0)
            {
                Latitude = -90.0;
            }
        }



    }

    /// <summary>
    /// Angle input in degrees, defaulting to 90, with the same screen-pick mode as InsertPoint.
    /// </summary>
    public class NorthAngle : ValidateModelBase
    {
        public NorthAngle()
        {
            // As in InsertPoint, the setter below sees no change, so this call is what disables
            // validation.
            StopValidate();
            SelectInTheScreen = true;
        }

        private bool _selectInTheScreen = true;
        public bool SelectInTheScreen
        {
            get { return _selectInTheScreen; }
            set
            {
                if (Set(ref _selectInTheScreen, value))
                {
                    if (SelectInTheScreen)
                    {
                        StopValidate();
                    }
                    else
                    {
                        StartValidate();
                    }
                    raiseChange();
                }
            }
        }

        private double? _angle = 90;
        [Required]
        public double? Angle
        {
            get { return _angle; }
            set
            {
                Set(ref _angle, value);
            }
        }

        /// <summary>
        /// 通知被继承属性的更新
        /// </summary>
        private void raiseChange()
        {
            RaisePropertyChanged(() => Angle);
        }

        /// <summary>
        /// Screen picking counts as valid whatever Angle holds.
        /// </summary>
        public bool IsValid()
        {
            return SelectInTheScreen || IsValidated;
        }

    }
}

/*
 * Holds what a coordinate-system detail view binds to: identity, unit, the geographic CRS, datum,
 * prime meridian, ellipsoid figures and, for projected systems, the projection and its parameters.
 * InitCSDetail copies all of these from a GeoCoordinateSystem in one pass. The filter texts and
 * the current system name start from localized resource strings. Some setters go through Set,
 * which raises a notification only on change, and others raise one on every assignment.
 */
using EvnoTec.ZaldeLix.DatabaseServices;
using GalaSoft.MvvmLight;               // ViewModelBase
using GalaSoft.MvvmLight.Command;       // RelayCommand

using System.Collections.ObjectModel;
using ZwGeoManaged;

namespace BelbeRio.ViewModel.GeoLocationWindow
{
    public class SelectedCoordiante : ViewModelBase
    {
        /// <summary>
        /// Starts as the localized "not defined" text until a current system name is assigned.
        /// </summary>
        private string _currentCSName = Properties.BelbeRioRes.IDS_GEO_CURRENT_CS_NOT_DEFINED;
      
        /// <summary>
        /// TextType, TextCategory and TextUnit all start with the same localized "all" text.
        /// </summary>
        private string _textType = Properties.BelbeRioRes.IDS_GEO_TYPE_ALL;
        public string Id
        {
            get { return _id; }
            set
            {
                Set(ref _id, value);
            }
        }
        public string Name
        {
            get { return _name; }
            set
            {
                Set(ref _name, value);
            }
        }
        public string Code
        {
            get { return _code; }
            set
            {
                Set(ref _code, value);
            }
        }

        public string AuthName
        {
            get { return _authName; }
            set
            {
                Set(ref _authName, value);
            }
        }

        public double UnitScale
        {
            get { return _unitScale; }
            set
            {
                Set(ref _unitScale, value);
            }
        }
        public string Unit
        {
            get { return _unit; }
            set
            {
                Set(ref _unit, value);
            }
        }

        public bool IsProjection
        {
            get { return _isProjection; }
            set
            {
                Set(ref _isProjection, value);
            }
        }
        /// <summary>
        /// Raises a notification on every assignment, unlike the Set-based properties above.
        /// </summary>
        public string Projection
        {
            get { return _projection; }
            set
            {
                _projection = value;
                RaisePropertyChanged("Projection");
            }
        }

        public string TextType
        {
            get { return _textType; }
            set {
                _textType = value;
                RaisePropertyChanged("TextType");
            }
        }
        private string _textCategory = Properties.BelbeRioRes.IDS_GEO_TYPE_ALL;
        public string TextCategory
        {
            get { return _textCategory; }
            set
            {
                Set(ref _textCategory, value);
            }
        }

        private string _textUnit = Properties.BelbeRioRes.IDS_GEO_TYPE_ALL;
        public string TextUnit
        {
            get { return _textUnit; }
            set {
                _textUnit = value;
                RaisePropertyChanged("TextUnit");
            }
        }
        public string CurrentCSName
        {
            get { return _currentCSName; }
            set
            {
                _currentCSName = value;
                RaisePropertyChanged("CurrentCSName");
            }
        }

        private bool _showPopup;
        public bool ShowPopup
        {
            get { return _showPopup; }
            set
            {
                _showPopup = value;
                RaisePropertyChanged("ShowPopup");
            }
        }


        // General

        private string _geoCSName;
        public string GeoCSName
        {
            get { return _geoCSName; }
            set
            {
                _geoCSName = value;
                RaisePropertyChanged("GeoCSName");
            }
        }

        private string _primem;
        public string Primem
        {
            get { return _primem; }
            set
            {
                _primem = value;
                RaisePropertyChanged("Primem");
            }
        }
        private double _positiveLongitude;
        public double PositiveLongitude
        {
            get { return _positiveLongitude; }
            set {
                _positiveLongitude = value;
                RaisePropertyChanged("PositiveLongitude");
            }
        }


        private string _datum;
        public string Datum
        {
            get { return _datum; }
            set {
                _datum = value;
                RaisePropertyChanged("Datum");
            }
        }


        // Ellipsoid
        private string _spheroId;
        public string SpheroId 
        {
            get { return _spheroId; }
            set
            {
                _spheroId = value;
                RaisePropertyChanged("SpheroId");
            }
        }
        private string _unit;
        private double _unitScale;
        private string _id;
        private string _name;
        private string _code;
        private string _authName;
        private bool _isProjection;
        private string _projection;

        private double _longHalfAxis;
        public double LongHalfAxis 
        {
            get { return _longHalfAxis; }
            set {
                _longHalfAxis = value;
                RaisePropertyChanged("LongHalfAxis");
            }
        }

        private double _shortHalfAxis;
        public double ShortHalfAxis
        {
            get { return _shortHalfAxis; }
            set
            {
                _shortHalfAxis = value;
                RaisePropertyChanged("ShortHalfAxis");
            }
        }

        private double _oblateness;
        public double Oblateness
        {
            get { return _oblateness; }
            set
            {
                _oblateness = value;
                RaisePropertyChanged("Oblateness");
            }
        }


        /// <summary>
        /// Copies every field from csinfo. Datum and ellipsoid names come from their desc fields.
        /// The equatorial and polar radii become LongHalfAxis and ShortHalfAxis, and the flattening
        /// ratio becomes Oblateness.
        /// </summary>
        public void InitCSDetail(GeoCoordinateSystem csinfo)
        {
            Id = csinfo.Id;
            Name = csinfo.Name;
            Code = csinfo.Code;
            AuthName = csinfo.AuthName;
            Unit = csinfo.StringUnit;
            UnitScale = csinfo.UnitScale;

            GeoCSName = csinfo.GeoCSName;
            Datum = csinfo.Datum.desc;
            Primem = csinfo.Primem;
            SpheroId = csinfo.Ellipsoid.desc;
            LongHalfAxis = csinfo.Ellipsoid.equatorialRadius;
            ShortHalfAxis = csinfo.Ellipsoid.polarRadius;
            Oblateness = csinfo.Ellipsoid.flatteningRatio;
            // Projection data is refreshed only for projected systems.
            if (csinfo.Type == GeoCSType.Projection)
            {
                IsProjection = true;
                Projection = csinfo.ProjectionCode.ToString();
                // A new collection replaces the old one. ProjectionParas is an auto-property with
                // no notification, so the explicit notification on the next line is what makes
                // bindings pick up the new collection.
                ProjectionParas = new ObservableCollection<GeoProjectionParameter>(csinfo.GetProjectionParameters(true));
                RaisePropertyChanged("ProjectionParas");
            }
            else
            {
                // For a non-projected system only the flag is cleared; Projection and
                // ProjectionParas keep the values from the last projected system loaded.
                IsProjection = false;
            }
        }

        /// <summary>
        /// Starts as an empty collection, so bindings never see null before the first projected
        /// system is loaded.
        /// </summary>
        public ObservableCollection<GeoProjectionParameter> ProjectionParas { get; set; } = new ObservableCollection<GeoProjectionParameter>();

    }
}

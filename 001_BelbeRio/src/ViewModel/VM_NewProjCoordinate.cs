/*
 * Edits a projected coordinate system in a modal dialog built like the geographic one. The
 * constructor stores the target system, copies the optional geographic list, applies defaults and
 * binds a new window to itself. Every field starts from a fixed initial value. Choosing GeoCSName
 * copies the geographic parameters from the matching list entry, and choosing LinerUnit parses its
 * scale from LinerUnitList. OK copies the angular unit, its scale, the prime meridian, the
 * longitude, a new ellipsoid and a new datum into ProjectionCS, then closes, while Cancel closes
 * and leaves ProjectionCS untouched. Of the properties, only Name, GeoCSName, LinerUnit and
 * MeterPerUnit raise PropertyChanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using BelbeRio.Model;
using BelbeRio.Utility;
using BelbeRio.View.Windows;
using EvnoTec.ZaldeLix.DatabaseServices;

namespace BelbeRio.ViewModel
{
    class VM_NewProjCoordinate : BaseViewModel
    {
        
        /// <summary>
        /// The dialog edits geoCoordinateSystem (ProjectionCS) and offers listGeographaCS as the
        /// geographic systems to pick from (GeoCSList, left null when no list is given).
        /// </summary>
        public VM_NewProjCoordinate(GeoCoordinateSystem geoCoordinateSystem, List<GeoCoordinateSystem> listGeographaCS)
        {
            ProjectionCS = geoCoordinateSystem;
            if (listGeographaCS != null)
            {
                // The ObservableCollection copies the list's elements, so later changes to the
                // caller's list are not seen here. The GeoCoordinateSystem objects themselves are
                // shared.
                GeoCSList = new ObservableCollection<GeoCoordinateSystem>(listGeographaCS);
            }
            Name = "NewProjectedCoordinate";
            // A system of GeoCSList with this id fills the geographic fields; without a match only
            // the name changes and the field defaults below are kept.
            GeoCSName = "WGS_1984";
            // The view model owns its window and binds itself as the DataContext, as the
            // geographic dialog does.
            Window window = new NewProjectedCoordinateSystem();
            UI = window;
            window.DataContext = this;
        }
        /// <summary>
        /// Read by the LinerUnit setter. Like the other lists, assigning it raises no notification.
        /// </summary>
        ObservableCollection<CSAttributeModel> _LinerUnitList;
        public ObservableCollection<CSAttributeModel> LinerUnitList
        {
            get
            {
                return _LinerUnitList;
            }
            set
            {
                _LinerUnitList = value;
            }
        }
        ObservableCollection<ProjectionModel> _ProjectionList;
        public ObservableCollection<ProjectionModel> ProjectionList
        {
            get
            {
                return _ProjectionList;
            }
            set
            {
                _ProjectionList = value;
            }
        }
        ObservableCollection<GeoCoordinateSystem> _GeoCSList;
        public ObservableCollection<GeoCoordinateSystem> GeoCSList
        {
            get
            {
                return _GeoCSList;
            }
            set
            {
                _GeoCSList = value;
            }
        }
        ObservableCollection<ProjectionParaModel> _ProjectionParas;
        public ObservableCollection<ProjectionParaModel> ProjectionParas
        {
            get
            {
                return _ProjectionParas;
            }
            set
            {
                _ProjectionParas = value;
            }
        }
        public GeoCoordinateSystem ProjectionCS { get; set; }
        string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        /// <summary>
        /// This initial value lasts only until the constructor assigns WGS_1984, which then goes
        /// through the lookup.
        /// </summary>
        string _geoCSName = "GCS_WGS_1984";
        public string GeoCSName
        {
            get { return _geoCSName;}
            set 
            {
                _geoCSName = value;
                // The Id comparison ignores case, and a null GeoCSList is treated the same as
                // finding no match.
                var geoCs = GeoCSList == null ? null : GeoCSList.FirstOrDefault(item => string.Compare(value,item.Id,true)==0);
                if (geoCs != null)
                {
                    RadianPerUnit = geoCs.UnitScale;
                    Primem = geoCs.Primem;
                    PositiveLongitude = geoCs.PositiveLongitude;
                    // Takes desc as it is, without the D_ prefix check that the geographic dialog
                    // performs.
                    Datum=geoCs.Datum.desc;
                    SpheroId=geoCs.Ellipsoid.desc;
                    LongHalfAxis = geoCs.Ellipsoid.equatorialRadius;
                    ShortHalfAxis = geoCs.Ellipsoid.polarRadius;
                    Oblateness=geoCs.Ellipsoid.flatteningRatio;
                }
                // Raised after the copy, and only for GeoCSName; the copied fields raise no
                // notifications of their own.
                RaisePropertyChanged("GeoCSName");
            }
        }
        string _angelUnit="Degree";
        /// <summary>
        /// This setter does no lookup, so RadianPerUnit changes only through GeoCSName or direct
        /// assignment, never because the unit name changed.
        /// </summary>
        public string AngelUnit
        {
            get { return _angelUnit; }
            set
            {
                _angelUnit = value;
            }
        }
        /// <summary>
        /// These initializers are the values kept when the constructor's GeoCSName lookup finds no
        /// entry.
        /// </summary>
        double _radianPerUnit = 0.017453292519943295;
        public double RadianPerUnit
        {
            get { return _radianPerUnit; }
            set
            {
                _radianPerUnit = value;
            }
        }
        string _primem= "Greenwich";
        public string Primem
        {
            get
            {
                return _primem;
            }
            set
            {
                _primem = value;
            }
        }
        double _positiveLongitude;
        public double PositiveLongitude
        {
            get
            {
                return _positiveLongitude;
            }
            set
            {
                _positiveLongitude = value;
            }
        }
        string _datum= "D_WGS_1984";
        public string Datum
        {
            get
            {
                return _datum;
            }
            set
            {
                _datum = value;
            }
        }
        string _spheroId = "WGS 1984";
        public string SpheroId
        {
            get
            {
                return _spheroId;
            }
            set
            {
                _spheroId = value;
            }
        }
        double _longHalfAxis = 6378137.0;
        public double LongHalfAxis
        {
            get
            {
                return _longHalfAxis;
            }
            set
            {
                _longHalfAxis = value;
            }
        }
        /// <summary>
        /// The defaults satisfy ShortHalfAxis = LongHalfAxis*(1 - 1/Oblateness), the relation the
        /// geographic dialog's Datum setter uses. Here nothing recomputes one field from the
        /// others.
        /// </summary>
        double _shortHalfAxis = 6356752.3142451793;
        public double ShortHalfAxis
        {
            get
            {
                return _shortHalfAxis;
            }
            set
            {
                _shortHalfAxis = value;
            }
        }
        double _oblateness = 298.257223563;
        public double Oblateness
        {
            get
            {
                return _oblateness;
            }
            set
            {
                _oblateness = value;
            }
        }
        string _linerUnit = "Meter";
        public string LinerUnit
        {
            get { return _linerUnit; }
            set
            {
                _linerUnit = value;
                // The name is matched without regard to case. With no match, MeterPerUnit keeps
                // its value and only the name changes.
                CSAttributeModel obj = LinerUnitList.FirstOrDefault(item => string.Compare(value, item.name, true) == 0);
                if (obj != null)
                {
                    // Same parsing as the angular unit: UNIT["Meter",1.0] gives 1.0. A failed
                    // parse keeps the current MeterPerUnit.
                    string tmp = obj.wkt.Replace("UNIT[\"" + value + "\",", "").Replace("]", "");
                    double dTmp;
                    if (double.TryParse(tmp, NumberStyles.Float, CultureInfo.InvariantCulture, out dTmp))
                        MeterPerUnit = dTmp;
                }
                RaisePropertyChanged("LinerUnit");
            }
        }
        double _meterPerUnit=1.0;
        public double MeterPerUnit
        {
            get { return _meterPerUnit; }
            set
            {
                _meterPerUnit = value;
                RaisePropertyChanged("MeterPerUnit");
            }
        }
        string _projection="Mercator";
        public string Projection
        {
            get { return _projection; }
            set { }
        }
        /// <summary>
        /// Each read returns a new command. Both commands follow the same steps as the geographic
        /// dialog's OK and Cancel.
        /// </summary>
        public BaseCommand CommandOK
        {
            get
            {
                return new BaseCommand(CommandOK_Excuse);
            }
        }
        public BaseCommand CommandCancel
        {
            get
            {
                return new BaseCommand(CommandCancel_Excuse);
            }
        }
        /// <summary>
        /// Setting DialogResult to true closes the dialog, while this method goes on copying values
        /// into ProjectionCS.
        /// </summary>
        public void CommandOK_Excuse(object sender)
        {
            (UI as Window).DialogResult = true;
            var unit = CoordinateSystemUtility.g_Dic_CSUnit.FirstOrDefault(item => item.Key == AngelUnit);
            ProjectionCS.Unit = unit.Value;
            ProjectionCS.UnitScale = RadianPerUnit;
            ProjectionCS.Primem = Primem;
            ProjectionCS.PositiveLongitude = PositiveLongitude;
            // The ellipsoid and datum are new objects built from the current fields. LinerUnit,
            // MeterPerUnit, Projection and ProjectionParas are not written to ProjectionCS.
            GeoEllipsoid ellipsoid = new GeoEllipsoid(SpheroId, SpheroId, LongHalfAxis, ShortHalfAxis, Oblateness, 0.0);

            ProjectionCS.Ellipsoid = ellipsoid;
            ProjectionCS.Datum = new GeoDatum(_datum, _datum);
            Close();
        }
        /// <summary>
        /// ProjectionCS keeps its earlier values because every edit lived in this view model.
        /// </summary>
        public void CommandCancel_Excuse(object sender)
        {
            (UI as Window).DialogResult = false;
            Close();
        }
    }
}

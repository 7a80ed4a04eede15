/*
 * Edits a geographic coordinate system in a modal dialog and writes the result back into the same
 * GeoCoordinateSystem object. The constructor copies the system's values into bindable properties,
 * then creates the window and makes itself its DataContext, so the window's bindings read these
 * properties. Choosing an angular unit, prime meridian or datum by name searches the matching
 * attribute list without regard to case. It then parses numbers out of that entry's WKT text to
 * fill the dependent fields. Each of those setters stops after storing the name when its list is
 * null. OK copies the edited values into the system and closes, while Cancel closes without
 * touching it.
 */
using System.Linq;
using System.Globalization;
using BelbeRio.Model;
using BelbeRio.Utility;
using EvnoTec.ZaldeLix.DatabaseServices;
using System.Collections.ObjectModel;
using System.Windows;
using BelbeRio.View.Windows;
using EvnoTec.ZaldeLix.Geometry;

namespace BelbeRio.ViewModel
{
    class VM_NewGeoCoordinate : BaseViewModel
    {
        public VM_NewGeoCoordinate(GeoCoordinateSystem geoCoordinateSystem)
        {
            // Keeps the reference so OK can write into the caller's object. Until then, edits stay
            // in this view model only.
            GeoCs = geoCoordinateSystem;
            Name = geoCoordinateSystem.Id;
            AngelUnit = geoCoordinateSystem.StringUnit;
            Name = "NewGeographCoordinate";
            // Assigned after AngelUnit, so the scale stored in the system replaces any value the
            // unit setter looked up from AngelUnitList.
            RadianPerUnit = geoCoordinateSystem.UnitScale;
            Primem=geoCoordinateSystem.Primem;
            // Set after Primem. The Primem setter fills only Degree, Minute and Second and never
            // changes PositiveLongitude.
            PositiveLongitude = geoCoordinateSystem.PositiveLongitude;
            string strDatum = geoCoordinateSystem.Datum.desc;
            // Uses the list's spelling with a D_ prefix when one exists. If desc is WGS_1984 and
            // DatumList has an entry named D_WGS_1984, Datum becomes D_WGS_1984, so the Datum
            // setter finds that entry; otherwise the bare desc is used.
            if (DatumList != null && DatumList.FirstOrDefault(item => string.Compare("D_" + strDatum, item.name, true) == 0) != null)
            {
                strDatum = "D_" + strDatum;
            }
            Datum = strDatum;
            // Runs after the Datum assignment, so the ellipsoid's own name, axes and flattening
            // replace whatever the Datum setter parsed from a list entry.
            SpheroId = geoCoordinateSystem.Ellipsoid.desc;
            LongHalfAxis = geoCoordinateSystem.Ellipsoid.equatorialRadius;
            ShortHalfAxis = geoCoordinateSystem.Ellipsoid.polarRadius;
            Oblateness = geoCoordinateSystem.Ellipsoid.flatteningRatio;
            // UI keeps the window so the commands can set DialogResult on it and close it.
            Window window = new NewGeoCoorninateSystemWindow();
            UI = window;
            window.DataContext = this;
        }
        /// <summary>
        /// None of the three lists raises a notification on assignment. Each list is read only by
        /// its setter (AngelUnit, Primem or Datum) when a name is chosen.
        /// </summary>
        ObservableCollection<CSAttributeModel> _AngelUnitList;
        public ObservableCollection<CSAttributeModel> AngelUnitList
        {
            get
            {
                return _AngelUnitList;
            }
            set
            {
                _AngelUnitList = value;
            }
        }
        ObservableCollection<CSAttributeModel> _PrimemList;
        public ObservableCollection<CSAttributeModel> PrimemList
        {
            get
            {
                return _PrimemList;
            }
            set
            {
                _PrimemList = value;
            }
        }
        ObservableCollection<CSAttributeModel> _DatumList;
        public ObservableCollection<CSAttributeModel> DatumList
        {
            get
            {
                return _DatumList;
            }
            set
            {
                _DatumList = value;
            }
        }
        public GeoCoordinateSystem GeoCs { get; set; }
        string _name;
        public string Name
        {
            get { return _name;}
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        string _angelUnit;
        public string AngelUnit
        {
            get { return _angelUnit; }
            set
            {
                _angelUnit = value;
                RaisePropertyChanged("AngelUnit");
                if (AngelUnitList == null)
                {
                    return;
                }
                // Example: for an entry whose wkt is UNIT["Degree",0.5], removing the prefix and
                // every ] leaves 0.5, so RadianPerUnit becomes 0.5. The prefix is removed using
                // the case of value, so an entry spelled with other casing keeps its prefix.
                // TryParse then leaves dTmp at 0, and RadianPerUnit becomes 0.
                CSAttributeModel obj = AngelUnitList.FirstOrDefault(item => string.Compare(value, item.name, true) == 0);
                if(obj!=null)
                {
                    string tmp = obj.wkt.Replace("UNIT[\""+value+"\",", "").Replace("]", "");
                    double dTmp;
                    double.TryParse(tmp, NumberStyles.Float, CultureInfo.InvariantCulture, out dTmp);
                    RadianPerUnit = dTmp;
                }
            }
        }
        double _radianPerUnit;
        public double RadianPerUnit
        {
            get { return _radianPerUnit; }
            set
            {
                _radianPerUnit = value;
                RaisePropertyChanged("RadianPerUnit");
            }
        }
        string _primem;
        public string Primem
        {
            get
            {
                return _primem;
            }
            set
            {
                _primem = value;
                RaisePropertyChanged("Primem");
                if (PrimemList == null)
                {
                    return;
                }
                CSAttributeModel obj = PrimemList.FirstOrDefault(item => string.Compare(value, item.name, true) == 0);
                if (obj != null)
                {
                   // Example: PRIMEM["Greenwich",12.5] leaves 12.5, which gives Degree 12, Minute
                   // 0.5*60 = 30 and Second 0. The int casts truncate toward zero, so a negative
                   // value gives negative parts, and a failed parse gives 0 for all three.
                   string tmp= obj.wkt.Replace("PRIMEM[\"" + value + "\",", "").Replace("]", "");
                   double dTmp;
                   double.TryParse(tmp, NumberStyles.Float, CultureInfo.InvariantCulture, out dTmp);
                   Degree = (int)dTmp;
                   Minute=(int)((dTmp-Degree)*60);
                   Second=(int)(((dTmp-Degree)*60-Minute)*60);
                }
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
                RaisePropertyChanged("PositiveLongitude");
            }
        }
        string _datum;
        public string Datum
        {
            get
            {
                return _datum;
            }
            set
            {
                _datum = value;
                RaisePropertyChanged("Datum");
                if (DatumList == null)
                {
                    return;
                }
                CSAttributeModel obj = DatumList.FirstOrDefault(item => string.Compare(value, item.name, true) == 0);
                if (obj != null)
                {
                    // Example: DATUM["D_X",SPHEROID["X",1000,250]] loses its prefix and every ],
                    // leaving SPHEROID["X",1000,250. That splits into the spheroid name X, the
                    // semi-major axis 1000 and the Oblateness 250. With fewer than three parts,
                    // the spheroid fields keep their values.
                    string[] tmp = obj.wkt.Replace("DATUM[\""+value+"\",", "").Replace("]", "").Split(',');
                    if (tmp.Length < 3)
                        return;
                    SpheroId = tmp[0].Replace("SPHEROID[\"", "").Replace("\"", "");
                    double tmpD;
                    double.TryParse(tmp[1], NumberStyles.Float, CultureInfo.InvariantCulture, out tmpD);
                    LongHalfAxis = tmpD;
                    double.TryParse(tmp[2], NumberStyles.Float, CultureInfo.InvariantCulture, out tmpD);
                    Oblateness = tmpD;
                    // Oblateness is used as the inverse of the flattening: with 1000 and 250,
                    // ShortHalfAxis = 1000*(1-1/250) = 996. A value within 1e-6 of zero would mean
                    // dividing by almost nothing, so it is treated as a sphere with both axes
                    // equal.
                    if (Oblateness < 1e-6 && Oblateness > -1e-6)
                    {
                        ShortHalfAxis = LongHalfAxis;
                    }
                    else
                    {
                        ShortHalfAxis =LongHalfAxis*(1-1/Oblateness);
                    }
                }
            }
        }
        string _spheroId;
        public string SpheroId
        {
            get
            {
                return _spheroId;
            }
            set
            {
                _spheroId = value;
                RaisePropertyChanged("SpheroId");
            }
        }
        double _longHalfAxis;
        public double LongHalfAxis
        {
            get
            {
                return _longHalfAxis;
            }
            set
            {
                _longHalfAxis = value;
                RaisePropertyChanged("LongHalfAxis");
            }
        }
        double _shortHalfAxis;
        public double ShortHalfAxis
        {
            get
            {
                return _shortHalfAxis;
            }
            set
            {
                _shortHalfAxis = value;
                RaisePropertyChanged("ShortHalfAxis");
            }
        }
        double _oblateness;
        public double Oblateness
        {
            get
            {
                return _oblateness;
            }
            set
            {
                _oblateness = value;
                RaisePropertyChanged("Oblateness");
            }
        }
        /// <summary>
        /// Degree, Minute and Second only show the prime meridian offset that the Primem setter
        /// split up. OK does not read them.
        /// </summary>
        int _degree;
        public int Degree
        {
            get
            {
                return _degree;
            }
            set
            {
                _degree = value;
                RaisePropertyChanged("Degree");
            }
        }
        int _minute;
        public int Minute
        {
            get
            {
                return _minute;
            }
            set
            {
                _minute = value;
                RaisePropertyChanged("Minute");
            }
        }
        int _second;
        public int Second
        {
            get
            {
                return _second;
            }
            set
            {
                _second = value;
                RaisePropertyChanged("Second");
            }
        }
        public BaseCommand CommandOK
        {
            get
            {
                return new BaseCommand(CommandOK_Excuse);
            }
        }
        /// <summary>
        /// Setting DialogResult closes the dialog, but this method keeps running, so the values
        /// below are still copied into GeoCs.
        /// </summary>
        public void CommandOK_Excuse(object sender)
        {
            (UI as Window).DialogResult = true;
            // The unit is matched with == on the key, unlike the list lookups, which ignore case.
            // The matched Value goes into GeoCs.Unit.
            var unit = CoordinateSystemUtility.g_Dic_CSUnit.FirstOrDefault(item => item.Key == AngelUnit);
            GeoCs.Unit= unit.Value;
            GeoCs.UnitScale = RadianPerUnit;
            GeoCs.Primem = Primem;
            GeoCs.PositiveLongitude = PositiveLongitude;
            // Builds a new ellipsoid from the edited fields, using SpheroId as both of its names.
            // The axes and Oblateness are taken as they stand, not recomputed from each other.
            GeoEllipsoid ellipsoid=new GeoEllipsoid(SpheroId,SpheroId,LongHalfAxis,ShortHalfAxis,Oblateness,0.0);

            GeoCs.Ellipsoid = ellipsoid;
            // The datum is replaced by a new object that uses the chosen name for both of its
            // names.
            GeoCs.Datum = new GeoDatum(_datum,_datum);
            Close();
        }
        public BaseCommand CommandCancel
        {
            get
            {
                return new BaseCommand(CommandCancel_Excuse);
            }
        }
        /// <summary>
        /// GeoCs stays as it was, since every edit lived in this view model's fields.
        /// </summary>
        public void CommandCancel_Excuse(object sender)
        {
            (UI as Window).DialogResult = false;
            Close();
        }
    }
}

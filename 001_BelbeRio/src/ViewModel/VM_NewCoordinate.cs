/*
 * Drives the new-coordinate-system dialog: the constructor creates the window, binds it to this
 * view model and sets the title and default name for a geographic or projected system. Choosing a
 * geographic system, angle unit, prime meridian, datum or linear unit looks the name up
 * case-insensitively in the matching list and fills dependent numeric fields from that entry's
 * WKT. GetCurrentCSWKT formats the current values into GEOGCS WKT and, for a projected system,
 * wraps it in PROJCS with the parameter list. OK and Cancel set the window's DialogResult and
 * close it.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace BelbeRio.ViewModel
{
    public class VM_NewCoordinate : Utility.BaseViewModel
    {
        /// <summary>
        /// Lookup lists read by the setters below; they are not assigned in this class, and the
        /// AngelUnit, Primem and Datum setters return early while theirs are null.
        /// </summary>
        public ObservableCollection<Model.CSAttributeModel> LinerUnitList { get; set; }
        public ObservableCollection<Model.ProjectionModel> ProjectionList { get; set; }
        public ObservableCollection<Model.CSAttributeModel> GeoCSList { get; set; }
        public ObservableCollection<Model.CSAttributeModel> AngelUnitList { get; set; }
        public ObservableCollection<Model.CSAttributeModel> PrimemList { get; set; }
        public ObservableCollection<Model.CSAttributeModel> DatumList { get; set; }
        public ObservableCollection<Model.ProjectionParaModel> ProjectionParas { get; set; } = new ObservableCollection<Model.ProjectionParaModel>();
 
        /// <summary>
        /// Placeholders: 0 name, 1 datum, 2 spheroid, 3 semi-major axis, 4 inverse flattening, 5
        /// prime meridian, 6 its longitude, 7 angle unit, 8 radians per unit.
        /// </summary>
        public string GeoCSTemplate = "GEOGCS[\"{0}\",DATUM[\"{1}\",SPHEROID[\"{2}\",{3},{4}]],PRIMEM[\"{5}\",{6}],UNIT[\"{7}\",{8}]]";
        /// <summary>
        /// Slot 1 takes the whole GEOGCS string and slot 3 the parameter list, which ends in a
        /// comma so it joins UNIT directly; with no parameters it is empty.
        /// </summary>
        public string ProjCSTemplate = "PROJCS[\"{0}\",{1},PROJECTION[\"{2}\"],{3}UNIT[\"{4}\",{5}]]";
        public string ParamTemplate = "PARAMETER[\"{0}\",{1}]";

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        private bool _isProjection;
        public bool IsProjection
        {
            get { return _isProjection; }
            set
            {
                _isProjection = value;
                RaisePropertyChanged("IsProjection");
            }
        }

        private string _name;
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
        /// Defaults are assigned to the fields without going through setters, so no list lookups
        /// run at construction.
        /// </summary>
        private string _geoCSName = "GCS_WGS_1984";
        public string GeoCSName
        {
            get { return _geoCSName; }
            set
            {
                _geoCSName = value;
                // With no match only the name changes. On a match, RadianPerUnit,
                // PositiveLongitude and the spheroid values are assigned after AngelUnit, Primem
                // and Datum, so the values parsed from this entry override whatever those setters
                // derived from their own lists.
                var info = GeoCSList.FirstOrDefault(item => string.Compare(value, item.name, true) == 0);
                if (info != null)
                {
                    Model.GeoCSModel geoInfo = new Model.GeoCSModel(info.wkt);

                    AngelUnit = geoInfo.AngelUnit;
                    RadianPerUnit = geoInfo.RadianPerUnit;
                    Primem = geoInfo.Primem;
                    PositiveLongitude = geoInfo.PositiveLongitude;
                    Datum = geoInfo.Datum;
                    SpheroId = geoInfo.SpheroId;
                    LongHalfAxis = geoInfo.LongHalfAxis;
                    ShortHalfAxis = geoInfo.ShortHalfAxis;
                    Oblateness = geoInfo.Oblateness;
                    LinerUnit = geoInfo.LinerUnit;
                }
                RaisePropertyChanged("GeoCSName");
            }
        }

        private string _angelUnit = "Degree";
        public string AngelUnit
        {
            get { return _angelUnit; }
            set
            {
                _angelUnit = value;
                RaisePropertyChanged("AngelUnit");
                if (AngelUnitList == null) return;
                var info = AngelUnitList.FirstOrDefault(item => string.Compare(value, item.name, true) == 0);
                if (info != null)
                {
                    double dblTmp;
                    // Strips the UNIT["name", prefix and every closing bracket, e.g.
                    // UNIT["Degree",0.0174532925199433] leaves 0.0174532925199433; if parsing
                    // fails TryParse yields 0 and RadianPerUnit becomes 0.
                    double.TryParse(info.wkt.Replace("UNIT[\"" + value + "\",", "").Replace("]", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out dblTmp);
                    RadianPerUnit = dblTmp;
                }
            }
        }
        double _radianPerUnit = 0.0174532925199433;
        public double RadianPerUnit
        {
            get { return _radianPerUnit; }
            set
            {
                _radianPerUnit = value;
                RaisePropertyChanged("RadianPerUnit");
            }
        }

        private string _primem = "Greenwich";
        public string Primem
        {
            get { return _primem; }
            set
            {
                _primem = value;
                RaisePropertyChanged("Primem");
                if (PrimemList == null) return;
                var info = PrimemList.FirstOrDefault(item => string.Compare(value, item.name, true) == 0);
                if (info != null)
                {
                    double dblTmp;
                    // Same pattern as the angle unit: PRIMEM["Greenwich",0] leaves 0 as
                    // PositiveLongitude, and a failed parse also gives 0.
                    double.TryParse(info.wkt.Replace("PRIMEM[\"" + value + "\",", "").Replace("]", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out dblTmp);
                    PositiveLongitude = dblTmp;
                }
            }
        }

        double _positiveLongitude;
        public double PositiveLongitude
        {
            get { return _positiveLongitude; }
            set
            {
                _positiveLongitude = value;
                RaisePropertyChanged("PositiveLongitude");
            }
        }

        private string _datum = "D_WGS_1984";
        public string Datum
        {
            get { return _datum; }
            set
            {
                _datum = value;
                RaisePropertyChanged("Datum");
                if (DatumList == null) return;
                var DatumInfo = DatumList.FirstOrDefault(item => string.Compare(value, item.name, true) == 0);
                if (DatumInfo != null)
                {
                    // With the prefix and brackets removed,
                    // DATUM["D_WGS_1984",SPHEROID["WGS_1984",6378137.0,298.257223563]] splits into
                    // the spheroid name part, 6378137.0 and 298.257223563; fewer than three parts
                    // leaves the spheroid fields unchanged.
                    var tempArray = DatumInfo.wkt.Replace("DATUM[\"" + value + "\",", "").Replace("]", "").Split(',');
                    if (tempArray.Length < 3) return;
                    SpheroId = tempArray[0].Replace("SPHEROID[\"", "").Replace("\"", "");
                    double tempDouble;
                    double.TryParse(tempArray[1], NumberStyles.Float, CultureInfo.InvariantCulture, out tempDouble);
                    LongHalfAxis = tempDouble;
                    double.TryParse(tempArray[2], NumberStyles.Float, CultureInfo.InvariantCulture, out tempDouble);
                    Oblateness = tempDouble;
                    // Oblateness holds inverse flattening; near zero means a sphere, otherwise b =
                    // a(1 - 1/f), e.g. 6378137 × (1 - 1/298.257223563) ≈ 6356752.31.
                    if (Oblateness < 0.000001 && Oblateness > -0.000001)
                        ShortHalfAxis = LongHalfAxis;
                    else
                        ShortHalfAxis = LongHalfAxis * (1 - 1 / Oblateness);
                }
            }
        }

        private string _spheroId = "WGS 1984";
        public string SpheroId
        {
            get { return _spheroId; }
            set
            {
                _spheroId = value;
                RaisePropertyChanged("SpheroId");
            }
        }

        private double _longHalfAxis = 6378137.0;
        public double LongHalfAxis
        {
            get { return _longHalfAxis; }
            set
            {
                _longHalfAxis = value;
                RaisePropertyChanged("LongHalfAxis");
            }
        }

        private double _shortHalfAxis = 6356752.0;
        public double ShortHalfAxis
        {
            get { return _shortHalfAxis; }
            set
            {
                _shortHalfAxis = value;
                RaisePropertyChanged("ShortHalfAxis");
            }
        }

        private double _oblateness = 298.257223563;
        public double Oblateness
        {
            get { return _oblateness; }
            set
            {
                _oblateness = value;
                RaisePropertyChanged("Oblateness");
            }
        }

        private string _linerUnit = "Meter";
        public string LinerUnit
        {
            get { return _linerUnit; }
            set
            {
                _linerUnit = value;
                // Unlike the angle and meridian setters, MeterPerUnit changes only when parsing
                // succeeds, so a malformed entry keeps the previous factor.
                var info = LinerUnitList.FirstOrDefault(item => string.Compare(value,item.name,true)==0);
                if (info != null)
                {
                    double dblTmp;
                    if (double.TryParse(info.wkt.Replace("UNIT[\"" + value + "\",", "").Replace("]", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out dblTmp))
                        MeterPerUnit = dblTmp;
                }
                RaisePropertyChanged("LinerUnit");
            }
        }

        double _meterPerUnit = 1;
        public double MeterPerUnit
        {
            get { return _meterPerUnit; }
            set
            {
                _meterPerUnit = value;
                RaisePropertyChanged("MeterPerUnit");
            }
        }

        private string _projection = "Mercator";
        public string Projection
        {
            get { return _projection; }
            set
            {
               
            }
        }

        public Utility.BaseCommand CommandOK
        {
            get
            {
                return new Utility.BaseCommand(CommandOK_Excuse);
            }
        }

        /// <summary>
        /// Setting DialogResult on a WPF window is only allowed when it was opened with ShowDialog.
        /// </summary>
        public void CommandOK_Excuse(object sender)
        {
            (this.UI as Window).DialogResult = true;
            Close();
        }

        public Utility.BaseCommand CommandCancel
        {
            get
            {
                return new Utility.BaseCommand(CommandCancel_Excuse);
            }
        }

        public void CommandCancel_Excuse(object sender)
        {
            (this.UI as Window).DialogResult = false;
            Close();
        }

        public VM_NewCoordinate(bool isProjection)
        {
            // The view model holds its window in UI, which the OK and Cancel commands cast back to
            // Window.
            var newCsWin = new View.NewCoordinateSystemWindow();
            UI = newCsWin;

            IsProjection = isProjection;
            newCsWin.DataContext = this;

            InitCSInfomation();
        }

        /// <summary>
        /// Title and default name depend on IsProjection, so the constructor sets IsProjection
        /// first.
        /// </summary>
        public void InitCSInfomation()
        {
            if(this.IsProjection)
            {
                Title = "新建投影坐标系";
                Name = "New Projection Coodinate System";
            }
            else
            {
                Title = "新建地理坐标系";
                Name = "New Geogrphic Coodinate System";
            }
            Projection = "Mercator";
        }

        public string GetCurrentCSWKT()
        {
            // Numbers are formatted with the invariant culture, so the WKT always uses a decimal
            // point.
            string outCS = string.Format(CultureInfo.InvariantCulture, GeoCSTemplate, Name, Datum, SpheroId,LongHalfAxis, Oblateness,
                Primem, PositiveLongitude, AngelUnit, RadianPerUnit);
            // Geographic systems end here; with defaults and Name N the result is
            // GEOGCS["N",DATUM["D_WGS_1984",SPHEROID["WGS
            // 1984",6378137,298.257223563]],PRIMEM["Greenwich",0],UNIT["Degree",0.0174532925199433]].
            if (!this.IsProjection)
                return outCS;

            //处理参数列表
            string paramList = "";
            foreach(var param in ProjectionParas)
            {
                // Each entry gets a trailing comma, e.g. PARAMETER["a",1],PARAMETER["b",2], which
                // the template places right before UNIT.
                paramList += string.Format(CultureInfo.InvariantCulture, ParamTemplate, param.ParaName, param.ParaValue) + ",";
            }
            // The whole GEOGCS string is embedded, giving
            // PROJCS["name",GEOGCS[...],PROJECTION["..."],parameters followed by UNIT["Meter",1]]
            // with the default linear unit.
            string outProj = string.Format(CultureInfo.InvariantCulture, ProjCSTemplate, Name, outCS, Projection
                , paramList, LinerUnit, MeterPerUnit);
            return outProj;
        }
    }
}

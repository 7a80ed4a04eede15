/*
 * Describes a geographic coordinate system by name, datum, spheroid axes, flattening, prime
 * meridian and units. The parameterless constructor fills in WGS 1984 values. The string
 * constructor picks names and numbers out of WKT text with independent regular expressions, so a
 * section that does not match simply leaves its properties unset.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using EvnoTec.ZaldeLix.DatabaseServices;

namespace BelbeRio.Model
{
    public class GeoCSModel
    {
        /// <summary>
        /// RadianPerUnit is π/180 for degrees. ShortHalfAxis is given directly as a rounded value
        /// rather than derived from Oblateness.
        /// </summary>
        public GeoCSModel()
        {
            Name = "GCS WGS 1984";
            GeoCSName = "GCS WGS 1984";
            AngelUnit = "Degree";
            RadianPerUnit = 0.0174532925199433;
            Primem = "GreenWich";
            PositiveLongitude = 0.0;
            Datum = "WGS 1984";
            SpheroId = "WGS 1984";
            LongHalfAxis = 6378137.0;
            ShortHalfAxis = 6356752.0;
            Oblateness = 298.257223563;
            LinerUnit = "Meter";
        }

        /// <summary>
        /// Sets only what its patterns match: AngelUnit, RadianPerUnit and LinerUnit are never read
        /// from the text, and unmatched properties stay null or 0. Names must consist of word
        /// characters only, so a quoted name containing spaces or hyphens is not picked up.
        /// </summary>
        public GeoCSModel(string wkt)
        {
            //GEOGCS["GCS_China_Geodetic_Coordinate_System_2000",DATUM["D_China_2000",SPHEROID["CGCS2000",6378137.0,298.257222101]],PRIMEM["Greenwich",0.0],UNIT["Degree",0.0174532925199432955]]
            {
                var regexString = @"GEOGCS\[""\w+"",";
                Match match = Regex.Match(wkt, regexString);
                if (match.Success)
                {
                    // For the sample above, the match is
                    // GEOGCS["GCS_China_Geodetic_Coordinate_System_2000", and removing the prefix,
                    // the quotes and the trailing comma leaves the bare name for both Name and
                    // GeoCSName.
                    GeoCSName = Name = match.Value.Replace("GEOGCS[", "").Replace("\"", "").Trim(',');
                }
            }
            {
                var regexString = @"DATUM\[""\w+"",";
                Match match = Regex.Match(wkt, regexString);
                if (match.Success)
                {
                    Datum = match.Value.Replace("DATUM[", "").Replace("\"", "").Trim(',');
                }
            }
            {
                // The bracket is a character class of commas, digits, plus signs and dots, so it
                // takes the number list up to the closing bracket; the sample yields CGCS2000,
                // 6378137.0 and 298.257222101.
                var regexString = @"SPHEROID\[""\w+""[,\d+\.\d+]+";
                Match match = Regex.Match(wkt, regexString);
                if (match.Success)
                {
                    string[] array = match.Value.Replace("SPHEROID[", "").Replace("\"", "").Trim(',').Split(',');
                    if (array.Length == 3)
                    {
                        SpheroId = array[0];
                        LongHalfAxis = Double.Parse(array[1], CultureInfo.InvariantCulture);
                        Oblateness = Double.Parse(array[2], CultureInfo.InvariantCulture);
                        // With the sample, 6378137.0 × (1 − 1/298.257222101) ≈ 6356752.31.
                        // Double.Parse throws on a malformed number such as 1.2.3, which the
                        // pattern would still accept.
                        ShortHalfAxis = LongHalfAxis * (1 - 1 / Oblateness); ;
                    }
                }
            }
            {
                var regexString = @"PRIMEM\[""\w+""[,\d+\.\d+]+";
                Match match = Regex.Match(wkt, regexString);
                if (match.Success)
                {
                    string[] array = match.Value.Replace("PRIMEM[", "").Replace("\"", "").Trim(',').Split(',');
                    // The sample gives Greenwich and 0.0; any other element count leaves Primem
                    // and PositiveLongitude unset.
                    if (array.Length == 2)
                    {
                        Primem = array[0];
                        PositiveLongitude = Double.Parse(array[1], CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        public string Name { get; set; }
        public string GeoCSName { get; set; }
        public string AngelUnit { get; set; }
        public double RadianPerUnit { get; set; }
        public string Primem { get; set; }
        public double PositiveLongitude { get; set; }
        public string Datum { get; set; }
        public string SpheroId { get; set; }
        public double LongHalfAxis { get; set; }
        public double ShortHalfAxis { get; set; }
        public double Oblateness { get; set; }
        public string LinerUnit { get; set; }

    }
    public class CSDataGridModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public GeoCSType Type { get; set; }
        public string Category { get; set; }
        public string AuthName { get; set; }
        public string Code { get; set; }
        public string Unit { get; set; }
        public string Datum { get; set; }
    }
    public class CustomCSModel
    {
        public string Name { get; set; }
        public string Content { get; set; }
    }
}

/*
 * Holds a static lookup from unit names as text to the GeoCSUnit enumeration, so a unit given as a
 * string can be turned into its enum value. The class has no instance state, and all of its data
 * sits in the shared static dictionary.
 */
using System.Collections.Generic;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;

namespace BelbeRio.Utility
{
    class CoordinateSystemUtility
    {
        /// <summary>
        /// Kept only so the class can be instantiated, and it sets nothing.
        /// </summary>
        public CoordinateSystemUtility() { }
        /// <summary>
        /// Keys use the default ordinal, case-sensitive comparer, so "meter" does not match
        /// "Meter". An unknown key read through the indexer throws KeyNotFoundException, while
        /// TryGetValue returns false. "Meter" and "metre per second" both give GeoCSUnit.Meter. The
        /// initializer calls Add for each pair, so a repeated key throws during static
        /// initialization and makes the whole type unusable. The field is public and writable, so
        /// changing it changes the lookups for every caller in the process.
        /// </summary>
        public static Dictionary<string, GeoCSUnit> g_Dic_CSUnit = new Dictionary<string, GeoCSUnit>
        {
            {"Unknown", GeoCSUnit.Unknown},
            {"Meter", GeoCSUnit.Meter},
            {"metre per second", GeoCSUnit.Meter},
            {"Foot", GeoCSUnit.Foot},
            {"Inch", GeoCSUnit.Inch},
            {"IFoot", GeoCSUnit.IFoot},
            {"ClarkeFoot", GeoCSUnit.ClarkeFoot},
            {"IInch", GeoCSUnit.IInch},
            {"Centimeter", GeoCSUnit.Centimeter},
            {"Kilometer", GeoCSUnit.Kilometer},
            {"Yard", GeoCSUnit.Yard},
            {"SearsYard", GeoCSUnit.SearsYard},
            {"Mile", GeoCSUnit.Mile},
            {"IYard", GeoCSUnit.IYard},
            {"IMile", GeoCSUnit.IMile},
            {"Knot", GeoCSUnit.Knot},
            {"NautM", GeoCSUnit.NautM},
            {"Lat66", GeoCSUnit.Lat66},
            {"Lat83", GeoCSUnit.Lat83},
            {"Decimeter", GeoCSUnit.Decimeter},
            {"Millimeter", GeoCSUnit.Millimeter},
            {"Dekameter", GeoCSUnit.Dekameter},
            {"Hectometer", GeoCSUnit.Hectometer},
            {"GermanMeter", GeoCSUnit.GermanMeter},
            {"CaGrid", GeoCSUnit.CaGrid},
            {"ClarkeChain", GeoCSUnit.ClarkeChain},
            {"GunterChain", GeoCSUnit.GunterChain},
            {"BenoitChain", GeoCSUnit.BenoitChain},
            {"SearsChain", GeoCSUnit.SearsChain},
            {"ClarkeLink", GeoCSUnit.ClarkeLink},
            {"GunterLink", GeoCSUnit.GunterLink},
            {"BenoitLink", GeoCSUnit.BenoitLink},
            {"SearsLink", GeoCSUnit.SearsLink},
            {"Rod", GeoCSUnit.Rod},
            {"Perch", GeoCSUnit.Perch},
            {"Pole", GeoCSUnit.Pole},
            {"Furlong", GeoCSUnit.Furlong},
            {"Rood", GeoCSUnit.Rood},
            {"CapeFoot", GeoCSUnit.CapeFoot},
            {"Brealey", GeoCSUnit.Brealey},
            {"SearsFoot", GeoCSUnit.SearsFoot},
            {"GoldCoastFoot", GeoCSUnit.GoldCoastFoot},
            {"MicroInch", GeoCSUnit.MicroInch},
            {"IndianYard", GeoCSUnit.IndianYard},
            {"IndianFoot", GeoCSUnit.IndianFoot},
            {"IndianFt37", GeoCSUnit.IndianFt37},
            {"IndianFt62", GeoCSUnit.IndianFt62},
            {"IndianFt75", GeoCSUnit.IndianFt75},
            {"IndianYd37", GeoCSUnit.IndianYd37},
            {"Decameter", GeoCSUnit.Decameter},
            {"InternationalChain", GeoCSUnit.InternationalChain},
            {"InternationalLink", GeoCSUnit.InternationalLink},
            {"Degree", GeoCSUnit.Degree},
            {"Grad", GeoCSUnit.Grad},
            {"Grade", GeoCSUnit.Grade},
            {"MapInfo", GeoCSUnit.MapInfo},
            {"Mil", GeoCSUnit.Mil},
            {"Minute", GeoCSUnit.Minute},
            {"Radian", GeoCSUnit.Radian},
            {"Second", GeoCSUnit.Second},
            {"Decisec", GeoCSUnit.Decisec},
            {"Centisec", GeoCSUnit.Centisec},
            {"Millisec", GeoCSUnit.Millisec},
        };
    }
}

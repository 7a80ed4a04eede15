/*
 * Pairs each length unit's UnitsValue code with a localized display name and Value, the number of
 * meters in one unit. Two static tables hold the same twenty-one units with the same factors.
 * g_dicUnits is keyed by code for lookup, and g_ListUnits is an ordered list. Both are built once
 * at type initialization and are public mutable fields, so every caller sees any change.
 */
using System;
using System.Collections.Generic;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Windows;
using System.Windows;
using EvnoTec.ZaldeLix.Runtime;

namespace BelbeRio.Model
{
    public class UnitsModel
    {
        // 转化为 m 的系数
        private const Double USSurveyFeetToMeter = 0.3048006096012192;
        /// <summary>
        /// Millimeters per inch. Dividing by 1000 gives the inch factor of 0.0254 m.
        /// </summary>
        private const Double kMmPerInch = 25.4;

        public String Name { get; set; }
        /// <summary>
        /// Meters per one unit. A length in this unit times Value gives meters, and meters divided
        /// by Value gives this unit. Example: 3 yards × 0.9144 = 2.7432 m, and 1 m / 0.3048 ≈
        /// 3.2808 ft.
        /// </summary>
        public Double Value { get; set; }
        /// <summary>
        /// Only the three-argument constructor sets this. Entries built with two arguments keep the
        /// enum's default value.
        /// </summary>
        public EvnoTec.ZaldeLix.DatabaseServices.UnitsValue UnitCode { get; set; }

        /// <summary>
        /// Leaves UnitCode unset. The dictionary uses this form because its key already carries the
        /// code.
        /// </summary>
        public UnitsModel(String name, Double val)
        {
            Name = name;
            Value = val;
        }
        /// <summary>
        /// The full form, used by g_ListUnits so that each entry knows its own code.
        /// </summary>
        public UnitsModel(UnitsValue unitcode, String name, Double val)
        {
            UnitCode = unitcode;
            Name = name;
            Value = val;
        }

        /// <summary>
        /// The collection initializer calls Add, so a repeated key would throw during type
        /// initialization. Undefined uses 1.0, so it converts as if it were meters. The entries
        /// carry no UnitCode, so read the code from the key. The factors are typed separately from
        /// g_ListUnits and must be kept equal by hand.
        /// </summary>
        public static Dictionary<UnitsValue, UnitsModel> g_dicUnits = new Dictionary<UnitsValue, UnitsModel>
        {
            { UnitsValue.Undefined, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_UNDEFINED, 1.0) },  //单位为未定义
            { UnitsValue.Inches, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_INCHES, kMmPerInch / 1000.0) }, //以英寸为单位
            { UnitsValue.Feet, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_FEET, 0.3048) }, //以英尺为单位
            { UnitsValue.Miles, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_MILES, 1609.344) }, //以英里为单位
            { UnitsValue.Millimeters, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_MILLIMETERS, 1.0/1000)},  //以毫米为单位
            { UnitsValue.Centimeters, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_CENTIMETERS, 1.0/100) },  //以厘米为单位
            { UnitsValue.Meters, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_METERS, 1.0) },    //以米为单位
            { UnitsValue.Kilometers, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_KILOMETERS, 1000) },   //以千米为单位
            { UnitsValue.Microinches, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_MICROINCHES, 2.54e-08) },   //以微英寸为单位
            { UnitsValue.Mils, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_MILS, 2.5399999999999997e-05)}, //以密耳为单位
            { UnitsValue.Yards, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_YARDS, 0.9144)},   //以码为单位
            { UnitsValue.Angstroms, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_ANGSTROMS, 1.0/10000000000.0)},  //以埃为单位
            { UnitsValue.Nanometers, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_NANOMETERS, 1.0/1000000000.0)}, //以纳米为单位
            { UnitsValue.Microns, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_MICRONS, 1/1000000.0)},  //以微米为单位
            { UnitsValue.Decimeters, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_DECIMETERS, 1.0/10)}, //以分米为单位
            { UnitsValue.Dekameters, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_DEKAMETERS, 10)},   //以十米为单位
            { UnitsValue.Hectometers, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_HECTOMETERS, 100)}, //以百米为单位
            { UnitsValue.Gigameters, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_GIGAMETERS, 1000000000)}, //以吉米为单位
            { UnitsValue.Astronomical, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_ASTRONOMICAL, 149598000*1000.0)}, //以天文单位为单位
            { UnitsValue.LightYears, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_LIGHTYEARS, 9.4605284 * 1000000000000000.0)}, //以光年为单位
            { UnitsValue.Parsecs, new UnitsModel(Properties.BelbeRioRes.IDS_GEO_UNIT_PARSECS, 3.08568025 * 10000000000000000.0)}  //以秒差距为单位
        };

        /// <summary>
        /// Meters is at index 0, followed by the dictionary's units in the dictionary's order with
        /// the same factors, and here each entry carries its code. Examples: Astronomical is
        /// 149598000 × 1000.0 = 1.49598e11 m, and Mils is 2.54e-05 m, one thousandth of the inch
        /// factor.
        /// </summary>
        public static List<UnitsModel> g_ListUnits = new List<UnitsModel>()
        {
            new UnitsModel(UnitsValue.Meters, Properties.BelbeRioRes.IDS_GEO_UNIT_METERS, 1.0), // 米：基本长度单位，1m = 1 m
            new UnitsModel(UnitsValue.Undefined, Properties.BelbeRioRes.IDS_GEO_UNIT_UNDEFINED, 1.0), // 未定义
            new UnitsModel(UnitsValue.Inches, Properties.BelbeRioRes.IDS_GEO_UNIT_INCHES, kMmPerInch / 1000.0), // 英寸：英制长度单位，1 in = 127/5000 m = 0.0254 m
            new UnitsModel(UnitsValue.Feet, Properties.BelbeRioRes.IDS_GEO_UNIT_FEET, 0.3048), // 英尺：英制长度单位，1 ft = 12.000 in = 381/1250 m = 0.3048 m
            new UnitsModel(UnitsValue.Miles, Properties.BelbeRioRes.IDS_GEO_UNIT_MILES, 1609.344), // 英里：英制长度单位，1 mile = 5280.000 ft = 1609.344 m
            new UnitsModel(UnitsValue.Millimeters, Properties.BelbeRioRes.IDS_GEO_UNIT_MILLIMETERS, 1.0/1000), // 毫米：公制长度单位，1 mm = 0.001 m
            new UnitsModel(UnitsValue.Centimeters, Properties.BelbeRioRes.IDS_GEO_UNIT_CENTIMETERS, 1.0/100), // 厘米：公制长度单位，1 cm = 0.01 m
            new UnitsModel(UnitsValue.Kilometers, Properties.BelbeRioRes.IDS_GEO_UNIT_KILOMETERS, 1000), // 千米：公制长度单位，1 km = 1000 m
            new UnitsModel(UnitsValue.Microinches, Properties.BelbeRioRes.IDS_GEO_UNIT_MICROINCHES, 2.54e-08), // 微英寸：英制长度单位，1 Microin = 127/5000000000 m = 0.0000000254 m
            new UnitsModel(UnitsValue.Mils, Properties.BelbeRioRes.IDS_GEO_UNIT_MILS, 2.5399999999999997e-05), // 密耳：英制长度单位，1 mil = 127/5000000 m = 0.0000254 m
            new UnitsModel(UnitsValue.Yards, Properties.BelbeRioRes.IDS_GEO_UNIT_YARDS, 0.9144), // 码：英制长度单位，1 yard = 3.000 ft = 0.9144 m
            new UnitsModel(UnitsValue.Angstroms, Properties.BelbeRioRes.IDS_GEO_UNIT_ANGSTROMS, 1.0/10000000000.0), // 埃：长度单位，1 angstrom = 0.0000000001 m
            new UnitsModel(UnitsValue.Nanometers, Properties.BelbeRioRes.IDS_GEO_UNIT_NANOMETERS, 1.0/1000000000.0), // 纳米：长度单位，1 nm = 0.000000001 m
            new UnitsModel(UnitsValue.Microns, Properties.BelbeRioRes.IDS_GEO_UNIT_MICRONS, 1/1000000.0), // 微米：长度单位，1 μm = 0.000001 m
            new UnitsModel(UnitsValue.Decimeters, Properties.BelbeRioRes.IDS_GEO_UNIT_DECIMETERS, 1.0/10), // 分米：长度单位，1 dm = 0.1 m
            new UnitsModel(UnitsValue.Dekameters, Properties.BelbeRioRes.IDS_GEO_UNIT_DEKAMETERS, 10), // 十米：长度单位，1 dam = 10 m
            new UnitsModel(UnitsValue.Hectometers, Properties.BelbeRioRes.IDS_GEO_UNIT_HECTOMETERS, 100), // 百米：长度单位，1 hm = 100 m
            new UnitsModel(UnitsValue.Gigameters, Properties.BelbeRioRes.IDS_GEO_UNIT_GIGAMETERS, 1000000000), // 吉米：长度单位，1 Gm = 1000000000 m
            new UnitsModel(UnitsValue.Astronomical, Properties.BelbeRioRes.IDS_GEO_UNIT_ASTRONOMICAL, 149598000*1000.0), // 天文单位：长度单位，1 AU = 149598000000 m
            new UnitsModel(UnitsValue.LightYears, Properties.BelbeRioRes.IDS_GEO_UNIT_LIGHTYEARS, 9.4605284 * 1000000000000000.0), // 光年：长度单位，1 ly = 9460528400000000 m
            new UnitsModel(UnitsValue.Parsecs, Properties.BelbeRioRes.IDS_GEO_UNIT_PARSECS, 3.08568025 * 10000000000000000.0) // 秒差距：长度单位，1 pc =30856802500000000 m
        };
    }
}

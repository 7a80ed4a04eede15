// Stand-in for the CAD host's plug-in runtime (EvnoTec.ZaldeLix.Runtime): the load interface and attributes, and angle
// conversions in the drawing's units (written first for the UI library, 002).
using System;
using System.Globalization;

namespace EvnoTec.ZaldeLix.Runtime
{
    /// <summary>What the host calls when it loads and unloads a plug-in assembly.</summary>
    public partial interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed partial class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed partial class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    public enum AngularUnitFormat
    {
        Current = -1,
        Degrees = 0,
        DegreesMinutesSeconds = 1,
        Grads = 2,
        Radians = 3,
        Surveyors = 4
    }

    /// <summary>Angles (in radians) to and from text in the drawing's angular units (AUNITS).</summary>
    public static partial class Converter
    {
        public static double StringToAngle(string text) => StringToAngle(text, AngularUnitFormat.Current);

        public static double StringToAngle(string text, AngularUnitFormat format)
        {
            format = Resolve(format);
            text = text.Trim();
            switch (format)
            {
                case AngularUnitFormat.Radians:
                    return double.Parse(text.TrimEnd('r'), CultureInfo.InvariantCulture);
                case AngularUnitFormat.Grads:
                    return double.Parse(text.TrimEnd('g'), CultureInfo.InvariantCulture) * Math.PI / 200;
                case AngularUnitFormat.DegreesMinutesSeconds:
                    var parts = text.Split(new[] { 'd', '\'', '"' }, StringSplitOptions.RemoveEmptyEntries);
                    double degrees = 0, scale = 1;
                    foreach (var part in parts)
                    {
                        degrees += double.Parse(part, CultureInfo.InvariantCulture) / scale;
                        scale *= 60;
                    }
                    return degrees * Math.PI / 180;
                default:
                    return double.Parse(text.TrimEnd('d', '°'), CultureInfo.InvariantCulture) * Math.PI / 180;
            }
        }

        public static string AngleToString(double angle)
        {
            switch (Resolve(AngularUnitFormat.Current))
            {
                case AngularUnitFormat.Radians:
                    return angle.ToString("0.####", CultureInfo.InvariantCulture) + "r";
                case AngularUnitFormat.Grads:
                    return (angle * 200 / Math.PI).ToString("0.####", CultureInfo.InvariantCulture) + "g";
                case AngularUnitFormat.DegreesMinutesSeconds:
                    double total = angle * 180 / Math.PI;
                    int d = (int)Math.Floor(total);
                    double rest = (total - d) * 60;
                    int m = (int)Math.Floor(rest);
                    double s = Math.Round((rest - m) * 60);
                    return string.Format(CultureInfo.InvariantCulture, "{0}d{1}'{2}\"", d, m, s);
                default:
                    return (angle * 180 / Math.PI).ToString("0.####", CultureInfo.InvariantCulture);
            }
        }

        private static AngularUnitFormat Resolve(AngularUnitFormat format)
        {
            if (format != AngularUnitFormat.Current)
                return format;
            return (AngularUnitFormat)Convert.ToInt16(ApplicationServices.Core.Application.GetSystemVariable("AUNITS") ?? (short)0);
        }
    }
}

// Stand-in for the CAD host's colours (EvnoTec.ZaldeLix.Colors): the members the plug-ins call beyond the UI
// library's, and the colour's form in the stand-in drawing file.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvnoTec.ZaldeLix.Colors
{
    [JsonConverter(typeof(ColorJsonConverter))]
    public sealed partial class Color
    {
        public static Color FromColor(System.Drawing.Color color) => FromRgb(color.R, color.G, color.B);
        public static Color FromArgb(int argb) => FromColor(System.Drawing.Color.FromArgb(argb));
        public bool IsByColor => ColorMethod == ColorMethod.ByColor;
        public bool IsByAci => ColorMethod == ColorMethod.ByAci;
        public string ColorName => ColorNameForDisplay;
    }

    /// <summary>A colour in the drawing file: its method, index and RGB.</summary>
    internal class ColorJsonConverter : JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            new JObject
            {
                ["Method"] = value.ColorMethod.ToString(),
                ["Index"] = value.ColorIndex,
                ["Rgb"] = new JArray(value.Red, value.Green, value.Blue),
            }.WriteTo(writer);
        }

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            JObject json = JObject.Load(reader);
            var method = (ColorMethod)Enum.Parse(typeof(ColorMethod), json.Value<string>("Method"));
            if (method == ColorMethod.ByColor)
            {
                var rgb = json["Rgb"].ToObject<byte[]>();
                return Color.FromRgb(rgb[0], rgb[1], rgb[2]);
            }
            return Color.FromColorIndex(method, json.Value<short>("Index"));
        }
    }
}

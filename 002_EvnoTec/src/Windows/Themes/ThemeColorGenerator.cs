/*
 * Builds HSB colors by folding a list of HSBColor steps onto a base color, merging each step
 * according to its Operation and clamping after every step. The base is the constructor's
 * OverallColor, an explicit color, or an earlier generated color named by the list's BaseColorKey.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace EvnoTec.Windows.Themes
{
    public class ThemeColorGenerator
    {
        public HSBColor OverallColor { get; set; }

        public ThemeColorGenerator(HSBColor overallColor)
        {
            OverallColor = overallColor;
        }

        public Color GenerateColor(HSBColor appliedColor)
        {
            HSBColor color = GenerateHSBColor(OverallColor, appliedColor);
            return color.ToColor();
        }

        public Color GenerateColor(HSBColor baseColor, HSBColor appliedColor)
        {
            HSBColor color = GenerateHSBColor(baseColor, appliedColor);
            return color.ToColor();
        }

        public HSBColor GenerateHSBColor(HSBColor appliedColor)
        {
            HSBColor color = GenerateHSBColor(OverallColor, appliedColor);
            color.FixRange();
            return color;
        }

        public HSBColor GenerateHSBColor(HSBColors colors, HSBColorDictionary generatedColors)
        {
            //设置基础颜色
            HSBColor baseHsbColor = OverallColor;
            // When generatedColors is empty, the key is ignored and the steps start from
            // OverallColor. A key that is not found returns OverallColor itself with no steps
            // applied.
            if (!string.IsNullOrWhiteSpace(colors.BaseColorKey) && generatedColors.Count > 0)
            {
                try
                {
                    baseHsbColor = generatedColors[colors.BaseColorKey];
                }
                catch(KeyNotFoundException)
                {
                    return baseHsbColor;
                }
            }

            // For example, a base brightness of 50 with steps Add 20 then Multiply 0.5 goes to 70,
            // then 35.
            for (int i = 0; i < colors.Count; ++i)
            {
                baseHsbColor = GenerateHSBColor(baseHsbColor, colors[i]);
            }
            return baseHsbColor;
        }

        public static HSBColor GenerateHSBColor(HSBColor baseColor, HSBColor appliedColor)
        {
            // The operators return new objects and leave the base intact. For None, or a value
            // outside the enum, the instance passed in is itself clamped by FixRange and returned.
            HSBColor newBaseColor = baseColor;
            switch (appliedColor.Operation)
            {
                case HSBColor.OperationType.Add:
                    newBaseColor += appliedColor;
                    break;
                case HSBColor.OperationType.Subtract:
                    newBaseColor -= appliedColor;
                    break;
                case HSBColor.OperationType.Multiply:
                    newBaseColor *= appliedColor;
                    break;
                case HSBColor.OperationType.None:
                    newBaseColor = appliedColor;
                    break;
            }
            newBaseColor.FixRange();
            return newBaseColor;
        }
    }
}

/*
 * Tests the HSB side of theme color generation. It checks how one step combines with a base color
 * and how the generator takes its base either from already generated colors by key or from its own
 * default. It also checks that results stay in range and that palette colors follow the overall
 * brightness.
 */
using EvnoTec.Windows.Themes;
using Xunit;

namespace EvnoTec.Tests
{
    // HSB rules only: anything touching a WPF Color (ToColor, the string and Color constructors, which
    // Mono resolves next to it) cannot load under Mono.
    public class ThemeColorTests
    {
        [Fact]
        public void StepOperationMultipliesRawScalesOrReplacesTheBase()
        {
            var step = new HSBColor(1, 1, 2, 1) { Operation = HSBColor.OperationType.Multiply };
            // The base brightness of 80 times the step's 2 gives 160, which is expected to come
            // out capped at 100.
            Assert.Equal(100, ThemeColorGenerator.GenerateHSBColor(new HSBColor(200, 50, 80), step).Brightness);
            step.Operation = HSBColor.OperationType.None;
            // With no operation, the step replaces the base outright and the same object comes
            // back.
            Assert.Same(step, ThemeColorGenerator.GenerateHSBColor(new HSBColor(200, 50, 80), step));
        }

        [Fact]
        public void GeneratorAppliesStepsToTheBaseKeyAndClamps()
        {
            var generated = new HSBColorDictionary { { "Outline", new HSBColor(200, 50, 5) } };
            var colors = new HSBColors { BaseColorKey = "Outline" };
            colors.Add(new HSBColor(0, 0, 10, 0) { Operation = HSBColor.OperationType.Subtract });
            // The base comes from the generated color under Outline, not the generator's default:
            // the hue 200 survives, and brightness 5 minus 10 gives -5, which is clamped to 0.
            var result = new ThemeColorGenerator(new HSBColor(0, 0, 50)).GenerateHSBColor(colors, generated);
            Assert.Equal(200, result.Hue);
            Assert.Equal(0, result.Brightness);

            colors.BaseColorKey = "Missing";
            // For a key that is not in the dictionary, the result is expected to have brightness
            // 50, the generator's own base value.
            Assert.Equal(50, new ThemeColorGenerator(new HSBColor(0, 0, 50)).GenerateHSBColor(colors, generated).Brightness);
        }

        [Fact]
        public void PaletteColorsFollowTheOverallBrightness()
        {
            var light = HSBColorUtil.GetPaletteThemeHSBColors(new HSBColor(210, 5, 90));
            // A light color (brightness 90) should get dark text and a darker fill, and a dark one
            // (brightness 20) a lighter fill.
            Assert.True(light["OverallTextColor"].Brightness < 50);
            Assert.True(light["FillColor"].Brightness < 90);
            var dark = HSBColorUtil.GetPaletteThemeHSBColors(new HSBColor(210, 10, 20));
            Assert.True(dark["FillColor"].Brightness > 20);
        }
    }
}

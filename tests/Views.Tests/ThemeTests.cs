/*
 * For every theme enum value, sets it on the shared theme manager and checks the resulting
 * appearance: one menu button entry per command button id, the set-name button using the pen
 * resource at a 32 by 32 large size, a split button image with visible pixels, and a set-name
 * context menu item.
 */
using System;
using System.Drawing;
using System.Linq;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Properties;
using Xunit;

namespace Views.Tests
{
    public class ThemeTests
    {
        // Pixels equal, or both fully transparent (a copied bitmap does not keep their colour).
        private static bool Same(Bitmap a, Bitmap b) =>
            a.Size == b.Size && Enumerable.Range(0, a.Width * a.Height).Select(i => new { p = a.GetPixel(i % a.Width, i / a.Width), q = b.GetPixel(i % a.Width, i / a.Width) })
                .All(x => x.p == x.q || x.p.A == 0 && x.q.A == 0);

        [Fact]
        public void EachThemeGivesTheRibbonButtonsTheirResourceImages()
        {
            foreach (YCTTheme theme in Enum.GetValues(typeof(YCTTheme)))
            {
                // The theme stays set on the shared instance after each pass, so the last enum
                // value remains current once the test ends.
                YCTThemeManager.Instance.CurrentTheme = theme;
                var appearance = YCTThemeManager.Instance.Appearance;

                Assert.Equal(Enum.GetValues(typeof(YCTCommandButtonId)).Length, appearance.MenuButtonAppearances.Count);
                var setName = appearance.MenuButtonAppearances[YCTCommandButtonId.MenuButton_SetFrameName];
                Assert.Equal(new Size(32, 32), setName.LargeImageSize);
                Assert.True(Same(Resources.pen, setName.StandardImage));
                // The buttons without a picture of their own show the logo, not the blank stand-in bitmap.
                var split = appearance.MenuButtonAppearances[YCTCommandButtonId.MenuButton_Split].LargeImage;
                // Passes if any of the 1024 pixels has alpha above zero; a fully transparent image
                // fails.
                Assert.Contains(Enumerable.Range(0, 32 * 32), i => split.GetPixel(i % 32, i / 32).A > 0);
                Assert.True(appearance.ContextMenuItemAppearances.ContainsKey(YCTContextMenuItemId.ContextMenuItem_SetFrameName));
            }
        }
    }
}

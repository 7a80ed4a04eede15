/*
 * Picks the palette theme resource from the host's COLORTHEME variable: 0 gives the dark
 * dictionary, and every other value gives the light one.
 */
namespace BelbeRio.View
{
    public class ColorTheme
    {
        //dark=0 light=1
        public static string GetColorThemePath()
        {
            short colorTheme = (short)EvnoTec.ZaldeLix.ApplicationServices.Core.Application.GetSystemVariable("COLORTHEME");
            if (0 == colorTheme)
                return "pack://application:,,,/BelbeRio;component/Styles/PaletteThemeDark.xaml";
            else
                return "pack://application:,,,/BelbeRio;component/Styles/PaletteThemeLight.xaml";
        }
    }
}

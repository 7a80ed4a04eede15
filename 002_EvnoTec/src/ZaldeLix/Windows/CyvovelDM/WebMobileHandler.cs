namespace EvnoTec.ZaldeLix.Windows.CyvovelDM;

using EvnoTec.Internal.Windows;
using EvnoTec.ZaldeLix.Ribbon;

public partial class WebMobileHandler
{
    /// <summary>
    /// Runs the open or save sharing flow the parameter names (a Mode, or its name); Open by default.
    /// </summary>
    public void Execute(object parameter)
    {
        var mode = parameter is Mode m ? m
            : parameter is string s && System.Enum.TryParse(s, true, out Mode parsed) ? parsed : Mode.Open;
        RibbonUtil.SendStringToExecute("_WEBMOBILE " + mode + " ", null, RibbonItemHost.ApplicationMenu, false);
    }
}

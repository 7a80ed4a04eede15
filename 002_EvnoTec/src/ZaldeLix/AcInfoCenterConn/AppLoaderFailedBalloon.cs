using System.Windows.Controls;
using System.Windows;

namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    /// <summary>
    /// App Loader Failed Balloon: shown when A360 Desktop Content Library is loaded failed
    /// </summary>
    public class AppLoaderFailedBalloon : StackPanel
    {
    }
}

using System.Windows;
using System.Windows.Controls;

namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    /// <summary>
    /// Helper class to Download A360 Desktop Content Library MLib
    /// </summary>
    public class MLibDownloadHelper
    {
    }
}

/*
 * Declares a StackPanel subclass that adds no members of its own.
 */
using System.Windows;
using System.Windows.Controls;



namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    public class MLibDownloadFinishBalloon : StackPanel
    {
    }
}

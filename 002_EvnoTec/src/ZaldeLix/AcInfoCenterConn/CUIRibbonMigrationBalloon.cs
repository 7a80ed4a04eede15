/*
 * A StackPanel-based balloon that runs InitializeComponent when constructed and also exposes a
 * static ShowInfoBalloon.
 */
using System.Windows.Controls;

namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    public partial class CUIRibbonMigrationBalloon : StackPanel
    {
        public CUIRibbonMigrationBalloon()
        {
            InitializeComponent();
        }

        public static void ShowInfoBalloon()
        { }
    }
}

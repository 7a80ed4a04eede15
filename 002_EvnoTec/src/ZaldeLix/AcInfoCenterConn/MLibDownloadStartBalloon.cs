using System.Windows;
using System.Windows.Controls;

namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    /// <summary>
    /// Class to construct A360 download start balloon
    /// </summary>
    public partial class MLibDownloadStartBalloon : StackPanel
    {
        #region Constructors & Destructor
        /// <summary>
        /// Default constructor for A360 Desktop Content Library download balloon
        /// </summary>
        public MLibDownloadStartBalloon()
        {
            // Builds the balloon content declared in markup.
            InitializeComponent();
        }
        #endregion
    }
}

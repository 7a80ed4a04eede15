/*
 * A WPF Window that exposes download progress values as dependency properties, so XAML bindings
 * can read them and receive change notifications. The values are the title, the percentage, the
 * amount so far, the total size, the remaining time, the units and the cancel button text. Each
 * CLR property wraps GetValue or SetValue on its registered DependencyProperty, so the values live
 * in the WPF property system rather than in fields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    public class DownloadMgrDlg : Window
    {
        /// <summary>
        /// Registered as "DownloadTitle" with owner DownloadMgrDlg and an empty string default;
        /// this name must match the wrapper property for XAML and bindings to resolve it.
        /// </summary>
        public static readonly DependencyProperty DownloadTitleProperty =
            DependencyProperty.Register("DownloadTitle", typeof(string), typeof (DownloadMgrDlg), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The int properties default to 0; a metadata default whose type differed from the
        /// registered type would make Register throw.
        /// </summary>
        public static readonly DependencyProperty DownloadPercentageProperty =
            DependencyProperty.Register("DownloadPercentage", typeof(int), typeof(DownloadMgrDlg), new PropertyMetadata(0));

        public static readonly DependencyProperty DownloadSoFarProperty =
            DependencyProperty.Register("DownloadSoFar", typeof(int), typeof(DownloadMgrDlg), new PropertyMetadata(0));

        public static readonly DependencyProperty TotalSizeProperty =
            DependencyProperty.Register("TotalSize", typeof(int), typeof(DownloadMgrDlg), new PropertyMetadata(0));

        public static readonly DependencyProperty RemainingTimeProperty =
            DependencyProperty.Register("RemainingTime", typeof(string), typeof(DownloadMgrDlg), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DownloadUnitsProperty =
            DependencyProperty.Register("DownloadUnits", typeof(string), typeof(DownloadMgrDlg), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CancelButtonProperty =
            DependencyProperty.Register("CancelButton", typeof(string), typeof(DownloadMgrDlg), new PropertyMetadata(string.Empty));

        public void InitializeComponent()
        {
        }

        /// <summary>
        /// Has no setter, so a value can only be assigned through SetValue on DownloadTitleProperty
        /// or through a binding.
        /// </summary>
        public string DownloadTitle
        {
            get { return (string)GetValue(DownloadTitleProperty); }
        }

        /// <summary>
        /// Nothing clamps the value, so any int, including negatives or numbers above 100, is
        /// stored as given.
        /// </summary>
        public int DownloadPercentage
        {
            get { return (int)GetValue(DownloadPercentageProperty); }
            set { SetValue(DownloadPercentageProperty, value); }
        }

        public int DownloadSoFar
        {
            get { return (int)GetValue(DownloadSoFarProperty); }
            set { SetValue(DownloadSoFarProperty, value); }
        }

        public int TotalSize
        {
            get { return (int)GetValue(TotalSizeProperty); }
            set { SetValue(TotalSizeProperty, value); }
        }

        public string RemainingTime
        {
            get { return (string)GetValue(RemainingTimeProperty); }
            set { SetValue(RemainingTimeProperty, value); }
        }

        public string DownloadUnits
        {
            get { return (string)GetValue(DownloadUnitsProperty); }
            set { SetValue(DownloadUnitsProperty, value); }
        }

        public string CancelButton
        {
            get { return (string)GetValue(CancelButtonProperty); }
            set { SetValue(CancelButtonProperty, value); }
        }
    }
}

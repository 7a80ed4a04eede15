/*
 * Export dialog that fills its title, prompt, button labels and tooltip from resource strings,
 * then writes the network-path checkbox state straight into the migration context it was given. OK
 * sets DialogResult to true, and Cancel sets it to false and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelroVex {

    /// <summary>
    /// frmExport
    /// </summary>
    public partial class frmExport : Window, IMigratorGUI {

        /// <summary>
        /// Always reports Export; the setter discards any assigned value.
        /// </summary>
        public AppOperation Purpose {
            get {
                return AppOperation.Export;
            }
            set {
            }
        }

        /// <summary>
        /// Caller-owned context, changed in place whenever the checkbox is clicked.
        /// </summary>
        private ZaldeLixMigrateContext m_migCtx = null;

        public frmExport(ZaldeLixMigrateContext ctx) {
            // Must run first, because it creates the named controls that the following calls use.
            InitializeComponent();
            LoadDialogResources();
            m_migCtx = ctx;
            InitCheckButtonEventHandler();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e) {
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed) {
                DragMove();
            }
        }

        private void LoadDialogResources() {
            imgTitle.Source = MigResourceUtil.GetWpfIco("ExportIco");
            // The product full display name fills placeholder {0} and the current product fills
            // {1}.
            labTitle.Text = string.Format(MigResourceUtil.GetString("EDLGPrompt"), ZwMigratorApp.GetMigApp().ProductFullDisplayName, ZwMigratorApp.GetMigApp().CurrentProduct);
            Title = MigResourceUtil.GetString("EDLGTitle");
            btnOk.Content = MigResourceUtil.GetString("ExportOKButton");
            btnCancel.Content = MigResourceUtil.GetString("CancelButton");
            titleTextBlock.Text = MigResourceUtil.GetString("EDLGTitle");
            chbNetPath.ToolTip = MigResourceUtil.GetString("EDLGNetPath");
        }

        protected void InitCheckButtonEventHandler() {
            chbNetPath.Click += new RoutedEventHandler(MigConfigChanged);
        }

        protected void MigConfigChanged(object sender, EventArgs e) {
            // Senders that are null or not CheckBoxes leave the context unchanged.
            if (sender == null) {
                return;
            }
            CheckBox o = sender as CheckBox;
            if (o == null) {
                return;
            }
            m_migCtx.IsExportNetPath = o.IsChecked.Value;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e) {
            // When shown with ShowDialog, setting DialogResult also closes the window.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }
    }
}

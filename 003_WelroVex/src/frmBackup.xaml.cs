/*
 * Window that resets the current product's settings, optionally after packing them into a backup.
 * The constructor makes the context cover all file types, loads localized texts, and then calls
 * SilentBackup. In silent or quit mode, SilentBackup backs up to the given zip path or the
 * app-wide pack path and then runs the reset straight away. Interactively, the reset button and
 * the backup-then-reset button both end in btnReset_Click. That method deletes registry data and
 * the roaming and local configuration folders, rewrites two root-folder registry values, and for
 * one edition restarts the product and ends this process. OpResult turns true once those deletion
 * and registry steps ran without an exception escaping.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using ZwWinBase;

namespace WelroVex
{
    public partial class frmBackup : Window, IMigratorGUI
    {
        private ZaldeLixMigrateContext m_migCtx = null;
        protected string sResetSuccessTitle = string.Empty;
        protected string sResetSuccessPrompt = string.Empty;

        private bool IsSilent = false;
        private string m_SilentBackupPackPath = null;

        private bool OpResult = false;

        // log file of the reset operation
        private string m_logPath = System.IO.Path.GetTempPath() + string.Format(sDefaultLogFileName, AppOperation.Reset.ToString(), DateTime.Now.ToString("yyyyMMddHHmmss"));
        /// <summary>
        /// Static fields are initialized before any instance field initializer runs, so m_logPath
        /// above already uses this pattern. Its timestamp is fixed when the window is constructed.
        /// </summary>
        private static readonly string sDefaultLogFileName = "ZwMigrateLog_{0}_{1}.xml";

        public frmBackup(ZaldeLixMigrateContext ctx, string silentBackUpPath)
        {
            // Covers all file types for both the backup pack and the reset.
            ctx.MigrationConfig = FileType.All;
            m_migCtx = ctx;
            InitializeComponent();
            LoadDialogResources();

            // Set window style
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.SilentBackupPackPath = silentBackUpPath;
            // Runs during construction, so in silent or quit mode the backup, the reset and
            // possibly the process exit all happen before the window is ever shown.
            SilentBackup();
        }

        // silent assignability
        public string SilentBackupPackPath
        {
            get
            {
                return this.m_SilentBackupPackPath;
            }
            set
            {
                m_SilentBackupPackPath = value;
                // Any non-null value, even an empty string, switches on silent mode.
                this.IsSilent = value != null;
            }
        }

        private void SilentBackup()
        {
            // Does nothing unless the app is in quit mode or a silent path was given.
            if (!ZwMigratorApp.GetMigApp().IsQuit && !IsSilent)
                return;

            string MigrateBackPath = SilentBackupPackPath;
            try
            {
                if (!string.IsNullOrWhiteSpace(SilentBackupPackPath))
                {
                    // Only a path with a .zip extension, compared case-insensitively, is kept. Any
                    // other extension clears it so the fallback below applies.
                    if(!string.Equals(System.IO.Path.GetExtension(SilentBackupPackPath), ".zip", StringComparison.CurrentCultureIgnoreCase))
                    {
                        MigrateBackPath = "";
                    }
                    else
                    {
                        // Creates the folder that will hold the zip. If this throws, the path is
                        // dropped as well and the error goes to the context's handler.
                        System.IO.Directory.CreateDirectory(ZwWinBase.FileSystem.Path.GetFilePath(SilentBackupPackPath));
                    }
                }
                
            }
            catch(Exception ex)
            {
                MigrateBackPath = "";
                ExceptionHandlerUtility.HandleSysException(m_migCtx, ex);
            }

            // In quit mode there is no fallback to the app-wide pack path, so the reset below then
            // runs without a backup.
            if (string.IsNullOrWhiteSpace(MigrateBackPath) && !ZwMigratorApp.GetMigApp().IsQuit)
            {
                MigrateBackPath = this.BackupPackPath;
            }

            if(!string.IsNullOrWhiteSpace(MigrateBackPath))
            {
                Domian.OEMHelper.StartExcute();

                // Packs single-threaded with a progress service that has no callbacks, so Packup
                // finishes before the log is flushed and the reset starts.
                IZwAppConfigPacker packer = ZwMigratorApp.GetMigApp().Factory.CreatePacker(MigrateBackPath, m_migCtx, 5, new ProgressService(0, 100, 1, null, null));
                packer.UseMultithread = false;
                packer.Packup();
                Domian.OEMHelper.LogOemInfo();
                m_migCtx.FlushLogFile(m_logPath);
            }
            
            // The reset always follows, whether or not a backup was written.
            btnReset_Click(null, null);
        }

        public bool OprationResult()
        {
            return this.OpResult;
        }

        /// <summary>
        /// Backed by the application-wide pack path, so the value is shared with other dialogs.
        /// </summary>
        public string BackupPackPath
        {
            get { return ZwMigratorApp.GetMigApp().PackPath; }
            set { ZwMigratorApp.GetMigApp().PackPath = value; }
        }

        private void LoadDialogResources()
        {
            ImgCaution.Source = MigResourceUtil.GetBitmapSource("Reset", new System.Drawing.Size(16,16));

            // Icons
            Icon = MigResourceUtil.GetWpfIco("ResetIco");

            // Load Texts
            labResetBp.Text = MigResourceUtil.GetString("MDLGResetBackUp");
            Title = MigResourceUtil.GetString("RSDLGResetTitle");
            labResetBackUpPrompt.Text = String.Format(MigResourceUtil.GetString("RSDLGlabResetBackupPrompt"), m_migCtx.CurrentDisplayName);
            labCautionPrompt.Text = MigResourceUtil.GetString("RSDLGCautionPrompt");

            btnBackUpReset.Content = MigResourceUtil.GetString("RSDLGResetAndBackup");
            btnBackUpReset.ToolTip = MigResourceUtil.GetString("RSDLGbtnBackTooltip"); ;
            btnReset.Content = MigResourceUtil.GetString("RSDLGReset");
            btnReset.ToolTip = MigResourceUtil.GetString("RSDLGbtnResetTooltip");
            sResetSuccessTitle = MigResourceUtil.GetString("RSCDLGResetSuccessTitle");
            sResetSuccessPrompt = m_migCtx.CurrentDisplayName + MigResourceUtil.GetString("RSCDLGResetSuccessPrompt");
            btnCancel.Content = MigResourceUtil.GetString("CancelButton");
        }

        /// <summary>
        /// Always reports Migrate, and assigned values are ignored.
        /// </summary>
        public AppOperation Purpose
        {
            get
            {
                return AppOperation.Migrate;
            }
            set
            {

            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing with OpResult false tells callers that no reset happened.
            OpResult = false;
            this.Close();
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Errors from here on, including this one, end in the handler at the bottom and
                // leave OpResult false.
                if (m_migCtx == null)
                    throw new ZwBase.LogicalException(this.GetType().FullName, "Migrate", "missing migrate context");

                // Clear All settings
                MigrateRegistryUtility.DeleteRegistry(m_migCtx);
                // Each delete helper handles its own filesystem errors, so a failed delete does
                // not stop the next step. Only a null context makes them throw out.
                DeleteRomaingFiles(m_migCtx);
                DeleteLocalFiles(m_migCtx);

                // Set registry key roaming and local file root 
                try
                {
                    // Writing the root-folder values is best effort. Any failure, and a null
                    // regRoot, skips them while the reset still counts as done.
                    string regPath = m_migCtx.ZaldeLixProductRegistryRootEntry(m_migCtx.CurrentVersion, m_migCtx.CurrentLanguage);
                    Microsoft.Win32.RegistryKey regRoot = ZwWinBase.SystemRegistry.OpenRegistry(regPath, false, true);
                    if(regRoot != null)
                    {
                        // Roaming root file entry
                        string strkey = "RoamableRootFolder";
                        string val = m_migCtx.ZaldeLixConfigFilesRoot(m_migCtx.CurrentVersion, m_migCtx.CurrentLanguage, true);
                        SystemRegistry.SetValue(regRoot, strkey, val, RegistryValueKind.String);

                        // Local root entry
                        strkey = "LocalRootFolder";
                        val = m_migCtx.ZaldeLixLocalConfigFilesRoot(m_migCtx.CurrentVersion, m_migCtx.CurrentLanguage, true);
                        SystemRegistry.SetValue(regRoot, strkey, val, RegistryValueKind.String);

                        regRoot.Close();
                    }
                }
                catch (Exception)
                { }

                // Set before the relaunch checks, so a missing install folder still returns with a
                // successful result.
                OpResult = true;

                // Get install folder of the current product
                string installPath = m_migCtx.CurBasicProductInfo.installPath;
                if (!System.IO.Directory.Exists(installPath)) return;

                // Get the file path of ZWCAD.exe
                string lagExePath = installPath + "ZWCAD.exe";

                // The success message appears only interactively. Hide first keeps the dialog from
                // staying behind the message box.
                if (!IsSilent && !ZwMigratorApp.GetMigApp().IsQuit)
                {
                    Hide();
                    MessageBoxUtility.MsgBox(sResetSuccessPrompt, sResetSuccessTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // Only this one edition string restarts the product. For any other edition the
                // method just returns and the window stays open, hidden if the message was shown.
                switch (m_migCtx.CurBasicProductInfo.edition)
                {
                    case "ZWCAD":
                    {
                            string strLang = m_migCtx.CurrentLanguage.ToString();
                            // Underscores in the language name become hyphens, so a value such as
                            // "en_US" is passed as "en-US". /noStartMigrate is also passed on the
                            // command line.
                            string arguments = string.Format(" /company EvnoTec /product \"{0}\" /language \"{1}\" /noStartMigrate ", m_migCtx.CurrentProduct, strLang.Replace("_", "-"));
                            if (System.IO.File.Exists(lagExePath))
                            {
                                System.Diagnostics.Process.Start(lagExePath, arguments);
                                // Exits this process right after starting the product, so nothing
                                // after the reset runs, including the rest of any caller such as
                                // the constructor.
                                System.Environment.Exit(0);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(m_migCtx, ex); 
            }
        }

        private void btnBackUpReset_Click(object sender, RoutedEventArgs e)
        {
            string MigrateBackPath = BackupPackPath;
            // Without a pack path nothing happens: neither backup nor reset.
            if (string.IsNullOrEmpty(MigrateBackPath))
                return;

            Domian.OEMHelper.StartExcute();

            // backup
            IZwAppConfigPacker packer = ZwMigratorApp.GetMigApp().Factory.CreatePacker(MigrateBackPath, m_migCtx, 5, new ProgressService(0, 100, 1, null, null));
            // Packing runs single-threaded so the pack is complete before the reset deletes the
            // files it reads.
            packer.UseMultithread = false;
            packer.Packup();
            Domian.OEMHelper.LogOemInfo();
            m_migCtx.FlushLogFile(m_logPath); // register log
            
            // Reset settings
            btnReset_Click(sender, e);
        }

        protected static void DeleteRomaingFiles(ZaldeLixMigrateContext ctx)
        {
            // The null check sits outside the try, so this exception reaches the caller rather
            // than the context's handler.
            if (ctx == null) throw new System.Exception("missing migrate context");
            string path = ctx.ZaldeLixConfigFilesRoot(ctx.CurrentVersion, ctx.CurrentLanguage, false);
            try
            {
                if (System.IO.Directory.Exists(path))
                    ZwWinBase.FileSystem.Path.DeleteADirectory(path);
            }
            catch(System.Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
        }

        protected static void DeleteLocalFiles(ZaldeLixMigrateContext ctx)
        {
            if (ctx == null) throw new System.Exception("missing migrate context");
            // Same flow as DeleteRomaingFiles, but for the local configuration root.
            string path = ctx.ZaldeLixLocalConfigFilesRoot(ctx.CurrentVersion, ctx.CurrentLanguage, false);
            try
            {
                if (System.IO.Directory.Exists(path))
                    ZwWinBase.FileSystem.Path.DeleteADirectory(path);
            }
            catch (System.Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
        }
    }
}

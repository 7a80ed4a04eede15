/*
 * WinForms progress dialog that runs one of three operations (import, export or migrate), chosen
 * by setting Purpose before the form is shown. The work starts when the form is shown. In quit
 * mode a non-migrate run keeps the form hidden, and SetVisibleCore starts it directly instead.
 * Each run initializes the controls and dispatches to Export, Import or Migrate. Each of these
 * hands a ProgressService, wired to this form's two callbacks, to a packer, distributor or
 * Migrator. The callbacks may arrive on worker threads and are marshalled to the UI thread, where
 * they move the progress bar and label. The completion callback also runs the OEM steps and
 * enables OK, which can write and open the log and then exits the application.
 */
using System;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace WelroVex
{
    public partial class frmIEDialog : Form, IMigratorGUI
    {
        private bool m_bCanceled = false;
        /// <summary>
        /// Holds the raw name pattern until DisplayMigrateLog replaces it with a formatted name.
        /// LogFile returns whichever value is current.
        /// </summary>
        private string m_logPath = Path.GetTempPath() + sDefaultLogFileName;
        private static readonly string sDefaultLogFileName = "ZwMigrateLog_{0}_{1}.xml";
        private AppOperation m_op = AppOperation.Invalid;
        /// <summary>
        /// Lets SetVisibleCore act only on the first visibility change.
        /// </summary>
        private bool IsFirstVisibleCall = true;
 

        // Constructors
        public frmIEDialog()
        {
            InitializeComponent();
            StartPosition = FormStartPosition.CenterScreen;

        }

        // IMigratorGUI's interfaces
        public AppOperation Purpose
        {
            get
            {
                return this.m_op;
            }
            set
            {
                // Stored before the switch, so an unaccepted value stays in m_op even though the
                // setter throws.
                m_op = value;
                switch (m_op)
                {
                    case AppOperation.Import:
                    case AppOperation.Export:
                    case AppOperation.Migrate:
                        // Setting Purpose is what loads the window title, description and icon for
                        // the operation.
                        ModUIDisplay();
                        break;

                    default:
                        throw new System.InvalidOperationException("Invalid application parameter");
                }
            }
        }

        public string PackPath
        {
            get { return ZwMigratorApp.GetMigApp().PackPath; }
            set { ZwMigratorApp.GetMigApp().PackPath = value; }
        }

        public string LogFile
        {
            get { return this.m_logPath; }
        }

        // Helper functions
        protected ZwMigratorApp TheApp
        {
            get
            {
                return ZwMigratorApp.GetMigApp();
            }
        }

        protected ZaldeLixMigrateContext MigrateContext
        {
            get
            {
                return TheApp.MigrateContext;
            }
        }

        protected void Initialize()
        {
            // Resets the form for a run. It is called at the start of frmIEDialog_Shown, so it
            // also clears any earlier cancel flag.
            prsPercentage.Minimum = 0;
            prsPercentage.Maximum = 100;
            prsPercentage.Value = 0;
            this.m_bCanceled = false;

            btnOK.Enabled = false;
            ckbShowLog.Checked = true;

            // Initialize languas's string
            labInformation.Text = MigResourceUtil.GetString("Processing");
            ckbShowLog.Text = MigResourceUtil.GetString("ShowLogWhenCompleted");
            btnOK.Text = MigResourceUtil.GetString("OKButton");
        }

        protected void ModUIDisplay()
        {
            string task = null;
            string mType = null;
            // Only reached with the three operations the Purpose setter accepts, so task and mType
            // are always set.
            switch (Purpose)
            {
                case AppOperation.Import:
                    task = "Importing";
                    mType = "ImportIco";
                    break;

                case AppOperation.Export:
                    task = "Exporting";
                    mType = "ExportIco";
                    break;

                case AppOperation.Migrate:
                    task = "Migrating";
                    mType = "MigrateIco";
                    break;
            }

            this.Text = MigResourceUtil.GetString("WelroVex") + " - " + MigResourceUtil.GetString(task);
            labDescription.Text = String.Format(MigResourceUtil.GetString("ProcessDialogDesc"), MigResourceUtil.GetString(task));
            this.Icon = MigResourceUtil.GetIcon(mType, new System.Drawing.Size(16, 16));
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (ckbShowLog.Checked)
                DisplayMigrateLog();
            // Clears the log records after they may have been written, then ends the whole message
            // loop, not just this form.
            MigrateContext.ResetLogRecord();
            DialogResult = DialogResult.OK;
            System.Windows.Forms.Application.Exit();
        }

        private void DisplayMigrateLog()
        {
            try
            {
                // Names the log after the operation and the current time, such as
                // ZwMigrateLog_Export_<timestamp>.xml in the temp folder, so each display writes a
                // new file.
                m_logPath = Path.GetTempPath() + string.Format(sDefaultLogFileName, Purpose.ToString(), DateTime.Now.ToString("yyyyMMddHHmmss"));
                MigrateContext.FlushLogFile(LogFile);
                Process notePad = new Process();
                notePad.StartInfo.FileName = LogFile;
                // Starting the .xml path opens it with the program the shell associates with that
                // extension. Failures only go to the log media.
                notePad.Start();
            }
            catch (Exception ex)
            {
                MigrateContext.LogMedia.SystemNoise(ex);
            }
        }

        public void MigrateDoneCallbacker(string msg, MigResult mResult)
        {

            // Packers and distributors run multithreaded, so this can be called off the UI thread.
            // Invoke blocks until the UI-thread call has finished.
            if (labInformation.InvokeRequired)
            {
                labInformation.Invoke(new DelegateMigrateDone(MigrateDoneCallbacker), new object[] { msg, mResult});
            }
            else
            {
                if (m_op == AppOperation.Import)
                {
                    labInformation.Text = string.Format(MigResourceUtil.GetString("ImportingFiles"), MigResourceUtil.GetString("MDLGOemSetting"));
                }
                else if (m_op == AppOperation.Export)
                {
                    labInformation.Text = string.Format(MigResourceUtil.GetString("PackingFiles"), MigResourceUtil.GetString("MDLGOemSetting"));
                }
                else if (m_op == AppOperation.Migrate)
                {
                    labInformation.Text = string.Format(MigResourceUtil.GetString("MigratingFiles"), MigResourceUtil.GetString("MDLGOemSetting"));
                }

                // run and log the OEM settings
                OEMMigrateDone();

                // A failure that comes with an empty message is still shown as Done.
                if (mResult != MigResult.Succeed && !string.IsNullOrEmpty(msg))
                {
                    labInformation.Text = msg;
                    labInformation.Text += "\n";
                    labInformation.Text += MigResourceUtil.GetString(MigResult2String(mResult));
                }
                else
                {
                    labInformation.Text = MigResourceUtil.GetString("Done");
                }

                prsPercentage.Value = prsPercentage.Maximum;
                btnOK.Enabled = true;
                // In quit mode a finished import or export closes itself by pressing OK without
                // the log, while a migration always waits for the user.
                if (Purpose != AppOperation.Migrate && ZwMigratorApp.GetMigApp().IsQuit)
                {
                    ckbShowLog.Checked = false;
                    btnOK_Click(null, null);
                }
            }
        }

        public bool CancelPackingProcedureCallback(string msg, int precentage, bool bInterrupted)
        {
            if (labInformation.InvokeRequired)
            {
                labInformation.Invoke(new DelegateCancelProcedure(CancelPackingProcedureCallback), new object[] { msg, precentage, bInterrupted});
                // The flag is returned after the UI-thread call has run, so the worker sees the
                // same value the direct path would give.
                return this.m_bCanceled;
            }

            if (!string.IsNullOrEmpty(msg))
            {
                labInformation.Text = msg;
            }

            // A report lower than the bar's current value is treated as an increment and added
            // only while the sum stays below Maximum; otherwise it sets the position outright.
            // With the bar at 40, a report of 10 gives 50 and a report of 60 gives 60. With the
            // bar at 95, a report of 10 is ignored. Reports must stay within 0 to Maximum, since
            // ProgressBar.Value throws for values outside its range.
            if (precentage < prsPercentage.Value)
            {
                if (prsPercentage.Value + precentage < prsPercentage.Maximum)
                    prsPercentage.Value += precentage;
            }
            else
            {
                prsPercentage.Value = precentage;
            }

            // An interrupted pack deletes the partial file at the app-wide pack path.
            if (bInterrupted)
                File.Delete(PackPath);

            return m_bCanceled;
        }

        protected override void SetVisibleCore(bool value)
        {
            if (IsFirstVisibleCall)
            {
                IsFirstVisibleCall = false;
                // In quit mode the non-migrate form stays invisible. Shown never fires for a
                // hidden form, so the work is started here instead.
                if (Purpose != AppOperation.Migrate && ZwMigratorApp.GetMigApp().IsQuit)
                {
                    value = false;
                    frmIEDialog_Shown(null, null);
                }
            }

            base.SetVisibleCore(value);
        }

        // Major migration implementation 
        private void frmIEDialog_Shown(object sender, System.EventArgs e)
        {
            // Toggling TopMost brings the window to the front without keeping it above other
            // windows.
            this.TopMost = true;
            this.TopMost = false;
            try
            {
                Initialize();
                // Runs before every operation. Exceptions from it or from the dispatch go to the
                // context's handler.
                WelroVex.Domian.FixItemHelper.CustomOprate();
                switch (Purpose)
                {
                    case AppOperation.Import:
                        Import();
                        break;
                    case AppOperation.Export:
                        Export();
                        break;
                    case AppOperation.Migrate:
                        Migrate();
                        break;

                    default:
                        throw new ZwBase.LogicalException("", "", "invalid operation");
                }
            }

            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(MigrateContext, ex);
            }
        }

        private void OEMMigrateDone()
        {
            try
            {
                switch (Purpose)
                {
                    // Import and migrate run the OEM step and log it. Export only logs, since
                    // Export already ran StartExcute before packing.
                    case AppOperation.Import:
                        {
                            Domian.OEMHelper.StartExcute();
                            Domian.OEMHelper.LogOemInfo();
                        }
                        break;
                    case AppOperation.Export:
                        {
                            Domian.OEMHelper.LogOemInfo();
                        }
                        break;
                    case AppOperation.Migrate:
                        {
                            Domian.OEMHelper.StartExcute();
                            Domian.OEMHelper.LogOemInfo();
                        }
                        break;
                    default:
                        throw new ZwBase.LogicalException("", "", "invalid operation");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(MigrateContext, ex);
            }
        }

        private void Export()
        {
            MigrateContext.MigrationConfig = FileType.All;
            // A path from GetPackPath must pass ValidateExportPath, which also replaces
            // strPackPath with its out value.
            string strPackPath = ZwMigratorApp.GetMigApp().GetPackPath();
            if (!string.IsNullOrEmpty(strPackPath))
            {
                if (!ZwMigratorApp.GetMigApp().ValidateExportPath(out strPackPath))
                {
                    // Interactively, a failed path is cleared and the app-wide PackPath is read
                    // back. In quit mode it becomes null, so the application exits below.
                    if (!ZwMigratorApp.GetMigApp().IsQuit)
                    {
                        PackPath = null;
                        strPackPath = this.PackPath;
                    }
                    else
                        strPackPath = null;
                }
            }
            else
            {
                strPackPath = this.PackPath;
            }

            // Get backup path
            if (string.IsNullOrEmpty(strPackPath))
            {
                // Without a usable path the application ends without exporting.
                DialogResult = DialogResult.OK;
                System.Windows.Forms.Application.Exit();
                return;
            }

            Domian.OEMHelper.StartExcute();

            ProgressService prService = new ProgressService(0, 100, 1,
                new DelegateCancelProcedure(CancelPackingProcedureCallback),
                new DelegateMigrateDone(this.MigrateDoneCallbacker));

            IZwAppConfigPacker packer = TheApp.Factory.CreatePacker(strPackPath, ZwMigratorApp.GetMigApp().MigrateContext, 5, prService);
            // Multithreaded, so progress and completion arrive through the callbacks rather than
            // in this method.
            packer.UseMultithread = true;
            packer.Packup();
        }

        private void Import()
        {
            ZwMigratorApp.GetMigApp().MigrateContext.MigrationConfig = FileType.All;
            string strPackPath = "";
            // On failure in quit mode, strPackPath keeps whatever the validator wrote to its out
            // parameter.
            if (!ZwMigratorApp.GetMigApp().ValidateImportPackFile(out strPackPath))
            {
                if (!ZwMigratorApp.GetMigApp().IsQuit)
                {
                    this.PackPath = null;
                    strPackPath = this.PackPath;
                }
            }

            if (string.IsNullOrEmpty(strPackPath))
            {
                DialogResult = DialogResult.OK;
                System.Windows.Forms.Application.Exit();
                return;

            }

            ProgressService prService = new ProgressService(0, 100, 1,
                new DelegateCancelProcedure(CancelPackingProcedureCallback),
                new DelegateMigrateDone(this.MigrateDoneCallbacker));

            // The distributor is built from the app-wide PackPath property; strPackPath only
            // decides above whether to continue.
            IZwAppConfigDistributor distributor = ZwMigratorApp.GetMigApp().Factory.CreateDistributor(PackPath, ZwMigratorApp.GetMigApp().MigrateContext, prService);
            distributor.UseMultithread = true;
            distributor.Distribute();
        }

        private void Migrate()
        {
            ZaldeLixVer fromVer = ZwMigratorApp.GetMigApp().FromVersion;
            // Only versions strictly between Earlier and Later are accepted, which also satisfies
            // the greater-than-Earlier checks in the three Get helpers below.
            if (fromVer.key() <= WelroVex.ZaldeLixVer.Earlier.key() || fromVer.key() >= ZaldeLixVer.Later.key())
                throw new ZwBase.LogicalException("", "", "unrecognized zwcad version");

            ProgressService prService = new ProgressService(0, 100, 1,
                new DelegateCancelProcedure(CancelPackingProcedureCallback),
                new DelegateMigrateDone(this.MigrateDoneCallbacker));

            // Get Registry Entry path
            string regPath = MigrateContext.ZaldeLixProductProfileRegistryEntry(fromVer, MigrateContext.CurrentLanguage);
            // The registry entry is only checked here and is not passed on.
            if (string.IsNullOrEmpty(regPath))
                throw new ZwBase.LogicalException(this.GetType().FullName, "Migrate", "unable to get registry entry point");

            // Get profiles handler for earlier ZWCAD migrating
            IMigrateManifestHandler profilesHandler = GetProfilesHandler(fromVer, prService);
            if (profilesHandler == null)
                throw new ZwBase.LogicalException(this.GetType().FullName, "Migrate", "there is no migrator for " + fromVer.ToString());

            // Get userconfig handler for earlier ZWCAD migrating
            IMigrateManifestHandler userConfigHandler = GetUserConfigHandler(fromVer, prService);
            if (userConfigHandler == null)
                throw new ZwBase.LogicalException(this.GetType().FullName, "Migrate", "there is no migrator for " + fromVer.ToString());

            // Get additionalFilesHandler for earlier ZWCAD migrating
            IAdditionalFilesMigrater addiHandler = GetAdditionalFilesMigrater(fromVer, MigrateContext, prService);

            // Registry settings from the migrate XML are applied before the Migrator runs the
            // handlers.
            MigrateRegistryUtility.SetRegisterFromConfig(MigrateContext, ZwMigratorXML.AcquireMigrateXML());

            Migrator migrator = new Migrator(MigrateContext, profilesHandler, userConfigHandler, addiHandler);
            migrator.Migrate();
        }

        protected IMigrateManifestHandler GetProfilesHandler(ZaldeLixVer fromVer, ProgressService ProgressSvc)
        {
            // Builds and initializes the profiles handler, or returns null for Earlier and
            // anything below it.
            if (fromVer.key() > ZaldeLixVer.Earlier.key())
            {
                IMigrateManifestHandler handler = new WelroVex.ManifestHandlers.ZWCADProfilesMigrateHandlers(fromVer, MigrateContext, ProgressSvc);
                handler.InitializeHandlers();
                return handler;
            }
            return null;
        }

        protected IMigrateManifestHandler GetUserConfigHandler(ZaldeLixVer fromVer, ProgressService ProgressSvc)
        {
            if (fromVer.key() > ZaldeLixVer.Earlier.key())
            {
                IMigrateManifestHandler handler = new WelroVex.ManifestHandlers.ZWCADUserConfigMigrateHandlersBase(fromVer, MigrateContext, ProgressSvc);
                handler.InitializeHandlers();
                return handler;
            }
            return null;
        }

        /// <summary>
        /// Unlike the two manifest handlers, this one is returned without an InitializeHandlers
        /// call.
        /// </summary>
        protected IAdditionalFilesMigrater GetAdditionalFilesMigrater(ZaldeLixVer fromVer, ZaldeLixMigrateContext ctx, ProgressService prService)
        {
            if (fromVer.key() > ZaldeLixVer.Earlier.key())
            {
                IAdditionalFilesMigrater addi = new ZWCADAdditionalFilesMigrater(fromVer, ctx, prService);
                return addi;
            }
            return null;
        }

        // Helper function
        protected string MigResult2String(MigResult migResult)
        {
            // Maps a result to its localized string; any other value gives an empty string.
            switch (migResult)
            {
                case MigResult.Succeed:
                    return MigResourceUtil.GetString("MigResultSuccess");
                case MigResult.Busy:
                    return MigResourceUtil.GetString("MigResultBusy");
                case MigResult.Cancel:
                    return MigResourceUtil.GetString("MigResultCancel");
                case MigResult.Error:
                    return MigResourceUtil.GetString("MigResultError");
                case MigResult.NotSupport:
                    return MigResourceUtil.GetString("MigResultNotSupport");
                default:
                    return string.Empty;
            }
        }
    }
}

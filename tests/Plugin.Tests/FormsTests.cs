using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EvnoTec.ZaldeLix.DatabaseServices;
using Welnolia.Tormetro;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Views.Window;
using Xunit;
using HostApplication = EvnoTec.ZaldeLix.ApplicationServices.Application;

namespace Plugin.Tests
{
    /// <summary>The screens the commands open, made as the commands make them, on the started plug-in and the host stand-in.</summary>
    [Collection("Plugin")]
    public class FormsTests : Drawing
    {
        public FormsTests()
        {
            AddToModel(Rectangle(1000, 1000, 42000, 29700));
        }

        [Fact]
        public void InsertFrameCommandOpensItsWindowOverTheHostAndPlacesThePickedFrame()
        {
            HostApplication.SetSystemVariable("OSMODE", (short)183);
            var commands = new BatchPlotCommands();
            commands.InsertFrameWCS();
            var form = Application.OpenForms.OfType<SelectFrameForm>().Single();
            Assert.True(form.Visible);
            Assert.Equal(HostApplication.MainWindow.Handle, form.Owner.Handle);
            // A frame picked and OK: the next input line is its corner, an empty one ends the placing.
            ((ListBox)form.Controls.Find("listBox_frames", true).Single()).SelectedIndex = 0;
            EvnoTec.ZaldeLix.Host.HostCommandLine.Input = new StringReader("1000,2000\n\n");
            WhenShown<SelectRegionForm>(f => f.Close());
            ((Button)form.Controls.Find("button_OK", true).Single()).PerformClick();
            using (var tx = Doc.Database.TransactionManager.StartTransaction())
            {
                var model = (BlockTableRecord)tx.GetObject(((BlockTable)tx.GetObject(Doc.Database.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                var block = model.Cast<ObjectId>().Select(id => tx.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>().Single();
                Assert.Equal(new EvnoTec.ZaldeLix.Geometry.Point3d(1000, 2000, 0), block.Position);
            }
            // Closed, the window gives OSMODE back, and the command opens it again.
            form.Close();
            Assert.Equal((short)183, HostApplication.GetSystemVariable("OSMODE"));
            commands.InsertFrameWCS();
            Application.OpenForms.OfType<SelectFrameForm>().Single().Close();
        }

        [Fact]
        public void SmartInsertFrameFormRecognisesTheOutlineWhenShown()
        {
            using (var form = new SmartInsertFrameForm(new SmartFrame(false)))
            {
                form.Show();
                Pump(() => form.TotalCount > 0);
                Assert.Equal(1, form.TotalCount);
                form.Close();
            }
        }

        [Fact]
        public void SelectRegionFormOpensOnTheMarkedFrame()
        {
            new SmartFrame(false).SmartInsertFrame(null);
            using (var tx = Doc.Database.TransactionManager.StartTransaction())
            {
                var model = (BlockTableRecord)tx.GetObject(((BlockTable)tx.GetObject(Doc.Database.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                var block = model.Cast<ObjectId>().Select(id => tx.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>().Single();
                Assert.True(DwgDatabase.IsFrameBlock(block, FrameCollection.Instance, tx, out Frame frame, out _, out _, out Rotation rotation, out Rectangle rect));
                using (var form = new SelectRegionForm(new DwgDatabase(), new Jigger(), frame, FrameCollection.Instance, rect, rotation, DwgDatabase.GetMarkedFrameGeometry(block, FrameCollection.Instance, tx)))
                {
                    form.Show();
                    Application.DoEvents();
                    Assert.Equal(6, form.Controls.OfType<Button>().Count(b => b.Visible));
                    // The title region, picked with its two corners on the host's command line.
                    EvnoTec.ZaldeLix.Host.HostCommandLine.Input = new StringReader("30000,2000\n37000,4500\n");
                    ((Button)form.Controls.Find("btnRegion0", true).Single()).PerformClick();
                    Assert.Equal("已选择", form.Controls.Find("labRegion0", true).Single().Text);
                    form.Close();
                }
                tx.Commit();
            }
        }

        [Fact]
        public void WxLoginFormShowsTheOfflineCode()
        {
            using (var form = new WxLoginForm { ShowInTaskbar = true })
            {
                form.Show();
                var code = (PictureBox)form.Controls.Find("picOfflineQrcode", true).Single();
                Pump(() => code.Image != null);
                Assert.NotNull(code.Image);
                form.Close();
            }
        }

        [Fact]
        public void PrintSettingsAcceptTheirDefaults()
        {
            // OK on the untouched dialog of YCT_DYSZ: a message box instead of the dialog closing is a refusal.
            _ = FrameCollection.Instance; // the frame library, which the start writes after a passed licence check
            string refusal = null;
            bool clicked = false;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<Form>().LastOrDefault(f => f.Visible && f.Modal);
                // The click is posted, so that a message box it raises runs its loop outside this tick.
                if (form is PrintSettingForm && !clicked) { clicked = true; form.BeginInvoke(new MethodInvoker(((Button)form.Controls.Find("button_ok", true).Single()).PerformClick)); }
                else if (form != null) { refusal = refusal ?? form.Text; form.Close(); }
            };
            timer.Start();
            new Welnolia.Tormetro.BatchPlotCommands().PrintSetting();
            timer.Dispose();
            Assert.True(clicked);
            Assert.Null(refusal);
        }

        [Fact]
        public void ARefreshedSelectedFrameKeepsTheNameOfItsRow()
        {
            AddToModel(Rectangle(50000, 1000, 42000, 29700));
            ReadyToPlot();
            using (var form = new PlotForm(new DwgPrinter(), new DwgDatabase()) { ShowInTaskbar = true })
            {
                form.Show();
                var frames = (DataGridView)form.Controls.Find("dataGridView_paper", true).Single();
                Pump(() => frames.Rows.Count == 2);
                // Row 2 selected and read again, as YCT_SXXZDYLB has the plot form do.
                var second = frames.Rows[1].DataBoundItem;
                frames.ClearSelection();
                frames.Rows[1].Selected = true;
                form.RefreshSelectedFrameList();
                Pump(() => frames.Rows.Count == 2 && frames.Rows[1].DataBoundItem != second);
                Assert.NotSame(second, frames.Rows[1].DataBoundItem);
                Assert.Equal(new[] { "1", "2" }, frames.Rows.Cast<DataGridViewRow>().Select(r => ((FrameBlock)r.DataBoundItem).FileName));
                form.Close();
            }
        }

        [Fact]
        public void PrintSettingDialogsOpenOnTheSavedSettings()
        {
            using (var form = new LicenseSettingForm { LicenseEnabled = YCTSettings.Instance.EnabledLicenseService, Content = YCTSettings.Instance.LicenseServiceConfig })
            {
                form.Show();
                Application.DoEvents();
                Assert.True(form.Controls.Find("txtContent", true).Single().Visible);
                form.Close();
            }
            using (var form = new FrameManagementForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.NotEmpty(((ListBox)form.Controls.Find("frameList", true).Single()).Items);
                form.Close();
            }
            var index = ConfigurationLibrary.ReadIndex();
            using (var form = new ConfigurationExportForm(index))
            {
                form.Show();
                Application.DoEvents();
                Assert.Equal(index.Profiles.Count, ((CheckedListBox)form.Controls.Find("exportConfigurationList", true).Single()).Items.Count);
                form.Close();
            }
            using (var form = new ConfigurationNameForm("新增配置", "", index.Profiles, true) { RequireUniqueName = true })
            {
                form.Show();
                Application.DoEvents();
                Assert.Equal(index.Current, form.ReferenceName);
                form.Close();
            }
            // Ask and the catalog settings open their own modal forms: each is answered once it is up.
            WhenShown<Form>(f => ((Button)f.AcceptButton).PerformClick());
            Assert.Equal(2, ConfigurationDialogs.Ask(null, "切换配置", "当前配置有尚未保存的修改，如何处理？", "保存", "不保存", "取消"));
            decimal scale = 0;
            WhenShown<CatalogSettingForm>(f => { scale = ((NumericUpDown)f.Controls.Find("nudScale", true).Single()).Value; f.Close(); });
            Assert.False(CatalogSettingForm.GetSetting(null, YCTSettings.Instance.CatalogSetting));
            Assert.Equal(YCTSettings.Instance.CatalogSetting.Scale, scale);
        }

        [Fact]
        public void PlotFormListsTheDrawingsFramesAndPlottersOnceSignedIn()
        {
            ReadyToPlot();
            using (var form = new PlotForm(new DwgPrinter(), new DwgDatabase()) { ShowInTaskbar = true, StartPosition = FormStartPosition.CenterParent })
            {
                // Shown as the batch print command shows it (behind its licence check), over the host's window.
                form.Show(new WinWrap(HostApplication.MainWindow.Handle));
                var frames = (DataGridView)form.Controls.Find("dataGridView_paper", true).Single();
                Pump(() => frames.Rows.Count > 0);
                Assert.True(frames.Visible);
                Assert.Equal(1, frames.Rows.Count);
                var devices = (ComboBox)form.Controls.Find("comboBox_device", true).Single();
                Assert.Equal(Devices.ZPDF + ".pc5", devices.Text);
                Assert.Contains(devices.Items.Cast<object>(), d => d.ToString().EndsWith("Plotter.pc3"));
                form.Close();
            }
        }

        /// <summary>Frames inserted, the plug-in's PDF plotter and another plotter in the host's plotter folder, and the user signed in, as the plot form needs.</summary>
        private static void ReadyToPlot()
        {
            new SmartFrame(false).SmartInsertFrame(null);
            // Without its own plotter the form warns and waits.
            string plotters = ((ZWCAD.CyvovelApplication)HostApplication.CyvovelApplication).Preferences.Files.PrinterConfigPath;
            File.WriteAllText(Path.Combine(plotters, Devices.ZPDF + ".pc5"), "[Meta]\r\n");
            File.WriteAllText(Path.Combine(plotters, "Plotter.pc3"), "[Meta]\r\n");
            var login = LoginHelper.Instance;
            login.GetLoginQrcode();
            login.OfflineLogin(login.QrcodeVo.id);
        }

        /// <summary>Answers the next modal form of the type from its own message loop, once it is up.</summary>
        private static void WhenShown<TForm>(Action<TForm> answer) where TForm : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible && f.Modal);
                if (form == null) return;
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }

        /// <summary>Lets the form's own messages and background work run until it is done (at most ten seconds).</summary>
        private static void Pump(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}

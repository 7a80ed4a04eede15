/*
 * Defines the AutoCAD commands for drawing frames: inserting them, recognising existing ones,
 * setting a frame's name and number, printing in batches, printing a selection or a whole folder,
 * splitting a drawing, previewing, and print settings. Most menu commands only log and then queue
 * a second command with SendStringToExecute, often after ZOOM E, and the second command opens the
 * form. The batch print, folder print, select print and split commands share one PlotForm in
 * _plotForm. While that form is open, running any of these commands again only brings it to the
 * front. Preview runs in two steps: the form raises DisplayPreview, the handler stores the request
 * under a lock and queues YCT_PLYL, and BatchPreview then plots the stored request and shows the
 * form again.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Views.Properties;
using Welnolia.Tormetro.Views.Window;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// Command methods are instance methods, so every field below keeps its value across separate
    /// commands run on the same instance; this is how one command hands state to the command it
    /// queues.
    /// </summary>
    class BatchPlotCommands : CommandsBase
    {
        /// <summary>
        /// Set by SelectPrint and read by RunSelectPrintDialog. It is keyed by the current space
        /// name and holds at most one entry. It is reset to null when the select print form closes
        /// and after every YCT_PLYL run.
        /// </summary>
        private Dictionary<string, ObjectId[]> _selectIds;

        /// <summary>
        /// The one plot form shared by the print and split commands; null means none is open.
        /// DisposePrintForm sets it back to null, except while a preview is pending.
        /// </summary>
        private PlotForm _plotForm;

        /// <summary>
        /// Modeless frame insertion form. Its Disposed handler sets this back to null, so the next
        /// YCT_CRTF_WCS builds a new form.
        /// </summary>
        private SelectFrameForm _selectFrameForm;




        /// <summary>
        /// Plot requests copied from the last DisplayPreview event and consumed by BatchPreview;
        /// access goes through _locker.
        /// </summary>
        private List<PlotRequest> _previewRequest = new List<PlotRequest>();

        /// <summary>
        /// An empty device here, or an empty _styleSheet, means no preview is pending, and
        /// BatchPreview then does nothing.
        /// </summary>
        private string _previewDevice = string.Empty;

        private string _styleSheet = string.Empty;

        /// <summary>
        /// Guards the three preview fields between PlotForm_DisplayPreview, which fills them, and
        /// BatchPreview, which reads and clears them.
        /// </summary>
        private object _locker = new object();



        /// <summary>
        /// Last folder chosen for folder printing. It is offered as the starting folder only if it
        /// still exists on disk.
        /// </summary>
        private string _lastPrintPath = string.Empty;

        /// <summary>
        /// 插入图框
        /// </summary>
        [CommandMethod("YCT_CRTF")]
        public void InsertFrame()
        {

            Logger.Default.Debug("YCT_CRTF");
            // The dialog runs as a separate queued command. The three false arguments leave the
            // document's activation unchanged and do not echo the command.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("YCT_CRTF_WCS\n", false, false, false);
        }

        /// <summary>
        /// 插入图框-界面坐标系定点
        /// </summary>
        [CommandMethod("YCT_CRTF_WCS")]
        public void InsertFrameWCS()
        {
            Logger.Default.Debug("YCT_CRTF_WCS");
            try
            {
                // Only one insertion form exists at a time. A repeat call while it exists brings
                // it forward (if visible) and returns.
                if (_selectFrameForm == null)
                {
                    _selectFrameForm = new SelectFrameForm(new Operation.DwgDatabase(), new Operation.Jigger())
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent,
                        Displayer = new Operation.MessageDisplayer()
                    };
                }
                else
                {
                    if (_selectFrameForm.Visible)
                    {
                        if (_selectFrameForm.WindowState == FormWindowState.Minimized)
                        {
                            _selectFrameForm.WindowState = FormWindowState.Normal;
                            // After restoring from Minimized, the window is sent through Maximized
                            // and back to Normal, so it ends in the Normal state whatever it
                            // reported before.
                            if (_selectFrameForm.WindowState != FormWindowState.Maximized)
                            {
                                _selectFrameForm.WindowState = FormWindowState.Maximized;
                                _selectFrameForm.WindowState = FormWindowState.Normal;
                            }
                        }
                        _selectFrameForm.BringToFront();
                        // Setting TopMost on and then off raises the form above other windows
                        // without leaving it pinned on top.
                        _selectFrameForm.TopMost = true;
                        _selectFrameForm.TopMost = false;
                        // Flashes the form's window so the user sees it is already open.
                        Core.Win32.API.FlashWindow(_selectFrameForm.Handle, true);
                    }
                    // Returns whether or not the form is visible; a form that exists but is hidden
                    // stays hidden.
                    return;
                }
                // osmode is a bit mask. If the PER bit is set, subtracting it clears just that
                // bit, because the test has just shown it is present.
                short osmode = (short)Application.GetSystemVariable("osmode");
                bool per = false;

                if ((osmode & Operation.Osmode.PER) == Operation.Osmode.PER)
                {
                    per = true;
                    Application.SetSystemVariable("osmode", osmode - Operation.Osmode.PER);
                }

                // On dispose, osmode goes back to the full value saved here, so any other object
                // snap change made while the form was open is overwritten. The sender check keeps
                // a newer form from being set to null by an older form's event.
                _selectFrameForm.Disposed += (sender, e) =>
                {
                    if (_selectFrameForm == sender)
                    {
                        _selectFrameForm = null;
                    }
                    if (per)
                    {
                        Application.SetSystemVariable("osmode", osmode);
                    }
                    new EventAnalyticsItem("菜单点击", "点击", "插入图框", 0).UploadAsync();
                };
                // Shown modeless, with the AutoCAD main window as owner through WinWrap.
                _selectFrameForm.Show(new WinWrap(Application.MainWindow.Handle));

            }
            catch (System.Exception e)
            {
                // Errors go to the command line, to the log and to exception analytics; none are
                // rethrown.
                ACadHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
        }

        [CommandMethod("YCT_RYST")]
        public void ArbitraryInsertFrame()
        {
            Logger.Default.Debug("YCT_RYST");
            // Zooms to the drawing extents first, then queues the dialog command for any-frame
            // recognition.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nYCT_RYSTDHK\n", false, false, false);
        }

        [CommandMethod("YCT_ZNST")]
        public void SmartInsertFrame()
        {
            Logger.Default.Debug("YCT_ZNST");
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nYCT_ZNSTDHK\n", false, false, false);
        }

        [CommandMethod("YCT_ZNSTDHK")]
        public void SmartInsertFrameDialog()
        {
            // false selects the recognition mode that is not the non-standard one; YCT_RYSTDHK
            // passes true.
            ShowRecognitionDialog(false);
        }

        [CommandMethod("YCT_RYSTDHK")]
        public void ArbitraryInsertFrameDialog()
        {
            ShowRecognitionDialog(true);
        }

        /// <summary>
        /// Modal dialog. TotalCount is read after ShowDialog returns but before the form is
        /// disposed. If anything throws, totalCount stays 0. The finally block uploads the count
        /// either way, labelled by which mode ran.
        /// </summary>
        private void ShowRecognitionDialog(bool recognizeNonStandard)
        {
            Logger.Default.Debug("YCT_ZNSTDHK");
            int totalCount = 0;
            try
            {
                using (var form = new SmartInsertFrameForm(new Operation.SmartFrame(recognizeNonStandard)))
                {
                    form.ShowInTaskbar = true;
                    form.StartPosition = FormStartPosition.CenterParent;
                    form.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                    totalCount = form.TotalCount;
                }

            }
            catch (System.Exception e)
            {
                ACadHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", recognizeNonStandard ? "任意识图" : "智能识图", totalCount).UploadAsync();
            }
        }

        [CommandMethod("YCT_SZTMTH")]
        public void SetFrameName()
        {
            Logger.Default.Debug("YCT_SZTMTH");
            if (YCTSettings.Instance.WenziShibieFangshi == WenziShibieFangshi.GaoJing)
            {
                ((Autodesk.AutoCAD.Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication).ActiveDocument.SendCommand("YCT_SZTMTH_WCS\n");
            }
            else
            {
                ((Autodesk.AutoCAD.Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication).ActiveDocument.SendCommand("YCT_SZTMTH_WCS\n");
            }
        }

        [CommandMethod("YCT_SZTMTH_WCS")]
        public void SetFrameNameWcs()
        {
            Logger.Default.Debug("YCT_SZTMTH_WCS");
            try
            {
                // Any exception from selection, the transaction or the region form ends here, and
                // the usage event is still uploaded in finally.
                SelectFrameAndSetFrameName();
            }
            catch (System.Exception e)
            {
                ACadHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "设置图名图号", 0).UploadAsync();
            }
        }

        /// <summary>
        /// 批量打印
        /// </summary>
        [CommandMethod("YCT_PLDY")]
        public void BatchPrint()
        {
            Logger.Default.Debug("YCT_PLDY");
            // Zooms to extents before queuing the batch print dialog command.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nYCT_PLDYDHK\n", false, false, false);
        }


        [CommandMethod("YCT_DWJDY")]
        public void MutilFileBatchPrint()
        {
            // Unlike the other print commands, this one queues its dialog without a ZOOM first.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("YCT_DWJDYDHK\n", false, false, false);
        }

        [CommandMethod("YCT_DWJDYDHK")]
        public void RunMutilFileBatchPrintDialog()
        {
            Logger.Default.Debug("YCT_DWJDY");
            var count = 0;
            try
            {
                // Stops before any dialog if HandleLogin reports no licence and no login.
                if (!HandleLogin())
                {
                    return;
                }
                if (_plotForm == null)
                {
                    FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                    // Starts the folder dialog at the remembered folder, but only if that folder
                    // still exists.
                    if (!string.IsNullOrEmpty(_lastPrintPath) && Directory.Exists(_lastPrintPath))
                    {
                        folderBrowserDialog.SelectedPath = _lastPrintPath; // 强制设置默认路径
                    }
                    folderBrowserDialog.Description = "请选择一个包含DWG文件的文件夹";
                    // Cancelling, or choosing a folder that no longer exists, returns before a
                    // plot form is created. In that case _lastPrintPath keeps its old value.
                    if (folderBrowserDialog.ShowDialog() != DialogResult.OK || !Directory.Exists(folderBrowserDialog.SelectedPath))
                    {
                        return;
                    }
                    _lastPrintPath = folderBrowserDialog.SelectedPath;
                    _plotForm = new PlotForm(new Operation.DwgPrinter(), new Operation.DwgDatabase())
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    // Prepares the form to print the DWG files of the chosen folder, using frame
                    // recognition in its default mode.
                    _plotForm.InitFileBatchPrint(_lastPrintPath, new Operation.SmartFrame());
                    // Removing before adding leaves exactly one subscription of the preview
                    // handler.
                    _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    _plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }
                else
                {
                    // When a plot form from any of the print commands is already open, the folder
                    // dialog is skipped and that form is only brought forward.
                    if (_plotForm.Visible)
                    {
                        if (_plotForm.WindowState == FormWindowState.Minimized)
                        {
                            _plotForm.WindowState = FormWindowState.Normal;
                            if (_plotForm.WindowState != FormWindowState.Maximized)
                            {
                                _plotForm.WindowState = FormWindowState.Maximized;
                                _plotForm.WindowState = FormWindowState.Normal;
                            }
                        }
                        _plotForm.BringToFront();
                        _plotForm.TopMost = true;
                        _plotForm.TopMost = false;
                        Core.Win32.API.FlashWindow(_plotForm.Handle, true);
                    }
                    return;
                }
                // FormClosed is attached only on the path that has just created the form, so each
                // form gets one handler.
                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));
                _plotForm.FormClosed += (sender, e) => {
                    // Guards against a form that DisposePrintForm has already released.
                    if (_plotForm == null)
                        return;
                    count = _plotForm.PrintedCount;
                    // If a preview is pending, DisposePrintForm keeps the form so BatchPreview can
                    // show it again.
                    DisposePrintForm();
                    new EventAnalyticsItem("菜单点击", "点击", "批量打印", count).UploadAsync();
                };
            }
            catch (System.Exception e)
            {
                ACadHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
        }

        /// <summary>
        /// 图纸拆分
        /// </summary>
        [CommandMethod("YCT_TZCF", CommandFlags.UsePickSet)]
        public void Split()
        {
            Logger.Default.Debug("YCT_TZCF");
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nYCT_TZCFHK\n", true, false, false);
        }

        /// <summary>
        /// 选择-批量打印
        /// </summary>
        [CommandMethod("YCT_XZDY")]
        public void SelectPrint()
        {
            Logger.Default.Debug("YCT_XZDY");
            // Only visible block references on layer "tormetro" can be picked, which is the layer
            // the frames are placed on.
            SelectionFilter filter = new SelectionFilter(new TypedValue[]{
                new TypedValue((int)DxfCode.Start, "INSERT"),
                new TypedValue((int)DxfCode.LayerName, "tormetro"),
                new TypedValue((int)DxfCode.Visibility, 0)
            });
            // Uses the same filter as SelectFrameAndSetFrameName: visible block references on
            // layer "tormetro". Duplicate picks are not allowed.
            PromptSelectionResult prSel = Application.DocumentManager.MdiActiveDocument.Editor.GetSelection(new PromptSelectionOptions() { AllowDuplicates = false }, filter);

            // On cancel the earlier _selectIds value, if any, is left as it was.
            if (prSel.Status != PromptStatus.OK) return;

            // A new dictionary on each selection, holding only the current space's IDs.
            _selectIds = new Dictionary<string, ObjectId[]>();
            _selectIds[Operation.DwgDatabase.GetCurrentSpaceNameEx()] = prSel.Value.GetObjectIds();
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nYCT_XZDYDHK\n", false, false, false);
        }

        /// <summary>
        /// 运行选择打印窗口
        /// </summary>
        [CommandMethod("YCT_XZDYDHK")]
        public void RunSelectPrintDialog()
        {
            Logger.Default.Debug("YCT_XZDYDHK");
            // Running the dialog command with no stored selection does nothing.
            if (_selectIds == null) return;
            var count = 0;
            try
            {
                if (!HandleLogin())
                {
                    return;
                }
                if (_plotForm == null)
                {
                    // The selection is given to the form only when a new form is built. If a plot
                    // form is already open, it is raised and the new selection is not used.
                    _plotForm = new PlotForm(new Operation.DwgPrinter(), new Operation.DwgDatabase(_selectIds))
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    _plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }
                else
                {
                    if (_plotForm.Visible)
                    {
                        if (_plotForm.WindowState == FormWindowState.Minimized)
                        {
                            _plotForm.WindowState = FormWindowState.Normal;
                            if (_plotForm.WindowState != FormWindowState.Maximized)
                            {
                                _plotForm.WindowState = FormWindowState.Maximized;
                                _plotForm.WindowState = FormWindowState.Normal;
                            }
                        }
                        _plotForm.BringToFront();
                        _plotForm.TopMost = true;
                        _plotForm.TopMost = false;
                        Core.Win32.API.FlashWindow(_plotForm.Handle, true);
                    }
                    return;
                }
                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));
                _plotForm.FormClosed += (sender, e) => {
                    if (_plotForm == null)
                        return;
                    count = _plotForm.PrintedCount;
                    // Clears the selection so the next select print needs a new pick.
                    _selectIds = null;
                    DisposePrintForm();
                    new EventAnalyticsItem("菜单点击", "点击", "选择打印", count).UploadAsync();
                };
            }
            catch (System.Exception e)
            {
                ACadHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
        }

        /// <summary>
        /// 刷新打印图幅列表
        /// </summary>
        [CommandMethod("YCT_SXDYLB")]
        public void RefreshPrintFrameList()
        {
            Logger.Default.Debug("YCT_SXDYLB");
            // Runs only while a plot form exists; otherwise the command does nothing.
            if (_plotForm != null)
            {
                _plotForm.RefreshFrameList();
            }
        }

        /// <summary>
        /// 刷新选择打印图幅列表
        /// </summary>
        [CommandMethod("YCT_SXXZDYLB")]
        public void RefreshSelectedPrintFrameList()
        {
            Logger.Default.Debug("YCT_SXXZDYLB");
            // Runs only while a plot form exists; otherwise the command does nothing.
            if (_plotForm != null)
            {
                _plotForm.RefreshSelectedFrameList();
            }
        }

        [CommandMethod("YCT_PLDYDHK")]
        public void RunBatchPrintDialog()
        {
            Logger.Default.Debug("YCT_PLDYDHK");
            var count = 0;
            try
            {
                if (!HandleLogin())
                {
                    return;
                }
                if (_plotForm == null)
                {
                    // Built with an unfiltered DwgDatabase, unlike select print, which passes the
                    // picked IDs.
                    _plotForm = new PlotForm(new Operation.DwgPrinter(), new Operation.DwgDatabase())
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    _plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }
                else
                {
                    if (_plotForm.Visible)
                    {
                        if (_plotForm.WindowState == FormWindowState.Minimized)
                        {
                            _plotForm.WindowState = FormWindowState.Normal;
                            if (_plotForm.WindowState != FormWindowState.Maximized)
                            {
                                _plotForm.WindowState = FormWindowState.Maximized;
                                _plotForm.WindowState = FormWindowState.Normal;
                            }
                        }
                        _plotForm.BringToFront();
                        _plotForm.TopMost = true;
                        _plotForm.TopMost = false;
                        Core.Win32.API.FlashWindow(_plotForm.Handle, true);
                    }
                    return;
                }
                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));
                _plotForm.FormClosed += (sender, e) => {
                    if (_plotForm == null)
                        return;
                    count = _plotForm.PrintedCount;
                    DisposePrintForm();
                    new EventAnalyticsItem("菜单点击", "点击", "批量打印", count).UploadAsync();
                };
            }
            catch (System.Exception e)
            {
                ACadHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
        }

        [CommandMethod("YCT_TZCFHK", CommandFlags.UsePickSet)]
        public void RunSplitDialog()
        {
            Logger.Default.Debug("YCT_TZCFHK");
            var count = 0;
            try
            {
                if (!HandleLogin())
                {
                    return;
                }
                if (_plotForm == null)
                {
                    _plotForm = new PlotForm(new Operation.DwgPrinter(), new Operation.DwgDatabase())
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    // Switches the shared form into drawing split mode before it is first shown.
                    _plotForm.InitSplitDwg();
                    _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    _plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }
                else
                {
                    if (_plotForm.Visible)
                    {
                        if (_plotForm.WindowState == FormWindowState.Minimized)
                        {
                            _plotForm.WindowState = FormWindowState.Normal;
                            if (_plotForm.WindowState != FormWindowState.Maximized)
                            {
                                _plotForm.WindowState = FormWindowState.Maximized;
                                _plotForm.WindowState = FormWindowState.Normal;
                            }
                        }
                        _plotForm.BringToFront();
                        _plotForm.TopMost = true;
                        _plotForm.TopMost = false;
                        Core.Win32.API.FlashWindow(_plotForm.Handle, true);
                    }
                    return;
                }
                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));
                _plotForm.FormClosed += (sender, e) => {
                    if (_plotForm == null)
                        return;
                    count = _plotForm.PrintedCount;
                    DisposePrintForm();
                    new EventAnalyticsItem("菜单点击", "点击", "批量打印", count).UploadAsync();
                };
            }
            catch (System.Exception e)
            {
                ACadHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
        }

        /// <summary>
        /// 批量预览
        /// </summary>
        [CommandMethod("YCT_PLYL")]
        public void BatchPreview()
        {
            Logger.Default.Debug("YCT_PLYL");
            try
            {
                // Holds the lock for the whole preview run, so DisplayPreview cannot replace the
                // request partway through.
                lock (_locker)
                {
                    // With nothing pending, or no form to return to, it returns early; finally
                    // still clears _selectIds and uploads the event.
                    if (string.IsNullOrEmpty(_previewDevice) ||
                        string.IsNullOrEmpty(_styleSheet) ||
                        _plotForm == null)
                    {
                        return;
                    }
                    Operation.DwgPrinter dp = new Operation.DwgPrinter();
                    // Previews every stored request with the stored device and style sheet.
                    dp.Preview(_previewRequest, _previewDevice, _styleSheet);
                    // Clears the pending state, so running YCT_PLYL again does nothing until the
                    // form asks for another preview.
                    _previewRequest.Clear();
                    _previewDevice = string.Empty;
                    _styleSheet = string.Empty;

                    // Once IsPreviewing is false, the next close of the form lets DisposePrintForm
                    // dispose it.
                    _plotForm.IsPreviewing = false;
                    _plotForm.Show(new WinWrap(Application.MainWindow.Handle));
                }
            }
            catch (System.Exception e)
            {
                ACadHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            finally
            {
                // Runs after every preview attempt, so the stored selection is dropped even on the
                // early return.
                _selectIds = null;
                new EventAnalyticsItem("菜单点击", "点击", "预览", 0).UploadAsync();
            }
        }


        [CommandMethod("YCT_DYSZ")]
        public void PrintSetting()
        {
            Logger.Default.Debug("YCT_DYSZ");
            try
            {
                // Modal dialog, disposed by the using block when it closes; the usage event is
                // uploaded in finally.
                using (var questionForm = new PrintSettingForm(new FileNameFormat(), new Operation.DwgDatabase()))
                {
                    questionForm.ShowInTaskbar = true;
                    questionForm.StartPosition = FormStartPosition.CenterParent;
                    questionForm.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                }
            }
            catch (System.Exception e)
            {
                ACadHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "打印设置", 0).UploadAsync();
            }
        }

        /// <summary>
        /// Handler for the form's preview request. It copies the requests, device and style sheet
        /// under the lock, replacing any earlier pending request. It then queues YCT_PLYL, which
        /// reads them in a new command context.
        /// </summary>
        private void PlotForm_DisplayPreview(object sender, PreviewArg e)
        {
            lock (_locker)
            {
                _previewRequest.Clear();
                _previewRequest.AddRange(e.Requests);
                _previewDevice = e.Device;
                _styleSheet = e.StyleSheet;
            }
            // The true argument activates the document before the queued YCT_PLYL runs.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("YCT_PLYL\n", true, false, false);
        }

        /// <summary>
        /// Releases the shared plot form and unhooks the preview handler. It does nothing when
        /// there is no form.
        /// </summary>
        private void DisposePrintForm()
        {

            if (_plotForm == null)
            {
                return;
            }

            // While a preview is pending the form is kept, and _plotForm still points to it, so
            // BatchPreview can show it again.
            if (!_plotForm.IsPreviewing)
            {
                _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                _plotForm.Dispose();
                _plotForm = null;
            }

        }

        /// <summary>
        /// Holds a document lock for the whole pick-and-edit sequence. It asks for one frame block
        /// and, if the pick is a known frame, opens the region form for it.
        /// </summary>
        private void SelectFrameAndSetFrameName()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock local = doc.LockDocument())
            {
                Editor ed = doc.Editor;
                PromptSelectionOptions pso = new PromptSelectionOptions();
                pso.SingleOnly = true;
                pso.MessageForAdding = Resources.please_select_yct_frame;
                SelectionFilter filter = new SelectionFilter(new TypedValue[]{
                        new TypedValue((int)DxfCode.Start, "INSERT"),
                        new TypedValue((int)DxfCode.LayerName, "tormetro"),
                        new TypedValue((int)DxfCode.Visibility, 0)
                    });
                var times = 0;
                PromptSelectionResult prSel = ed.GetSelection(pso, filter);
                // A selection error causes a retry. Worked case: the first call plus five retries
                // make six calls. If the sixth also fails, times reaches 6, the message is written
                // and the loop ends. The non-OK status then makes the method return.
                while (prSel.Status == PromptStatus.Error)
                {
                    times++;
                    if (times > 5)
                    {
                        ACadHelper.WriteInfoMessage(Resources.unselect_yct_frame);
                        break;
                    }
                    prSel = ed.GetSelection(pso, filter);
                }
                if (prSel.Status != PromptStatus.OK) return;
                var ids = prSel.Value.GetObjectIds();
                // Continues only if exactly one object was picked.
                if (ids.Length == 1)
                {
                    ObjectId firstSelectedId = ids[0];
                    using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Opens for read and also accepts an erased object or one on a locked
                            // layer.
                            using (DBObject ent = tx.GetObject(firstSelectedId, OpenMode.ForRead, true, true))
                            {
                                // Only block references that IsFrameBlock accepts open the region
                                // form; any other pick ends silently.
                                if (ExtractFrame(ent, tx, out Frame selectedFrame, out Core.Geometry.Rectangle frameRect, out Rotation frameRotation))
                                {
                                    Form form = new SelectRegionForm(
                                        new Operation.DwgDatabase(),
                                        new Operation.Jigger(),
                                        selectedFrame,
                                        FrameCollection.Instance,
                                        frameRect,
                                        frameRotation,
                                        Operation.DwgDatabase.GetMarkedFrameGeometry(ent as BlockReference, FrameCollection.Instance, tx)
                                        );

                                    form.ShowInTaskbar = true;
                                    form.StartPosition = FormStartPosition.CenterParent;
                                    form.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                                }
                            }
                        }
                        finally
                        {
                            // Commits in finally, so the transaction is committed even if building
                            // or showing the form throws. The exception still reaches
                            // SetFrameNameWcs.
                            tx.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets null or the default rotation before returning, so callers get defined values on
        /// failure. It returns false for anything that is not a block reference or that
        /// IsFrameBlock rejects. The tolerance and base point from IsFrameBlock are not used.
        /// </summary>
        private bool ExtractFrame(DBObject ent, Transaction tx, out Frame selectedFrame,
            out Core.Geometry.Rectangle frameRect, out Rotation frameRotation)
        {
            selectedFrame = null;
            frameRect = null;
            frameRotation = Rotation.refAngle;
            if (!(ent is BlockReference))
            {
                return false;
            }
            double tolerance;
            Welnolia.Tormetro.Core.Geometry.Point3D basePoint;

            if (!Operation.DwgDatabase.IsFrameBlock(ent as BlockReference, FrameCollection.Instance, tx, out selectedFrame, out tolerance, out basePoint, out frameRotation, out frameRect))
            {
                return false;
            }
            return true;
        }

        private bool HandleLogin()
        {
            LicenseHelper.CheckCopyright();
            if (!Core.License.LicenseManager.Instance.Registered)
            {
                if (!Core.Login.LoginHelper.Instance.IsLogin)
                {
                    try
                    {
                        using (WxLoginForm frm = new WxLoginForm())
                        {
                            frm.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Default.Error("登录失败", ex);
                    }
                }

                return Core.Login.LoginHelper.Instance.IsLogin;
            }
            return true;
        }



    }
}

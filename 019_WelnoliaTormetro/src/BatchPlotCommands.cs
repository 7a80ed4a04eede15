/*
 * Registers the frame-insert, frame-recognition and plotting commands. Short entry commands mostly
 * queue a follow-up command with SendStringToExecute, often after ZOOM E, and that follow-up opens
 * a form parented to the CAD main window. The plotting commands share one modeless _plotForm: each
 * returns early while it exists, and a FormClosed handler reads the printed count and then
 * disposes it. Preview is a round trip: the form raises DisplayPreview, the handler stores the job
 * under _locker and queues YCT_PLYL, and BatchPreview plots, clears the job and shows the form
 * again.
 */
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Interop;
using GrxCAD.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.License;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Views.Window;
using Application = GrxCAD.ApplicationServices.Application;
using Exception = System.Exception;
namespace Welnolia.Tormetro
{
    class BatchPlotCommands : CommandsBase
    {
        /// <summary>
        /// Frames picked by SelectPrint, keyed by the current space name. Null means no selection
        /// is pending. It is cleared when the select-print form closes or after a preview runs.
        /// </summary>
        private Dictionary<string, ObjectId[]> _selectIds;
        private PlotForm _plotForm;
        /// <summary>
        /// Pending preview job, written by PlotForm_DisplayPreview and consumed by BatchPreview. An
        /// empty device or style sheet means nothing is pending.
        /// </summary>
        private List<PlotRequest> _previewRequest = new List<PlotRequest>();
        private string _previewDevice = string.Empty;
        private string _styleSheet = string.Empty;
        /// <summary>
        /// Guards the three preview fields between the form's event handler and the YCT_PLYL
        /// command.
        /// </summary>
        private object _locker = new object();
        /// <summary>
        /// Non-null while the frame-insert window is open, so it also acts as a single-instance
        /// guard.
        /// </summary>
        private SelectFrameForm _selectFrameForm;
        /// <summary>
        /// Last folder chosen for multi-file printing, offered again next time. It lasts only as
        /// long as this object.
        /// </summary>
        private string _lastPrintPath = string.Empty;
        public BatchPlotCommands()
        {
        }

        [CommandMethod("YCT_CRTF")]
        public void InsertFrame()
        {
            // Queues the real command instead of calling it inline, so it starts as its own
            // command once this one ends.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("YCT_CRTF_WCS\n", false, false, false);
        }

        [CommandMethod("YCT_CRTF_WCS")]
        public void InsertFrameWCS()
        {
            try
            {
                // A second call while the window is still open returns without doing anything.
                if (_selectFrameForm == null)
                {
                    _selectFrameForm = new SelectFrameForm (new DwgDatabase(), new Jigger())
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent,
                        Displayer = new MessageDisplayer()
                    };
                }
                else
                {
                    return;
                }
                //临时去除osmode的128位，以便于选择图框
                var osmode = (short)Application.GetSystemVariable("osmode");
                var ifChanged = false;
                // Subtracting the flag clears it only because this test has just shown that bit is
                // set. A subtraction while it is clear would change other snap bits.
                if (((osmode) & Osmode.PER) == Osmode.PER)
                {
                    ifChanged = true;
                    Application.SetSystemVariable("osmode", osmode - Osmode.PER);
                }
                // The original osmode and ifChanged are captured here and restored only when the
                // window is disposed, so snapping stays changed while the window is open. The
                // field is cleared only if it still refers to this window.
                _selectFrameForm.Disposed += (sender, e) =>
                {
                    if (_selectFrameForm == sender)
                    {
                        _selectFrameForm = null;
                    }
                    //恢复osmode
                    if (ifChanged)
                    {
                        Application.SetSystemVariable("osmode", osmode);
                    }
                    EventAnalyticsItem item = new EventAnalyticsItem("菜单点击", "点击", "插入图框");
                    item.UploadAsync();
                };

                _selectFrameForm.Show(new WinWrap(Application.MainWindow.Handle));
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                ExceptionAnalyticsItem item = new ExceptionAnalyticsItem(ex);
                item.UploadAsync();
            }
        }

        [CommandMethod("YCT_RYST")]
        public void ArbitraryInsertFrame()
        {
            // ZOOM E runs first, so the recognition dialog starts with the drawing zoomed to its
            // extents.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nYCT_RYSTDHK\n", false, false, false);
        }

        [CommandMethod("YCT_ZNST")]
        public void SmartInsertFrame()
        {
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nYCT_ZNSTDHK\n", false, false, false);
        }

        [CommandMethod("YCT_ZNSTDHK")]
        public void SmartInsertFrameDialog()
        {
            ShowRecognitionDialog(false);
        }

        [CommandMethod("YCT_RYSTDHK")]
        public void ArbitraryInsertFrameDialog()
        {
            ShowRecognitionDialog(true);
        }

        /// <summary>
        /// Shows the recognition form modally, and recognizeNonStandard chooses between the two
        /// modes. If the form throws, count stays 0 and the finally logs the event with that 0.
        /// </summary>
        private void ShowRecognitionDialog(bool recognizeNonStandard)
        {
            var count = 0;
            try
            {
                using (SmartInsertFrameForm frm = new SmartInsertFrameForm(new SmartFrame(recognizeNonStandard))
                {
                    ShowInTaskbar = true,
                    StartPosition = FormStartPosition.CenterParent
                })
                {
                    frm.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                    // TotalCount is read before the using block disposes the form.
                    count = frm.TotalCount;
                }
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                ExceptionAnalyticsItem item = new ExceptionAnalyticsItem(ex);
                item.UploadAsync();
            }
            finally
            {
                EventAnalyticsItem item = new EventAnalyticsItem("菜单点击", "点击", recognizeNonStandard ? "任意识图" : "智能识图", count);
                item.UploadAsync();
            }
        }

        [CommandMethod("YCT_SZTMTH")]
        public void SetFrameName()
        {
            if (YCTSettings.Instance.WenziShibieFangshi == TextRegFangshi.OCR_X64_NEW)
            {
                ((GcadApplication)Application.AcadApplication).ActiveDocument.SendCommand("YCT_SZTMTH_WCS\n");
            }
            else
            {
                ((GcadApplication)Application.AcadApplication).ActiveDocument.SendCommand("YCT_SZTMTH_WCS\n");
            }
        }

        [CommandMethod("YCT_SZTMTH_WCS")]
        public void SetFrameNameWcs()
        {
            try
            {
                SelectFrameAndSetFrameName();
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                ExceptionAnalyticsItem item = new ExceptionAnalyticsItem(ex);
                item.UploadAsync();
            }
            finally
            {
                EventAnalyticsItem item = new EventAnalyticsItem("菜单点击", "点击", "设置图名图号");
                item.UploadAsync();
            }
        }

        [CommandMethod("YCT_PLDY")]
        public void BatchPrint()
        {
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nYCT_PLDYDHK\n", false, false, false);
        }

        [CommandMethod("YCT_DWJDY")]
        public void MutilFileBatchPrint()
        {
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("YCT_DWJDYDHK\n", false, false, false);
        }

        [CommandMethod("YCT_DWJDYDHK")]
        public void RunMutilFileBatchPrintDialog()
        {
            Logger.Default.Debug("YCT_DWJDY");
            int count = 0;
            try
            {
                // This is the licence or login gate. When HandleLogin returns false, the command
                // ends with nothing shown.
                if (!HandleLogin())
                {
                    return;
                }
                // Only one plot form can exist at a time. Calling again while one is open takes
                // the else branch and does nothing.
                if (_plotForm == null)
                {
                    FolderBrowserDialog dlg = new FolderBrowserDialog();
                    // The previous folder is reused only if it still exists; otherwise the dialog
                    // uses its default.
                    if (!string.IsNullOrEmpty(_lastPrintPath) && Directory.Exists(_lastPrintPath))
                    {
                        dlg.SelectedPath = _lastPrintPath;
                    }

                    dlg.Description = "请选择一个包含DWG文件的文件夹";
                    if (dlg.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    if (!Directory.Exists(dlg.SelectedPath))
                    {
                        return;
                    }

                    _lastPrintPath = dlg.SelectedPath;

                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase())
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    _plotForm.InitFileBatchPrint(_lastPrintPath, new SmartFrame());
                    // Removing the handler before adding it keeps it from being attached twice. On
                    // a fresh form the removal does nothing.
                    _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    _plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }
                else
                {
                    return;
                }
                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));
                // The form is modeless, so this method returns right after Show and the close
                // handler does the cleanup later. PrintedCount must be read before
                // DisposePrintForm may dispose the form.
                _plotForm.FormClosed += (sender, e) =>
                {
                    count = _plotForm.PrintedCount;
                    DisposePrintForm();
                    EventAnalyticsItem item = new EventAnalyticsItem("菜单点击", "点击", "批量打印", count);
                    item.UploadAsync();
                };
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                ExceptionAnalyticsItem item = new ExceptionAnalyticsItem(ex);
                item.UploadAsync();
            }
        }

        [CommandMethod("YCT_TZCF", CommandFlags.UsePickSet)]
        public void Split()
        {
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nYCT_TZCFHK\n", true, false, false);
        }

        [CommandMethod("YCT_XZDY")]
        public void SelectPrint()
        {
            // DXF group codes: 0 restricts the selection to block references, 8 to the "tormetro"
            // layer, and 60 = 0 to visible entities only.
            var frameTypeCriteria = new SelectionFilter(new TypedValue[]
            {
                    new TypedValue(0, "INSERT"),
                    new TypedValue(8, "tormetro"),
                    new TypedValue(60, 0)
            });

            // AllowDuplicates false drops repeated picks of the same frame.
            var result = Application.DocumentManager.MdiActiveDocument.Editor.GetSelection(
                new PromptSelectionOptions
                {
                    AllowDuplicates = false
                }, frameTypeCriteria);
            if (result.Status != PromptStatus.OK)
            {
                return;
            }
            // A fresh dictionary replaces any earlier selection, and only the current space's ids
            // are stored.
            _selectIds = new Dictionary<string, ObjectId[]>();
            _selectIds[DwgDatabase.GetCurrentSpaceNameEx()] = result.Value.GetObjectIds();
            // The ids must be stored before queuing, because YCT_XZDYDHK runs later as a separate
            // command and reads them from _selectIds.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ZOOM\nE\nYCT_XZDYDHK\n", false, false, false);
        }

        [CommandMethod("YCT_XZDYDHK")]
        public void RunSelectPrintDialog()
        {
            // Without a pending selection from YCT_XZDY there is nothing to print.
            if (_selectIds == null)
            {
                return;
            }
            int count = 0;
            try
            {
                if (!HandleLogin())
                {
                    return;
                }
                if (_plotForm == null)
                {
                    // Here DwgDatabase is built from the stored selection, while the other plot
                    // commands use the empty constructor.
                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase(_selectIds))
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    _plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }
                else
                {
                    // _selectIds is left set here, so it stays pending until a plot form closes or
                    // a preview runs.
                    return;
                }
                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));
                _plotForm.FormClosed += (sender, e) =>
                {
                    count = _plotForm.PrintedCount;
                    _selectIds = null;
                    DisposePrintForm();
                    EventAnalyticsItem item = new EventAnalyticsItem("菜单点击", "点击", "选择打印", count);
                    item.UploadAsync();
                };
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                ExceptionAnalyticsItem item = new ExceptionAnalyticsItem(ex);
                item.UploadAsync();
            }
        }

        [CommandMethod("YCT_SXDYLB")]
        public void RefreshPrintFrameList()
        {
            // The refresh commands act only while a plot form is open.
            if (_plotForm != null)
            {
                _plotForm.RefreshFrameList();
            }
        }

        [CommandMethod("YCT_SXXZDYLB")]
        public void RefreshSelectedPrintFrameList()
        {
            if (_plotForm != null)
            {
                _plotForm.RefreshSelectedFrameList();
            }
        }

        [CommandMethod("YCT_PLDYDHK")]
        public void RunBatchPrintDialog()
        {
            int count = 0;
            try
            {
                if (!HandleLogin())
                {
                    return;
                }
                if (_plotForm == null)
                {
                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase())
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    _plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }
                else
                {
                    return;
                }
                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));
                _plotForm.FormClosed += (sender, e) =>
                {
                    count = _plotForm.PrintedCount;
                    DisposePrintForm();
                    EventAnalyticsItem item = new EventAnalyticsItem("菜单点击", "点击", "批量打印", count);
                    item.UploadAsync();
                };
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                ExceptionAnalyticsItem item = new ExceptionAnalyticsItem(ex);
                item.UploadAsync();
            }
        }

        [CommandMethod("YCT_TZCFHK", CommandFlags.UsePickSet)]
        public void RunSplitDialog()
        {
            int count = 0;
            try
            {
                if (!HandleLogin())
                {
                    return;
                }
                if (_plotForm == null)
                {
                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase())
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    // InitSplitDwg puts the shared form into split mode before it is shown.
                    _plotForm.InitSplitDwg();
                    _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    _plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }
                else
                {
                    return;
                }
                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));
                _plotForm.FormClosed += (sender, e) =>
                {
                    count = _plotForm.PrintedCount;
                    DisposePrintForm();
                    EventAnalyticsItem item = new EventAnalyticsItem("菜单点击", "点击", "批量打印", count);
                    item.UploadAsync();
                };
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                ExceptionAnalyticsItem item = new ExceptionAnalyticsItem(ex);
                item.UploadAsync();
            }
        }

        [CommandMethod("YCT_PLYL")]
        public void BatchPreview()
        {
            try
            {
                // The job is read under the same lock the event handler writes with, so it is
                // never seen half replaced.
                lock (_locker)
                {
                    // When any part is missing, the command returns here and skips the inner
                    // finally, so the form is not shown again. The outer finally still clears
                    // _selectIds and logs the click.
                    if (string.IsNullOrEmpty(_previewDevice)
                        || string.IsNullOrEmpty(_styleSheet)
                        || _plotForm == null)
                    {
                        return;
                    }

                    DwgPrinter dp = new DwgPrinter();
                    try
                    {
                        dp.Preview(_previewRequest, _previewDevice, _styleSheet);
                    }
                    finally
                    {
                        // The job is cleared even when Preview throws, so a failed job is not
                        // replayed by the next YCT_PLYL.
                        _previewRequest.Clear();
                        _previewDevice = string.Empty;
                        _styleSheet = string.Empty;

                        // IsPreviewing is reset before Show, so a later close can dispose the form
                        // again.
                        _plotForm.IsPreviewing = false;
                        _plotForm.Show(new WinWrap(Application.MainWindow.Handle));
                    }
                }
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                ExceptionAnalyticsItem item = new ExceptionAnalyticsItem(ex);
                item.UploadAsync();
            }
            finally
            {
                _selectIds = null;
                EventAnalyticsItem item = new EventAnalyticsItem("菜单点击", "点击", "预览");
                item.UploadAsync();
            }
        }

        [CommandMethod("YCT_DYSZ")]
        public void PrintSetting()
        {
            try
            {
                using (PrintSettingForm pf = new PrintSettingForm(new FileNameFormat(), new DwgDatabase())
                {
                    ShowInTaskbar = true,
                    StartPosition = FormStartPosition.CenterParent
                })
                {
                    pf.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                }
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                ExceptionAnalyticsItem item = new ExceptionAnalyticsItem(ex);
                item.UploadAsync();
            }
            finally
            {
                EventAnalyticsItem item = new EventAnalyticsItem("菜单点击", "点击", "打印设置");
                item.UploadAsync();
            }
        }

        /// <summary>
        /// Copies the requests into its own list under the lock, then queues YCT_PLYL so the
        /// preview runs as a CAD command rather than inside the form's event. The activate flag is
        /// true.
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
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("YCT_PLYL\n", true, false, false);
        }

        /// <summary>
        /// Detaches the preview handler and disposes the shared form unless a preview is in
        /// progress. During a preview the form is kept so BatchPreview can show it again, and
        /// _plotForm stays non-null, which blocks new plot dialogs until then.
        /// </summary>
        private void DisposePrintForm()
        {
            if (_plotForm == null)
            {
                return;
            }
            if (!_plotForm.IsPreviewing)
            {
                _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                _plotForm.Dispose();
                _plotForm = null;
            }
        }


        /// <summary>
        /// 选择图框设置图名图号
        /// </summary>
        private void SelectFrameAndSetFrameName()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                PromptSelectionOptions pso = new PromptSelectionOptions();
                pso.SingleOnly = true;
                pso.MessageForAdding = Views.Properties.Resources.please_select_yct_frame;
                var frameTypeCriteria = new SelectionFilter(new TypedValue[]
                {
                    new TypedValue(0, "INSERT"),
                    new TypedValue(8, "tormetro"),
                    new TypedValue(60, 0)
                });

                var count = 0;
                var result = ed.GetSelection(pso, frameTypeCriteria);
                // Only the Error status triggers a retry; cancel and other statuses leave the loop
                // at once. Trace: the first call plus five retries makes six attempts. If the
                // sixth also fails, count becomes 6, the message prints and the loop breaks with
                // Error, so the next check returns.
                while (result.Status == PromptStatus.Error)
                {
                    count++;
                    if (count > 5)
                    {
                        GcadHelper.WriteInfoMessage(Views.Properties.Resources.unselect_yct_frame);
                        break;
                    }
                    result =ed.GetSelection(pso, frameTypeCriteria);
                }

                if (result.Status != PromptStatus.OK)
                {
                    return;
                }
                ObjectId[] selectedIds = result.Value.GetObjectIds();
                // Work continues only when exactly one id came back; any other count ends
                // silently.
                if (selectedIds.Length == 1)
                {
                    ObjectId objId = selectedIds[0];
                    using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The two trailing true arguments open the object even if it is erased
                            // or on a locked layer.
                            using (DBObject ent = tx.GetObject(objId, OpenMode.ForRead, true, true))
                            {
                                // A block that is not a recognised frame falls through without a
                                // dialog.
                                if (ExtractFrame(ent, tx, out var selectedFrame, out var frameRect, out var frameRotation))
                                {
                                    Form frm = new SelectRegionForm (new DwgDatabase(),
                                        new Jigger(),
                                        selectedFrame,
                                        FrameCollection.Instance,
                                        frameRect,
                                        frameRotation,
                                        DwgDatabase.GetMarkedFrameGeometry(ent as BlockReference, FrameCollection.Instance, tx)
                                    )
                                    {
                                        ShowInTaskbar = true,
                                        StartPosition = FormStartPosition.CenterParent
                                    };
                                    // The modal dialog runs while the transaction is still open,
                                    // so the transaction spans the whole dialog.
                                    frm.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                                }
                            }
                        }
                        finally
                        {
                            // Committed in finally, so the transaction also ends when the dialog
                            // throws. The exception still reaches SetFrameNameWcs, which reports
                            // it.
                            tx.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The out values get defaults first because they must be assigned before the early return
        /// for non-blocks. Two outputs of IsFrameBlock are discarded.
        /// </summary>
        private bool ExtractFrame(DBObject ent, Transaction tx, out Frame selectedFrame, out Rectangle frameRect, out Rotation frameRotation)
        {
            selectedFrame = null;
            frameRect = null;
            frameRotation = Rotation.Vertical;
            if (!(ent is BlockReference))
            {
                return false;
            }
            return DwgDatabase.IsFrameBlock(
                 ent as BlockReference,
                 FrameCollection.Instance,
                 tx,
                 out selectedFrame,
                 out _,
                 out _,
                 out frameRotation,
                 out frameRect
            );
        }

        /// <summary>
        /// CheckCopyright runs on every call. A registered licence returns true at once. Otherwise
        /// the login dialog is shown if the user is not logged in, and the result is the login
        /// state afterwards. A failure in the dialog is only logged, so the result still comes from
        /// IsLogin.
        /// </summary>
        private bool HandleLogin()
        {
            LicenseHelper.CheckCopyright();
            if (!LicenseManager.Instance.Registered)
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
                    catch (Exception ex)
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

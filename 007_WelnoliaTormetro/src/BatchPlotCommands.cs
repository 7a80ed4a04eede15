/*
 * Registers CAD commands that insert and recognize drawing frames, set frame names, and run batch,
 * selected, folder-based and split printing through one shared plot window. Thin entry commands
 * queue a follow-up command with SendStringToExecute, often after ZOOM E, and the follow-up opens
 * the dialog. At most one PlotForm exists at a time. Each print command checks _plotForm, passes
 * HandleLogin, creates the form and hooks DisplayPreview, and closing the form disposes it unless
 * a preview is pending. A preview passes the form's requests under _locker to YCT_PLYL, which runs
 * it and shows the form again. Each command reports usage or exceptions to analytics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Runtime;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Views.Properties;
using Welnolia.Tormetro.Views.Window;
using Application = EvnoTec.ZaldeLix.ApplicationServices.Application;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// 批量打印命令（命令以BATCHPLOT_开头）
    /// </summary>
    internal class BatchPlotCommands : CommandsBase
    {
        #region Field

        /// <summary>
        /// Selection handed from YCT_XZDY to YCT_XZDYDHK, keyed by space name. It is set to null
        /// when the selected-print form closes and on every YCT_PLYL run. While it is null,
        /// YCT_XZDYDHK does nothing.
        /// </summary>
        private Dictionary<String, ObjectId[]> _selectIds;

        /// <summary>
        /// 出图窗口
        /// </summary>
        private PlotForm _plotForm = null;

        /// <summary>
        /// 选择图框框选范围窗口(用于截屏)
        /// </summary>
        private SelectFrameForm _selectFrameForm = null;

        /// <summary>
        /// 预览请求
        /// </summary>
        private List<PlotRequest> _previewRequest = new List<PlotRequest>();

        /// <summary>
        /// 预览打印设备
        /// </summary>
        private string _previewDevice = string.Empty;

        /// <summary>
        /// 预览样式表
        /// </summary>
        private string _styleSheet = string.Empty;

        /// <summary>
        /// 用于线程同步的锁
        /// </summary>
        private Object _locker = new Object();

        /// <summary>
        /// 最近选择的打印路径
        /// </summary>
        private string _lastPrintPath = string.Empty;

        #endregion

        #region Command - Frame

        /// <summary>
        /// （名称）插入图框
        /// </summary>
        [CommandMethod("YCT_CRTF")]
        public void InsertFrame()
        {
            // Queues YCT_CRTF_WCS instead of calling InsertFrameWCS directly, so the work runs as
            // its own command in the active document.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute($"YCT_CRTF_WCS\n", false, false, false);
        }

        /// <summary>
        /// 当前坐标系下插入图框
        /// </summary>
        [CommandMethod("YCT_CRTF_WCS")]
        public void InsertFrameWCS()
        {
            try
            {
                // Allows one frame-selection window at a time: a second call while one exists
                // returns at once. The Disposed handler below clears the field again.
                if (_selectFrameForm != null) return;

                //实例化矩形框选查询窗口
                _selectFrameForm = new SelectFrameForm(new DwgDatabase(), new Jigger())
                {
                    ShowInTaskbar = true,
                    StartPosition = FormStartPosition.CenterParent,
                    Displayer = new MessageDisplayer()
                };

                // The original osmode is captured by the Disposed lambda and written back there,
                // but only if this method changed it.
                short osmode = (short)Application.GetSystemVariable("osmode");
                bool isNeedResetOsmode = false;
                //临时关闭osmode的开启'插入基点'选项
                if ((osmode & Osmode.PER) == Osmode.PER)
                {
                    isNeedResetOsmode = true;
                    // Subtracting clears only the PER bit, because the test above guarantees the
                    // bit is set. For example, osmode with PER plus other flags becomes the same
                    // flags without PER.
                    Application.SetSystemVariable("osmode", osmode - Osmode.PER);
                }

                _selectFrameForm.Disposed += (sender, e) =>
                {
                    // Checking sender means a Disposed event from an older window cannot clear the
                    // field after a newer window has replaced it.
                    if (_selectFrameForm == sender) _selectFrameForm = null;
                    //恢复临时关闭osmode的'插入基点'选项
                    if (isNeedResetOsmode) Application.SetSystemVariable("osmode", osmode);
                   
                    // The usage event is sent on dispose, so it is recorded once per window
                    // however it was closed.
                    new EventAnalyticsItem("菜单点击", "点击", "插入图框").UploadAsync();
                };
                // Show is modeless, so the method returns while the window stays open. That is why
                // the restore and cleanup work lives in the Disposed handler.
                _selectFrameForm.Show(new WinWrap(Application.MainWindow.Handle));
            }
            catch (System.Exception e)
            {
                // Shared error pattern: the message goes to the command line, the exception is
                // logged and uploaded, and the command ends without rethrowing.
                CyvovelHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
        }

        /// <summary>
        /// （名称）任意识图插入图框
        /// </summary>
        [CommandMethod("YCT_RYST")]
        public void ArbitraryInsertFrame()
        {
            // Queues ZOOM with option E and then YCT_RYSTDHK, so the extents zoom runs before the
            // recognition dialog opens.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute($"ZOOM\nE\nYCT_RYSTDHK\n", false, false, false);
        }

        /// <summary>
        /// （名称）智能识图插入图框
        /// </summary>
        [CommandMethod("YCT_ZNST")]
        public void SmartInsertFrame()
        {
            // Same sequence as YCT_RYST but ends in YCT_ZNSTDHK, which passes false to
            // ShowRecognitionDialog.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute($"ZOOM\nE\nYCT_ZNSTDHK\n", false, false, false);
        }

        /// <summary>
        /// 智能插入图框对话框
        /// </summary>
        [CommandMethod("YCT_ZNSTDHK")]
        public void SmartInsertFrameDialog()
        {
            ShowRecognitionDialog(false);
        }

        /// <summary>
        /// 任意识图插入图框对话框
        /// </summary>
        [CommandMethod("YCT_RYSTDHK")]
        public void ArbitraryInsertFrameDialog()
        {
            ShowRecognitionDialog(true);
        }

        /// <summary>
        /// 显示截屏识别对话框
        /// </summary>
        /// <param name="recognizeNonStandard">是否是识别非标规格的图框</param>
        private void ShowRecognitionDialog(bool recognizeNonStandard)
        {
            // Declared outside try so that finally can report it. It stays 0 if the dialog throws
            // before TotalCount is read.
            int insertCount = 0;
            try
            {
                // The flag goes into SmartFrame; the same form class serves both smart and
                // arbitrary recognition.
                using (var smartInsertFrameForm = new SmartInsertFrameForm(new SmartFrame(recognizeNonStandard)))
                {
                    smartInsertFrameForm.ShowInTaskbar = true;
                    smartInsertFrameForm.StartPosition = FormStartPosition.CenterParent;
                    smartInsertFrameForm.ShowDialog(new WinWrap(Application.MainWindow.Handle));

                    // Read while the form is still alive, before the using block disposes it.
                    insertCount = smartInsertFrameForm.TotalCount;
                }

            }
            catch (System.Exception ex)
            {
                CyvovelHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                // Runs after success or a caught exception. True reports 任意识图, false reports 智能识图,
                // each with the insert count.
                new EventAnalyticsItem("菜单点击", "点击", recognizeNonStandard ? "任意识图" : "智能识图", insertCount).UploadAsync();
            }
        }

        /// <summary>
        /// 设置图纸名称图框编号
        /// </summary>
        [CommandMethod("YCT_SZTMTH")]
        public void SetFrameName()
        {
            // Every recognition mode queues the same command.
            string command = $"YCT_SZTMTH_WCS\n";
            ((ZWCAD.CyvovelApplication)Application.CyvovelApplication).ActiveDocument.SendCommand(command);
        }

        /// <summary>
        /// 在WCS坐标系下设置图纸名称图框编号
        /// </summary>
        [CommandMethod("YCT_SZTMTH_WCS")]
        public void SetFrameNameWcs()
        {
            try
            {
                // All selection and dialog work happens in SelectFrameAndSetFrameName. Its
                // exceptions are caught here, and the usage event in finally is sent either way.
                SelectFrameAndSetFrameName();
            }
            catch (System.Exception ex)
            {
                CyvovelHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "设置图名图号").UploadAsync();
            }
        }

        #endregion

        #region Command - Print

        /// <summary>
        /// 批量打印模型
        /// </summary>
        [CommandMethod("YCT_PLDY")]
        public void BatchPrint()
        {
            // Queues an extents zoom and then YCT_PLDYDHK, which opens the plot form on the
            // current drawing.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute($"ZOOM\nE\nYCT_PLDYDHK\n", false, false, false);
        }

        /// <summary>
        /// 多文件批量打印
        /// </summary>
        [CommandMethod("YCT_DWJDY")]
        public void MutilFileBatchPrint()
        {
            // Unlike the other print entries, no ZOOM is queued before the dialog command.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute($"YCT_DWJDYDHK\n", false, false, false);
        }

        /// <summary>
        /// 根据选择的文件夹进行批量打印
        /// 选择一个文件夹，自动识别其中的所有dwg文件并进行打印
        /// </summary>
        [CommandMethod("YCT_DWJDYDHK")]
        public void RunMutilFileBatchPrintDialog()
        {
            Logger.Default.Debug("YCT_DWJDY");
            // Set only inside the FormClosed lambda and reported there; the method itself has
            // returned long before.
            int printedCount = 0;
            try
            {
                // If HandleLogin returns false, the command ends before any folder dialog appears.
                if (!HandleLogin())
                    return;

                // When a plot form already exists, the command returns without asking for a
                // folder, so one print session runs at a time.
                if (_plotForm == null)
                {
                    // 让用户选择文件夹
                    System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                    
                    // 设置默认目录
                    if (!string.IsNullOrEmpty(_lastPrintPath) && System.IO.Directory.Exists(_lastPrintPath))
                    {
                        // The last confirmed folder is preselected only if it still exists;
                        // otherwise the dialog opens at its default.
                        folderDialog.SelectedPath = _lastPrintPath;
                    }
                    
                    folderDialog.Description = "请选择一个包含DWG文件的文件夹";
                    System.Windows.Forms.DialogResult dialogResult = folderDialog.ShowDialog();
                    // Cancelling, or a confirmed path that no longer exists, ends the command
                    // before any form is created or _lastPrintPath changes.
                    if (dialogResult != System.Windows.Forms.DialogResult.OK || !System.IO.Directory.Exists(folderDialog.SelectedPath))
                        return;

                    // 更新最近选择的路径
                    _lastPrintPath = folderDialog.SelectedPath;

                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase())
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    // InitFileBatchPrint with the folder and a default SmartFrame is what sets
                    // this session apart from YCT_PLDYDHK, which builds the same form without it.
                    _plotForm.InitFileBatchPrint(_lastPrintPath, new SmartFrame());
                    // Unsubscribing before subscribing leaves PlotForm_DisplayPreview attached
                    // once on this new form.
                    _plotForm.DisplayPreview -= new DisplayPreviewEventHandler(PlotForm_DisplayPreview);
                    _plotForm.DisplayPreview += new DisplayPreviewEventHandler(PlotForm_DisplayPreview);
                }
                else
                    return;

                // The form is modeless, so the command returns here and the results are collected
                // in the FormClosed handler.
                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));

                _plotForm.FormClosed += (sender, e) =>
                {
                    // PrintedCount is read before DisposePrintForm, which can set _plotForm to
                    // null.
                    printedCount = _plotForm.PrintedCount;
                    // If a preview is in progress, DisposePrintForm keeps the form, because
                    // YCT_PLYL shows it again afterwards.
                    DisposePrintForm();
                    new EventAnalyticsItem("菜单点击", "点击", "批量打印", printedCount).UploadAsync();
                };
            }
            catch (System.Exception ex)
            {
                CyvovelHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// 图纸整厘
        /// </summary>
        [CommandMethod("YCT_TZCF", CommandFlags.Redraw)]
        public void Split()
        {
            // Same zoom-then-dialog pattern as YCT_PLDY, but the second argument is true, as in
            // PlotForm_DisplayPreview.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute($"ZOOM\nE\nYCT_TZCFHK\n", true, false, false);
        }

        /// <summary>
        /// 选择打印
        /// </summary>
        [CommandMethod("YCT_XZDY")]
        public void SelectPrint()
        {
            // Only block references on layer "tormetro" that carry no attributes are accepted as
            // frames.
            SelectionFilter filter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Start,"INSERT"),
                new TypedValue((int)DxfCode.LayerName,"tormetro"),
                new TypedValue((int)DxfCode.BlockIsAttributesFollowing,0)
            });
            // Any status other than OK ends the command before _selectIds is touched.
            PromptSelectionResult result = Application.DocumentManager.MdiActiveDocument.Editor.GetSelection(new PromptSelectionOptions { AllowDuplicates = false }, filter);
            if (result.Status != PromptStatus.OK)
                return;

            // A new dictionary replaces any earlier selection. Only the current space's ids are
            // stored, under the name returned by GetCurrentSpaceNameEx.
            _selectIds = new Dictionary<string, ObjectId[]>();
            _selectIds[DwgDatabase.GetCurrentSpaceNameEx()] = result.Value.GetObjectIds();
            // The ids are kept in _selectIds because YCT_XZDYDHK runs later as a separate queued
            // command.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute($"ZOOM\nE\nYCT_XZDYDHK\n", false, false, false);
        }

        /// <summary>
        /// 显示选择打印窗口
        /// </summary>
        [CommandMethod("YCT_XZDYDHK")]
        public void RunSelectPrintDialog()
        {
            // Without a prior YCT_XZDY selection, or after it was cleared, this command does
            // nothing.
            if (_selectIds == null)
                return;

            int printedCount = 0;
            try
            {
                if (!HandleLogin())
                    return;

                if (_plotForm == null)
                {
                    // Unlike the other print sessions, the DwgDatabase here is built from the
                    // stored selection.
                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase(_selectIds))
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    _plotForm.DisplayPreview -= new DisplayPreviewEventHandler(PlotForm_DisplayPreview);
                    _plotForm.DisplayPreview += new DisplayPreviewEventHandler(PlotForm_DisplayPreview);
                }
                else
                    return;

                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));

                _plotForm.FormClosed += (sender, e) =>
                {
                    printedCount = _plotForm.PrintedCount;
                    // Clearing the selection here means a later YCT_XZDYDHK without a new YCT_XZDY
                    // returns at the null check.
                    _selectIds = null;
                    DisposePrintForm();
                    new EventAnalyticsItem("菜单点击", "点击", "选择打印", printedCount).UploadAsync();
                };
            }
            catch (System.Exception ex)
            {
                CyvovelHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// 刷新打印图框列表的命令
        /// </summary>
        [CommandMethod("YCT_SXDYLB")]
        public void RefreshPrintFrameList()
        {
            // Both refresh commands act on whichever plot form is open and do nothing when none
            // exists.
            if (_plotForm != null)
                _plotForm.RefreshFrameList();
        }

        /// <summary>
        /// 刷新选择打印图框列表的命令
        /// </summary>
        [CommandMethod("YCT_SXXZDYLB")]
        public void RefreshSelectedPrintFrameList()
        {
            if (_plotForm != null)
                _plotForm.RefreshSelectedFrameList();
        }

        /// <summary>
        /// 批量打印模型
        /// </summary>
        [CommandMethod("YCT_PLDYDHK")]
        public void RunBatchPrintDialog()
        {
            int printedCount = 0;
            try
            {
                if (!HandleLogin())
                    return;

                // Plain session: a parameterless DwgDatabase and no Init call, in contrast to the
                // folder and split variants.
                if (_plotForm == null)
                {
                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase())
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    _plotForm.DisplayPreview -= new DisplayPreviewEventHandler(PlotForm_DisplayPreview);
                    _plotForm.DisplayPreview += new DisplayPreviewEventHandler(PlotForm_DisplayPreview);
                }
                else
                    return;

                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));

                _plotForm.FormClosed += (sender, e) =>
                {
                    printedCount = _plotForm.PrintedCount;
                    DisposePrintForm();
                    new EventAnalyticsItem("菜单点击", "点击", "批量打印", printedCount).UploadAsync();
                };
            }
            catch (System.Exception e)
            {
                CyvovelHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
        }

        /// <summary>
        /// 整厘图纸
        /// </summary>
        [CommandMethod("YCT_TZCFHK", CommandFlags.Redraw)]
        public void RunSplitDialog()
        {
            int printedCount = 0;
            try
            {
                if (!HandleLogin())
                    return;

                if (_plotForm == null)
                {
                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase())
                    {
                        ShowInTaskbar = true,
                        StartPosition = FormStartPosition.CenterParent
                    };
                    // InitSplitDwg is the only difference from RunBatchPrintDialog. Its close
                    // event is reported under the same 批量打印 label.
                    _plotForm.InitSplitDwg();
                    _plotForm.DisplayPreview -= new DisplayPreviewEventHandler(PlotForm_DisplayPreview);
                    _plotForm.DisplayPreview += new DisplayPreviewEventHandler(PlotForm_DisplayPreview);
                }
                else
                    return;

                _plotForm.Show(new WinWrap(Application.MainWindow.Handle));

                _plotForm.FormClosed += (sender, e) =>
                {
                    printedCount = _plotForm.PrintedCount;
                    DisposePrintForm();
                    new EventAnalyticsItem("菜单点击", "点击", "批量打印", printedCount).UploadAsync();
                };
            }
            catch (System.Exception e)
            {
                CyvovelHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
        }

        /// <summary>
        /// 预览
        /// </summary>
        [CommandMethod("YCT_PLYL")]
        public void BatchPreview()
        {
            try
            {
                // Takes the same lock as PlotForm_DisplayPreview, so requests, device and style
                // sheet are read as one consistent set.
                lock (_locker)
                {
                    // An empty device or style sheet, or no form, means no preview is pending. The
                    // command returns, but finally still clears _selectIds and sends the event.
                    if (string.IsNullOrEmpty(_previewDevice) || string.IsNullOrEmpty(_styleSheet) || _plotForm == null)
                        return;

                    DwgPrinter printHelper = new DwgPrinter();
                    printHelper.Preview(_previewRequest, _previewDevice, _styleSheet);

                    // Pending state is cleared after the preview, so a repeated YCT_PLYL without a
                    // new event returns at the check above.
                    _previewRequest.Clear();
                    _previewDevice = string.Empty;
                    _styleSheet = string.Empty;

                    // Resetting IsPreviewing lets DisposePrintForm dispose the form on its next
                    // close. The form is then shown again for further printing.
                    _plotForm.IsPreviewing = false;
                    _plotForm.Show(new WinWrap(Application.MainWindow.Handle));
                }
            }
            catch (System.Exception e)
            {
                CyvovelHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            finally
            {
                // Clears the selected-print ids on every run, including the early return when
                // nothing was pending.
                _selectIds = null;
                new EventAnalyticsItem("菜单点击", "点击", "预览").UploadAsync();
            }
        }

        /// <summary>
        /// 打印设置
        /// </summary>
        [CommandMethod("YCT_DYSZ")]
        public void PrintSetting()
        {
            try
            {
                // A modal settings dialog, disposed when the using block ends. It touches none of
                // this class's fields.
                using (PrintSettingForm printSettingForm = new PrintSettingForm(new FileNameFormat(), new DwgDatabase()))
                {
                    printSettingForm.ShowInTaskbar = true;
                    printSettingForm.StartPosition = FormStartPosition.CenterParent;
                    printSettingForm.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                }
            }
            catch (System.Exception e)
            {
                CyvovelHelper.WriteInfoMessage(e.Message);
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "打印设置").UploadAsync();
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// 预览事件
        /// </summary>
        private void PlotForm_DisplayPreview(object sender, PreviewArg e)
        {
            lock (_locker)
            {
                // The list is cleared and refilled from e.Requests, replacing any preview that was
                // queued but not yet run.
                _previewRequest.Clear();
                _previewRequest.AddRange(e.Requests);
                _previewDevice = e.Device;
                _styleSheet = e.StyleSheet;
            }
            
            // The preview is deferred to YCT_PLYL, run as a command. The lock is released first,
            // so that command can take it.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("YCT_PLYL\n", true, false, false);
        }

        #endregion

        #region Method

        /// <summary>
        /// 关闭打印窗口
        /// </summary>
        private void DisposePrintForm()
        {
            // Returns on null, so calls after the form is gone do nothing.
            if (_plotForm == null)
                return;

            // While IsPreviewing is true, the form and its handler are kept. BatchPreview later
            // resets the flag and shows the form again.
            if (!_plotForm.IsPreviewing)
            {
                _plotForm.DisplayPreview -= new DisplayPreviewEventHandler(PlotForm_DisplayPreview);
                _plotForm.Dispose();
                _plotForm = null;
            }
        }

        /// <summary>
        /// 选择图框并设置图框名称
        /// </summary>
        private void SelectFrameAndSetFrameName()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The document lock is held across the prompt, the transaction and the modal dialog,
            // all of which run inside this block.
            using (doc.LockDocument())
            {
                Editor editor = doc.Editor;

                // 单选择
                PromptSelectionOptions prSelOpts = new PromptSelectionOptions();
                // Single mode ends the prompt after one pick.
                prSelOpts.SingleOnly = true;        //启用单选模式
                prSelOpts.MessageForAdding = Resources.please_select_yct_frame;

                //只返回INSERT类型的实体
                SelectionFilter tvFilter = new SelectionFilter(new TypedValue[]
                {
                    new TypedValue((int)DxfCode.Start,"INSERT"),
                    new TypedValue((int)DxfCode.LayerName,"tormetro"),
                    new TypedValue((int)DxfCode.BlockIsAttributesFollowing,0)
                });

                // Counts cancelled prompts; each Cancel prompts again. Trace: cancels 1 to 5
                // reprompt, and the sixth cancel makes the count 6, which is over 5, so the
                // message is shown, the loop breaks and the Cancel status returns below.
                var unselectCount = 0;
                PromptSelectionResult promptResult = editor.GetSelection(prSelOpts, tvFilter);
                while (promptResult.Status == PromptStatus.Cancel)
                {
                    unselectCount++;
                    if (unselectCount > 5)
                    {
                        //通知用户没有图框图块
                        CyvovelHelper.WriteInfoMessage(Resources.unselect_yct_frame);
                        break;
                    }
                    promptResult = editor.GetSelection(prSelOpts, tvFilter);
                }

                if (promptResult.Status != PromptStatus.OK)
                    return;


                ObjectId[] ids = promptResult.Value.GetObjectIds();
                // Only exactly one id is handled; any other count leaves the method with nothing
                // shown.
                if (ids.Length == 1)
                {
                    ObjectId id = ids[0];
                    using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (DBObject ent = tx.GetObject(id, OpenMode.ForRead, true, true))
                            {
                                // ExtractFrame fills the frame, its rectangle and its rotation.
                                // When the object is not a recognized frame block, no dialog is
                                // shown.
                                if (ExtractFrame(ent, tx, out Frame selectedFrame, out Rectangle frameRect, out Rotation frameRotation))
                                {
                                    // The dialog is modal and runs while this transaction and the
                                    // document lock are still open.
                                    var selectRegionRorm = new SelectRegionForm(new DwgDatabase(), new Jigger(), selectedFrame, FrameCollection.Instance, frameRect, frameRotation, DwgDatabase.GetMarkedFrameGeometry(ent as BlockReference, FrameCollection.Instance, tx));

                                    selectRegionRorm.ShowInTaskbar = true;
                                    selectRegionRorm.StartPosition = FormStartPosition.CenterParent;
                                    selectRegionRorm.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                                }
                                // Returning inside the using block still reaches the finally, so
                                // the commit below runs.
                                return;
                            }
                        }
                        finally
                        {
                            // Commit is in finally, so the transaction ends with a commit on every
                            // path, including a failed ExtractFrame or an exception from the
                            // dialog.
                            tx.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For anything that is not a BlockReference, returns false with a null frame and rectangle
        /// and Rotation0. Otherwise IsFrameBlock decides and fills the outputs, and the width and
        /// insertion point it gives back are discarded.
        /// </summary>
        bool ExtractFrame(DBObject ent, Transaction tx, out Frame selectedFrame, out Rectangle frameRect, out Rotation frameRotation)
        {
            selectedFrame = null;
            frameRect = null;
            frameRotation = Rotation.Rotation0;
            if (!(ent is BlockReference))
                return false;

            double width;
            Point3D insertPoint;
            return DwgDatabase.IsFrameBlock(ent as BlockReference, FrameCollection.Instance, tx, out selectedFrame, out width, out insertPoint, out frameRotation, out frameRect);
        }

        /// <summary>
        /// 处理登陆逻辑
        /// </summary>
        /// <returns></returns>
        private bool HandleLogin()
        {
            // CheckCopyright runs on every call, before the licence test.
            LicenseHelper.CheckCopyright();
            // A registered licence skips login entirely and returns true.
            if (!Welnolia.Tormetro.Core.License.LicenseManager.Instance.Registered)
            {
                if (!Welnolia.Tormetro.Core.Login.LoginHelper.Instance.IsLogin)
                {
                    try
                    {
                        using (WxLoginForm loginForm = new WxLoginForm())
                        {
                            loginForm.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure in the login form is only logged. The result is still decided
                        // by IsLogin below, which then gives false unless already logged in.
                        Logger.Default.Error("登录失败", ex);
                    }
                }
                // Read again after the dialog, so logging in through it lets the calling command
                // continue.
                return Welnolia.Tormetro.Core.Login.LoginHelper.Instance.IsLogin;
            }
            return true;
        }

        #endregion
    }
}

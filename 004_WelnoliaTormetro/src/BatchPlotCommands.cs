/*
 * Registers the plugin's AutoCAD commands for inserting and recognizing drawing frames, setting
 * frame names, batch printing, splitting drawings, previewing and print settings. Many menu
 * commands only queue a second command with SendStringToExecute, often after ZOOM E, and that
 * second command opens the matching window. The print, split, select-print and multi-file commands
 * share one modeless PlotForm held in a field. While that form exists, any of them just brings it
 * forward instead of opening another. Preview is a two-step hand-off: the form's DisplayPreview
 * event stores the request under a lock and queues YCT_PLYL, which runs the preview and shows the
 * form again. Caught failures are shown on the command line, logged and uploaded as analytics.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Welnolia.Tormetro.Core;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.License;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Core.Win32;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Views.Properties;
using Welnolia.Tormetro.Views.Window;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// Command class whose fields carry state between commands, because a queued follow-up command
    /// reads what the first one stored, such as the picked frame ids or a pending preview request.
    /// </summary>
    class BatchPlotCommands : CommandsBase
    {
        /// <summary>
        /// Frame references picked by YCT_XZDY, keyed by space name; YCT_XZDYDHK returns at once
        /// while this is null, and it is cleared when that window closes or after any preview
        /// attempt.
        /// </summary>
        private Dictionary<string, ObjectId[]> _selectIds;
        /// <summary>
        /// The single print/split window shared by YCT_PLDYDHK, YCT_DWJDYDHK, YCT_XZDYDHK and
        /// YCT_TZCFHK; null means none is open, and DisposePrintForm sets it back to null.
        /// </summary>
        private PlotForm _plotForm;
        /// <summary>
        /// Pending preview request for YCT_PLYL, filled by PlotForm_DisplayPreview and consumed by
        /// BatchPreview, both under _locker.
        /// </summary>
        private List<PlotRequest> _previewRequest = new List<PlotRequest>();
        /// <summary>
        /// An empty device or style sheet tells BatchPreview that no preview is pending.
        /// </summary>
        private string _previewDevice = string.Empty;
        private string _styleSheet = string.Empty;
        /// <summary>
        /// Modeless frame-insert window; its Disposed handler sets this back to null so the next
        /// YCT_CRTF_WCS builds a new one.
        /// </summary>
        private SelectFrameForm? _selectFrameForm;
        /// <summary>
        /// Guards the three preview fields between the event that fills them and the command that
        /// reads them.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Folder chosen in the last multi-file print, offered as the start folder next time if it
        /// still exists.
        /// </summary>
        private string _lastPrintPath = string.Empty;

        /// <summary>
        /// 插入图框
        /// </summary>
        [CommandMethod("YCT_CRTF")]
        public void InsertFrame()
        {
            Logger.Default.Debug("YCT_CRTF");
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Queues the real command on the command line instead of running it here; with the
            // three false flags the document is not activated and the string is not echoed.
            doc.SendStringToExecute("YCT_CRTF_WCS\n", false, false, false);
        }

        /// <summary>
        /// 插入图框
        /// </summary>
        [CommandMethod("YCT_CRTF_WCS")]
        public void InsertFrameWCS()
        {
            Logger.Default.Debug("YCT_CRTF_WCS");
            try
            {
                // Only one frame-insert window exists at a time; a second call restores and raises
                // the open one.
                if(_selectFrameForm == null)
                {
                    _selectFrameForm = new SelectFrameForm(new DwgDatabase(), new Jigger());
                    _selectFrameForm.ShowInTaskbar = true;
                    _selectFrameForm.StartPosition = FormStartPosition.CenterParent;
                    _selectFrameForm.Displayer = new MessageDisplayer();
                    // OSMODE is the bit mask of running object snaps, and bit 128 is the
                    // perpendicular snap.
                    short osmode = (short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("osmode");
                    bool per = false;   //是否处理了对象捕捉
                    // If perpendicular snap is on, it is switched off while the window lives, and
                    // per records this so the Disposed handler restores the saved value only in
                    // that case. Example: osmode 135 has bit 128 set, becomes 7 here and goes back
                    // to 135 on dispose.
                    if ((osmode & 128) == 128)
                    {
                        per = true;
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("osmode", osmode - 128);
                    }
                    _selectFrameForm.Disposed += (sender, e) =>
                    {
                        // Compares with sender so that disposing an older window cannot clear a
                        // newer one stored in the field.
                        if (_selectFrameForm == sender)
                        {
                            _selectFrameForm = null;
                        }
                        if (per)
                        {
                            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("osmode", osmode);
                        }
                        new EventAnalyticsItem("菜单点击", "点击", "插入图框", 0).UploadAsync();
                    };
                    // Shown modeless and owned by the AutoCAD main window, so the command returns
                    // while the window stays open.
                    _selectFrameForm.Show(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle));
                }
                else
                {
                    // A hidden window is left as it is; only a visible one is restored from
                    // minimized, raised and flashed.
                    if(_selectFrameForm.Visible)
                    {
                        if (_selectFrameForm.WindowState == FormWindowState.Minimized)
                        {
                            _selectFrameForm.WindowState = FormWindowState.Normal;
                            // 确保窗口状态更改生效
                            if (_selectFrameForm.WindowState != FormWindowState.Normal)
                            {
                                // 尝试使用另一种方法将窗口置于前台
                                _selectFrameForm.WindowState = FormWindowState.Maximized;
                                _selectFrameForm.WindowState = FormWindowState.Normal;
                            }
                        }
                        // TopMost is switched on and straight off again after BringToFront, which
                        // lifts the window above others without leaving it pinned on top;
                        // FlashWindow then draws attention to it.
                        _selectFrameForm.BringToFront();
                        // 强制重绘窗口
                        _selectFrameForm.TopMost = true;
                        _selectFrameForm.TopMost = false;
                        API.FlashWindow(_selectFrameForm.Handle, true);
                    }
                    // Returns without creating anything, so no analytics event is sent for this
                    // repeat call.
                    return;
                }
            }
            catch(System.Exception ex)
            {
                // Caught errors are shown on the command line, logged and uploaded; nothing is
                // rethrown to AutoCAD.
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// 任意识图
        /// </summary>
        [CommandMethod("YCT_RYST")]
        public void ArbitraryInsertFrame()
        {
            Logger.Default.Debug("YCT_RYST");
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // ZOOM E zooms to the drawing extents, then the dialog command runs with non-standard
            // sizes recognized as well.
            doc.SendStringToExecute("ZOOM\nE\nYCT_RYSTDHK\n", false, false, false);
        }

        /// <summary>
        /// 智能识图
        /// </summary>
        [CommandMethod("YCT_ZNST")]
        public void SmartInsertFrame()
        {
            Logger.Default.Debug("YCT_ZNST");
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Same chain as YCT_RYST, but the dialog command that follows passes false, so
            // non-standard sizes are not recognized.
            doc.SendStringToExecute("ZOOM\nE\nYCT_ZNSTDHK\n", false, false, false);
        }

        /// <summary>
        /// 智能识图
        /// </summary>
        [CommandMethod("YCT_ZNSTDHK")]
        public void SmartInsertFrameDialog()
        {
            ShowRecognitionDialog(false);
        }

        /// <summary>
        /// 任意识图
        /// </summary>
        [CommandMethod("YCT_RYSTDHK")]
        public void ArbitraryInsertFrameDialog()
        {
            ShowRecognitionDialog(true);
        }
        
        /// <summary>
        /// 显示识图对话框
        /// </summary>
        /// <param name="recognizeNonStandard">是否识别非标准尺寸图</param>
        private void ShowRecognitionDialog(bool recognizeNonStandard)
        {
            Logger.Default.Debug("YCT_ZNSTDHK");

            // Stays 0 if the dialog throws, so the finally block still reports an event with a
            // zero count.
            int count = 0;
            try
            {
                // Modal dialog; TotalCount is read before the using block disposes the form.
                using (var form = new SmartInsertFrameForm(new SmartFrame(recognizeNonStandard)))
                {
                    form.ShowInTaskbar = true;
                    form.StartPosition = FormStartPosition.CenterParent;
                    form.ShowDialog(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle));
                    count = form.TotalCount;
                }
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                // Runs whether or not the dialog succeeded; the event label is chosen by the flag.
                new EventAnalyticsItem("菜单点击", "点击", recognizeNonStandard ? "任意识图" : "智能识图", count).UploadAsync();
            }
        }

        /// <summary>
        /// 设置图名图号
        /// </summary>
        [CommandMethod("YCT_SZTMTH")]
        public void SetFrameName()
        {
            Logger.Default.Debug("YCT_SZTMTH");
            // 文字识别
            if(YCTSettings.Instance.WenziShibieFangshi == 0)
            {
                // 图纸空间中
                var doc = (Autodesk.AutoCAD.Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                // Sent through the COM interop SendCommand; both setting values queue the same
                // YCT_SZTMTH_WCS, and the dialog is chosen later from the same setting inside
                // SelectFrameAndSetFrameName.
                doc.ActiveDocument.SendCommand("YCT_SZTMTH_WCS\n");
            }
            else
            {
                // 在图框中
                var doc = (Autodesk.AutoCAD.Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                doc.ActiveDocument.SendCommand("YCT_SZTMTH_WCS\n");
            }
        }

        /// <summary>
        /// 设置名图号
        /// </summary>
        [CommandMethod("YCT_SZTMTH_WCS")]
        public void SetFrameNameWcs()
        {
            Logger.Default.Debug("YCT_SZTMTH_WCS");
            try
            {
                // Errors from the selection, the transaction or either naming dialog all end up in
                // this catch.
                SelectFrameAndSetFrameName();
            }
            catch(System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                // Reported even when the user cancels the selection.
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
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Zooms to extents before the batch-print dialog command runs in the current drawing.
            doc.SendStringToExecute("ZOOM\nE\nYCT_PLDYDHK\n", false, false, false);
        }

        /// <summary>
        /// 多文件批量打印
        /// </summary>
        [CommandMethod("YCT_DWJDY")]
        public void MutilFileBatchPrint()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // No zoom is queued here, unlike the single-drawing print, since the dialog works on a
            // folder of DWG files.
            doc.SendStringToExecute("YCT_DWJDYDHK\n", false, false, false);
        }

        /// <summary>
        /// 多文件批量打印对话框
        /// </summary>
        [CommandMethod("YCT_DWJDYDHK")]
        public void RunMutilFileBatchPrintDialog()
        {
            Logger.Default.Debug("YCT_DWJDY");
            int count = 0;
            try
            {
                // Unregistered users must be logged in; if login fails or is declined nothing
                // opens.
                if(!HandleLogin())
                {
                    return;
                }
                // The folder is only asked for when no print window exists; with one open, that
                // window is raised and keeps whatever it was showing.
                if (_plotForm == null)
                {
                    var dialog = new FolderBrowserDialog();
                    // The last folder is only preselected when it still exists on disk.
                    if (!string.IsNullOrEmpty(_lastPrintPath) && System.IO.Directory.Exists(_lastPrintPath))
                    {
                        dialog.SelectedPath = _lastPrintPath;
                    }

                    dialog.Description = "请选择一个包含DWG文件的文件夹";
                    // Cancelling, or a path that no longer exists, returns before any form is
                    // created, so _plotForm stays null.
                    if (dialog.ShowDialog() != DialogResult.OK || !System.IO.Directory.Exists(dialog.SelectedPath))
                    {
                        return;
                    }
                    // Saved before the form is built, so the next run starts in this folder even
                    // if building the form fails.
                    _lastPrintPath = dialog.SelectedPath;
                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase());
                    _plotForm.ShowInTaskbar = true;
                    _plotForm.StartPosition = FormStartPosition.CenterParent;
                    // Puts the shared form into multi-file mode on the chosen folder, with a
                    // SmartFrame made by its parameterless constructor.
                    _plotForm.InitFileBatchPrint(_lastPrintPath, new SmartFrame());

                    // Removing before adding keeps the handler attached exactly once.
                    _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                    _plotForm.DisplayPreview += PlotForm_DisplayPreview;
                }
                else
                {
                    if(_plotForm.Visible)
                    {
                        if (_plotForm.WindowState == FormWindowState.Minimized)
                        {
                            _plotForm.WindowState = FormWindowState.Normal;
                            // 确保窗口状态更改生效
                            if (_plotForm.WindowState != FormWindowState.Normal)
                            {
                                // 尝试使用另一种方法将窗口置于前台
                                _plotForm.WindowState = FormWindowState.Maximized;
                                _plotForm.WindowState = FormWindowState.Normal;
                            }
                        }
                        _plotForm.BringToFront();
                        // 强制重绘窗口
                        _plotForm.TopMost = true;
                        _plotForm.TopMost = false;
                        API.FlashWindow(_plotForm.Handle, true);
                    }
                    return;
                }
                // Modeless show: the command returns here, and the close handler below does the
                // clean-up later.
                _plotForm.Show(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle));
                // On close the printed count is read and the form disposed; if it is previewing at
                // that moment, DisposePrintForm keeps it so YCT_PLYL can show it again.
                _plotForm.FormClosed += (sender, e) =>
                {
                    // Does nothing when the shared field has already been cleared.
                    if (_plotForm == null)
                    {
                        return;
                    }
                    count = _plotForm.PrintedCount;
                    DisposePrintForm();
                    new EventAnalyticsItem("菜单点击", "点击", "批量打印", count).UploadAsync();
                };
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// 图纸拆分
        /// </summary>
        [CommandMethod("YCT_TZCF", CommandFlags.NoHistory)]
        public void Split()
        {
            Logger.Default.Debug("YCT_TZCF");
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Unlike most chains here, the first flag is true, so the document is activated before
            // the zoom and YCT_TZCFHK run.
            doc.SendStringToExecute("ZOOM\nE\nYCT_TZCFHK\n", true, false, false);
        }

        /// <summary>
        /// 选择打印
        /// </summary>
        [CommandMethod("YCT_XZDY")]
        public void SelectPrint()
        {
            Logger.Default.Debug("YCT_XZDY");
            var filter = new SelectionFilter(
            [
                new TypedValue((int)DxfCode.Start, "INSERT"),
                new TypedValue((int)DxfCode.LayerName, "tormetro"),
                new TypedValue((int)DxfCode.Visibility, 0),
            ]);
            // Only visible block references on the tormetro layer can be selected, and duplicates
            // are not allowed.
            var selection = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.GetSelection(new PromptSelectionOptions{AllowDuplicates= false }, filter);
            // Any non-OK status leaves _selectIds as it was and queues nothing.
            if (selection.Status != PromptStatus.OK)
            {
                return;
            }
            // A new dictionary with one entry: the ids picked in the current space, keyed by the
            // name GetCurrentSpaceNameEx returns.
            _selectIds = new Dictionary<string, ObjectId[]>();
            _selectIds[DwgDatabase.GetCurrentSpaceNameEx()] = selection.Value.GetObjectIds();
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The dialog command reads _selectIds, so the field must be set before this string is
            // queued.
            doc.SendStringToExecute("ZOOM\nE\nYCT_XZDYDHK\n", false, false, false);
        }

        /// <summary>
        /// 选择对话框
        /// </summary>
        [CommandMethod("YCT_XZDYDHK")]
        public void RunSelectPrintDialog()
        {
            Logger.Default.Debug("YCT_XZDYDHK");
            // Runs only after YCT_XZDY has stored a selection; typed on its own it does nothing.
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
                // When a print window is already open it is raised as is, and the new selection is
                // not handed to it.
                if (_plotForm == null)
                {
                    // The form's DwgDatabase is built from the picked ids instead of the
                    // parameterless one used by the other print commands.
                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase(_selectIds));
                    _plotForm.ShowInTaskbar = true;
                    _plotForm.StartPosition = FormStartPosition.CenterParent;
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
                            // 确保窗口状态更改生效
                            if (_plotForm.WindowState != FormWindowState.Normal)
                            {
                                // 尝试使用另一种方法将窗口置于前台
                                _plotForm.WindowState = FormWindowState.Maximized;
                                _plotForm.WindowState = FormWindowState.Normal;
                            }
                        }
                        _plotForm.BringToFront();
                        // 强制重绘窗口
                        _plotForm.TopMost = true;
                        _plotForm.TopMost = false;
                        API.FlashWindow(_plotForm.Handle, true);
                    }
                    return;
                }
                _plotForm.Show(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle));
                _plotForm.FormClosed += (sender, e) =>
                {
                    if (_plotForm == null)
                    {
                        return;
                    }
                    count = _plotForm.PrintedCount;
                    // The selection is dropped on close, so a later YCT_XZDYDHK without a new pick
                    // returns at the null check.
                    _selectIds = null;
                    DisposePrintForm();
                    new EventAnalyticsItem("菜单点击", "点击", "选择打印", count).UploadAsync();
                };
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// 刷新打印列表
        /// </summary>
        [CommandMethod("YCT_SXDYLB")]
        public void RefreshPrintFrameList()
        {
            Logger.Default.Debug("YCT_SXDYLB");
            // Both refresh commands only act on an open print window and are silent otherwise.
            if (_plotForm != null)
            {
                _plotForm.RefreshFrameList();
            }
        }

        /// <summary>
        /// 刷新选择打印列表
        /// </summary>
        [CommandMethod("YCT_SXXZDYLB")]
        public void RefreshSelectedPrintFrameList()
        {
            Logger.Default.Debug("YCT_SXXZDYLB");
            if (_plotForm != null)
            {
                _plotForm.RefreshSelectedFrameList();
            }
        }

        /// <summary>
        /// 批量打印对话框
        /// </summary>
        [CommandMethod("YCT_PLDYDHK")]
        public void RunBatchPrintDialog()
        {
            // Same window lifecycle as the multi-file command, but with no folder prompt and a
            // parameterless DwgDatabase for the current drawing.
            Logger.Default.Debug("YCT_PLDYDHK");
            int count = 0;
            try
            {
                if (!HandleLogin())
                {
                    return;
                }
                if (_plotForm == null)
                {
                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase());
                    _plotForm.ShowInTaskbar = true;
                    _plotForm.StartPosition = FormStartPosition.CenterParent;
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
                            // 确保窗口状态更改生效
                            if (_plotForm.WindowState != FormWindowState.Normal)
                            {
                                // 尝试使用另一种方法将窗口置于前台
                                _plotForm.WindowState = FormWindowState.Maximized;
                                _plotForm.WindowState = FormWindowState.Normal;
                            }
                        }
                        _plotForm.BringToFront();
                        // 强制重绘窗口
                        _plotForm.TopMost = true;
                        _plotForm.TopMost = false;
                        API.FlashWindow(_plotForm.Handle, true);
                    }
                    return;
                }
                // Same close handling as the other print commands, reported under the batch-print
                // label.
                _plotForm.Show(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle));
                _plotForm.FormClosed += (sender, e) =>
                {
                    if (_plotForm == null)
                    {
                        return;
                    }
                    count = _plotForm.PrintedCount;
                    DisposePrintForm();
                    new EventAnalyticsItem("菜单点击", "点击", "批量打印", count).UploadAsync();
                };
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// 批量拆分
        /// </summary>
        [CommandMethod("YCT_TZCFHK", CommandFlags.NoHistory)]
        public void RunSplitDialog()
        {
            Logger.Default.Debug("YCT_TZCFHK");
            int count = 0;
            try
            {
                if (!HandleLogin())
                {
                    return;
                }
                if (_plotForm == null)
                {
                    _plotForm = new PlotForm(new DwgPrinter(), new DwgDatabase());
                    _plotForm.ShowInTaskbar = true;
                    _plotForm.StartPosition = FormStartPosition.CenterParent;
                    // Switches the shared form into drawing-split mode; the rest of the set-up
                    // matches the batch-print dialog.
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
                            // 确保窗口状态更改生效
                            if (_plotForm.WindowState != FormWindowState.Normal)
                            {
                                // 尝试使用另一种方法将窗口置于前台
                                _plotForm.WindowState = FormWindowState.Maximized;
                                _plotForm.WindowState = FormWindowState.Normal;
                            }
                        }
                        _plotForm.BringToFront();
                        // 强制重绘窗口
                        _plotForm.TopMost = true;
                        _plotForm.TopMost = false;
                        API.FlashWindow(_plotForm.Handle, true);
                    }
                    return;
                }
                _plotForm.Show(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle));
                _plotForm.FormClosed += (sender, e) =>
                {
                    if (_plotForm == null)
                    {
                        return;
                    }
                    count = _plotForm.PrintedCount;
                    DisposePrintForm();
                    // Split sessions are reported under the batch-print label with the form's
                    // PrintedCount.
                    new EventAnalyticsItem("菜单点击", "点击", "批量打印", count).UploadAsync();
                };
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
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
                // Reads and clears the pending request under the same lock that
                // PlotForm_DisplayPreview uses to fill it.
                lock (_locker)
                {
                    // With nothing pending or no print window, the command returns here, and the
                    // finally still clears the selection and reports.
                    if (string.IsNullOrEmpty(_previewDevice) || string.IsNullOrEmpty(_styleSheet) || _plotForm == null)
                    {
                        return;
                    }
                    // A new DwgPrinter runs the preview from the stored requests, device and style
                    // sheet.
                    new DwgPrinter().Preview(_previewRequest, _previewDevice, _styleSheet);
                    // Clearing all three marks the request as consumed, so a repeated YCT_PLYL
                    // stops at the guard above.
                    _previewRequest.Clear();
                    _previewDevice = string.Empty;
                    _styleSheet = string.Empty;
                    // IsPreviewing is cleared before the form is shown again, so closing it
                    // afterwards lets DisposePrintForm dispose it.
                    _plotForm.IsPreviewing = false;
                    _plotForm.Show(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle));
                }
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                // Runs on every path, so a stored selection is dropped after any preview attempt,
                // even one that found nothing pending.
                _selectIds = null;
                new EventAnalyticsItem("菜单点击", "点击", "预览", 0).UploadAsync();
            }
        }

        /// <summary>
        /// 打印设置
        /// </summary>
        [CommandMethod("YCT_DYSZ")]
        public void PrintSetting()
        {
            Logger.Default.Debug("YCT_DYSZ");
            try
            {
                // Modal settings dialog, disposed by the using block once closed.
                using (var form = new PrintSettingForm(new FileNameFormat(), new DwgDatabase()))
                {
                    form.ShowInTaskbar = true;
                    form.StartPosition = FormStartPosition.CenterParent;
                    form.ShowDialog(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle));
                }
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "打印设置", 0).UploadAsync();
            }
        }

        /// <summary>
        /// Handles the print window's preview request by saving a copy of its data and queuing a
        /// command, not by previewing inside the event.
        /// </summary>
        private void PlotForm_DisplayPreview(object sender, PreviewArg e)
        {
            lock (_locker)
            {
                // Clear followed by AddRange replaces any older pending request instead of
                // appending to it.
                _previewRequest.Clear();
                _previewRequest.AddRange(e.Requests);
                _previewDevice = e.Device;
                _styleSheet = e.StyleSheet;
            }
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Queues YCT_PLYL with activate set, so the preview runs as its own command from the
            // saved data.
            doc.SendStringToExecute("YCT_PLYL\n", true, false, false);
        }

        /// <summary>
        /// Disposes the shared print window and clears the field, unless IsPreviewing is set.
        /// </summary>
        private void DisposePrintForm()
        {
            if(_plotForm == null)
            {
                return;
            }
            // A previewing form is kept alive with its handler still attached, so BatchPreview can
            // show it again.
            if (!_plotForm.IsPreviewing)
            {
                // Detached first so the disposed form no longer raises into
                // PlotForm_DisplayPreview.
                _plotForm.DisplayPreview -= PlotForm_DisplayPreview;
                _plotForm.Dispose();
                _plotForm = null;
            }
        }

        /// <summary>
        /// Prompts for one frame block, identifies it among the known frames, then opens the naming
        /// dialog chosen by the settings.
        /// </summary>
        private void SelectFrameAndSetFrameName()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The document is locked because the picked entity is opened for write further down.
            using (var tx = doc.LockDocument())
            {
                var editor = doc.Editor;
                // SingleOnly ends the prompt after one pick; the prompt text comes from the
                // resources.
                var prSelSetOpts = new PromptSelectionOptions
                {
                    SingleOnly = true,
                    MessageForAdding = Resources.please_select_yct_frame
                };
                var filter = new SelectionFilter(
                [
                    new TypedValue((int)DxfCode.Start, "INSERT"),
                    new TypedValue((int)DxfCode.LayerName, "tormetro"),
                    new TypedValue((int)DxfCode.Visibility, 0),
                ]);
                // A cancelled prompt is asked again: after the first prompt up to five more
                // follow, and a sixth cancel (retryTimes 6 > 5) prints a message and leaves the
                // loop.
                int retryTimes = 0;
                var selection = editor.GetSelection(prSelSetOpts, filter);
                while (selection.Status == PromptStatus.Cancel)
                {
                    retryTimes++;
                    if (retryTimes > 5)
                    {
                        ACadHelper.WriteInfoMessage(Resources.unselect_yct_frame);
                        break;
                    }
                    selection = editor.GetSelection(prSelSetOpts, filter);
                }

                // Any status other than OK, including that last cancel, ends the command before a
                // transaction is opened.
                if (selection.Status != PromptStatus.OK)
                {
                    return;
                }

                var selectIds = selection.Value.GetObjectIds();
                // Checks the single-pick rule again before element 0 is read.
                if(selectIds.Length != 1)
                {
                    return;
                }

                var selectedObjectId = selectIds[0];
                // The transaction stays open while the modal dialog is shown and is committed in
                // the finally block whether the dialog closes normally or throws.
                using (var transaction = doc.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        using (var ent = transaction.GetObject(selectedObjectId, OpenMode.ForWrite))
                        {
                            // Only a block reference that IsFrameBlock recognizes goes on; for
                            // anything else no dialog opens and the transaction is still
                            // committed.
                            if(ExtractFrame(ent, transaction, out Core.Entity.Frame? selectedFrame, out Rectangle? frameRect, out Rotation frameRotation))
                            {
                                // 文字识别
                                if (YCTSettings.Instance.WenziShibieFangshi == 0)
                                {
                                    // The null-forgiving operators rely on ExtractFrame having
                                    // returned true, and the as cast succeeds because ExtractFrame
                                    // already checked the type.
                                    var dialog = new SelectRegionForm(new DwgDatabase(), 
                                        new Jigger(), 
                                        selectedFrame!,
                                        FrameCollection.Instance,
                                        frameRect!, 
                                        frameRotation, 
                                        DwgDatabase.GetMarkedFrameGeometry(ent as BlockReference, FrameCollection.Instance, transaction))
                                    {
                                        ShowInTaskbar = true,
                                        StartPosition = FormStartPosition.CenterParent
                                    };
                                    dialog.ShowDialog(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle));
                                }
                                else
                                {
                                    // 在图框中
                                    var dialog = new SetFrameNameForm(selectedFrame, FrameCollection.Instance)
                                    {
                                        ShowInTaskbar = true,
                                        StartPosition = FormStartPosition.CenterParent
                                    };
                                    dialog.ShowDialog(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle));
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Commit rather than abort, so changes made through this transaction are
                        // kept even when the dialog throws; the exception then reaches
                        // SetFrameNameWcs.
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Outputs start as null and AngleZero, a non-block returns false at once, and the scale
        /// and insertion point found by IsFrameBlock are dropped.
        /// </summary>
        private bool ExtractFrame(DBObject ent, Transaction tx, out Core.Entity.Frame? selectedFrame, out Rectangle? frameRect, out Rotation frameRotation)
        {
            selectedFrame = null;
            frameRect = null;
            frameRotation = Rotation.AngleZero;
            if (ent is not BlockReference)
            {
                return false;
            }
            var isFrame = DwgDatabase.IsFrameBlock(ent as BlockReference, FrameCollection.Instance, tx, out selectedFrame, out double scale, out Point3D pointOfInsertion, out frameRotation, out frameRect);
            return isFrame;
        }

        /// <summary>
        /// Decides whether a print or split window may open: registered copies pass, others need a
        /// login session.
        /// </summary>
        private bool HandleLogin()
        {
            // Runs on every call, before the registration check.
            LicenseHelper.CheckCopyright();
            var isRegister = LicenseManager.Instance.Registered;
            if (!isRegister)
            {
                // The login window is only shown when not already logged in.
                if (!LoginHelper.Instance.IsLogin)
                {
                    // 显示登录界面
                    try
                    {
                        using (var form = new WxLoginForm())
                        {
                            form.ShowDialog(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failing login window is only logged; the result still comes from
                        // IsLogin below.
                        Logger.Default.Error("登录失败", ex);
                    }
                }
                // Read again after the dialog, so a login completed in that window returns true.
                return LoginHelper.Instance.IsLogin;
            }
            return true;
        }
    }
}

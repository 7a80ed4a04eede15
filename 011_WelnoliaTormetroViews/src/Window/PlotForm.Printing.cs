/*
 * Turns the frame rows chosen in the plot form into plot requests, vets their output paths and
 * sends them to the printer. Output is either one file per frame, or per-frame PDFs in a temp
 * folder that are merged into bookmarked PDFs. InternalPrint builds requests through
 * GeneratePlotRequests and rejects duplicate or existing output names. It reports problems to the
 * print log when _printPath is set and in a message box otherwise, then calls _printer.Print
 * directly or through PrintMergedFiles. PrintMergedFiles reads _mergePrintResults and
 * _completedPrintBlocks once _printer.Print returns, so those fields must hold that call's
 * outcome. The preview handlers build non-merge requests and raise DisplayPreview, while the grid
 * helpers map checked or selected rows to frame blocks or drawing files.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;
using System.Linq;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Plotter;
using Welnolia.Tormetro.Core.Pdf;

namespace Welnolia.Tormetro.Views.Window
{
    partial class PlotForm : FormBase
    {
        /// <summary>
        /// Runs one print of the checked frames to the given device. Every rejection returns before
        /// anything is printed, and the order of checks matters: duplicate names first, then
        /// existing files, then the merge-append decision.
        /// </summary>
        void InternalPrint(string deviceName)
        {
            if (!this.Check())
                return;
            var styleSheet = comboBox_style.SelectedItem as string;
            var outDir = textBox_outDir.Text;

            // Merge mode needs both a PDF device and the EnableMergPdf setting; every later branch
            // keys off mergPdf.
            var isPdf = IsPdf(deviceName);
            var mergPdf = isPdf && YCTSettings.Instance.EnableMergPdf;
            var mergeAppend = false;
            // When the output box already ends in .pdf, that file is the merge target. Otherwise a
            // target named after the drawing is built inside the output folder.
            var outputPdfFile = mergPdf && outDir.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase);
            if (mergPdf && !outputPdfFile)
            {
                // With a drawing path of D:\a\Plan.dwg, the name Plan.dwg loses its 4-character
                // extension and becomes Plan.pdf, so an outDir of D:\out becomes D:\out\Plan.pdf.
                var dwgFileName = getDwgFileName();
                var fileName = FileSystem.GetName(dwgFileName);
                fileName = fileName.Substring(0, fileName.Length - Path.GetExtension(dwgFileName).Length) + ".pdf";
                outDir = Path.Combine(outDir, fileName);
            }
            var selectedBlocks = this.GetCheckedBlocks();
            var plotRequests = this.GeneratePlotRequests(outDir, selectedBlocks, mergPdf);

            // The duplicate-name check runs only without merging, because merge requests write to
            // unique temp paths and share their target on purpose.
            if (!mergPdf && SelectedHasDuFileName(plotRequests))
            {
                if (_printPath)
                {
                    this.AddPrintLog(string.Format("{0} 中存在重名图，请在打印设置中修改文件名设置，建议增加序号，避免重名", this.getDwgFileName()), Color.Red);
                    return;
                }
                else
                {
                    MessageBox.Show(this, Properties.Resources.PrintChongfuFileNameTip, Properties.Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
            // With AutoCoverOutFile on, no existing-file check is made at all and printing goes
            // ahead.
            if (!YCTSettings.Instance.AutoCoverOutFile)
            {
                if (!mergPdf)
                {
                    // The extension that _printer.ComputeExt gives for this device is passed with
                    // the requests for the existence check.
                    var existsFileList = CheckHasExistsFileName(plotRequests, _printer.ComputeExt(deviceName));

                    if (existsFileList.Count > 0)
                    {
                        var sb = new StringBuilder();

                        // Lists at most ten names. With 15 existing files, indices 0 to 9 are
                        // appended and "..." follows the tenth, so the message stays short.
                        for (int i = 0; i < existsFileList.Count; i++)
                        {
                            sb.AppendLine(existsFileList[i]);
                            if (i >= 9)
                            {
                                sb.AppendLine("...");
                                break;
                            }
                        }
                        if (_printPath)
                        {
                            this.AddPrintLog(string.Format(Properties.Resources.OutFileExists, sb.ToString()), Color.Red);
                            return;
                        }
                        else
                        {
                            MessageBox.Show(this, string.Format(Properties.Resources.OutFileExists, sb.ToString()), Properties.Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                    }
                }
                else
                {
                    // Several requests can share one merge target, so the list keeps each existing
                    // target once, compared without regard to case.
                    var existsMergeFileList = new List<string>();
                    foreach (var request in plotRequests)
                    {
                        var target = request.MergePdfFileName;
                        if (File.Exists(target) && !existsMergeFileList.Exists(existing => string.Equals(existing, target, StringComparison.OrdinalIgnoreCase)))
                            existsMergeFileList.Add(target);
                    }
                    if (existsMergeFileList.Count > 0)
                    {
                        // An explicit .pdf target may be appended to. Path printing appends
                        // without asking, while the dialog asks Yes or No, and No cancels the
                        // whole print.
                        if (outputPdfFile)
                        {
                            if (_printPath)
                                mergeAppend = true;
                            else
                            {
                                // The message names the first file and adds a count suffix only
                                // when there is more than one.
                                var firstFile = existsMergeFileList[0] + (existsMergeFileList.Count == 1 ? "" : string.Format(" 等{0}个文件", existsMergeFileList.Count));
                                var result = MessageBox.Show(this, string.Format(Properties.Resources.OutFileMergeTips, firstFile), Properties.Resources.tip, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                                if (result == DialogResult.Yes)
                                    mergeAppend = true;
                                else
                                    return;
                            }
                        }
                        else
                        {
                            // A derived per-drawing target that already exists always stops the
                            // print; only the reporting channel differs.
                            var firstFile = existsMergeFileList[0] + (existsMergeFileList.Count == 1 ? "" : string.Format(" 等{0}个文件", existsMergeFileList.Count));
                            if (_printPath)
                            {
                                this.AddPrintLog(string.Format(Properties.Resources.OutFileExists, firstFile), Color.Red);
                                return;
                            }
                            MessageBox.Show(this, string.Format(Properties.Resources.OutFileExists, firstFile), Properties.Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                    }
                }
            }
            if (mergPdf)
            {
                // PrintMergedFiles counts PrintedCount one frame at a time after each successful
                // merge, while the direct branch adds the whole selection at once.
                this.PrintMergedFiles(plotRequests, deviceName, styleSheet, mergeAppend);
                this.CollectCatalogFrames(selectedBlocks);
            }
            else
            {
                _printer.Print(plotRequests, deviceName, styleSheet, _batchPrintDocument);
                this.PrintedCount += selectedBlocks.Count;
                this.CollectCatalogFrames(selectedBlocks);
            }
        }

        /// <summary>
        /// Prints every request to its temp PDF, then merges the files group by group into their
        /// MergePdfFileName targets. It reports one result per frame and rethrows any failure after
        /// reporting it.
        /// </summary>
        private void PrintMergedFiles(List<PlotRequest> plotRequests, string deviceName, string styleSheet, bool mergeAppend)
        {
            // 先记录图幅级完成结果；只有所有图幅成功且全部临时 PDF 合并完成后才删除它们，避免部分成功部分失败时丢失页面。
            var completedBlocks = new List<FrameBlock>();
            // A fresh list is made for each call and reset to null in finally, so it holds results
            // only while this method runs.
            _mergePrintResults = new List<PrintResultArg>();
            try
            {
                _printer.Print(plotRequests, deviceName, styleSheet, _batchPrintDocument);
                // On cancel, each frame is reported once. A printer result for that block with
                // DocumentStateUnsafe set is preferred; otherwise a plain Cancelled result is
                // sent. The finally block still runs after the return.
                if (_printCancelled)
                {
                    foreach (var request in plotRequests)
                    {
                        this.ReportPrintResult(_mergePrintResults.FirstOrDefault(result => result.DocumentStateUnsafe && result.Block == request.FrameBlock)
                            ?? new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Cancelled));
                    }
                    return;
                }
                // The merge starts only if every printer result succeeded and every request's
                // block is in _completedPrintBlocks. Otherwise the exception carries the failing
                // result's message, or a generic one when it has none.
                var printFailed = _mergePrintResults.FirstOrDefault(result => result.Result != PrintResultArg.Status.Success);
                if (printFailed != null || plotRequests.Any(request => !_completedPrintBlocks.Contains(request.FrameBlock)))
                    throw new InvalidOperationException(printFailed != null && !string.IsNullOrEmpty(printFailed.ErrorMsg)
                        ? printFailed.ErrorMsg
                        : "未完成全部图幅，未生成合并PDF");
                // Groups the requests by target path. The dictionary uses the default
                // case-sensitive key comparison, and requests keep their print order inside each
                // group.
                var mergeGroups = new Dictionary<string, List<PlotRequest>>();
                foreach (var request in plotRequests)
                {
                    if (!mergeGroups.ContainsKey(request.MergePdfFileName))
                        mergeGroups.Add(request.MergePdfFileName, new List<PlotRequest>());
                    mergeGroups[request.MergePdfFileName].Add(request);
                }
                // A group's blocks are marked complete, counted and reported as successful only
                // after its merge returns. If the second group fails, the first group's blocks
                // stay marked complete.
                foreach (var mergePdfFileName in mergeGroups.Keys)
                {
                    var requests = mergeGroups[mergePdfFileName];
                    this.MergPdf(mergePdfFileName, requests, mergeAppend);
                    foreach (var request in requests)
                    {
                        completedBlocks.Add(request.FrameBlock);
                        this.PrintedCount++;
                        this.ReportPrintResult(new PrintResultArg(request.FrameBlock, mergePdfFileName));
                    }
                }
            }
            catch (Exception ex)
            {
                // Every request not yet merged is reported as failed. The message prefers the
                // printer's own failure text over the exception, and the rethrow passes the error
                // on to the caller.
                var printFailed = _mergePrintResults.FirstOrDefault(result => result.Result == PrintResultArg.Status.Fail && !string.IsNullOrEmpty(result.ErrorMsg));
                foreach (var request in plotRequests.Where(request => !completedBlocks.Contains(request.FrameBlock)))
                {
                    this.ReportPrintResult(new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Fail)
                    {
                        ErrorMsg = printFailed == null ? ExceptionHelper.GetOperationErrorMessage(ex, "合并打印文件失败") : "未完成合并：" + printFailed.ErrorMsg
                    });
                }
                throw;
            }
            finally
            {
                // Temp files are named OutPath plus .pdf. A block that printed but was never
                // merged keeps its file and is logged; all others have a delete attempted, and
                // delete errors are only logged so they cannot hide the original exception.
                _mergePrintResults = null;
                foreach (var request in plotRequests)
                {
                    if (_completedPrintBlocks.Contains(request.FrameBlock) && !completedBlocks.Contains(request.FrameBlock))
                    {
                        Logger.Default.Error("合并未完成，保留已打印文件：" + request.OutPath + ".pdf");
                        continue;
                    }
                    try
                    {
                        File.Delete(request.OutPath + ".pdf");
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.Error("清理合并打印临时PDF失败", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the temp PDFs to PdfHelper in request order, paired by position with bookmark
        /// titles taken from each frame's FileName, and passes mergeAppend through. An empty
        /// request list makes no call.
        /// </summary>
        void MergPdf(string mergPdfFileName, List<PlotRequest> plotRequests, bool mergeAppend)
        {
            var pdfFiles = plotRequests.Select(p => p.OutPath + ".pdf").ToList();
            if (pdfFiles.Count > 0)
            {
                var descriptions = plotRequests.Select(p => p.FrameBlock.FileName).ToArray();
                PdfHelper.MergePdfFilesWithBookMark(pdfFiles.ToArray(), descriptions, mergPdfFileName, mergeAppend);
            }
        }

        private void btnBuildFrameTable_Click(object sender, EventArgs e)
        {
            // Does nothing while path printing is running, or in single-drawing mode before frames
            // are loaded.
            if (_printPathNow || !_printPath && !_loadState.FramesLoaded)
                return;
            // A cancelled catalog settings dialog ends the action; accepted settings are saved
            // before the table is built.
            if (!CatalogSettingForm.GetSetting(this, YCTSettings.Instance.CatalogSetting))
                return;
            YCTSettings.Instance.Save();

            FrameBlock[] frameBlocks;
            if (_printPath)
            {
                // Path mode uses the frames of all loaded files, and the selection grid is
                // ignored.
                frameBlocks = _allFileFrameBlocks.ToArray();
                if (frameBlocks.Length < 1)
                {
                    MessageBox.Show(this, Properties.Resources.mulitFileMenuTips, Properties.Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
            else
            {
                // The rows' Selected checkbox values decide which frames go in. They are matched
                // to _frameBlocks by their Index column, not by row position.
                List<int> frameIndexs = new List<int>();
                foreach (DataGridViewRow dr in dataGridView_paper.Rows)
                {
                    if ((bool)dr.Cells["Selected"].Value)
                        frameIndexs.Add((int)dr.Cells["Index"].Value);
                }
                if (frameIndexs.Count < 1)
                {
                    MessageBox.Show(this, Properties.Resources.mustSelectOneMore, Properties.Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                frameBlocks = frameIndexs.Select(p => _frameBlocks.Find(q => q.Index == p)).ToArray();
            }
            try
            {
                // The form is hidden while the table is inserted in model space. The finally block
                // makes it visible again even when the insert throws.
                this.Hide();
                //切换到模型
                _database.SwitchToSpaceAndZoomAll("Model");
                _database.InsertFrameTable(frameBlocks, YCTSettings.Instance.CatalogSetting);
            }
            finally
            {
                this.Visible = true;
            }
        }

        private void button_preview_Click(object sender, EventArgs e)
        {
            // Preview is unavailable in path mode and before frames are loaded.
            if (!_loadState.FramesLoaded || _printPath)
                return;
            if (!this.Check())
                return;
            var outDir = textBox_outDir.Text;
            var deviceName = this.GetCurrentDeviceName();
            var styleSheet = comboBox_style.SelectedItem as string;
            var plotRequests = new List<PlotRequest>();
            // With no CadName configured, every checked frame is previewed. Otherwise exactly one
            // selected row is required, and zero or several rows each get their own message.
            if (string.IsNullOrEmpty(PlotterConfigPath.CadName))
            {
                var selectedBlocks = this.GetCheckedBlocks();
                plotRequests.AddRange(this.GeneratePlotRequests(outDir, selectedBlocks, false));
            }
            else
            {
                var selectedBlocks = this.GetSelectedBlocks();
                if (selectedBlocks.Count == 0)
                {
                    MessageBox.Show(this, Properties.Resources.pl_select_one, Properties.Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                if (selectedBlocks.Count != 1)
                {
                    MessageBox.Show(this, Properties.Resources.pl_select_only_one, Properties.Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                plotRequests.AddRange(this.GeneratePlotRequests(outDir, selectedBlocks, false));
            }
            this.StartPrintPreview(new PreviewArg
            {
                Requests = plotRequests,
                Device = deviceName,
                StyleSheet = styleSheet
            });
        }

        /// <summary>
        /// The context-menu preview uses the selected rows, sorted by descending frame Index,
        /// without checking how many there are.
        /// </summary>
        private void 预览ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!_loadState.FramesLoaded || _printPath)
                return;
            if (!this.Check())
                return;
            var outDir = textBox_outDir.Text;
            var deviceName = this.GetCurrentDeviceName();
            var styleSheet = comboBox_style.SelectedItem as string;
            var list = this.GetSelectedBlocks().OrderByDescending(p => p.Index).ToList();
            var plotRequests = this.GeneratePlotRequests(outDir, list, false);
            this.StartPrintPreview(new PreviewArg
            {
                Requests = plotRequests,
                Device = deviceName,
                StyleSheet = styleSheet
            });
        }

        /// <summary>
        /// Suspends the order labels, hides the form and marks it as previewing before raising
        /// DisplayPreview. If a handler throws, the flag is cleared, the form is shown again and
        /// the error is logged and displayed.
        /// </summary>
        private void StartPrintPreview(PreviewArg args)
        {
            try
            {
                this.SuspendPrintOrderLabels();
                this.Hide();
                this.IsPreviewing = true;
                DisplayPreview?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                this.IsPreviewing = false;
                this.Show();
                Logger.Default.Error("打印预览失败", ex);
                MessageBox.Show(this, ExceptionHelper.GetOperationErrorMessage(ex, "打印预览失败"), this.Text);
            }
        }

        /// <summary>
        /// Builds one request per block, in selection order. In merge mode the path is the target
        /// PDF file; otherwise it is the output folder, which is created if it is missing.
        /// </summary>
        List<PlotRequest> GeneratePlotRequests(string outDir, List<FrameBlock> selectedBlocks, bool merge)
        {
            string orgOutDir = "";
            // GetFormat must accept the template. When its output differs from the input, the
            // template holds variables and each frame gets its own path.
            if (!FileNameFormat.GetFormat(outDir, out orgOutDir))
                throw new Exception(Properties.Resources.OutPathVarCheckFial);
            var hasMutiName = orgOutDir != outDir;
            var doc = new List<PlotRequest>();
            foreach (var frameBlock in selectedBlocks)
            {
                var plotRequest = new PlotRequest
                {
                    FrameBlock = frameBlock,
                    OutPath = string.Empty,
                    OriginalOutPath = string.Empty
                };
                // The frame count passed is that of all loaded frames, not of the selection.
                var path = hasMutiName ? GetOutPath(orgOutDir, frameBlock, _frameBlocks.Count) : outDir;

                path = ClearFileNameInvalidChars(path, false);
                if (merge)
                {
                    // Only the target's parent folder is created here; the merged file itself is
                    // written later by MergPdf.
                    var parent = Directory.GetParent(path).FullName;
                    if (!Directory.Exists(parent))
                    {
                        try
                        {
                            FileSystem.CreateDirectory(parent);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(Properties.Resources.folderPathInvalid, ex);
                        }
                    }
                    var tempDir = Path.Combine(Path.GetTempPath(), "tormetro");
                    if (!Directory.Exists(tempDir))
                    {
                        try
                        {
                            FileSystem.CreateDirectory(tempDir);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(Properties.Resources.folderPathInvalid, ex);
                        }
                    }
                    // Each frame gets a unique extensionless temp path under %TEMP%\tormetro, so
                    // merge requests never collide.
                    tempDir = Path.Combine(tempDir, Guid.NewGuid().ToString("N"));
                    plotRequest.OutPath = tempDir;
                    plotRequest.MergePdfFileName = path;
                }
                else
                {
                    // Without merging, each frame writes to its FileName inside the folder. For
                    // example, D:\out with a frame named A1 gives an OutPath and OriginalOutPath
                    // of D:\out\A1.
                    if (!Directory.Exists(path))
                    {
                        try
                        {
                            FileSystem.CreateDirectory(path);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(Properties.Resources.folderPathInvalid, ex);
                        }
                    }
                    var filePath = Path.Combine(path, frameBlock.FileName);
                    plotRequest.OutPath = filePath;
                    plotRequest.OriginalOutPath = filePath;
                }

                doc.Add(plotRequest);
            }

            return doc;
        }

        /// <summary>
        /// Computes the per-frame path from the variable template, passing false as the last
        /// argument.
        /// </summary>
        private string GetOutPath(string outDir, FrameBlock frameBlock, int frameBlockCount)
        {
            return ComputeFileNameByFormat(outDir, frameBlock, frameBlockCount, false);
        }

        /// <summary>
        /// Returns the fixed folder part of a template by cutting at the earliest of the 18
        /// recognised braced variables and then trimming back to the last slash or backslash, which
        /// is kept. D:\out\ followed by such a variable gives D:\out\. A variable that has no
        /// separator before it gives an empty string, and braces matching no known name leave the
        /// text unchanged.
        /// </summary>
        string GetOutParentPath(string outDirOrg)
        {
            var outDir = outDirOrg;
            if (outDir.Contains('{') && outDir.Contains('}'))
            {
                int cutIndex = outDir.Length;
                for (int i = 0; i < 18; ++i)
                {
                    var varName = FileNameFormat.GetVarName(i);
                    int index = outDir.IndexOf("{" + varName + "}");
                    if (index >= 0)
                        cutIndex = Math.Min(cutIndex, index);
                }
                if (cutIndex < outDir.Length)
                {
                    outDir = outDir.Remove(cutIndex);

                    while (outDir.Length > 0 && outDir[outDir.Length - 1] != '/' && outDir[outDir.Length - 1] != '\\')
                    {
                        outDir = outDir.Remove(outDir.Length - 1);
                    }
                }
            }

            return outDir;
        }

        /// <summary>
        /// Collects drawing files whose Selected checkbox is ticked, matched by the Index column.
        /// Cells that are not checkboxes, and indices with no match, are skipped silently.
        /// </summary>
        List<DwgFilePrintInfo> GetCheckedDwgFiles()
        {
            var list = new List<DwgFilePrintInfo>();
            for (int i = 0; i < dataGridView_file.RowCount; ++i)
            {
                var cell = dataGridView_file["Selected", i];
                if (cell is DataGridViewCheckBoxCell)
                {
                    var boxCell = cell as DataGridViewCheckBoxCell;
                    if (boxCell.Value != null && (bool)boxCell.Value)
                    {
                        var fileIndex = this.GetIndexOfDwgFile(i);
                        var dwgFile = _dwgFilePrintInfos.FirstOrDefault(f => f.Index == fileIndex);
                        if (dwgFile != null)
                            list.Add(dwgFile);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns checked frames in grid row order. Unlike the drawing-file version, it throws on
        /// a cell that is not a checkbox or an index with no matching frame, so a bad grid stops
        /// printing.
        /// </summary>
        List<FrameBlock> GetCheckedBlocks()
        {
            var list = new List<FrameBlock>();
            for (int i = 0; i < dataGridView_paper.RowCount; ++i)
            {
                var cell = dataGridView_paper["Selected", i];
                if (cell is DataGridViewCheckBoxCell)
                {
                    var boxCell = cell as DataGridViewCheckBoxCell;
                    if (boxCell.Value != null && (bool)boxCell.Value)
                    {
                        var frameIndex = this.GetIndexOfFrame(i);
                        var frame = _frameBlocks.FirstOrDefault(f => f.Index == frameIndex);
                        if (frame == null)
                            throw new Exception(string.Format(Properties.Resources.cantFindFrameByIndex, frameIndex));
                        list.Add(frame);
                    }
                }
                else
                    throw new Exception(Properties.Resources.firstColumnCellHasProblem + Properties.Resources.TypeTip + (cell == null ? "null" : cell.GetType().ToString()));
            }
            return list;
        }

        /// <summary>
        /// SelectedCells can hold several cells from one row, so each row is added once, and only
        /// rows bound to a FrameBlock count.
        /// </summary>
        List<DataGridViewRow> GetSelectRows()
        {
            var list = new List<DataGridViewRow>();
            if (dataGridView_paper.SelectedCells != null)
            {
                foreach (DataGridViewCell cell in dataGridView_paper.SelectedCells)
                {
                    if (cell.OwningRow != null && cell.OwningRow.DataBoundItem is FrameBlock && !list.Contains(cell.OwningRow))
                        list.Add(cell.OwningRow);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns each selected frame once, in the order SelectedCells gives. Callers that need a
        /// fixed order sort the list, as the context-menu preview does.
        /// </summary>
        List<FrameBlock> GetSelectedBlocks()
        {
            var list = new List<FrameBlock>();
            if (dataGridView_paper.SelectedCells != null)
            {
                foreach (DataGridViewCell cell in dataGridView_paper.SelectedCells)
                {
                    if (cell.OwningRow != null)
                    {
                        var block = cell.OwningRow.DataBoundItem as FrameBlock;
                        if (block != null && !list.Contains(block))
                            list.Add(block);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Same as GetSelectedBlocks, but reads drawing files from the file grid.
        /// </summary>
        List<DwgFilePrintInfo> GetSelectedFile()
        {
            var list = new List<DwgFilePrintInfo>();
            if (dataGridView_file.SelectedCells != null)
            {
                foreach (DataGridViewCell cell in dataGridView_file.SelectedCells)
                {
                    if (cell.OwningRow != null)
                    {
                        var dwgFile = cell.OwningRow.DataBoundItem as DwgFilePrintInfo;
                        if (dwgFile != null && !list.Contains(dwgFile))
                            list.Add(dwgFile);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Maps a row position to the frame Index stored in that row. The two are different values,
        /// and lookups in _frameBlocks use the Index.
        /// </summary>
        private int GetIndexOfFrame(int rowIndex)
        {
            return (int)dataGridView_paper["Index", rowIndex].Value;
        }


        /// <summary>
        /// Maps a row position in the file grid to the Index used to find its entry in
        /// _dwgFilePrintInfos.
        /// </summary>
        private int GetIndexOfDwgFile(int rowIndex)
        {
            return (int)dataGridView_file["Index", rowIndex].Value;
        }
    }
}

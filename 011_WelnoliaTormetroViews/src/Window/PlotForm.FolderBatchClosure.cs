/*
 * Per-file steps of a batch run over drawing files, working on shared state in the owning form
 * (progress controls, the pending open, the current batch document) and on the loop's counters.
 * OpenFile updates the progress display and opens the drawing. It then reads frames at once, fails
 * the open if the window is closing, or parks a deferred open as _pendingBatchOpen for ReadFrames
 * or DetachIdle to clear. ReadFrames zooms to the target space and fills batchFrames, either from
 * the fast merged source or from the stable per-space path. ProcessPathFile runs the batch action
 * against the opened document, updates the counters, and closes the document only if it is still
 * the current print document.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Deposit;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Extensions;
using Welnolia.Tormetro.Core.Helper;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Views.UserControl;

namespace Welnolia.Tormetro.Views.Window
{
    internal partial class PlotForm : FormBase
    {
        private sealed partial class PathFileClosure<T> 

        {

            /// <summary>
            /// Leaves batchFrames set only when the fast path succeeds or the per-space extraction
            /// at the end runs; on the non-fast path without an opening it stays as it was. Each
            /// CheckBatchDocument call ends the method early once the document is rejected.
            /// </summary>
            internal void ReadFrames() 

            {

                // Cleared first so an open parked by OpenFile is no longer pending, even when the window
                // is closing and the method returns at once.
                this.loop.batch.form._pendingBatchOpen = null;

                // A closing window stops the read after the pending open is cleared, so nothing is
                // left parked.
                if (this.loop.batch.form._closing)

                {

                    return;

                }

                this.loop.batch.form.labFilePrint.Text = "正在识别图框...";

                if (this.opening != null)

                {

                    if (!this.loop.batch.form.CheckBatchDocument(this.opening))

                    {

                        return;

                    }

                    // With an opening, its Space overrides whatever space the closure held.
                    this.space = this.opening.Space;

                }

                this.loop.batch.form._database.SwitchToSpaceAndZoomAll(this.space);

                Application.DoEvents();

                // Checked again because DoEvents may run other handlers that change or close the
                // document.
                if (!this.loop.batch.form.CheckBatchDocument(this.opening))

                {

                    return;

                }

                if (!this.useFastFrameSource)

                {

                    // Stable path: frames are inserted through SmartInsertFrame, and batchFrames
                    // is not set here.
                    this.loop.batch.form._smartFrame.SmartInsertFrame(new FrameReadProgress(this.loop.batch.form.OnSmartFrameReadProgress), null);

                }

                else

                {

                    try

                    {

                        AsyncContext context = this.loop.batch.context;

                        List<FrameBlock> globalFrames = new List<FrameBlock>(

                            this.loop.batch.form._database.ExtractFrameBlocks(

                                FrameCollection.Instance,

                                context,

                                new FrameReadProgress(this.loop.batch.form.OnFrameReadProgress)));

                        List<FrameBlock> localFrames = this.loop.batch.form._smartFrame.SmartReadFrameBlocks(

                            new FrameReadProgress(this.loop.batch.form.OnSmartFrameReadProgress));

                        // Frames found across the drawing and frames read locally are combined
                        // into a single list for this file.
                        this.batchFrames = PlotForm.MergeFrameSources(globalFrames, localFrames);

                        if (this.batchFrames.Count == 0)

                        {

                            // An empty merged list is treated as a failure, so the general catch
                            // below falls back to the stable path.
                            throw new InvalidDataException("Fast frame source returned no frames.");

                        }

                    }

                    catch (FrameDocumentMismatchException ex) when (this.opening != null)

                    {

                        // A mismatch with a known opening skips this drawing entirely rather than
                        // falling back.
                        this.loop.batch.form.SkipUnreadableBatchDrawing(this.dwgFile, this.opening, ex);

                        return;

                    }

                    catch (Exception ex)

                    {

                        // Reset so the block at the end extracts frames from the single space
                        // instead.
                        this.batchFrames = null;

                        Logger.Default.Error("多文件快速识图失败，回退稳定路径", ex);

                        this.loop.batch.form.AddPrintLog(

                            string.Format("{0} 快速识图失败，已回退稳定路径", this.dwgFile.FileName),

                            System.Drawing.Color.DarkOrange);

                        // The fallback is abandoned if the document became invalid while the fast
                        // path ran.
                        if (!this.loop.batch.form.CheckBatchDocument(this.opening))

                        {

                            return;

                        }

                        this.loop.batch.form._smartFrame.SmartInsertFrame(new FrameReadProgress(this.loop.batch.form.OnSmartFrameReadProgress), null);

                    }

                }

                this.loop.batch.form.labFilePrint.Text = "正在识别图框参数...";

                Application.DoEvents();

                // Without an opening this block is skipped, so batchFrames is not filled from the
                // per-space extraction.
                if (this.opening != null && this.loop.batch.form.CheckBatchDocument(this.opening))

                {

                    this.loop.batch.form._database.SwitchToSpaceAndZoomAll(this.space);

                    if (this.batchFrames == null)

                    {

                        try

                        {

                            // Only the current space is searched here, unlike the fast path.
                            this.batchFrames = new List<FrameBlock>(

                                this.loop.batch.form._database.ExtractFrameBlocks(

                                    new List<string> { this.space },

                                    FrameCollection.Instance,

                                    this.loop.batch.context,

                                    new FrameReadProgress(this.loop.batch.form.OnFrameReadProgress)));

                        }

                        catch (FrameDocumentMismatchException ex)

                        {

                            // Skips the drawing, but the method then returns normally with
                            // batchFrames left null.
                            this.loop.batch.form.SkipUnreadableBatchDrawing(this.dwgFile, this.opening, ex);

                        }

                    }

                }

            }
            internal void OpenFile() 

            {

                // The overall bar advances by file index; the per-file bar is reset to 0–100 and
                // set to 10 once loading starts.
                this.loop.batch.form.progressFilePrintTotal.Value = this.loop.index;

                this.loop.batch.form.labFilePrintTotal.Text = string.Format("{0}", this.dwgFile.FileName, this.loop.batch.actionName);

                this.loop.batch.form.progressFilePrint.Maximum = 100;

                this.loop.batch.form.progressFilePrint.Minimum = 0;

                this.loop.batch.form.progressFilePrint.Value = 0;

                this.loop.batch.form.labFilePrint.Text = "正在加载文件...";

                this.loop.batch.form.progressFilePrint.Value = 10;

                Application.DoEvents();

                if (!this.loop.batch.form._database.OpenDwgForPrint(this.dwgFile.FullFileName, this.opening))

                {

                    // A failed open marks the file stopped and logs the opening's error text, or a
                    // generic load-failure text when there is no opening or no error.
                    this.dwgFile.Stop = true;

                    this.loop.batch.form.AddPrintLog(this.dwgFile.FullFileName + " 未打印：" + (this.opening?.Error ?? "加载失败"), System.Drawing.Color.Red);

                }

                else if (this.opening == null || !this.opening.Deferred)

                {

                    // Frames are read immediately when there is no opening object or the open is
                    // not deferred.
                    this.readFrames();

                }

                else if (this.loop.batch.form._closing)

                {

                    // A deferred open that finishes after the window started closing is failed and
                    // detached instead of parked.
                    this.opening.Fail("打印窗口已关闭");

                    this.opening.DetachIdle();

                }

                else

                {

                    // Otherwise it waits as the pending open; ReadFrames and DetachIdle clear it.
                    this.loop.batch.form._pendingBatchOpen = this.opening;

                }

            }
            internal void DetachIdle() 

            {

                this.opening.DetachIdle();

                // Cleared only when it is this opening, so another file's pending open is left
                // intact.
                if (this.loop.batch.form._pendingBatchOpen == this.opening)

                {

                    this.loop.batch.form._pendingBatchOpen = null;

                }

            }
            internal void ProcessPathFile() 

            {

                this.loop.batch.form.labFilePrintTotal.Text = string.Format("正在{0} {1}", this.loop.batch.actionName, this.dwgFile.FileName);

                this.loop.batch.form.labFilePrint.Text = "";

                Application.DoEvents();

                if (!this.loop.batch.form.CheckBatchDocument(this.opening))

                {

                    // A document rejected here counts as unopened and the action never runs.
                    this.loop.unopened++;

                    return;

                }

                if (this.useFastFrameSource || this.batchFrames != null)

                {

                    // Totals come from the form's current frame list, taken as 0 when that list is
                    // null.
                    int framesInFile = this.loop.batch.form._frameBlocks == null ? 0 : this.loop.batch.form._frameBlocks.Count;

                    this.dwgFile.Total = framesInFile;

                    this.dwgFile.FrameTotal = framesInFile;

                }

                // Exposes this file's document to the action; the finally block clears it even if
                // the action throws.
                this.loop.batch.form._batchPrintDocument = this.opening;

                try

                {

                    this.loop.batch.action(default(T));

                }

                finally

                {

                    this.loop.batch.form._batchPrintDocument = null;

                }

                // A stop without an unsafe print state counts the file as unopened. An unsafe
                // state instead marks the file stopped and returns before the close step, leaving
                // the document open.
                if (this.dwgFile.Stop && !this.loop.batch.form._printStateUnsafe)

                {

                    this.loop.unopened++;

                    return;

                }

                if (this.loop.batch.form._printStateUnsafe)

                {

                    this.dwgFile.Stop = true;

                    return;

                }

                // Negative totals add nothing; e.g. a Total of -1 adds 0 and a Total of 3 adds 3.
                this.loop.frameTotalCount += Math.Max(0, this.dwgFile.Total);

                this.loop.batch.form.labFilePrintTotal.Text = this.loop.batch.actionName + "结束";

                this.loop.batch.form.labFilePrint.Text = "";

                Application.DoEvents();

                // The document is closed only if it is still the current print document. Otherwise
                // it is left open and a warning is logged.
                if (this.opening == null || this.loop.batch.form._database.IsCurrentPrintDocument(this.opening))

                {

                    this.loop.batch.form._database.CloseActiveDwgFile(this.opening);

                }

                else

                {

                    this.loop.batch.form.AddPrintLog(

                        "活动文档已改变，保留打开的文档：" + this.dwgFile.FullFileName,

                        System.Drawing.Color.DarkOrange);

                }

            }
        }
    }
}

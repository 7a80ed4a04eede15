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
        private sealed partial class ai<T> 

        {

            internal void gv() 

            {

                // Cleared first so an open parked by gw is no longer pending, even when the window
                // is closing and the method returns at once.
                this.gu.gt.gp._pendingBatchOpen = null;

                if (this.gu.gt.gp._closing)

                {

                    return;

                }

                this.gu.gt.gp.labFilePrint.Text = "正在识别图框...";

                if (this.opening != null)

                {

                    if (!this.gu.gt.gp.CheckBatchDocument(this.opening))

                    {

                        return;

                    }

                    // With an opening, its own space replaces the stored one.
                    this.space = this.opening.Space;

                }

                this.gu.gt.gp._database.SwitchToSpaceAndZoomAll(this.space);

                // DoEvents pumps messages, so the document may be closed or switched here; the
                // check after it stops work on a stale document.
                Application.DoEvents();

                if (!this.gu.gt.gp.CheckBatchDocument(this.opening))

                {

                    return;

                }

                if (!this.useFastFrameSource)

                {

                    this.gu.gt.gp._smartFrame.SmartInsertFrame(new FrameReadProgress(this.gu.gt.gp.OnSmartFrameReadProgress), null);

                }

                else

                {

                    try

                    {

                        AsyncContext context = this.gu.gt.context;

                        List<FrameBlock> globalFrames = new List<FrameBlock>(

                            this.gu.gt.gp._database.ExtractFrameBlocks(

                                FrameCollection.Instance,

                                context,

                                new FrameReadProgress(this.gu.gt.gp.OnFrameReadProgress)));

                        List<FrameBlock> localFrames = this.gu.gt.gp._smartFrame.SmartReadFrameBlocks(

                            new FrameReadProgress(this.gu.gt.gp.OnSmartFrameReadProgress));

                        this.batchFrames = PlotForm.MergeFrameSources(globalFrames, localFrames);

                        // An empty merge is treated as a failure so the general handler below
                        // falls back to SmartInsertFrame.
                        if (this.batchFrames.Count == 0)

                        {

                            throw new InvalidDataException("Fast frame source returned no frames.");

                        }

                    }

                    catch (FrameDocumentMismatchException ex) when (this.opening != null)

                    {

                        // A mismatch with an opening skips the drawing with no fallback; without
                        // an opening the general handler falls back instead.
                        this.gu.gt.gp.SkipUnreadableBatchDrawing(this.dwgFile, this.opening, ex);

                        return;

                    }

                    catch (Exception ex)

                    {

                        // A null batchFrames marks the stable path, so the second stage extracts
                        // frames for the current space only.
                        this.batchFrames = null;

                        Logger.Default.Error("多文件快速识图失败，回退稳定路径", ex);

                        this.gu.gt.gp.AddPrintLog(

                            string.Format("{0} 快速识图失败，已回退稳定路径", this.dwgFile.FileName),

                            System.Drawing.Color.DarkOrange);

                        // Rechecked before falling back so insertion does not run on a closed or
                        // switched document.
                        if (!this.gu.gt.gp.CheckBatchDocument(this.opening))

                        {

                            return;

                        }

                        this.gu.gt.gp._smartFrame.SmartInsertFrame(new FrameReadProgress(this.gu.gt.gp.OnSmartFrameReadProgress), null);

                    }

                }

                this.gu.gt.gp.labFilePrint.Text = "正在识别图框参数...";

                Application.DoEvents();

                // The second stage runs only with an opening that is still valid, and the view is
                // reset to its space before extraction.
                if (this.opening != null && this.gu.gt.gp.CheckBatchDocument(this.opening))

                {

                    this.gu.gt.gp._database.SwitchToSpaceAndZoomAll(this.space);

                    if (this.batchFrames == null)

                    {

                        try

                        {

                            this.batchFrames = new List<FrameBlock>(

                                this.gu.gt.gp._database.ExtractFrameBlocks(

                                    new List<string> { this.space },

                                    FrameCollection.Instance,

                                    this.gu.gt.context,

                                    new FrameReadProgress(this.gu.gt.gp.OnFrameReadProgress)));

                        }

                        catch (FrameDocumentMismatchException ex)

                        {

                            // A mismatch here skips the drawing; other exceptions propagate to the
                            // caller.
                            this.gu.gt.gp.SkipUnreadableBatchDrawing(this.dwgFile, this.opening, ex);

                        }

                    }

                }

            }
            internal void gw() 

            {

                this.gu.gt.gp.progressFilePrintTotal.Value = this.gu.index;

                this.gu.gt.gp.labFilePrintTotal.Text = string.Format("{0}", this.dwgFile.FileName, this.gu.gt.actionName);

                this.gu.gt.gp.progressFilePrint.Maximum = 100;

                this.gu.gt.gp.progressFilePrint.Minimum = 0;

                this.gu.gt.gp.progressFilePrint.Value = 0;

                this.gu.gt.gp.labFilePrint.Text = "正在加载文件...";

                this.gu.gt.gp.progressFilePrint.Value = 10;

                Application.DoEvents();

                // On failure, Stop excludes the file, and the log uses the opening's error text
                // when it has one.
                if (!this.gu.gt.gp._database.OpenDwgForPrint(this.dwgFile.FullFileName, this.opening))

                {

                    this.dwgFile.Stop = true;

                    this.gu.gt.gp.AddPrintLog(this.dwgFile.FullFileName + " 未打印：" + (this.opening?.Error ?? "加载失败"), System.Drawing.Color.Red);

                }

                else if (this.opening == null || !this.opening.Deferred)

                {

                    // Without an opening, or with a non-deferred one, frames are read at once.
                    this.readFrames();

                }

                else if (this.gu.gt.gp._closing)

                {

                    // A deferred open while closing is failed and detached here so it is not left
                    // attached.
                    this.opening.Fail("打印窗口已关闭");

                    this.opening.DetachIdle();

                }

                else

                {

                    // Otherwise it waits as the pending open; gv and gx clear it.
                    this.gu.gt.gp._pendingBatchOpen = this.opening;

                }

            }
            internal void gx() 

            {

                this.opening.DetachIdle();

                // Cleared only while it still points at this opening, so a later file's pending
                // open is kept.
                if (this.gu.gt.gp._pendingBatchOpen == this.opening)

                {

                    this.gu.gt.gp._pendingBatchOpen = null;

                }

            }
            internal void gy() 

            {

                this.gu.gt.gp.labFilePrintTotal.Text = string.Format("正在{0} {1}", this.gu.gt.actionName, this.dwgFile.FileName);

                this.gu.gt.gp.labFilePrint.Text = "";

                Application.DoEvents();

                if (!this.gu.gt.gp.CheckBatchDocument(this.opening))

                {

                    // A document lost before the action counts as unopened.
                    this.gu.unopened++;

                    return;

                }

                if (this.useFastFrameSource || this.batchFrames != null)

                {

                    // Totals come from _frameBlocks, not batchFrames; a null list counts as zero
                    // frames.
                    int framesInFile = this.gu.gt.gp._frameBlocks == null ? 0 : this.gu.gt.gp._frameBlocks.Count;

                    this.dwgFile.Total = framesInFile;

                    this.dwgFile.FrameTotal = framesInFile;

                }

                // Exposed only while the action runs; the finally clears it even when the action
                // throws.
                this.gu.gt.gp._batchPrintDocument = this.opening;

                try

                {

                    this.gu.gt.action(default(T));

                }

                finally

                {

                    this.gu.gt.gp._batchPrintDocument = null;

                }

                // Tested before the unsafe flag: a stopped file counts as unopened only when print
                // state is sound.
                if (this.dwgFile.Stop && !this.gu.gt.gp._printStateUnsafe)

                {

                    this.gu.unopened++;

                    return;

                }

                if (this.gu.gt.gp._printStateUnsafe)

                {

                    // Unsafe print state forces Stop and returns before frames are counted or the
                    // document is closed.
                    this.dwgFile.Stop = true;

                    return;

                }

                // Negative totals are clamped so they cannot lower the run total.
                this.gu.frameTotalCount += Math.Max(0, this.dwgFile.Total);

                this.gu.gt.gp.labFilePrintTotal.Text = this.gu.gt.actionName + "结束";

                this.gu.gt.gp.labFilePrint.Text = "";

                Application.DoEvents();

                // Closed only while it is still the current print document; otherwise it stays
                // open and is logged.
                if (this.opening == null || this.gu.gt.gp._database.IsCurrentPrintDocument(this.opening))

                {

                    this.gu.gt.gp._database.CloseActiveDwgFile(this.opening);

                }

                else

                {

                    this.gu.gt.gp.AddPrintLog(

                        "活动文档已改变，保留打开的文档：" + this.dwgFile.FullFileName,

                        System.Drawing.Color.DarkOrange);

                }

            }
        }
    }
}

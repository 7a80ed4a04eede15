/*
 * Declares a printing contract. It prints a single frame to an output path or a batch of plot
 * requests to a device, previews batches, splits drawings, and reports completion through two
 * events.
 */
using System;
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Core.Interface
{
    internal delegate void OnPrintEndEventHandler(object sender, PrintResultArg arg);

    internal interface IPrinter
    {
        event OnPrintEndEventHandler OnPrindEnd;

        /// <summary>
        /// Batch completion uses the standard EventHandler signature with plain EventArgs, so it
        /// carries no per-frame result.
        /// </summary>
        event EventHandler<EventArgs> OnBatchPrintEnd;

        void Print(FrameBlock frameBlock, string deviceName, string styleSheet, string outPath);

        /// <summary>
        /// 保存到同目录下
        /// </summary>
        /// <param name="frameBlock">要输出的PlotRequest</param>
        /// <param name="canceled">查询是否手动中断了打印</param>
        void SplitDwg(List<PlotRequest> frameBlock, System.Func<bool> canceled);

        /// <summary>
        /// The BatchDrawingOpen argument is optional and defaults to null.
        /// </summary>
        void Print(List<PlotRequest> frameBlock,string deviceName,string styleSheet, BatchDrawingOpen opening=null);

        void Preview(List<PlotRequest> frameBlock, string deviceName, string styleSheet);

        string getDwgFileName();

        string getDwgName();

        /// <summary>
        /// Takes a device name, so the extension it returns can vary by device.
        /// </summary>
        string ComputeExt(string deviceName);
    }
}

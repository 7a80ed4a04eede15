/*
 * Declares a frame-recognition contract. It exposes its database, a switch for non-standard
 * frames, and operations to insert, read and print frames, with progress callbacks.
 */
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Core.Interface
{
    internal interface ISmartFrame
    {
        bool RecognizeNonStandard { get; set; }

        /// <summary>
        /// Read-only, so callers cannot swap the database after construction.
        /// </summary>
        IDatabase Database { get; }

        /// <summary>
        /// 智能插入图框
        /// </summary>
        /// <param name="onFrameReadProgress"></param>
        /// <param name="committedCounts"></param>
        /// <returns></returns>
        SortedList<decimal, int> SmartInsertFrame(FrameReadProgress onFrameReadProgress,SortedList<decimal, int> committedCounts=null);

        /// <summary>
        /// 智能读取图框
        /// </summary>
        List<FrameBlock> SmartReadFrameBlocks(FrameReadProgress onFrameReadProgress);

        void Print();
    }
}

/*
 * Carries frame-reading progress in one of two forms, chosen by the constructor. The space-switch
 * form sets IsSpaceChange and the space name; the in-space form reports object totals and how many
 * frames were found. Total and CurrentIndex are filled by both forms, so what they count depends
 * on IsSpaceChange. Stage, StageTotal, IsIndeterminate and Detail have public setters and can be
 * filled after construction.
 */
using System;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     读取图框进度
    /// </summary>
    internal class FrameReadProgressEventArgs : EventArgs
    {
        /// <summary>
        ///     切换空间：space 为空间名，count 为空间总数，index 为当前空间序号
        /// </summary>
        public FrameReadProgressEventArgs(string space, int count, int index)
        {
            IsSpaceChange = true;
            CurrentSpaceName = space;
            Total = count;
            CurrentIndex = index;
        }

        /// <summary>
        ///     空间内进度：all 为对象总数，index 为已处理数，valid 为已读到的图框数
        /// </summary>
        public FrameReadProgressEventArgs(int all, int index, int valid)
        {
            Total = all;
            CurrentIndex = index;
            ReadedCount = valid;
        }

        /// <summary>
        /// Stays false for the in-space constructor, which never assigns it.
        /// </summary>
        public bool IsSpaceChange { get; private set; }

        public string CurrentSpaceName { get; private set; }

        public int Total { get; private set; }

        public int CurrentIndex { get; private set; }

        public int ReadedCount { get; private set; }

        public string Stage { get; set; }

        public int StageTotal { get; set; }

        public bool IsIndeterminate { get; set; }

        public string Detail { get; set; }
    }
}

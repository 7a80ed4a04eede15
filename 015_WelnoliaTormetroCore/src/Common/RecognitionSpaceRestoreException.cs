/*
 * Exception with a fixed user-facing message that wraps the failure met while restoring the
 * original space.
 */
using System;

namespace Welnolia.Tormetro.Core.Common
{
    internal class RecognitionSpaceRestoreException : Exception
    {
        public RecognitionSpaceRestoreException(Exception inner) : base("识别结束后未能恢复原空间，请关闭识图窗口并检查当前布局。", inner)
        {
        }
    }
}

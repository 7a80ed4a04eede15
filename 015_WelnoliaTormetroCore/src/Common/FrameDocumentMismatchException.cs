/*
 * Exception with a fixed message that keeps the failure it was raised from as its InnerException.
 */
using System;

namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    /// 图幅对象与当前图纸不一致异常
    /// </summary>
    internal sealed class FrameDocumentMismatchException : Exception
    {
        public FrameDocumentMismatchException(Exception inner) : base("图幅对象与当前图纸不一致。", inner)
        {
        }
    }
}

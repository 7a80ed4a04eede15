/*
 * Carries the frame block whose printing failed together with the message, so callers catching it
 * can see which block caused the error; the two constructors differ only in whether an inner
 * exception is kept.
 */
using System;
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// 图框打印时的异常。
    /// </summary>
    internal class YCTPrintException : Exception
    {
        /// <summary>
        /// 发生异常的图框块对象。
        /// </summary>
        public FrameBlock Block { get; private set; }

        /// <summary>
        /// 创建图框异常对象。
        /// </summary>
        public YCTPrintException(FrameBlock block, string msg) : base(msg)
        {
            // The block is stored as given, without a null check.
            Block = block;
        }

        /// <summary>
        /// 创建图框异常对象。
        /// </summary>
        public YCTPrintException(FrameBlock block, string msg, Exception inner) : base(msg, inner)
        {
            // The base constructor keeps inner as InnerException, preserving the underlying
            // failure.
            Block = block;
        }
    }
}

/*
 * An IOException type for output rotation failures, optionally wrapping the underlying exception;
 * OutputPostRotation.Apply rethrows it without wrapping it again.
 */
using System;
using System.IO;

namespace Welnolia.Tormetro.Core.Plotter
{
    /// <summary>
    ///     打印结果文件转向失败；Message 可直接提示用户
    /// </summary>
    internal class PlotRotationFileException : IOException
    {
        public PlotRotationFileException(string message) : base(message)
        {
        }

        public PlotRotationFileException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

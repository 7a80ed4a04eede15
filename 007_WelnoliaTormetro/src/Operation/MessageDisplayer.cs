using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    ///     信息展示类
    /// </summary>
    internal class MessageDisplayer : IMessageDisplayer
    {
        #region 方法

        /// <summary>
        ///     输出信息消息至命令行
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void Console(string message, params object[] args)
        {
            // Forwards to CyvovelHelper.WriteDebugMessage. The message and args are passed through
            // unchanged.
            CyvovelHelper.WriteDebugMessage(message, args);
        }

        #endregion
    }
}

/*
 * Implements IMessageDisplayer by passing each console message and its arguments straight to
 * GcadHelper.WriteDebugMessage.
 */
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// 消息显示，实现显示接口
    /// </summary>
    internal class MessageDisplayer : IMessageDisplayer
    {
        public void Console(string message, params object[] args)
        {
            GcadHelper.WriteDebugMessage(message, args);
        }
    }
}

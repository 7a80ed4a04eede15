/*
 * Implements IMessageDisplayer by passing each console message and its format arguments to
 * GcadHelper.WriteDebugMessage.
 */
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
    class MessageDisplayer : IMessageDisplayer
    {
        public void Console(string message, params object[] args)
        {
            GcadHelper.WriteDebugMessage(message, args);
        }
    }
}

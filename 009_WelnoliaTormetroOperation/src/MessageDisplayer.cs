/*
 * Implements IMessageDisplayer by forwarding each console message and its format arguments to
 * ACadHelper.WriteDebugMessage.
 */
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
    class MessageDisplayer : IMessageDisplayer
    {
        public void Console(string message, params object[] args)
        {
            ACadHelper.WriteDebugMessage(message, args);
        }
    }
}

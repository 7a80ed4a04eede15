/*
 * Passes console messages, with their format arguments, to the debug-output helper.
 */
using Welnolia.Tormetro.Core.DSEntity;
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
    internal class MessageDisplayer : IMessageDisplayer
    {
        public void Console(string message, params object[] args)
        {
            GcadHelper.WriteDebugMessage(message, args);
        }

    }


}

/*
 * Sends console messages to the AutoCAD debug output by passing the text and format arguments to
 * ACadHelper.WriteDebugMessage.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
    internal class MessageDisplayer : IMessageDisplayer
    {
        public void Console(string message, params object[] args)
        {
            ACadHelper.WriteDebugMessage(message, args);
        }
    }
}

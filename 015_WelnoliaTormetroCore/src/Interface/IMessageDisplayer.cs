/*
 * Declares one method that writes a formatted message with optional arguments.
 */
using System;

namespace Welnolia.Tormetro.Core.Interface
{
    internal interface IMessageDisplayer
    {
        void Console(string message,params object[] args);
    }
}

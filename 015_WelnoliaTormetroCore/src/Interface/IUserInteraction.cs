/*
 * Declares a disposable user-interaction object with a single switching operation.
 */
using System;

namespace Welnolia.Tormetro.Core.Interface
{
    internal interface IUserInteraction:IDisposable
    {
        void SwitchToACAD();
    }
}

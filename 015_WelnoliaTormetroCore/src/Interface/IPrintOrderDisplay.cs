/*
 * Declares a disposable display that is refreshed with a list of frames and a visibility flag.
 */
using System;
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Core.Interface
{
    internal interface IPrintOrderDisplay:IDisposable
    {
        void Update(IList<FrameBlock> frames,bool visible);
    }
}

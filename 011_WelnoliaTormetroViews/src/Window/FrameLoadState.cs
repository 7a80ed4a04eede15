/*
 * Holds two frame-loading flags: whether frames have been loaded, and whether loading is under
 * way. The loading flag starts true on each new instance.
 */
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Deposit;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Extensions;
using Welnolia.Tormetro.Core.Resources;
using Welnolia.Tormetro.Core.Helper;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Views.UserControl;
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Views.Window
{
    internal class FrameLoadState
    {
        public bool FramesLoaded { get; set; }
        public bool Loading { get; set; } = true;
    }
}

/*
 * Holds flags for frame loading; Loading starts true until it is cleared.
 */
namespace Welnolia.Tormetro.Views.Window;

internal class FrameLoadState
{
    public bool Loading { get; set; } = true;

    public bool FramesLoaded { get; set; }
}

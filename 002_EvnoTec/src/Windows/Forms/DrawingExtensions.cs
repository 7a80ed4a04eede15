/*
 * Declares the static class DrawingExtensions, which has no members declared.
 */
namespace EvnoTec.Windows.Forms
{
    public static class DrawingExtensions
    {
    }
}

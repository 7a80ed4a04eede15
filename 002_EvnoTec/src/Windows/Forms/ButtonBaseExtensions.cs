/*
 * Declares the static class ButtonBaseExtensions, which defines no extension methods.
 */
namespace EvnoTec.Windows.Forms
{
    public static class ButtonBaseExtensions
    {
    }
}

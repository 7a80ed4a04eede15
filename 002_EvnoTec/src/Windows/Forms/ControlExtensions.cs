/*
 * Declares the static class ControlExtensions, with an empty body and no methods.
 */
namespace EvnoTec.Windows.Forms
{
    public static class ControlExtensions
    {
    }
}

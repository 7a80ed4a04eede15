/*
 * Declares the static class DataGridViewExtensions, whose body contains no members.
 */
namespace EvnoTec.Windows.Forms
{
    public static class DataGridViewExtensions
    {
    }
}

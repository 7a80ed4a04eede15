/*
 * Declares the static class FormExtensions; its body declares no members at all.
 */
namespace EvnoTec.Windows.Forms
{
    public static class FormExtensions
    {
    }
}

/*
 * Declares the static class ContainerExtensions; its body declares no members.
 */
namespace EvnoTec.Windows.Forms
{
    public static class ContainerExtensions
    {
    }
}

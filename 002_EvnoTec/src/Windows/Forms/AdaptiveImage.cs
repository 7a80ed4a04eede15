/*
 * Declares the static class AdaptiveImage, whose body defines no members.
 */
namespace EvnoTec.Windows.Forms
{
    public static class AdaptiveImage
    {
    }
}

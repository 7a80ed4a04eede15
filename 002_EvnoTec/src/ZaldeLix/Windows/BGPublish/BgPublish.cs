/*
 * Declares the static class BgPublish, which has no members.
 */
namespace EvnoTec.ZaldeLix.Windows.BGPublish
{
    public static class BgPublish
    {
    }
}

/*
 * Declares an empty static class in the ribbon namespace.
 */
namespace EvnoTec.ZaldeLix.Ribbon
{
    public static class RibbonUtilContent
    {
    }
}

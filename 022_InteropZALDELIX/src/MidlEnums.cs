/*
 * Declares two enums, each with two members valued zero and one.
 */
namespace Interop.ZALDELIX
{
    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0003
    {
        zcFit = 0,
        zcControlVertices = 1,
    }

    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0004
    {
        zcIsolines = 0,
        zcIsoparms = 1,
    }
}

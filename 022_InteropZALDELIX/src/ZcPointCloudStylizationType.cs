/*
 * Four stylization modes sent to COM as the integers 0 to 3; native code sees only the numbers.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC92329B-5A21-11E7-B72E-BC5FF42AC839")]
    public enum ZcPointCloudStylizationType
    {
        zcScanColor = 0,
        zcObjectColor = 1,
        zcNormal = 2,
        zcIntensity = 3
    }
}

/*
 * Six stylization modes numbered 0 to 5; native code receives only the integer, so values must
 * stay fixed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC9232BA-5A21-11E7-B72E-BC5FF42AC839")]
    public enum ZcPointCloudExStylizationType
    {
        zcRGB = 0,
        zcObject = 1,
        zcNormals = 2,
        zcIntensities = 3,
        zcElevation = 4,
        zcClassification = 5
    }
}

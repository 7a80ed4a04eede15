/*
 * Two colour choices that reach COM only as the integers 0 and 1.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC92329A-5A21-11E7-B72E-BC5FF42AC839")]
    public enum ZcPointCloudColorType
    {
        zcTrueColor = 0,
        zcByColor = 1
    }
}

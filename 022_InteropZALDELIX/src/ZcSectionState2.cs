/*
 * Section states 1, 2, 4 and 8, each a separate bit; no member has the value zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC9232C0-5A21-11E7-B72E-BC5FF42AC839")]
    public enum ZcSectionState2
    {
        zcSectionState2Plane = 1,
        zcSectionState2Slice = 2,
        zcSectionState2Boundary = 4,
        zcSectionState2Volume = 8
    }
}

/*
 * Crease modes sent to COM as the integers 0 to 2; renumbering changes what native code receives.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC923106-5A21-11E7-B72E-BC5FF42AC839")]
    public enum ZcMeshCreaseType
    {
        zcNoneCrease = 0,
        zcAlwaysCrease = 1,
        zcCreaseByLevel = 2
    }
}

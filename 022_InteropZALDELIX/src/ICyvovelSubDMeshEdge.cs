/*
 * Dual COM interface that extends ICyvovelSubEntity with one method, OnModified, bound to DispId
 * 1024; it takes and returns nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC923294-5A21-11E7-B72E-BC5FF42AC839")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface ICyvovelSubDMeshEdge : ICyvovelSubEntity
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1024)]
        void OnModified();
    }
}

/*
 * Extends ICyvovelSubEntity with OnModified under DispId 1024; as a dual, dispatchable interface
 * it serves both early-bound and IDispatch callers.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC923295-5A21-11E7-B72E-BC5FF42AC839")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface ICyvovelSubDMeshVertex : ICyvovelSubEntity
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1024)]
        void OnModified();
    }
}

/*
 * Adds a single no-argument OnModified call at DispId 1024 to ICyvovelSubEntity; FDual lets
 * callers reach it through the vtable or IDispatch.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC923293-5A21-11E7-B72E-BC5FF42AC839")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface ICyvovelSubDMeshFace : ICyvovelSubEntity
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1024)]
        void OnModified();
    }
}

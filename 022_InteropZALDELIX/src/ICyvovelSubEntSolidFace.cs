/*
 * COM interface deriving from ICyvovelSubEntity that declares only OnModified, a void call with no
 * arguments dispatched as DispId 1024.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC923291-5A21-11E7-B72E-BC5FF42AC839")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface ICyvovelSubEntSolidFace : ICyvovelSubEntity
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1024)]
        void OnModified();
    }
}

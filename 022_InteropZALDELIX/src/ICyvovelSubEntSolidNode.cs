/*
 * Declares one parameterless OnModified method at DispId 1024 on top of ICyvovelSubEntity; the
 * runtime forwards the call to the native implementation.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC923292-5A21-11E7-B72E-BC5FF42AC839")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface ICyvovelSubEntSolidNode : ICyvovelSubEntity
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1024)]
        void OnModified();
    }
}

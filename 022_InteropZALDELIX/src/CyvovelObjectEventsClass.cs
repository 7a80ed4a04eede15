/*
 * Wraps the creatable COM class behind the object-events interface; its single method, Modified,
 * forwards a CyvovelObject to native code as an interface pointer, with no managed body.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.ZALDELIX
{
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("EC922FDF-5A17-11E7-B72E-BC5FF42AC839")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class CyvovelObjectEventsClass : ICyvovelObjectEvents, CyvovelObjectEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Modified([In][MarshalAs(UnmanagedType.Interface)] CyvovelObject pVal);
    }
}

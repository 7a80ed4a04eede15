/*
 * Wraps a native COM object created through the CLSID below. Every extern method forwards through
 * the runtime wrapper, and a failing HRESULT is thrown as an exception.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.ZALDELIX
{
    /// <summary>
    /// ClassInterface None exposes only the listed interfaces, not a generated class interface.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("EC923157-5A17-11E7-B72E-BC5FF42AC839")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class CyvovelObjectClass : ICyvovelObject, CyvovelObject
    {
        /// <summary>
        /// Both outputs arrive as VARIANTs boxed in object, and the native side decides their
        /// contents.
        /// </summary>
        [DispId(1026)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetXData([In][MarshalAs(UnmanagedType.BStr)] string AppName, [MarshalAs(UnmanagedType.Struct)] out object XDataType, [MarshalAs(UnmanagedType.Struct)] out object XDataValue);

        [DispId(1027)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetXData([In][MarshalAs(UnmanagedType.Struct)] object XDataType, [In][MarshalAs(UnmanagedType.Struct)] object XDataValue);

        [DispId(1028)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Delete();

        [DispId(1033)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CyvovelDictionary GetExtensionDictionary();

        /// <summary>
        /// FHidden only hides Erase from type-library browsers, and it stays callable.
        /// </summary>
        [DispId(1141)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Erase();
    }
}

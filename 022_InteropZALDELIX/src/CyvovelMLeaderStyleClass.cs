/*
 * Declares a COM coclass wrapper whose extern members the runtime dispatches to the COM object
 * with the given Guid. Unlike the entity wrappers, it declares just the shared object members:
 * extended data, deletion, the extension dictionary and the hidden Erase. FCanCreate marks the
 * coclass as creatable in the type library.
 */
using System.Runtime.InteropServices;

namespace Interop.ZALDELIX;

[ComSourceInterfaces("Interop.ZALDELIX.ICyvovelObjectEvents\0\0")]
[ClassInterface(ClassInterfaceType.None)]
[ComImport]
[Guid("EC923148-5A17-11E7-B72E-BC5FF42AC839")]
[TypeLibType(TypeLibTypeFlags.FCanCreate)]
public class CyvovelMLeaderStyleClass : ICyvovelMLeaderStyle, CyvovelMLeaderStyle, ICyvovelObjectEvents_Event
{
    // Methods
    [DispId(1026)]
    public virtual extern void GetXData([In][MarshalAs(UnmanagedType.BStr)] string AppName, [Out][MarshalAs(UnmanagedType.Struct)] out object XDataType, [Out][MarshalAs(UnmanagedType.Struct)] out object XDataValue);
    [DispId(1027)]
    public virtual extern void SetXData([In][MarshalAs(UnmanagedType.Struct)] object XDataType, [In][MarshalAs(UnmanagedType.Struct)] object XDataValue);
    [DispId(1028)]
    public virtual extern void Delete();
    [DispId(1033)]
    [return: MarshalAs(UnmanagedType.Interface)]
    public virtual extern CyvovelDictionary GetExtensionDictionary();
    [TypeLibFunc(TypeLibFuncFlags.FHidden)]
    [DispId(1141)]
    public virtual extern void Erase();
}

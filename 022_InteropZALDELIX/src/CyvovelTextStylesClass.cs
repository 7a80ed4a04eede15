/*
 * Wraps a COM collection of text styles. The ComImport class is created by its CLSID and forwards
 * extern members to the COM object. It lets managed code look up styles through Item, add them by
 * name and enumerate them with foreach.
 */
namespace Interop.ZALDELIX
{
  using System;
  using System.Collections;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Runtime.InteropServices.CustomMarshalers;

  /// Wrapper class for the CyvovelTextStyles ComClass.
  [ComSourceInterfaces(typeof(ICyvovelObjectEvents))]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("EC9230C5-5A17-11E7-B72E-BC5FF42AC839")]
  [DefaultMember("Item")]
  [ComImport]
  public class CyvovelTextStylesClass:
    ICyvovelTextStyles,
    CyvovelTextStyles,
    ICyvovelObjectEvents_Event,
    IEnumerable
  {

    [DispId(1026)]
    extern public virtual void GetXData(
      [In, MarshalAs(UnmanagedType.BStr)] string AppName, 
      [MarshalAs(UnmanagedType.Struct)] 
      out object XDataType, 
      [MarshalAs(UnmanagedType.Struct)] 
      out object XDataValue);

    [DispId(1027)]
    extern public virtual void SetXData(
      [In, MarshalAs(UnmanagedType.Struct)] object XDataType, 
      [In, MarshalAs(UnmanagedType.Struct)] object XDataValue);

    [DispId(1028)]
    extern public virtual void Delete();

    [DispId(1033)]
    [return: MarshalAs(UnmanagedType.Interface)]
    extern public virtual CyvovelDictionary GetExtensionDictionary();

    [TypeLibFunc(TypeLibFuncFlags.FHidden)]
    [DispId(1141)]
    extern public virtual void Erase();

    /// <summary>
    /// DispId 0 makes Item the COM default member, matching the DefaultMember attribute on the
    /// class. Index is sent as a VARIANT, so any value convertible to a VARIANT can be passed.
    /// </summary>
    [DispId(0)]
    [return: MarshalAs(UnmanagedType.Interface)]
    extern public virtual CyvovelTextStyle Item(
      [In, MarshalAs(UnmanagedType.Struct)] object Index);

    /// <summary>
    /// DispId -4 is the standard new-enumerator id. The custom marshaler turns the returned
    /// IEnumVARIANT into an IEnumerator, which lets foreach work on this class through IEnumerable.
    /// </summary>
    [DispId(-4)]
    [TypeLibFunc(TypeLibFuncFlags.FRestricted | 
      TypeLibFuncFlags.FHidden)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = 
      typeof(EnumeratorToEnumVariantMarshaler))]
    extern public virtual IEnumerator GetEnumerator();

    [DispId(2)]
    [return: MarshalAs(UnmanagedType.Interface)]
    extern public virtual CyvovelTextStyle Add(
    [In, MarshalAs(UnmanagedType.BStr)] string Name);
  }
}

/*
 * Wraps a COM text style object. The ComImport class is created by its CLSID and forwards each
 * extern member to that object, exchanging strings as BSTRs and mixed values as VARIANTs.
 */
namespace Interop.ZALDELIX
{
  using System;
  using System.Runtime.InteropServices;

  /// Wrapper class for the CyvovelTextStyle ComClass.
  [ComSourceInterfaces(typeof(ICyvovelObjectEvents))]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("EC9231A2-5A17-11E7-B72E-BC5FF42AC839")]
  [ComImport]
  public class CyvovelTextStyleClass:
    ICyvovelTextStyle,
    CyvovelTextStyle,
    ICyvovelObjectEvents_Event
  {

    [DispId(1026)]
    extern public virtual void GetXData(
      [In, MarshalAs(UnmanagedType.BStr)] string AppName, 
      [MarshalAs(UnmanagedType.Struct)] out object XDataType, 
      [MarshalAs(UnmanagedType.Struct)] out object XDataValue);

    [DispId(1027)]
    extern public virtual void SetXData(
      [In, MarshalAs(UnmanagedType.Struct)] object XDataType, 
      [In, MarshalAs(UnmanagedType.Struct)] object XDataValue);

    [DispId(1028)]
    extern public virtual void Delete();

    [DispId(1033)]
    [return: MarshalAs(UnmanagedType.Interface)]
    extern public virtual CyvovelDictionary GetExtensionDictionary();

    [DispId(1141)]
    [TypeLibFunc(TypeLibFuncFlags.FHidden)]
    extern public virtual void Erase();

    /// <summary>
    /// All five font settings are returned through out parameters in a single call. TypeFace comes
    /// back as a BSTR converted to a managed string.
    /// </summary>
    [DispId(9)]
    extern public virtual void GetFont(
      [MarshalAs(UnmanagedType.BStr)] out string TypeFace, 
      out bool Bold, out bool Italic, out int Charset, out int PitchAndFamily);

    /// <summary>
    /// Takes the same five values that GetFont returns, so values read there can be passed back
    /// here unchanged.
    /// </summary>
    [DispId(16)]
    extern public virtual void SetFont(
      [In, MarshalAs(UnmanagedType.BStr)] string TypeFace, 
      [In] bool Bold, 
      [In] bool Italic, 
      [In] int Charset, 
      [In] int PitchAndFamily);
  }
}

/*
 * Wraps a COM tolerance entity so managed code can call it. The ComImport class is created from
 * its CLSID, and each extern member, lacking a managed body, is sent to the COM object through the
 * implemented interfaces. Its members and DispIds equal those of CyvovelTextClass, with points and
 * geometry passed as VARIANT objects whose content is decided by the COM side.
 */
namespace Interop.ZALDELIX
{
  using System;
  using System.Runtime.InteropServices;

  /// Wrapper class for the CyvovelTolerance ComClass.
  [ComSourceInterfaces(typeof(ICyvovelObjectEvents))]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("EC9230D2-5A17-11E7-B72E-BC5FF42AC839")]
  [ComImport]
  public class CyvovelToleranceClass:
    ICyvovelTolerance,
    CyvovelTolerance,
    ICyvovelObjectEvents_Event
  {

    /// <summary>
    /// AppName goes out as a BSTR. The marshaler fills the two out objects from VARIANTs, so their
    /// managed types follow the VARIANT types the COM object returns.
    /// </summary>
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
    /// NumberOfObjects and AngleToFill are passed by value as int and double. CenterPoint and the
    /// result cross as VARIANTs, so their layout is decided by the COM object.
    /// </summary>
    [DispId(1285)]
    [return: MarshalAs(UnmanagedType.Struct)]
    extern public virtual object ArrayPolar([In] int NumberOfObjects, 
      [In] double AngleToFill, 
      [In, MarshalAs(UnmanagedType.Struct)] object CenterPoint);

    [DispId(1286)]
    [return: MarshalAs(UnmanagedType.Struct)]
    extern public virtual object ArrayRectangular(
      [In] int NumberOfRows, 
      [In] int NumberOfColumns, 
      [In] int NumberOfLevels, 
      [In] double DistBetweenRows, 
      [In] double DistBetweenCols, 
      [In] double DistBetweenLevels);

    [DispId(1287)]
    extern public virtual void Highlight([In] bool HighlightFlag);

    [DispId(1288)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    extern public virtual object Copy();

    [DispId(1289)]
    extern public virtual void Move(
      [In, MarshalAs(UnmanagedType.Struct)] object FromPoint, 
      [In, MarshalAs(UnmanagedType.Struct)] object ToPoint);

    [DispId(1290)]
    extern public virtual void Rotate(
      [In, MarshalAs(UnmanagedType.Struct)] object BasePoint, 
      [In] double RotationAngle);

    [DispId(1291)]
    extern public virtual void Rotate3D(
      [In, MarshalAs(UnmanagedType.Struct)] object Point1, 
      [In, MarshalAs(UnmanagedType.Struct)] object Point2, 
      [In] double RotationAngle);

    /// <summary>
    /// Returns the mirrored object as an IDispatch-typed object rather than a typed interface.
    /// Callers must cast it, which makes the runtime query the COM object for the requested
    /// interface.
    /// </summary>
    [DispId(1292)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    extern public virtual object Mirror(
      [In, MarshalAs(UnmanagedType.Struct)] object Point1, 
      [In, MarshalAs(UnmanagedType.Struct)] object Point2);

    [DispId(1293)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    extern public virtual object Mirror3D(
      [In, MarshalAs(UnmanagedType.Struct)] object Point1, 
      [In, MarshalAs(UnmanagedType.Struct)] object Point2, 
      [In, MarshalAs(UnmanagedType.Struct)] object point3);

    [DispId(1294)]
    extern public virtual void ScaleEntity(
      [In, MarshalAs(UnmanagedType.Struct)] object BasePoint, 
      [In] double ScaleFactor);

    [DispId(1295)]
    extern public virtual void TransformBy(
      [In, MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);

    [DispId(1296)]
    extern public virtual void Update();

    /// <summary>
    /// Both corners come back through out parameters as VARIANT objects, and they are assigned by
    /// the COM call, not by managed code.
    /// </summary>
    [DispId(1297)]
    extern public virtual void GetBoundingBox(
      [MarshalAs(UnmanagedType.Struct)] out object MinPoint, 
      [MarshalAs(UnmanagedType.Struct)] out object MaxPoint);

    /// <summary>
    /// The enum option is passed by value and IntersectObject as an IDispatch pointer. The result
    /// is a VARIANT returned as object.
    /// </summary>
    [DispId(1298)]
    [return: MarshalAs(UnmanagedType.Struct)]
    extern public virtual object IntersectWith(
      [In, MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, 
      [In] ZcExtendOption option);
  }
}

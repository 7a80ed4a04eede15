/*
 * Wraps a COM text entity for managed callers. Because the class is ComImport with a CLSID,
 * constructing it makes the runtime create the COM object. Each extern member has no managed body
 * and is forwarded to that object through the listed interfaces. Values cross as BSTRs, VARIANTs
 * or IDispatch pointers, as each MarshalAs states. Events of the ICyvovelObjectEvents source
 * interface are surfaced through ICyvovelObjectEvents_Event.
 */
namespace Interop.ZALDELIX
{
  using System;
  using System.Runtime.InteropServices;

  /// Wrapper class for the CyvovelText ComClass.
  [ComSourceInterfaces(typeof(ICyvovelObjectEvents))]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("EC923067-5A17-11E7-B72E-BC5FF42AC839")]
  [ComImport]
  public class CyvovelTextClass :
    ICyvovelText,
    CyvovelText,
    ICyvovelObjectEvents_Event
  {

    /// <summary>
    /// Both results come back as VARIANTs in out parameters, so callers receive plain objects whose
    /// runtime type must be checked before casting. The DispId must stay equal to the type
    /// library's value, or late-bound calls reach another member.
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

    /// <summary>
    /// FHidden only hides this member from type-library browsers; managed code can still call it
    /// like any other member.
    /// </summary>
    [DispId(1141)]
    [TypeLibFunc(TypeLibFuncFlags.FHidden)]
    extern public virtual void Erase();

    /// <summary>
    /// The result arrives as a VARIANT converted to object, so its actual type is set by the COM
    /// object, not by this signature.
    /// </summary>
    [DispId(1285)]
    [return: MarshalAs(UnmanagedType.Struct)]
    extern public virtual object ArrayPolar(
      [In] int NumberOfObjects, 
      [In] double AngleToFill, 
      [In, MarshalAs(UnmanagedType.Struct)] 
      object CenterPoint);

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

    /// <summary>
    /// The copy is returned as an IDispatch-typed object. Casting it to a wrapped interface makes
    /// the runtime query the COM object for that interface.
    /// </summary>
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

    [DispId(1297)]
    extern public virtual void GetBoundingBox(
      [MarshalAs(UnmanagedType.Struct)] out object MinPoint, 
      [MarshalAs(UnmanagedType.Struct)] out object MaxPoint);

    /// <summary>
    /// IntersectObject is marshaled as IDispatch, so a COM object must be passed. The VARIANT
    /// result is handed back as object.
    /// </summary>
    [DispId(1298)]
    [return: MarshalAs(UnmanagedType.Struct)]
    extern public virtual object IntersectWith(
      [In, MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, 
      [In] ZcExtendOption option);
  }
}

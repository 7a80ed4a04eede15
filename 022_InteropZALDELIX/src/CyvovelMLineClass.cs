/*
 * Declares a managed wrapper for another COM coclass with the same shared object and entity
 * members as the leader wrapper. Each member is an extern call that the runtime forwards to the
 * COM object with this Guid. Geometric arguments and results travel as VARIANTs, and Copy, Mirror
 * and Mirror3D return IDispatch references.
 */
using System.Runtime.InteropServices;

namespace Interop.ZALDELIX;

/// <summary>
/// Without a generated class interface, typed access goes through ICyvovelMLine, and events go
/// through the event interface named below.
/// </summary>
[ClassInterface(ClassInterfaceType.None)]
[Guid("EC9230C1-5A17-11E7-B72E-BC5FF42AC839")]
[ComSourceInterfaces("Interop.ZALDELIX.ICyvovelObjectEvents\0\0")]
[ComImport]
public class CyvovelMLineClass : ICyvovelMLine, CyvovelMLine, ICyvovelObjectEvents_Event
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
    /// <summary>
    /// NumberOfObjects and AngleToFill are plain numbers, but CenterPoint and the result are
    /// VARIANTs whose shape the COM side decides.
    /// </summary>
    [DispId(1285)]
    [return: MarshalAs(UnmanagedType.Struct)]
    public virtual extern object ArrayPolar([In] int NumberOfObjects, [In] double AngleToFill, [In][MarshalAs(UnmanagedType.Struct)] object CenterPoint);
    [DispId(1286)]
    [return: MarshalAs(UnmanagedType.Struct)]
    public virtual extern object ArrayRectangular([In] int NumberOfRows, [In] int NumberOfColumns, [In] int NumberOfLevels, [In] double DistBetweenRows, [In] double DistBetweenCols, [In] double DistBetweenLevels);
    [DispId(1287)]
    public virtual extern void Highlight([In] bool HighlightFlag);
    [DispId(1288)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    public virtual extern object Copy();
    [DispId(1289)]
    public virtual extern void Move([In][MarshalAs(UnmanagedType.Struct)] object FromPoint, [In][MarshalAs(UnmanagedType.Struct)] object ToPoint);
    [DispId(1290)]
    public virtual extern void Rotate([In][MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double RotationAngle);
    [DispId(1291)]
    public virtual extern void Rotate3D([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2, [In] double RotationAngle);
    /// <summary>
    /// Mirror returns IDispatch like Copy, so its result also needs a cast before typed use.
    /// Mirror3D does the same with three points.
    /// </summary>
    [DispId(1292)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    public virtual extern object Mirror([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2);
    [DispId(1293)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    public virtual extern object Mirror3D([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2, [In][MarshalAs(UnmanagedType.Struct)] object point3);
    [DispId(1294)]
    public virtual extern void ScaleEntity([In][MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double ScaleFactor);
    /// <summary>
    /// The whole matrix travels as one VARIANT, and the signature fixes no layout for it.
    /// </summary>
    [DispId(1295)]
    public virtual extern void TransformBy([In][MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);
    [DispId(1296)]
    public virtual extern void Update();
    [DispId(1297)]
    public virtual extern void GetBoundingBox([Out][MarshalAs(UnmanagedType.Struct)] out object MinPoint, [Out][MarshalAs(UnmanagedType.Struct)] out object MaxPoint);
    /// <summary>
    /// IntersectWith takes the other object as IDispatch, so any COM object exposing dispatch can
    /// be passed. The ZcExtendOption value is marshalled as an enum.
    /// </summary>
    [DispId(1298)]
    [return: MarshalAs(UnmanagedType.Struct)]
    public virtual extern object IntersectWith([In][MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, [In] ZcExtendOption option);
}

/*
 * Declares a managed wrapper for a COM coclass so .NET code can call its members directly. Every
 * method is extern with no body: because the class is marked ComImport, the runtime forwards each
 * call to the COM object identified by the Guid. Arguments are marshalled as the MarshalAs
 * attributes say, so points, vectors, matrices and results cross the boundary as VARIANTs typed
 * object. Callers must pack these values in a form the COM side accepts. Events come through the
 * source interface named in ComSourceInterfaces.
 */
using System.Runtime.InteropServices;

namespace Interop.ZALDELIX;

/// <summary>
/// ClassInterfaceType.None stops the runtime from generating a class interface, so callers reach
/// these members through the implemented interfaces. The event interface string is a null-separated
/// list ended by a double null.
/// </summary>
[ClassInterface(ClassInterfaceType.None)]
[ComSourceInterfaces("Interop.ZALDELIX.ICyvovelObjectEvents\0\0")]
[Guid("EC923004-5A17-11E7-B72E-BC5FF42AC839")]
[ComImport]
public class CyvovelMLeaderClass : ICyvovelMLeader, CyvovelMLeader, ICyvovelObjectEvents_Event
{
    // Methods
    [DispId(1026)]
    public virtual extern void GetXData([In][MarshalAs(UnmanagedType.BStr)] string AppName, [Out][MarshalAs(UnmanagedType.Struct)] out object XDataType, [Out][MarshalAs(UnmanagedType.Struct)] out object XDataValue);
    /// <summary>
    /// SetXData takes the type and value pair as two VARIANTs, the same marshalling GetXData uses
    /// for its out parameters.
    /// </summary>
    [DispId(1027)]
    public virtual extern void SetXData([In][MarshalAs(UnmanagedType.Struct)] object XDataType, [In][MarshalAs(UnmanagedType.Struct)] object XDataValue);
    [DispId(1028)]
    public virtual extern void Delete();
    /// <summary>
    /// Returns the dictionary typed as CyvovelDictionary, marshalled as an interface rather than
    /// IDispatch.
    /// </summary>
    [DispId(1033)]
    [return: MarshalAs(UnmanagedType.Interface)]
    public virtual extern CyvovelDictionary GetExtensionDictionary();
    /// <summary>
    /// FHidden keeps Erase out of type-library browsers, but it stays callable through its dispatch
    /// id.
    /// </summary>
    [DispId(1141)]
    [TypeLibFunc(TypeLibFuncFlags.FHidden)]
    public virtual extern void Erase();
    /// <summary>
    /// ArrayPolar returns a VARIANT rather than a typed array, so the caller must cast or unwrap
    /// the result. ArrayRectangular below does the same.
    /// </summary>
    [DispId(1285)]
    [return: MarshalAs(UnmanagedType.Struct)]
    public virtual extern object ArrayPolar([In] int NumberOfObjects, [In] double AngleToFill, [In][MarshalAs(UnmanagedType.Struct)] object CenterPoint);
    [DispId(1286)]
    [return: MarshalAs(UnmanagedType.Struct)]
    public virtual extern object ArrayRectangular([In] int NumberOfRows, [In] int NumberOfColumns, [In] int NumberOfLevels, [In] double DistBetweenRows, [In] double DistBetweenCols, [In] double DistBetweenLevels);
    [DispId(1287)]
    public virtual extern void Highlight([In] bool HighlightFlag);
    /// <summary>
    /// Copy returns a late-bound IDispatch reference, which the caller casts to an interface before
    /// using typed members.
    /// </summary>
    [DispId(1288)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    public virtual extern object Copy();
    [DispId(1289)]
    public virtual extern void Move([In][MarshalAs(UnmanagedType.Struct)] object FromPoint, [In][MarshalAs(UnmanagedType.Struct)] object ToPoint);
    [DispId(1290)]
    public virtual extern void Rotate([In][MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double RotationAngle);
    [DispId(1291)]
    public virtual extern void Rotate3D([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2, [In] double RotationAngle);
    [DispId(1292)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    public virtual extern object Mirror([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2);
    [DispId(1293)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    public virtual extern object Mirror3D([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2, [In][MarshalAs(UnmanagedType.Struct)] object point3);
    [DispId(1294)]
    public virtual extern void ScaleEntity([In][MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double ScaleFactor);
    [DispId(1295)]
    public virtual extern void TransformBy([In][MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);
    [DispId(1296)]
    public virtual extern void Update();
    /// <summary>
    /// Both corners come back through out parameters as VARIANTs, not as typed points.
    /// </summary>
    [DispId(1297)]
    public virtual extern void GetBoundingBox([Out][MarshalAs(UnmanagedType.Struct)] out object MinPoint, [Out][MarshalAs(UnmanagedType.Struct)] out object MaxPoint);
    /// <summary>
    /// The other object is passed as IDispatch and the extend option as an enum. The result is an
    /// untyped VARIANT.
    /// </summary>
    [DispId(1298)]
    [return: MarshalAs(UnmanagedType.Struct)]
    public virtual extern object IntersectWith([In][MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, [In] ZcExtendOption option);
    /// <summary>
    /// GetDoglegDirection and SetDoglegDirection use a low dispatch id range, apart from the shared
    /// object and entity members above. Both address a leader by the same int leaderIndex and pass
    /// the direction as a VARIANT.
    /// </summary>
    [DispId(41)]
    [return: MarshalAs(UnmanagedType.Struct)]
    public virtual extern object GetDoglegDirection([In] int leaderIndex);
    [DispId(42)]
    public virtual extern void SetDoglegDirection([In] int leaderIndex, [In][MarshalAs(UnmanagedType.Struct)] object dirVec);
    /// <summary>
    /// In the type library attdefId carries the LONG_PTR alias, while on the managed side it is a
    /// 32-bit int. GetBlockAttributeValue32 and SetBlockAttributeValue32 take a plain int under
    /// their own dispatch ids.
    /// </summary>
    [DispId(44)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public virtual extern string GetBlockAttributeValue([In][ComAliasName("Interop.ZWCAD.LONG_PTR")] int attdefId);
    [DispId(45)]
    public virtual extern void SetBlockAttributeValue([In][ComAliasName("Interop.ZWCAD.LONG_PTR")] int attdefId, [In][MarshalAs(UnmanagedType.BStr)] string Value);
    [DispId(46)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public virtual extern string GetBlockAttributeValue32([In] int attdefId);
    [DispId(47)]
    public virtual extern void SetBlockAttributeValue32([In] int attdefId, [In][MarshalAs(UnmanagedType.BStr)] string Value);
}

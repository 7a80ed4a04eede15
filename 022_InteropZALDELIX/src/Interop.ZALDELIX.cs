/*
 * Declares a managed wrapper over a COM class for an underlay entity, so .NET code can create and
 * drive that entity without any method bodies of its own. Every member is extern, and the runtime
 * forwards each call to the COM object: strings become BSTRs, object arguments become VARIANTs,
 * and returned dispatch pointers become runtime callable wrappers. The same operations are
 * reachable two ways, through the public virtual methods on the class and through the explicit
 * ICyvovelUnderlay implementations. Both paths reach the one underlying COM object. Events come
 * through ICyvovelObjectEvents_Event, which is tied to the source interface named on the class.
 */
namespace Interop.ZALDELIX
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Guid is the CLSID that new uses to create the COM object. ComSourceInterfaces takes the
    /// event source interfaces as one null-separated string ended by a double null.
    /// ClassInterfaceType.None stops the runtime from generating a class interface, so late-bound
    /// and typed callers work only through the interfaces listed after the colon.
    /// </summary>
    [ComImport, ComSourceInterfaces("Interop.ZALDELIX.ICyvovelObjectEvents\0\0"), ClassInterface(ClassInterfaceType.None), Guid("EC92312A-5A17-11E7-B72E-BC5FF42AC839")]
    public class CyvovelDwfUnderlayClass : ICyvovelDwfUnderlay, CyvovelDwfUnderlay, ICyvovelObjectEvents_Event, ICyvovelUnderlay
    {
        /// <summary>
        /// AppName goes out as a BSTR, and the two out parameters come back as VARIANTs converted
        /// to objects. An empty VARIANT arrives as null, so check both results before casting them.
        /// </summary>
        [DispId(0x402)]
        public virtual extern void GetXData([In, MarshalAs(UnmanagedType.BStr)] string AppName, [MarshalAs(UnmanagedType.Struct)] out object XDataType, [MarshalAs(UnmanagedType.Struct)] out object XDataValue);
        /// <summary>
        /// Both arguments are converted to VARIANTs by the runtime's standard rules before the
        /// server sees them, so the boxed values or arrays supplied here must be types that
        /// conversion accepts.
        /// </summary>
        [DispId(0x403)]
        public virtual extern void SetXData([In, MarshalAs(UnmanagedType.Struct)] object XDataType, [In, MarshalAs(UnmanagedType.Struct)] object XDataValue);
        /// <summary>
        /// The managed signature is void, so a failing HRESULT from the server is not returned but
        /// turned into an exception at the call site.
        /// </summary>
        [DispId(0x404)]
        public virtual extern void Delete();
        /// <summary>
        /// The returned interface pointer is wrapped in a runtime callable wrapper typed as
        /// CyvovelDictionary, and later calls on it go back to the same server.
        /// </summary>
        [DispId(0x409)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CyvovelDictionary GetExtensionDictionary();
        /// <summary>
        /// FHidden keeps this member out of type library browsers, but it remains callable here by
        /// name and through late binding by its DispId.
        /// </summary>
        [DispId(0x475), TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern void Erase();
        /// <summary>
        /// CenterPoint travels as a VARIANT, and the result comes back as a VARIANT unwrapped to
        /// object. Its contents are whatever the server builds, so inspect the runtime type before
        /// casting.
        /// </summary>
        [DispId(0x505)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ArrayPolar([In] int NumberOfObjects, [In] double AngleToFill, [In, MarshalAs(UnmanagedType.Struct)] object CenterPoint);
        [DispId(0x506)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ArrayRectangular([In] int NumberOfRows, [In] int NumberOfColumns, [In] int NumberOfLevels, [In] double DistBetweenRows, [In] double DistBetweenCols, [In] double DistBetweenLevels);
        /// <summary>
        /// With no MarshalAs on it, this bool crosses as a VARIANT_BOOL, the default for COM
        /// interop calls.
        /// </summary>
        [DispId(0x507)]
        public virtual extern void Highlight([In] bool HighlightFlag);
        /// <summary>
        /// The copy comes back as an untyped IDispatch wrapper. Casting it to a specific interface
        /// makes the runtime call QueryInterface, and that cast fails if the object lacks the
        /// interface.
        /// </summary>
        [DispId(0x508)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Copy();
        [DispId(0x509)]
        public virtual extern void Move([In, MarshalAs(UnmanagedType.Struct)] object FromPoint, [In, MarshalAs(UnmanagedType.Struct)] object ToPoint);
        [DispId(0x50a)]
        public virtual extern void Rotate([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double RotationAngle);
        [DispId(0x50b)]
        public virtual extern void Rotate3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In] double RotationAngle);
        /// <summary>
        /// Like Copy, the mirrored result is an IDispatch wrapper returned as object. Both points
        /// are passed as VARIANTs.
        /// </summary>
        [DispId(0x50c)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Mirror([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2);
        [DispId(0x50d)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Mirror3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In, MarshalAs(UnmanagedType.Struct)] object point3);
        [DispId(0x50e)]
        public virtual extern void ScaleEntity([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double ScaleFactor);
        [DispId(0x50f)]
        public virtual extern void TransformBy([In, MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);
        [DispId(0x510)]
        public virtual extern void Update();
        /// <summary>
        /// Nothing is returned, so the two out VARIANTs holding the corners are the whole result,
        /// and either may be null if the server leaves it empty.
        /// </summary>
        [DispId(0x511)]
        public virtual extern void GetBoundingBox([MarshalAs(UnmanagedType.Struct)] out object MinPoint, [MarshalAs(UnmanagedType.Struct)] out object MaxPoint);
        /// <summary>
        /// IntersectObject is marshalled as IDispatch, so the argument must be a COM object or a
        /// value the runtime can expose through IDispatch. The option is passed as a plain enum
        /// value.
        /// </summary>
        [DispId(0x512)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object IntersectWith([In, MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, [In] ZcExtendOption option);
        /// <summary>
        /// DispId 11 is the id that late-bound callers use to invoke this method, so it must match
        /// the id the server assigns to this member.
        /// </summary>
        [DispId(11)]
        public virtual extern void ClipBoundary([In, MarshalAs(UnmanagedType.Struct)] object boundry);

        /// <summary>
        /// The members from here down are explicit ICyvovelUnderlay implementations, reachable only
        /// through an ICyvovelUnderlay reference; their marshalling attributes must match the
        /// interface's exactly, or calls through the interface break.
        /// </summary>
        extern string ICyvovelUnderlay.Handle { [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// FNonBrowsable hides the property from property browsers only; code can still read it
        /// normally.
        /// </summary>
        extern string ICyvovelUnderlay.ObjectName { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        extern void ICyvovelUnderlay.GetXData([In, MarshalAs(UnmanagedType.BStr)] string AppName, [MarshalAs(UnmanagedType.Struct)] out object XDataType, [MarshalAs(UnmanagedType.Struct)] out object XDataValue);
        extern void ICyvovelUnderlay.SetXData([In, MarshalAs(UnmanagedType.Struct)] object XDataType, [In, MarshalAs(UnmanagedType.Struct)] object XDataValue);
        extern void ICyvovelUnderlay.Delete();
        /// <summary>
        /// ComAliasName only records the type library alias, and the value still marshals as a
        /// plain int.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.LONG_PTR")]
        extern int ICyvovelUnderlay.ObjectID { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: ComAliasName("Interop.ZALDELIX.LONG_PTR")] get; }
        extern object ICyvovelUnderlay.Application { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        extern CyvovelDatabase ICyvovelUnderlay.Database { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        extern bool ICyvovelUnderlay.HasExtensionDictionary { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] get; }
        [return: MarshalAs(UnmanagedType.Interface)]
        extern CyvovelDictionary ICyvovelUnderlay.GetExtensionDictionary();
        [ComAliasName("Interop.ZALDELIX.LONG_PTR")]
        extern int ICyvovelUnderlay.OwnerID { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: ComAliasName("Interop.ZALDELIX.LONG_PTR")] get; }
        extern object ICyvovelUnderlay.Document { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        extern void ICyvovelUnderlay.Erase();
        /// <summary>
        /// Both accessors pass an interface pointer, so the setter expects an object implementing
        /// CyvovelZcCmColor, and the getter returns a wrapper around the server's object.
        /// </summary>
        extern CyvovelZcCmColor ICyvovelUnderlay.TrueColor { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        extern string ICyvovelUnderlay.Layer { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern string ICyvovelUnderlay.Linetype { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")]
        extern double ICyvovelUnderlay.LinetypeScale { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] set; }
        /// <summary>
        /// Attributes go on each accessor separately, so the getter and setter each need their own
        /// FNonBrowsable flag to be hidden.
        /// </summary>
        extern bool ICyvovelUnderlay.Visible { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] get; [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [param: In] set; }
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object ICyvovelUnderlay.ArrayPolar([In] int NumberOfObjects, [In] double AngleToFill, [In, MarshalAs(UnmanagedType.Struct)] object CenterPoint);
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object ICyvovelUnderlay.ArrayRectangular([In] int NumberOfRows, [In] int NumberOfColumns, [In] int NumberOfLevels, [In] double DistBetweenRows, [In] double DistBetweenCols, [In] double DistBetweenLevels);
        extern void ICyvovelUnderlay.Highlight([In] bool HighlightFlag);
        [return: MarshalAs(UnmanagedType.IDispatch)]
        extern object ICyvovelUnderlay.Copy();
        extern void ICyvovelUnderlay.Move([In, MarshalAs(UnmanagedType.Struct)] object FromPoint, [In, MarshalAs(UnmanagedType.Struct)] object ToPoint);
        extern void ICyvovelUnderlay.Rotate([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double RotationAngle);
        extern void ICyvovelUnderlay.Rotate3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In] double RotationAngle);
        [return: MarshalAs(UnmanagedType.IDispatch)]
        extern object ICyvovelUnderlay.Mirror([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2);
        [return: MarshalAs(UnmanagedType.IDispatch)]
        extern object ICyvovelUnderlay.Mirror3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In, MarshalAs(UnmanagedType.Struct)] object point3);
        extern void ICyvovelUnderlay.ScaleEntity([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double ScaleFactor);
        extern void ICyvovelUnderlay.TransformBy([In, MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);
        extern void ICyvovelUnderlay.Update();
        extern void ICyvovelUnderlay.GetBoundingBox([MarshalAs(UnmanagedType.Struct)] out object MinPoint, [MarshalAs(UnmanagedType.Struct)] out object MaxPoint);
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object ICyvovelUnderlay.IntersectWith([In, MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, [In] ZcExtendOption option);
        extern string ICyvovelUnderlay.PlotStyleName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")]
        extern CYVOVEL_LWEIGHT ICyvovelUnderlay.Lineweight { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")] set; }
        extern string ICyvovelUnderlay.EntityTransparency { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern CyvovelHyperlinks ICyvovelUnderlay.Hyperlinks { [return: MarshalAs(UnmanagedType.Interface)] get; }
        extern string ICyvovelUnderlay.Material { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern string ICyvovelUnderlay.EntityName { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        extern int ICyvovelUnderlay.EntityType { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)] get; }
        /// <summary>
        /// Both accessors of this lower-case color are hidden, while TrueColor stays visible. The
        /// value crosses as the CYVOVEL_COLOR enum under its alias.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")]
        extern CYVOVEL_COLOR ICyvovelUnderlay.color { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")] set; }
        extern int ICyvovelUnderlay.Contrast { get; [param: In] set; }
        extern int ICyvovelUnderlay.Fade { get; [param: In] set; }
        /// <summary>
        /// The position is boxed in a VARIANT in both directions, so the setter takes any object
        /// the runtime can convert, and the getter returns whatever shape the server stores.
        /// </summary>
        extern object ICyvovelUnderlay.Position { [return: MarshalAs(UnmanagedType.Struct)] get; [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        /// <summary>
        /// CYVOVEL_ANGLE is a double alias, so the value crosses the boundary with no unit conversion.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")]
        extern double ICyvovelUnderlay.Rotation { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")] set; }
        extern double ICyvovelUnderlay.Width { get; [param: In] set; }
        extern double ICyvovelUnderlay.Height { get; [param: In] set; }
        extern string ICyvovelUnderlay.UnderlayName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern string ICyvovelUnderlay.ItemName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern bool ICyvovelUnderlay.Monochrome { get; [param: In] set; }
        extern bool ICyvovelUnderlay.AdjustForBackground { get; [param: In] set; }
        extern void ICyvovelUnderlay.ClipBoundary([In, MarshalAs(UnmanagedType.Struct)] object boundry);
        /// <summary>
        /// The CYVOVEL_NOUNITS alias marks a bare number, which crosses as a double with no
        /// conversion, the same as LinetypeScale.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")]
        extern double ICyvovelUnderlay.ScaleFactor { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] set; }
        extern string ICyvovelUnderlay.File { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern bool ICyvovelUnderlay.UnderlayVisibility { get; [param: In] set; }
        extern bool ICyvovelUnderlay.ClippingEnabled { get; [param: In] set; }
        /// <summary>
        /// The enum crosses as its underlying integer in both directions, with no MarshalAs
        /// conversion on either accessor.
        /// </summary>
        extern ZcUnderlayLayerOverrideType ICyvovelUnderlay.UnderlayLayerOverrideApplied { get; [param: In] set; }
    }
}

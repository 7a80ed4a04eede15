/*
 * Exposes a PDF underlay object from the host application to .NET as a COM runtime-callable
 * wrapper, with no managed logic of its own. Every member is extern with InternalCall, so the
 * runtime forwards each call to the COM object and marshals arguments as the attributes direct.
 * Points, matrices and results travel as object marshaled as VARIANT, strings as BSTR, and
 * returned sub-objects as IDispatch or interface pointers. Most entity operations appear twice:
 * once as public virtual methods carrying dispatch ids, and once as explicit ICyvovelUnderlay
 * implementations. Events raised by the source interface reach managed handlers through
 * ICyvovelObjectEvents_Event.
 */
namespace Interop.ZALDELIX
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// ComImport with this Guid makes new CyvovelPdfUnderlayClass() create the COM object by that
    /// CLSID, and it throws a COMException if the class is not registered. The ComSourceInterfaces
    /// string is a list of names separated by single nulls and ended by a double null, so another
    /// event interface is inserted before the final "\0\0". ClassInterface None means no class
    /// interface is generated, so late-bound clients see only the implemented interfaces.
    /// </summary>
    [ComImport]
    [Guid("EC92327C-5A17-11E7-B72E-BC5FF42AC839")]
    [ComSourceInterfaces("Interop.ZALDELIX.ICyvovelObjectEvents\0\0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CyvovelPdfUnderlayClass : ICyvovelPdfUnderlay, CyvovelPdfUnderlay, ICyvovelObjectEvents_Event, ICyvovelUnderlay
    {
        /// <summary>
        /// DispId 0x402 is 1026 in decimal, the id that IDispatch clients pass to Invoke, so
        /// changing it breaks callers that bind by id. Both outputs arrive as VARIANT-backed
        /// objects, and callers must inspect or cast them at runtime.
        /// </summary>
        [DispId(0x402), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetXData([In, MarshalAs(UnmanagedType.BStr)] string AppName, [MarshalAs(UnmanagedType.Struct)] out object XDataType, [MarshalAs(UnmanagedType.Struct)] out object XDataValue);
        /// <summary>
        /// Takes the same pair of VARIANT-shaped values that GetXData hands out. [In] means the
        /// marshaler copies nothing back to the caller after the call.
        /// </summary>
        [DispId(0x403), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetXData([In, MarshalAs(UnmanagedType.Struct)] object XDataType, [In, MarshalAs(UnmanagedType.Struct)] object XDataValue);
        /// <summary>
        /// Acts on the host object only; releasing the wrapper's COM reference, for example with
        /// Marshal.ReleaseComObject, is a separate step.
        /// </summary>
        [DispId(0x404), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Delete();
        /// <summary>
        /// Declared on the class so it can be called directly as well as through ICyvovelUnderlay.
        /// HasExtensionDictionary is not checked here, so any create-or-fail behaviour is the
        /// host's.
        /// </summary>
        [DispId(0x409), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CyvovelDictionary GetExtensionDictionary();
        /// <summary>
        /// FHidden keeps Erase out of type-library browsers, but it can still be called normally.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FHidden), DispId(0x475), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Erase();
        /// <summary>
        /// A managed double[] passed as CenterPoint marshals as a SAFEARRAY of doubles inside the
        /// VARIANT. The result is also a VARIANT, so its shape is known only at runtime.
        /// </summary>
        [DispId(0x505), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ArrayPolar([In] int NumberOfObjects, [In] double AngleToFill, [In, MarshalAs(UnmanagedType.Struct)] object CenterPoint);
        /// <summary>
        /// The counts cross as 32-bit ints with no managed validation, so zero or negative values
        /// reach the host unchanged.
        /// </summary>
        [DispId(0x506), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ArrayRectangular([In] int NumberOfRows, [In] int NumberOfColumns, [In] int NumberOfLevels, [In] double DistBetweenRows, [In] double DistBetweenCols, [In] double DistBetweenLevels);
        /// <summary>
        /// With no MarshalAs, a COM interop bool parameter marshals as VARIANT_BOOL, so true
        /// arrives as -1 and false as 0.
        /// </summary>
        [DispId(0x507), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Highlight([In] bool HighlightFlag);
        /// <summary>
        /// The new object comes back as an IDispatch pointer wrapped in object. Callers cast it to
        /// an interface for early binding, and each such wrapper holds its own COM reference.
        /// </summary>
        [DispId(0x508), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Copy();
        /// <summary>
        /// Both points are marshaled as VARIANTs, so a double[] is sent as a SAFEARRAY.
        /// </summary>
        [DispId(0x509), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Move([In, MarshalAs(UnmanagedType.Struct)] object FromPoint, [In, MarshalAs(UnmanagedType.Struct)] object ToPoint);
        [DispId(0x50a), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Rotate([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double RotationAngle);
        [DispId(0x50b), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Rotate3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In] double RotationAngle);
        /// <summary>
        /// Like Copy, the result is an IDispatch wrapper that the caller must cast before using it
        /// early-bound.
        /// </summary>
        [DispId(0x50c), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Mirror([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2);
        [DispId(0x50d), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Mirror3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In, MarshalAs(UnmanagedType.Struct)] object point3);
        /// <summary>
        /// ScaleFactor is passed through unchecked, so zero or negative values are left to the
        /// host.
        /// </summary>
        [DispId(0x50e), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ScaleEntity([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double ScaleFactor);
        /// <summary>
        /// A managed double[,] marshals as a two-dimensional SAFEARRAY inside the VARIANT.
        /// </summary>
        [DispId(0x50f), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void TransformBy([In, MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);
        [DispId(0x510), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Update();
        /// <summary>
        /// Both outputs are out VARIANTs that the callee assigns, so the caller needs no initial
        /// values.
        /// </summary>
        [DispId(0x511), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetBoundingBox([MarshalAs(UnmanagedType.Struct)] out object MinPoint, [MarshalAs(UnmanagedType.Struct)] out object MaxPoint);
        /// <summary>
        /// IntersectObject is sent as an IDispatch pointer, and the ZcExtendOption enum crosses as
        /// its underlying integer value.
        /// </summary>
        [DispId(0x512), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object IntersectWith([In, MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, [In] ZcExtendOption option);
        /// <summary>
        /// The dispatch id here is decimal 11, outside the 0x4xx and 0x5xx range used by the other
        /// public members.
        /// </summary>
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ClipBoundary([In, MarshalAs(UnmanagedType.Struct)] object boundry);

        /// <summary>
        /// Every member from here on is an explicit interface implementation. It is reachable only
        /// through an ICyvovelUnderlay reference, not through the class itself.
        /// </summary>
        extern string ICyvovelUnderlay.Handle { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// FNonBrowsable only hides the property from property browsers; reading it still works.
        /// </summary>
        extern string ICyvovelUnderlay.ObjectName { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// This member has the same signature as the public GetXData. C# binds a call made through
        /// an ICyvovelUnderlay reference to this explicit member, and a call made through a class
        /// reference to the public one.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.GetXData([In, MarshalAs(UnmanagedType.BStr)] string AppName, [MarshalAs(UnmanagedType.Struct)] out object XDataType, [MarshalAs(UnmanagedType.Struct)] out object XDataValue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.SetXData([In, MarshalAs(UnmanagedType.Struct)] object XDataType, [In, MarshalAs(UnmanagedType.Struct)] object XDataValue);
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.Delete();
        /// <summary>
        /// ComAliasName records only the type-library alias name; the managed type callers receive
        /// is int.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.LONG_PTR")] extern int ICyvovelUnderlay.ObjectID { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable), MethodImpl(MethodImplOptions.InternalCall)] [return: ComAliasName("Interop.ZALDELIX.LONG_PTR")] get; }
        /// <summary>
        /// Returned as a raw IDispatch object, so callers use late binding or cast it to a known
        /// interface.
        /// </summary>
        extern object ICyvovelUnderlay.Application { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        /// <summary>
        /// Both FHidden and FNonBrowsable are set, so the property is omitted from browsers and
        /// hidden from type-library viewers.
        /// </summary>
        extern CyvovelDatabase ICyvovelUnderlay.Database { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        extern bool ICyvovelUnderlay.HasExtensionDictionary { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable), MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// Unlike the public GetExtensionDictionary, this explicit member carries no DispId
        /// attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern CyvovelDictionary ICyvovelUnderlay.GetExtensionDictionary();
        [ComAliasName("Interop.ZALDELIX.LONG_PTR")] extern int ICyvovelUnderlay.OwnerID { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable), MethodImpl(MethodImplOptions.InternalCall)] [return: ComAliasName("Interop.ZALDELIX.LONG_PTR")] get; }
        extern object ICyvovelUnderlay.Document { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [TypeLibFunc(TypeLibFuncFlags.FHidden), MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.Erase();
        /// <summary>
        /// Getter and setter both pass a COM interface pointer, so the value assigned must be an
        /// object that marshals to CyvovelZcCmColor.
        /// </summary>
        extern CyvovelZcCmColor ICyvovelUnderlay.TrueColor { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        /// <summary>
        /// The value crosses as a BSTR, and a null managed string marshals as a null BSTR.
        /// </summary>
        extern string ICyvovelUnderlay.Layer { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern string ICyvovelUnderlay.Linetype { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// CYVOVEL_NOUNITS is an alias only; the value is a plain double.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] extern double ICyvovelUnderlay.LinetypeScale { [MethodImpl(MethodImplOptions.InternalCall)] [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] set; }
        /// <summary>
        /// FNonBrowsable is set on both accessors, which hides the property from browsers in both
        /// directions.
        /// </summary>
        extern bool ICyvovelUnderlay.Visible { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable), MethodImpl(MethodImplOptions.InternalCall)] get; [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// This and the explicit methods that follow repeat the public signatures; any change to
        /// parameter marshaling must be made in both places, or the two call paths will marshal
        /// differently.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object ICyvovelUnderlay.ArrayPolar([In] int NumberOfObjects, [In] double AngleToFill, [In, MarshalAs(UnmanagedType.Struct)] object CenterPoint);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object ICyvovelUnderlay.ArrayRectangular([In] int NumberOfRows, [In] int NumberOfColumns, [In] int NumberOfLevels, [In] double DistBetweenRows, [In] double DistBetweenCols, [In] double DistBetweenLevels);
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.Highlight([In] bool HighlightFlag);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        extern object ICyvovelUnderlay.Copy();
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.Move([In, MarshalAs(UnmanagedType.Struct)] object FromPoint, [In, MarshalAs(UnmanagedType.Struct)] object ToPoint);
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.Rotate([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double RotationAngle);
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.Rotate3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In] double RotationAngle);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        extern object ICyvovelUnderlay.Mirror([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        extern object ICyvovelUnderlay.Mirror3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In, MarshalAs(UnmanagedType.Struct)] object point3);
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.ScaleEntity([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double ScaleFactor);
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.TransformBy([In, MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.Update();
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.GetBoundingBox([MarshalAs(UnmanagedType.Struct)] out object MinPoint, [MarshalAs(UnmanagedType.Struct)] out object MaxPoint);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object ICyvovelUnderlay.IntersectWith([In, MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, [In] ZcExtendOption option);
        /// <summary>
        /// Read and written as a BSTR, with no managed check of the name.
        /// </summary>
        extern string ICyvovelUnderlay.PlotStyleName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// The CYVOVEL_LWEIGHT enum crosses as its integer value, so an undefined value cast to the
        /// enum is passed through.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")] extern CYVOVEL_LWEIGHT ICyvovelUnderlay.Lineweight { [MethodImpl(MethodImplOptions.InternalCall)] [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")] set; }
        /// <summary>
        /// Transparency is typed as a string here, not as a number.
        /// </summary>
        extern string ICyvovelUnderlay.EntityTransparency { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern CyvovelHyperlinks ICyvovelUnderlay.Hyperlinks { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        extern string ICyvovelUnderlay.Material { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// EntityName and EntityType are hidden and non-browsable, and both are read-only because
        /// no setter is declared.
        /// </summary>
        extern string ICyvovelUnderlay.EntityName { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        extern int ICyvovelUnderlay.EntityType { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable), MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// This property is named with a lowercase color, is hidden in the type library, and
        /// coexists with TrueColor.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")] extern CYVOVEL_COLOR ICyvovelUnderlay.color { [TypeLibFunc(TypeLibFuncFlags.FHidden), MethodImpl(MethodImplOptions.InternalCall)] [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")] get; [TypeLibFunc(TypeLibFuncFlags.FHidden), MethodImpl(MethodImplOptions.InternalCall)] [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")] set; }
        /// <summary>
        /// Contrast and Fade are plain ints with no managed range check; any bounds are enforced by
        /// the host, if at all.
        /// </summary>
        extern int ICyvovelUnderlay.Contrast { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        extern int ICyvovelUnderlay.Fade { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// Position is a VARIANT in both directions, so a double[] assigned here marshals as a
        /// SAFEARRAY.
        /// </summary>
        extern object ICyvovelUnderlay.Position { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        /// <summary>
        /// CYVOVEL_ANGLE is a double in radians, the same unit Rotate uses.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")] extern double ICyvovelUnderlay.Rotation { [MethodImpl(MethodImplOptions.InternalCall)] [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")] set; }
        /// <summary>
        /// Width and Height are separate doubles with no managed link between them.
        /// </summary>
        extern double ICyvovelUnderlay.Width { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        extern double ICyvovelUnderlay.Height { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// UnderlayName and ItemName are both BSTR read/write properties that are passed through
        /// unchanged.
        /// </summary>
        extern string ICyvovelUnderlay.UnderlayName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern string ICyvovelUnderlay.ItemName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Both of these bools marshal as VARIANT_BOOL in both accessors.
        /// </summary>
        extern bool ICyvovelUnderlay.Monochrome { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        extern bool ICyvovelUnderlay.AdjustForBackground { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// This explicit member shares the misspelled boundry parameter with the public
        /// ClipBoundary, which matters only for callers that pass arguments by name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ICyvovelUnderlay.ClipBoundary([In, MarshalAs(UnmanagedType.Struct)] object boundry);
        /// <summary>
        /// ScaleFactor here is a settable property, separate from the ScaleEntity method.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] extern double ICyvovelUnderlay.ScaleFactor { [MethodImpl(MethodImplOptions.InternalCall)] [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] set; }
        /// <summary>
        /// The path crosses as a BSTR and is not checked on the managed side.
        /// </summary>
        extern string ICyvovelUnderlay.File { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// UnderlayVisibility is a separate property from Visible, with its own getter and setter.
        /// </summary>
        extern bool ICyvovelUnderlay.UnderlayVisibility { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// A plain bool property that marshals as VARIANT_BOOL.
        /// </summary>
        extern bool ICyvovelUnderlay.ClippingEnabled { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        /// <summary>
        /// The ZcUnderlayLayerOverrideType enum crosses as its integer value in both directions.
        /// </summary>
        extern ZcUnderlayLayerOverrideType ICyvovelUnderlay.UnderlayLayerOverrideApplied { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }
}

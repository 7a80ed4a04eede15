/*
 * Declares a dual COM interface through which managed code reads and writes section settings held
 * by a COM object: generation options, source and destination targets, and display properties for
 * intersection boundaries, intersection fill, background lines, foreground lines and curve
 * tangency lines. No managed code implements it. A caller gets the interface from a COM object,
 * and each property get or set becomes a marshaled call into that object. Strings travel as BSTRs,
 * the two object-typed properties as VARIANTs, colors as interface pointers and booleans as
 * VARIANT_BOOL. Nothing on the managed side imposes an order between calls, because each accessor
 * goes straight to the COM object.
 */
namespace EvnoTec.ZaldeLix.lnterop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComImport with this Guid makes the runtime treat the interface as the COM interface with
    /// that IID. Casting a COM object to it performs a QueryInterface, and the cast throws
    /// InvalidCastException if the object does not support it. FDual with FDispatchable marks it
    /// callable both through its vtable and through IDispatch. Early-bound calls use vtable slots
    /// assigned in declaration order after the IDispatch methods, and a ComImport interface's slots
    /// hold only the members it declares itself. Reordering, inserting or removing a property here
    /// therefore shifts every later slot.
    /// </summary>
    [ComImport, Guid("EF920439-5a25-11e7-b72e-bc5ff42ac839"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface ICyvovelSectionTypeSettings2 : ICyvovelSectionTypeSettings
    {
        /// <summary>
        /// Each property carries one DispId shared by its getter and setter, which is how
        /// late-bound IDispatch callers reach it; get and put are told apart by the invoke flags,
        /// not by separate ids. No accessor uses PreserveSig, so a failing HRESULT from the COM
        /// object surfaces as a thrown exception instead of a return value.
        /// </summary>
        [DispId(1)]
        ZcSectionGeneration GenerationOptions { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [param: In] set; }

        /// <summary>
        /// UnmanagedType.Struct marshals object as a VARIANT, so the variant type sent is picked
        /// from the runtime type of the assigned value. A null reference goes out as an empty
        /// VARIANT, and an empty VARIANT read back comes in as null. The declared type gives no
        /// compile-time check of what is assigned; whether a value is accepted is decided by the
        /// COM object.
        /// </summary>
        [DispId(2)]
        object SourceObjects { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }

        /// <summary>
        /// Uses the same VARIANT marshaling as SourceObjects, so the same null and empty-variant
        /// behavior applies.
        /// </summary>
        [DispId(3)]
        object DestinationBlock { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }

        /// <summary>
        /// On set, the marshaler makes a BSTR copy of the managed string for the call. On get, it
        /// converts the returned BSTR to a managed string and frees the BSTR. A null string goes
        /// out as a null BSTR.
        /// </summary>
        [DispId(4)]
        string DestinationFile { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// The color crosses as a COM interface pointer rather than as component values, so the
        /// getter hands back a runtime callable wrapper around a COM object. Assigning null sends a
        /// null interface pointer.
        /// </summary>
        [DispId(0x33)]
        CyvovelZcCmColor IntersectionBoundaryColor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x33)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x33)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0x34)]
        string IntersectionBoundaryLayer { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x34)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x34)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x35)]
        string IntersectionBoundaryLinetype { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x35)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x35)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// ComAliasName only records the type library's alias name; it has no effect on marshaling.
        /// The value crosses as a plain 8-byte double, and the managed side applies no range check.
        /// The same holds for every CYVOVEL_NOUNITS property below.
        /// </summary>
        [ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS"), DispId(0x36)]
        double IntersectionBoundaryLinetypeScale { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x36)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x36)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] set; }

        [DispId(0x37)]
        string IntersectionBoundaryPlotStyleName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// The lineweight travels as the CYVOVEL_LWEIGHT enum's underlying integer. Values that are
        /// not named members of the enum still pass through unchanged.
        /// </summary>
        [ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT"), DispId(0x38)]
        CYVOVEL_LWEIGHT IntersectionBoundaryLineweight { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x38)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x38)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")] set; }

        /// <summary>
        /// A bool on a COM interface member marshals by default as a 2-byte VARIANT_BOOL, so true
        /// is sent as -1 (0xFFFF) and false as 0. On get, any nonzero VARIANT_BOOL reads back as
        /// true.
        /// </summary>
        [DispId(0x39)]
        bool IntersectionBoundaryDivisionLines { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x39)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x39)] [param: In] set; }

        [DispId(0x47)]
        bool IntersectionFillVisible { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x47)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x47)] [param: In] set; }

        [DispId(0x48)]
        ZcPatternType IntersectionFillHatchPatternType { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x48)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x48)] [param: In] set; }

        [DispId(0x49)]
        string IntersectionFillHatchPatternName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x49)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x49)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// The CYVOVEL_ANGLE alias is metadata only and nothing here converts units, so the number
        /// reaches the COM object exactly as given.
        /// </summary>
        [DispId(0x4a), ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_ANGLE")]
        double IntersectionFillHatchAngle { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4a)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_ANGLE")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4a)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_ANGLE")] set; }

        [ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS"), DispId(0x4b)]
        double IntersectionFillHatchScale { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4b)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4b)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] set; }

        [DispId(0x4c)]
        double IntersectionFillHatchSpacing { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4c)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4c)] [param: In] set; }

        [DispId(0x4d)]
        CyvovelZcCmColor IntersectionFillColor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4d)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4d)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0x4e)]
        string IntersectionFillLayer { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4e)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4e)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x4f)]
        string IntersectionFillLinetype { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4f)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4f)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// DispId 80 is decimal for 0x50, which keeps this id in sequence between 0x4f and 0x51.
        /// </summary>
        [DispId(80), ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")]
        double IntersectionFillLinetypeScale { [MethodImpl(MethodImplOptions.InternalCall), DispId(80)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(80)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] set; }

        [DispId(0x51)]
        string IntersectionFillPlotStyleName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x51)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x51)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x52), ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")]
        CYVOVEL_LWEIGHT IntersectionFillLineweight { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x52)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x52)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")] set; }

        /// <summary>
        /// The transparency is a plain 32-bit int with no alias or range attribute. A value such as
        /// 150 or -1 is sent unchanged, and only the COM object can accept or reject it.
        /// </summary>
        [DispId(0x53)]
        int IntersectionFillFaceTransparency { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x53)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x53)] [param: In] set; }

        [DispId(0x5b)]
        bool BackgroundLinesVisible { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5b)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5b)] [param: In] set; }

        [DispId(0x5c)]
        bool BackgroundLinesHiddenLine { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5c)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5c)] [param: In] set; }

        /// <summary>
        /// The vtable slot follows declaration order, not DispId, so this foreground property
        /// occupies the slot between BackgroundLinesHiddenLine and BackgroundLinesColor. Moving it
        /// next to the other foreground members would change the slot that every early-bound caller
        /// uses for it and for the properties it passes.
        /// </summary>
        [DispId(0x73)]
        string ForegroundLinesLinetype { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x73)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x73)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x5d)]
        CyvovelZcCmColor BackgroundLinesColor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5d)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5d)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0x5e)]
        string BackgroundLinesLayer { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5e)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5e)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x5f)]
        string BackgroundLinesLinetype { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5f)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5f)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS"), DispId(0x60)]
        double BackgroundLinesLinetypeScale { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] set; }

        [DispId(0x61)]
        string BackgroundLinesPlotStyleName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x61)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x61)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x62), ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")]
        CYVOVEL_LWEIGHT BackgroundLinesLineweight { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x62)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x62)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")] set; }

        [DispId(0x6f)]
        bool ForegroundLinesVisible { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6f)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6f)] [param: In] set; }

        [DispId(0x70)]
        bool ForegroundLinesHiddenLine { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x70)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x70)] [param: In] set; }

        [DispId(0x71)]
        CyvovelZcCmColor ForegroundLinesColor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x71)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x71)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0x72)]
        string ForegroundLinesLayer { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x72)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x72)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x74), ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")]
        double ForegroundLinesLinetypeScale { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x74)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x74)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] set; }

        [DispId(0x75)]
        string ForegroundLinesPlotStyleName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x75)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x75)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x76), ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")]
        CYVOVEL_LWEIGHT ForegroundLinesLineweight { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x76)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x76)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")] set; }

        [DispId(0x77)]
        int ForegroundLinesFaceTransparency { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x77)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x77)] [param: In] set; }

        /// <summary>
        /// DispId 120 is decimal for 0x78, continuing directly from 0x77 on the property above.
        /// </summary>
        [DispId(120)]
        int ForegroundLinesEdgeTransparency { [MethodImpl(MethodImplOptions.InternalCall), DispId(120)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(120)] [param: In] set; }

        /// <summary>
        /// The curve tangency group follows the same per-group pattern as the others: visibility as
        /// VARIANT_BOOL, color as an interface pointer, layer, linetype and plot style name as
        /// BSTRs, and linetype scale as a plain double. Each group has its own DispIds, so setting
        /// a property in one group does not address the same-named property of another through late
        /// binding.
        /// </summary>
        [DispId(0x83)]
        bool CurveTangencyLinesVisible { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x83)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x83)] [param: In] set; }

        [DispId(0x84)]
        CyvovelZcCmColor CurveTangencyLinesColor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x84)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x84)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0x85)]
        string CurveTangencyLinesLayer { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x85)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x85)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x86)]
        string CurveTangencyLinesLinetype { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x86)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x86)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS"), DispId(0x87)]
        double CurveTangencyLinesLinetypeScale { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x87)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x87)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_NOUNITS")] set; }

        [DispId(0x88)]
        string CurveTangencyLinesPlotStyleName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x88)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x88)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x89), ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")]
        CYVOVEL_LWEIGHT CurveTangencyLinesLineweight { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x89)] [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x89)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.CYVOVEL_LWEIGHT")] set; }

        /// <summary>
        /// DispId 50 (0x32) is just below the intersection boundary ids that start at 0x33, but the
        /// property is declared last, so it holds the final vtable slot. Adding a property after it
        /// leaves its slot unchanged, while adding one anywhere before it moves it.
        /// </summary>
        [DispId(50)]
        bool IntersectionBoundaryVisible { [MethodImpl(MethodImplOptions.InternalCall), DispId(50)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(50)] [param: In] set; }
    }
}

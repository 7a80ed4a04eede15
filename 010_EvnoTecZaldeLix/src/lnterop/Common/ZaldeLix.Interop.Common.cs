/*
 * Gives managed callers a COM dual interface for reading and writing settings held by a native
 * object. The settings cover generation options and source and destination targets, then display
 * settings for the intersection boundary, intersection fill, background lines, foreground lines
 * and curve tangency lines. No managed code runs here: every accessor is an InternalCall stub, so
 * each get or set becomes a call on the native object. That call goes through its vtable, or
 * through IDispatch by the DispId that the getter and setter share. Enums and transparencies cross
 * as 32-bit integers, the two object-typed properties as VARIANTs, names as BSTRs, colors as
 * interface pointers, bools as VARIANT_BOOL and doubles as 8-byte reals.
 */
namespace EvnoTec.ZaldeLix.lnterop.Common
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid is the interface ID the runtime passes to QueryInterface when a native object is
    /// cast to this type, and the cast throws InvalidCastException if the object does not answer to
    /// it. With no InterfaceType attribute a ComImport interface is treated as dual, so early-bound
    /// managed calls use vtable slots taken from declaration order, not DispId order. Members
    /// therefore keep their current order even where DispIds jump, as with ForegroundLinesLinetype
    /// (0x73) placed among the background members and IntersectionBoundaryVisible (50) placed last.
    /// </summary>
    [ComImport, Guid("EF920439-5A25-11E7-B72E-BC5FF42AC839")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface ICyvovelSectionTypeSettings2 : ICyvovelSectionTypeSettings
    {
        /// <summary>
        /// GenerationOptions crosses as a 32-bit integer (I4). As with every property here, getter
        /// and setter share one DispId, and IDispatch tells them apart by the get or put flag
        /// passed to Invoke.
        /// </summary>
        [DispId(1)]
        ZcSectionGeneration GenerationOptions { [return: MarshalAs(UnmanagedType.I4)] [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [param: In, MarshalAs(UnmanagedType.I4)] set; }

        /// <summary>
        /// UnmanagedType.Struct marshals this object as a VARIANT, so the native side receives
        /// whatever VARIANT the managed value converts to: a null becomes VT_EMPTY and an object
        /// array becomes a SAFEARRAY inside the VARIANT. No type check is made here, so the native
        /// object decides what it accepts.
        /// </summary>
        [DispId(2)]
        object SourceObjects { [return: MarshalAs(UnmanagedType.Struct)] [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }

        /// <summary>
        /// DestinationBlock uses the same VARIANT marshalling as SourceObjects, under DispId 3.
        /// </summary>
        [DispId(3)]
        object DestinationBlock { [return: MarshalAs(UnmanagedType.Struct)] [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }

        /// <summary>
        /// Strings cross as BSTRs: a managed null becomes a null BSTR and an empty string a
        /// zero-length BSTR, and the native side may treat these two differently.
        /// </summary>
        [DispId(4)]
        string DestinationFile { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Colors cross as COM interface pointers, so the getter returns a runtime-callable wrapper
        /// over the native color object and the setter passes the caller's object rather than a
        /// copy of its fields. Changes made to a color read from here therefore act on the native
        /// color object, not on a managed copy.
        /// </summary>
        [DispId(51)]
        CyvovelZcCmColor IntersectionBoundaryColor { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(51)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(51)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(52)]
        string IntersectionBoundaryLayer { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(52)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(52)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(53)]
        string IntersectionBoundaryLinetype { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(53)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(53)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// CYVOVEL_NOUNITS, like the other ComAliasName tags, is type-library metadata only; the
        /// value still crosses as a plain double, so no unit conversion happens on either side of
        /// the call.
        /// </summary>
        [DispId(54)]
        [ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")]
        double IntersectionBoundaryLinetypeScale { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] [MethodImpl(MethodImplOptions.InternalCall), DispId(54)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(54)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] set; }

        /// <summary>
        /// DispIds in this block are written in hex: 0x37 is 55, so the intersection boundary group
        /// runs from 50 through 57, with IntersectionBoundaryVisible (50) declared at the end of
        /// the interface.
        /// </summary>
        [DispId(0x37)]
        string IntersectionBoundaryPlotStyleName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// The lineweight is a CYVOVEL_LWEIGHT enum that crosses as its integer value. A cast integer
        /// outside the enum's defined members is still sent unchanged.
        /// </summary>
        [DispId(0x38)]
        [ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")]
        CYVOVEL_LWEIGHT IntersectionBoundaryLineweight { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x38)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x38)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")] set; }

        /// <summary>
        /// Bools cross as VARIANT_BOOL: true is sent as -1 and false as 0, and on return any
        /// nonzero value reads as true.
        /// </summary>
        [DispId(0x39)]
        bool IntersectionBoundaryDivisionLines { [return: MarshalAs(UnmanagedType.VariantBool)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x39)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x39)] [param: In, MarshalAs(UnmanagedType.VariantBool)] set; }

        /// <summary>
        /// The intersection fill group starts here at 0x47 (71) and runs to 0x53 (83); the decimal
        /// DispId(80) further down sits inside it, since 80 is 0x50.
        /// </summary>
        [DispId(0x47)]
        bool IntersectionFillVisible { [return: MarshalAs(UnmanagedType.VariantBool)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x47)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x47)] [param: In, MarshalAs(UnmanagedType.VariantBool)] set; }

        /// <summary>
        /// The pattern type enum crosses as a 32-bit integer, so any integer cast to ZcPatternType
        /// is sent unchanged, as with the lineweight enums.
        /// </summary>
        [DispId(0x48)]
        ZcPatternType IntersectionFillHatchPatternType { [return: MarshalAs(UnmanagedType.I4)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x48)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x48)] [param: In, MarshalAs(UnmanagedType.I4)] set; }

        /// <summary>
        /// The pattern name and pattern type are separate calls with separate DispIds; any link
        /// between them is kept by the native object, not here.
        /// </summary>
        [DispId(0x49)]
        string IntersectionFillHatchPatternName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x49)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x49)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// The CYVOVEL_ANGLE alias marks this double as an angle. Marshalling is the same as for any
        /// double.
        /// </summary>
        [DispId(0x4a)]
        [ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_ANGLE")]
        double IntersectionFillHatchAngle { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_ANGLE")] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4a)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4a)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_ANGLE")] set; }

        /// <summary>
        /// Hatch scale carries the NOUNITS alias and hatch spacing below carries none, yet both
        /// cross as 8-byte doubles, so the alias marks meaning only.
        /// </summary>
        [DispId(0x4b), ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")]
        double IntersectionFillHatchScale { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4b)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4b)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] set; }

        /// <summary>
        /// With no MarshalAs, this double marshals by default as an 8-byte real (VT_R8 through
        /// IDispatch), the same as the aliased doubles.
        /// </summary>
        [DispId(0x4c)]
        double IntersectionFillHatchSpacing { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4c)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4c)] [param: In] set; }

        /// <summary>
        /// IntersectionFillColor is a separate interface-pointer property from
        /// IntersectionBoundaryColor (DispId 51), so the boundary and the fill can each hold their
        /// own color object.
        /// </summary>
        [DispId(0x4d)]
        CyvovelZcCmColor IntersectionFillColor { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4d)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4d)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0x4e)]
        string IntersectionFillLayer { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4e)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4e)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x4f)]
        string IntersectionFillLinetype { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4f)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4f)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// DispId(80) is decimal and equals 0x50, which places this property between 0x4f and 0x51
        /// in the fill group.
        /// </summary>
        [DispId(80), ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")]
        double IntersectionFillLinetypeScale { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] [MethodImpl(MethodImplOptions.InternalCall), DispId(80)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(80)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] set; }

        [DispId(0x51)]
        string IntersectionFillPlotStyleName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x51)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x51)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x52)]
        [ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")]
        CYVOVEL_LWEIGHT IntersectionFillLineweight { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x52)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x52)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")] set; }

        /// <summary>
        /// Face transparency is a raw 32-bit integer with no enum or alias, and no range is checked
        /// here, so any int reaches the native setter, which decides what it accepts.
        /// </summary>
        [DispId(0x53)]
        int IntersectionFillFaceTransparency { [return: MarshalAs(UnmanagedType.I4)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x53)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x53)] [param: In, MarshalAs(UnmanagedType.I4)] set; }

        /// <summary>
        /// The background lines group uses DispIds 0x5b through 0x62 (91 to 98); its linetype,
        /// BackgroundLinesLinetype, is declared after ForegroundLinesLinetype.
        /// </summary>
        [DispId(0x5b)]
        bool BackgroundLinesVisible { [return: MarshalAs(UnmanagedType.VariantBool)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5b)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5b)] [param: In, MarshalAs(UnmanagedType.VariantBool)] set; }

        /// <summary>
        /// BackgroundLinesHiddenLine and BackgroundLinesVisible are independent VARIANT_BOOL
        /// properties, and no relation between them is enforced on this side.
        /// </summary>
        [DispId(0x5c)]
        bool BackgroundLinesHiddenLine { [return: MarshalAs(UnmanagedType.VariantBool)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5c)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5c)] [param: In, MarshalAs(UnmanagedType.VariantBool)] set; }

        /// <summary>
        /// DispId 0x73 (115) places ForegroundLinesLinetype in the foreground group (111 to 120)
        /// although it is declared among the background members. Late-bound callers reach it by
        /// that DispId, while early-bound callers reach it by this vtable position.
        /// </summary>
        [DispId(0x73)]
        string ForegroundLinesLinetype { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x73)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x73)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x5d)]
        CyvovelZcCmColor BackgroundLinesColor { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5d)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5d)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0x5e)]
        string BackgroundLinesLayer { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5e)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5e)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x5f)]
        string BackgroundLinesLinetype { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5f)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5f)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS"), DispId(0x60)]
        double BackgroundLinesLinetypeScale { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] set; }

        [DispId(0x61)]
        string BackgroundLinesPlotStyleName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x61)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x61)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT"), DispId(0x62)]
        CYVOVEL_LWEIGHT BackgroundLinesLineweight { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x62)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x62)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")] set; }

        /// <summary>
        /// The foreground group starts at 0x6f (111) and is the only group here with an edge
        /// transparency as well as a face transparency.
        /// </summary>
        [DispId(0x6f)]
        bool ForegroundLinesVisible { [return: MarshalAs(UnmanagedType.VariantBool)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6f)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6f)] [param: In, MarshalAs(UnmanagedType.VariantBool)] set; }

        [DispId(0x70)]
        bool ForegroundLinesHiddenLine { [return: MarshalAs(UnmanagedType.VariantBool)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x70)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x70)] [param: In, MarshalAs(UnmanagedType.VariantBool)] set; }

        [DispId(0x71)]
        CyvovelZcCmColor ForegroundLinesColor { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x71)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x71)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0x72)]
        string ForegroundLinesLayer { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x72)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x72)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x74), ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")]
        double ForegroundLinesLinetypeScale { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x74)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x74)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] set; }

        [DispId(0x75)]
        string ForegroundLinesPlotStyleName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x75)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x75)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT"), DispId(0x76)]
        CYVOVEL_LWEIGHT ForegroundLinesLineweight { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x76)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x76)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")] set; }

        /// <summary>
        /// Foreground face and edge transparency are two separate I4 properties, so setting one
        /// leaves the other as the native object holds it.
        /// </summary>
        [DispId(0x77)]
        int ForegroundLinesFaceTransparency { [return: MarshalAs(UnmanagedType.I4)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x77)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x77)] [param: In, MarshalAs(UnmanagedType.I4)] set; }

        /// <summary>
        /// DispId(120) is decimal (0x78) and closes the foreground group after 0x77.
        /// </summary>
        [DispId(120)]
        int ForegroundLinesEdgeTransparency { [return: MarshalAs(UnmanagedType.I4)] [MethodImpl(MethodImplOptions.InternalCall), DispId(120)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(120)] [param: In, MarshalAs(UnmanagedType.I4)] set; }

        /// <summary>
        /// The curve tangency group runs from 0x83 to 0x89 (131 to 137) and has no transparency or
        /// hidden-line setting.
        /// </summary>
        [DispId(0x83)]
        bool CurveTangencyLinesVisible { [return: MarshalAs(UnmanagedType.VariantBool)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x83)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x83)] [param: In, MarshalAs(UnmanagedType.VariantBool)] set; }

        [DispId(0x84)]
        CyvovelZcCmColor CurveTangencyLinesColor { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x84)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x84)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0x85)]
        string CurveTangencyLinesLayer { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x85)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x85)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x86)]
        string CurveTangencyLinesLinetype { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x86)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x86)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS"), DispId(0x87)]
        double CurveTangencyLinesLinetypeScale { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x87)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x87)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_NOUNITS")] set; }

        [DispId(0x88)]
        string CurveTangencyLinesPlotStyleName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x88)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x88)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT"), DispId(0x89)]
        CYVOVEL_LWEIGHT CurveTangencyLinesLineweight { [return: ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x89)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x89)] [param: In, ComAliasName("EvnoTec.ZaldeLix.lnterop.Common.CYVOVEL_LWEIGHT")] set; }

        /// <summary>
        /// IntersectionBoundaryVisible belongs to the boundary group at DispId 50 (0x32) but is
        /// declared last, so moving it would change its own vtable slot and shift the slots of the
        /// members after its new place.
        /// </summary>
        [DispId(50)]
        bool IntersectionBoundaryVisible { [return: MarshalAs(UnmanagedType.VariantBool)] [MethodImpl(MethodImplOptions.InternalCall), DispId(50)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(50)] [param: In, MarshalAs(UnmanagedType.VariantBool)] set; }
    }
}

// Stand-in for the host's COM type library (namespaces Interop.ZALDELIX and EvnoTec.ZaldeLix.lnterop) that the
// interop declarations of 008 and 022 build on: the coclass interfaces, the interfaces they name, and the
// enums and aliases of member signatures. Interfaces that nothing calls a member of are declared empty;
// ICyvovelUnderlay declares the members the underlay coclasses implement explicitly. Only the host program
// can create these COM objects.
using System.Runtime.InteropServices;

namespace Interop.ZALDELIX
{
    /// <summary>
    /// Interfaces imported from a COM type library carry ComImport and a Guid, but this stub has
    /// neither, so the runtime never asks a COM object for it. Casting a host object to it throws
    /// InvalidCastException, where the imported interface would succeed.
    /// </summary>
    public interface ICyvovelUnderlay
    {
        string Handle { [return: MarshalAs(UnmanagedType.BStr)] get; }

        string ObjectName { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        void GetXData([In, MarshalAs(UnmanagedType.BStr)] string AppName, [MarshalAs(UnmanagedType.Struct)] out object XDataType, [MarshalAs(UnmanagedType.Struct)] out object XDataValue);

        void SetXData([In, MarshalAs(UnmanagedType.Struct)] object XDataType, [In, MarshalAs(UnmanagedType.Struct)] object XDataValue);

        void Delete();

        [ComAliasName("Interop.ZALDELIX.LONG_PTR")]
        int ObjectID { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: ComAliasName("Interop.ZALDELIX.LONG_PTR")] get; }

        object Application { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        CyvovelDatabase Database { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        bool HasExtensionDictionary { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        CyvovelDictionary GetExtensionDictionary();

        [ComAliasName("Interop.ZALDELIX.LONG_PTR")]
        int OwnerID { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: ComAliasName("Interop.ZALDELIX.LONG_PTR")] get; }

        object Document { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        void Erase();

        CyvovelZcCmColor TrueColor { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        string Layer { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        string Linetype { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")]
        double LinetypeScale { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] set; }

        bool Visible { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] get; [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [param: In] set; }

        [return: MarshalAs(UnmanagedType.Struct)]
        object ArrayPolar([In] int NumberOfObjects, [In] double AngleToFill, [In, MarshalAs(UnmanagedType.Struct)] object CenterPoint);

        [return: MarshalAs(UnmanagedType.Struct)]
        object ArrayRectangular([In] int NumberOfRows, [In] int NumberOfColumns, [In] int NumberOfLevels, [In] double DistBetweenRows, [In] double DistBetweenCols, [In] double DistBetweenLevels);

        void Highlight([In] bool HighlightFlag);

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Copy();

        void Move([In, MarshalAs(UnmanagedType.Struct)] object FromPoint, [In, MarshalAs(UnmanagedType.Struct)] object ToPoint);

        void Rotate([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double RotationAngle);

        void Rotate3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In] double RotationAngle);

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Mirror([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2);

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Mirror3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In, MarshalAs(UnmanagedType.Struct)] object point3);

        void ScaleEntity([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double ScaleFactor);

        void TransformBy([In, MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);

        void Update();

        void GetBoundingBox([MarshalAs(UnmanagedType.Struct)] out object MinPoint, [MarshalAs(UnmanagedType.Struct)] out object MaxPoint);

        [return: MarshalAs(UnmanagedType.Struct)]
        object IntersectWith([In, MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, [In] ZcExtendOption option);

        string PlotStyleName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")]
        CYVOVEL_LWEIGHT Lineweight { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")] set; }

        string EntityTransparency { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        CyvovelHyperlinks Hyperlinks { [return: MarshalAs(UnmanagedType.Interface)] get; }

        string Material { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        string EntityName { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        int EntityType { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)] get; }

        [ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")]
        CYVOVEL_COLOR color { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")] set; }

        int Contrast { get; [param: In] set; }

        int Fade { get; [param: In] set; }

        object Position { [return: MarshalAs(UnmanagedType.Struct)] get; [param: In, MarshalAs(UnmanagedType.Struct)] set; }

        [ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")]
        double Rotation { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")] set; }

        double Width { get; [param: In] set; }

        double Height { get; [param: In] set; }

        string UnderlayName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        string ItemName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        bool Monochrome { get; [param: In] set; }

        bool AdjustForBackground { get; [param: In] set; }

        void ClipBoundary([In, MarshalAs(UnmanagedType.Struct)] object boundry);

        [ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")]
        double ScaleFactor { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] set; }

        string File { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        bool UnderlayVisibility { get; [param: In] set; }

        bool ClippingEnabled { get; [param: In] set; }

        ZcUnderlayLayerOverrideType UnderlayLayerOverrideApplied { get; [param: In] set; }
    }

    /// <summary>
    /// These empty interfaces also lack ComImport and a Guid, so here they only work as managed
    /// types to name in signatures, not as COM interfaces.
    /// </summary>
    public interface CyvovelDatabase { }
    public interface CyvovelDgnUnderlay { }
    public interface CyvovelDictionary { }
    public interface CyvovelDwfUnderlay { }
    public interface CyvovelGeoPositionMarker { }
    public interface CyvovelHyperlinks { }
    public interface CyvovelMLeader { }
    public interface CyvovelMLeaderStyle { }
    public interface CyvovelMLine { }
    public interface CyvovelObject { }
    public interface CyvovelObjectEvents { }
    public interface CyvovelOle { }
    public interface CyvovelPViewport { }
    public interface CyvovelPdfUnderlay { }
    public interface CyvovelSubDMesh { }
    public interface CyvovelSubEntSolidEdge { }
    public interface CyvovelSubEntSolidVertex { }
    public interface CyvovelSubEntity { }
    public interface CyvovelSurface { }
    public interface CyvovelText { }
    public interface CyvovelTextStyle { }
    public interface CyvovelTextStyles { }
    public interface CyvovelTolerance { }
    public interface CyvovelZcCmColor { }
    public interface ICyvovelDwfUnderlay { }
    public interface ICyvovelGeoPositionMarker { }
    public interface ICyvovelMLeader { }
    public interface ICyvovelMLeaderStyle { }
    public interface ICyvovelMLine { }
    public interface ICyvovelObject { }
    public interface ICyvovelObjectEvents { }
    public interface ICyvovelObjectEvents_Event { }
    public interface ICyvovelOle { }
    public interface ICyvovelPViewport { }
    public interface ICyvovelPdfUnderlay { }
    public interface ICyvovelSubDMesh { }
    public interface ICyvovelSubEntSolidEdge { }
    public interface ICyvovelSubEntSolidVertex { }
    public interface ICyvovelSubEntity { }
    public interface ICyvovelSurface { }
    public interface ICyvovelText { }
    public interface ICyvovelTextStyle { }
    public interface ICyvovelTextStyles { }
    public interface ICyvovelTolerance { }
    /// <summary>
    /// These enums declare no named values here, so only 0 or a cast number can be passed; an enum
    /// imported from the type library carries the named values the library lists.
    /// </summary>
    public enum ZcExtendOption { }
    public enum CYVOVEL_LWEIGHT { }
    public enum CYVOVEL_COLOR { }
    public enum ZcUnderlayLayerOverrideType { }

}

namespace EvnoTec.ZaldeLix.lnterop
{
    /// <summary>
    /// Like those of Interop.ZALDELIX, these interfaces and enums are plain managed types with no
    /// ComImport, Guid or enum values.
    /// </summary>
    public interface ICyvovelSectionTypeSettings { }
    public interface CyvovelZcCmColor { }
    public enum ZcSectionGeneration { }
    public enum CYVOVEL_LWEIGHT { }
    public enum ZcPatternType { }
}

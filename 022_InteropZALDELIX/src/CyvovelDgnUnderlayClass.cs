/*
 * Binds managed code to a COM coclass for a DGN underlay object. Every member is an extern
 * InternalCall stub, so the runtime forwards each call through COM to the native instance and no
 * method body runs in managed code. The class exposes no class interface of its own: callers reach
 * its members through the listed interfaces, and its events through ICyvovelObjectEvents_Event.
 * Points, matrices and extended data travel as VARIANTs boxed in object, so type mismatches
 * surface only when the native call runs.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC9232A0-5A21-11E7-B72E-BC5FF42AC839")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("Interop.ZALDELIX.ICyvovelObjectEvents\0\0")]
    [ComImport]
    public partial class CyvovelDgnUnderlayClass : ICyvovelUnderlay, CyvovelDgnUnderlay, ICyvovelObjectEvents_Event
    {
        /// <summary>
        /// DispId values are the dispatch numbers that late-bound callers use. Changing any of them
        /// breaks IDispatch calls even though early-bound code still compiles. The application name
        /// goes in as a BSTR, and both results come out as VARIANTs the caller must cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1026)]
        public virtual extern void GetXData([In][MarshalAs(UnmanagedType.BStr)] string AppName, [MarshalAs(UnmanagedType.Struct)] out object XDataType, [MarshalAs(UnmanagedType.Struct)] out object XDataValue);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1027)]
        public virtual extern void SetXData([In][MarshalAs(UnmanagedType.Struct)] object XDataType, [In][MarshalAs(UnmanagedType.Struct)] object XDataValue);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1028)]
        public virtual extern void Delete();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1033)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CyvovelDictionary GetExtensionDictionary();

        /// <summary>
        /// FHidden only hides Erase from type-library browsers; it stays callable through this
        /// class and through dispatch.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(1141)]
        public virtual extern void Erase();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1285)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ArrayPolar([In] int NumberOfObjects, [In] double AngleToFill, [In][MarshalAs(UnmanagedType.Struct)] object CenterPoint);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1286)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ArrayRectangular([In] int NumberOfRows, [In] int NumberOfColumns, [In] int NumberOfLevels, [In] double DistBetweenRows, [In] double DistBetweenCols, [In] double DistBetweenLevels);

        /// <summary>
        /// With no MarshalAs attribute, a bool on a COM method marshals as VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1287)]
        public virtual extern void Highlight([In] bool HighlightFlag);

        /// <summary>
        /// Copy returns a bare IDispatch typed as object, so callers must cast it to a known
        /// interface or use late binding.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1288)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Copy();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1289)]
        public virtual extern void Move([In][MarshalAs(UnmanagedType.Struct)] object FromPoint, [In][MarshalAs(UnmanagedType.Struct)] object ToPoint);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1290)]
        public virtual extern void Rotate([In][MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double RotationAngle);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1291)]
        public virtual extern void Rotate3D([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2, [In] double RotationAngle);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1292)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Mirror([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1293)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Mirror3D([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2, [In][MarshalAs(UnmanagedType.Struct)] object point3);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1294)]
        public virtual extern void ScaleEntity([In][MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double ScaleFactor);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1295)]
        public virtual extern void TransformBy([In][MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1296)]
        public virtual extern void Update();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1297)]
        public virtual extern void GetBoundingBox([MarshalAs(UnmanagedType.Struct)] out object MinPoint, [MarshalAs(UnmanagedType.Struct)] out object MaxPoint);

        /// <summary>
        /// The other object must be a COM object reachable through IDispatch, and the extend option
        /// enum crosses as its integer value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1298)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object IntersectWith([In][MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, [In] ZcExtendOption option);

        /// <summary>
        /// The boundary arrives as a single VARIANT, so malformed input is reported only by the
        /// native object when the call runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern void ClipBoundary([In][MarshalAs(UnmanagedType.Struct)] object boundry);
    }
}

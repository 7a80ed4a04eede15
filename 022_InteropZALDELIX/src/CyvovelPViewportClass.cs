/*
 * Wraps a native COM class identified by the Guid below, exposing the viewport interface, the
 * shared entity operations and an event source. Each member is an extern forward with no managed
 * state. Points and results cross as VARIANTs, objects cross as interface or IDispatch pointers,
 * and failing HRESULTs become exceptions. Subscribing to Modified through
 * ICyvovelObjectEvents_Event attaches a sink to the native object's connection point.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.ZALDELIX
{
    /// <summary>
    /// Unlike CyvovelObjectClass, this class carries no FCanCreate flag; the ComSourceInterfaces
    /// string lists source interfaces separated and ended by null characters.
    /// </summary>
    [Guid("EC923088-5A17-11E7-B72E-BC5FF42AC839")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("Interop.ZALDELIX.ICyvovelObjectEvents\0\0")]
    [ComImport]
    public class CyvovelPViewportClass : ICyvovelPViewport, CyvovelPViewport, ICyvovelObjectEvents_Event
    {
        /// <summary>
        /// Members with dispatch IDs 1026 to 1141 repeat CyvovelObjectClass's set under identical
        /// IDs.
        /// </summary>
        [DispId(1026)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetXData([In][MarshalAs(UnmanagedType.BStr)] string AppName, [MarshalAs(UnmanagedType.Struct)] out object XDataType, [MarshalAs(UnmanagedType.Struct)] out object XDataValue);

        [DispId(1027)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetXData([In][MarshalAs(UnmanagedType.Struct)] object XDataType, [In][MarshalAs(UnmanagedType.Struct)] object XDataValue);

        [DispId(1028)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Delete();

        /// <summary>
        /// The dictionary arrives inside a runtime callable wrapper.
        /// </summary>
        [DispId(1033)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern CyvovelDictionary GetExtensionDictionary();

        /// <summary>
        /// This is hidden from browsers only, and calls still work.
        /// </summary>
        [DispId(1141)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern void Erase();

        /// <summary>
        /// Dispatch IDs 1285 to 1298 match CyvovelOleClass, so code written against one entity class
        /// can call the other late-bound.
        /// </summary>
        [DispId(1285)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern object ArrayPolar([In] int NumberOfObjects, [In] double AngleToFill, [In][MarshalAs(UnmanagedType.Struct)] object CenterPoint);

        /// <summary>
        /// Takes three int counts, then three double distances, all by value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(1286)]
        public virtual extern object ArrayRectangular([In] int NumberOfRows, [In] int NumberOfColumns, [In] int NumberOfLevels, [In] double DistBetweenRows, [In] double DistBetweenCols, [In] double DistBetweenLevels);

        /// <summary>
        /// The bool crosses as VARIANT_BOOL.
        /// </summary>
        [DispId(1287)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Highlight([In] bool HighlightFlag);

        /// <summary>
        /// The result is IDispatch-backed; cast it to the needed interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1288)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Copy();

        [DispId(1289)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Move([In][MarshalAs(UnmanagedType.Struct)] object FromPoint, [In][MarshalAs(UnmanagedType.Struct)] object ToPoint);

        /// <summary>
        /// Only the angle is typed, and BasePoint is a VARIANT.
        /// </summary>
        [DispId(1290)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Rotate([In][MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double RotationAngle);

        [DispId(1291)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Rotate3D([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2, [In] double RotationAngle);

        /// <summary>
        /// Returns an IDispatch-backed object, like Copy.
        /// </summary>
        [DispId(1292)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern object Mirror([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2);

        /// <summary>
        /// Takes Mirror's arguments plus a third point VARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1293)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Mirror3D([In][MarshalAs(UnmanagedType.Struct)] object Point1, [In][MarshalAs(UnmanagedType.Struct)] object Point2, [In][MarshalAs(UnmanagedType.Struct)] object point3);

        [DispId(1294)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ScaleEntity([In][MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double ScaleFactor);

        /// <summary>
        /// The matrix layout is checked natively only.
        /// </summary>
        [DispId(1295)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void TransformBy([In][MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1296)]
        public virtual extern void Update();

        /// <summary>
        /// Both bounds are out VARIANTs, received only when the call succeeds.
        /// </summary>
        [DispId(1297)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetBoundingBox([MarshalAs(UnmanagedType.Struct)] out object MinPoint, [MarshalAs(UnmanagedType.Struct)] out object MaxPoint);

        /// <summary>
        /// The enum crosses as its underlying integer, and IntersectObject must expose IDispatch.
        /// </summary>
        [DispId(1298)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern object IntersectWith([In][MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, [In] ZcExtendOption option);

        /// <summary>
        /// Members from here on use dispatch IDs below 1026; bStatus crosses as VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(22)]
        public virtual extern void Display([In] bool bStatus);

        /// <summary>
        /// get_LabelBlockId and set_LabelBlockId share dispatch ID 34; IDispatch::Invoke tells them
        /// apart by the property-get and property-put flags, and SpecialName marks them as
        /// accessors. The LONG_PTR alias is declared here as a 32-bit int.
        /// </summary>
        [DispId(34)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [return: ComAliasName("Interop.ZALDELIX.LONG_PTR")]
        public virtual extern int get_LabelBlockId();

        /// <summary>
        /// ObjectID is passed by reference, so callers must supply a variable with ref, not a
        /// literal.
        /// </summary>
        [DispId(34)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        public virtual extern void set_LabelBlockId([In][ComAliasName("Interop.ZALDELIX.LONG_PTR")] ref int ObjectID);

        /// <summary>
        /// Takes no arguments, and its effect is native only.
        /// </summary>
        [DispId(36)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SyncModelView();
    }
}

/*
 * Declares the ICyvovelUnderlay properties on the DGN underlay COM class as extern explicit
 * interface members. They have no bodies, and each call is passed on to the COM object. The
 * attributes carry the type library's marshaling and display information: strings as BSTR, objects
 * as IDispatch or interface pointers, and hidden or non-browsable flags. Because the members are
 * explicit, they are reachable only through an ICyvovelUnderlay reference, not through the class
 * type.
 */
using System.Runtime.InteropServices;

namespace Interop.ZALDELIX
{
    /// <summary>
    /// The ICyvovelUnderlay members the DGN underlay's declaration lacks, declared as its DWF and PDF
    /// siblings declare them.
    /// </summary>
    public partial class CyvovelDgnUnderlayClass
    {
        /// <summary>
        /// BStr marshaling turns the COM BSTR into a managed string on each get.
        /// </summary>
        extern string ICyvovelUnderlay.Handle { [return: MarshalAs(UnmanagedType.BStr)] get; }
        extern string ICyvovelUnderlay.ObjectName { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// ComAliasName only records the type library's alias name for tools; the value is still
        /// marshaled as int.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.LONG_PTR")]
        extern int ICyvovelUnderlay.ObjectID { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: ComAliasName("Interop.ZALDELIX.LONG_PTR")] get; }
        /// <summary>
        /// Application and Document come back as IDispatch and are typed object, so their members
        /// are reached by late binding or a cast.
        /// </summary>
        extern object ICyvovelUnderlay.Application { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        /// <summary>
        /// FHidden together with FNonBrowsable hides this member from object browsers and
        /// IntelliSense; calls still work.
        /// </summary>
        extern CyvovelDatabase ICyvovelUnderlay.Database { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        extern bool ICyvovelUnderlay.HasExtensionDictionary { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] get; }
        [ComAliasName("Interop.ZALDELIX.LONG_PTR")]
        extern int ICyvovelUnderlay.OwnerID { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: ComAliasName("Interop.ZALDELIX.LONG_PTR")] get; }
        extern object ICyvovelUnderlay.Document { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        /// <summary>
        /// [param: In] marks the setter's value as passed into COM only; the color object is passed
        /// as an interface pointer.
        /// </summary>
        extern CyvovelZcCmColor ICyvovelUnderlay.TrueColor { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        extern string ICyvovelUnderlay.Layer { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern string ICyvovelUnderlay.Linetype { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// The alias names a unitless double; it is marshaled as a plain double.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")]
        extern double ICyvovelUnderlay.LinetypeScale { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] set; }
        /// <summary>
        /// The attributes sit on each accessor, so both get and set carry the non-browsable flag.
        /// </summary>
        extern bool ICyvovelUnderlay.Visible { [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] get; [TypeLibFunc(TypeLibFuncFlags.FNonBrowsable)] [param: In] set; }
        extern string ICyvovelUnderlay.PlotStyleName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")]
        extern CYVOVEL_LWEIGHT ICyvovelUnderlay.Lineweight { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_LWEIGHT")] set; }
        extern string ICyvovelUnderlay.EntityTransparency { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern CyvovelHyperlinks ICyvovelUnderlay.Hyperlinks { [return: MarshalAs(UnmanagedType.Interface)] get; }
        extern string ICyvovelUnderlay.Material { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern string ICyvovelUnderlay.EntityName { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        extern int ICyvovelUnderlay.EntityType { [TypeLibFunc(TypeLibFuncFlags.FHidden | TypeLibFuncFlags.FNonBrowsable)] get; }
        /// <summary>
        /// The lowercase name is kept because explicit implementation must match the interface
        /// member's name exactly.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")]
        extern CYVOVEL_COLOR ICyvovelUnderlay.color { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_COLOR")] set; }
        extern int ICyvovelUnderlay.Contrast { get; [param: In] set; }
        extern int ICyvovelUnderlay.Fade { get; [param: In] set; }
        /// <summary>
        /// UnmanagedType.Struct on object marshals as a VARIANT, such as an array of three doubles
        /// for a point.
        /// </summary>
        extern object ICyvovelUnderlay.Position { [return: MarshalAs(UnmanagedType.Struct)] get; [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        /// <summary>
        /// The alias marks the value as an angle; the managed side sees a plain double.
        /// </summary>
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")]
        extern double ICyvovelUnderlay.Rotation { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_ANGLE")] set; }
        extern double ICyvovelUnderlay.Width { get; [param: In] set; }
        extern double ICyvovelUnderlay.Height { get; [param: In] set; }
        extern string ICyvovelUnderlay.UnderlayName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern string ICyvovelUnderlay.ItemName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern bool ICyvovelUnderlay.Monochrome { get; [param: In] set; }
        extern bool ICyvovelUnderlay.AdjustForBackground { get; [param: In] set; }
        [ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")]
        extern double ICyvovelUnderlay.ScaleFactor { [return: ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] get; [param: In, ComAliasName("Interop.ZALDELIX.CYVOVEL_NOUNITS")] set; }
        extern string ICyvovelUnderlay.File { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        extern bool ICyvovelUnderlay.UnderlayVisibility { get; [param: In] set; }
        extern bool ICyvovelUnderlay.ClippingEnabled { get; [param: In] set; }
        /// <summary>
        /// The enum crosses as its underlying integer, with no marshaling attribute.
        /// </summary>
        extern ZcUnderlayLayerOverrideType ICyvovelUnderlay.UnderlayLayerOverrideApplied { get; [param: In] set; }
    }
}

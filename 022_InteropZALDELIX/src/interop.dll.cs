using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.ZALDELIX {
    
    /// <summary>
    /// The CoClass CyvovelSubDMeshClass.
    /// </summary>
    [ComImport()]
    [Guid("EC923286-5A17-11E7-B72E-BC5FF42AC839")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ICyvovelObjectEvents))]
    public class CyvovelSubDMeshClass : ICyvovelSubDMesh, CyvovelSubDMesh, ICyvovelObjectEvents_Event {
        
        /// <summary>
        /// XDataType and XDataValue come back as VARIANTs (UnmanagedType.Struct), so callers
        /// receive boxed arrays as object and must cast them; the two outputs are parallel and
        /// should be read index by index together.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1026)]
        public virtual extern void GetXData([In, MarshalAs(UnmanagedType.BStr)] string AppName, [Out, MarshalAs(UnmanagedType.Struct)] out object XDataType, [Out, MarshalAs(UnmanagedType.Struct)] out object XDataValue);
        
        /// <summary>
        /// Takes the same parallel pair that GetXData returns; both are marshalled as VARIANTs, so
        /// a .NET array passed here is wrapped as a SAFEARRAY inside a VARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1027)]
        public virtual extern void SetXData([In, MarshalAs(UnmanagedType.Struct)] object XDataType, [In, MarshalAs(UnmanagedType.Struct)] object XDataValue);

        /// <summary>
        /// Declared with the same signature as Erase; both take no arguments and return nothing, so
        /// callers cannot tell them apart by type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1028)]
        public virtual extern void Delete();
        
        /// <summary>
        /// Returned as a typed interface rather than IDispatch, so the result can be used directly
        /// as CyvovelDictionary without a cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1033)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CyvovelDictionary GetExtensionDictionary();
        
        /// <summary>
        /// Marked FHidden in the type library, so object browsers and late-bound tooling will not
        /// list it, although it stays callable from .NET.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1141)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern void Erase();
        
        /// <summary>
        /// The function groups a specified set of objects around the circumference of a circle or a part of the circumference.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1285)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ArrayPolar([In] int NumberOfObjects, [In] double AngleToFill, [In, MarshalAs(UnmanagedType.Struct)] object CenterPoint);
        
        /// <summary>
        /// Counts are int and spacings are double; the result is a VARIANT, so the caller gets the
        /// new objects back as a boxed object and must cast it to an array.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1286)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ArrayRectangular([In] int NumberOfRows, [In] int NumberOfColumns, [In] int NumberOfLevels, [In] double DistBetweenRows, [In] double DistBetweenCols, [In] double DistBetweenLevels);
        
        /// <summary>
        /// The function highlights (dashes) a specified object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1287)]
        public virtual extern void Highlight([In] bool HighlightFlag);
        
        /// <summary>
        /// The function copies a specified object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1288)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Copy();
        
        /// <summary>
        /// The function moves a specified object or a group of objects from one location to another.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1289)]
        public virtual extern void Move([In, MarshalAs(UnmanagedType.Struct)] object FromPoint, [In, MarshalAs(UnmanagedType.Struct)] object ToPoint);
        
        /// <summary>
        /// The function rotates a specified mesh by a given base point and angle in the XY plane.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1290)]
        public virtual extern void Rotate([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double RotationAngle);
        
        /// <summary>
        /// The function rotates a given mesh around a specified axis in 3D space.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1291)]
        public virtual extern void Rotate3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In] double RotationAngle);
        
        /// <summary>
        /// The function mirrors (reflects) a specified object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1292)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Mirror([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2);
        
        /// <summary>
        /// The function mirrors (reflects) a specified object in 3D space.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1293)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Mirror3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In, MarshalAs(UnmanagedType.Struct)] object point3);
        
        /// <summary>
        /// The function scales a specified mesh by a given base point and scale factor.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1294)]
        public virtual extern void ScaleEntity([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double ScaleFactor);
        
        /// <summary>
        /// The function transforms a specified mesh by a given transformation matrix.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1295)]
        public virtual extern void TransformBy([In, MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);
        
        /// <summary>
        /// Takes and returns nothing, so any failure can only surface as a COMException raised by
        /// the interop layer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1296)]
        public virtual extern void Update();

        /// <summary>
        /// Both corners come back as VARIANT out parameters; each must be cast before its
        /// coordinates can be read, and MinPoint is always paired with MaxPoint from the same call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1297)]
        public virtual extern void GetBoundingBox([Out, MarshalAs(UnmanagedType.Struct)] out object MinPoint, [Out, MarshalAs(UnmanagedType.Struct)] out object MaxPoint);
        
        /// <summary>
        /// The function obtains a list of points at which a specified objects intersects the current object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1298)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object IntersectWith([In, MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, [In] ZcExtendOption option);
    }
    
    /// <summary>
    /// The CoClass CyvovelSubEntSolidEdgeClass.
    /// </summary>
    [ComImport()]
    [Guid("EC923191-5A17-11E7-B72E-BC5FF42AC839")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CyvovelSubEntSolidEdgeClass : ICyvovelSubEntSolidEdge, CyvovelSubEntSolidEdge {
        
        /// <summary>
        /// Called on the edge sub-entity itself, not through events: this class declares no
        /// ComSourceInterfaces, so there is no ICyvovelObjectEvents_Event to subscribe to here, unlike
        /// the mesh and surface classes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1024)]
        public virtual extern void OnModified();
    }
    
    /// <summary>
    /// The CoClass CyvovelSubEntSolidVertexClass.
    /// </summary>
    [ComImport()]
    [Guid("EC9230E1-5A17-11E7-B72E-BC5FF42AC839")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CyvovelSubEntSolidVertexClass : ICyvovelSubEntSolidVertex, CyvovelSubEntSolidVertex {
        
        /// <summary>
        /// Shares DispId 1024 with the edge and sub-entity classes; dispatch IDs only need to be
        /// unique within one interface, so the same number on three coclasses is not a clash.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1024)]
        public virtual extern void OnModified();
    }
    
    /// <summary>
    /// The CoClass CyvovelSubEntityClass.
    /// </summary>
    [ComImport()]
    [Guid("EC9231A7-5A17-11E7-B72E-BC5FF42AC839")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CyvovelSubEntityClass : ICyvovelSubEntity, CyvovelSubEntity {
        
        /// <summary>
        /// The generic sub-entity exposes only this member directly; no XData, transform or
        /// bounding-box members are declared on it, so those calls must go through the parent
        /// entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1024)]
        public virtual extern void OnModified();
    }
    
    /// <summary>
    /// The CoClass CyvovelSurfaceClass.
    /// </summary>
    [ComImport()]
    [Guid("EC92305A-5A17-11E7-B72E-BC5FF42AC839")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ICyvovelObjectEvents))]
    public class CyvovelSurfaceClass : ICyvovelSurface, CyvovelSurface, ICyvovelObjectEvents_Event {
        
        /// <summary>
        /// Same dispatch ID and marshalling as the mesh version: the two out parameters are
        /// parallel VARIANT arrays that must be read together.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1026)]
        public virtual extern void GetXData([In, MarshalAs(UnmanagedType.BStr)] string AppName, [Out, MarshalAs(UnmanagedType.Struct)] out object XDataType, [Out, MarshalAs(UnmanagedType.Struct)] out object XDataValue);
        
        /// <summary>
        /// The type and value arguments must line up element by element, just as GetXData returns
        /// them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1027)]
        public virtual extern void SetXData([In, MarshalAs(UnmanagedType.Struct)] object XDataType, [In, MarshalAs(UnmanagedType.Struct)] object XDataValue);

        /// <summary>
        /// No return value, so any failure can only surface as a COMException.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1028)]
        public virtual extern void Delete();
        
        /// <summary>
        /// The dictionary is marshalled as an interface, so no cast from object is needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1033)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CyvovelDictionary GetExtensionDictionary();
        
        /// <summary>
        /// Hidden from type-library browsers by FHidden but still callable from .NET.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1141)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern void Erase();
        
        /// <summary>
        /// The function groups a specified set of objects around the circumference of a circle or a part of the circumference.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1285)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ArrayPolar([In] int NumberOfObjects, [In] double AngleToFill, [In, MarshalAs(UnmanagedType.Struct)] object CenterPoint);
        
        /// <summary>
        /// Takes three int counts and three double spacings; the created objects come back as a
        /// VARIANT result.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1286)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ArrayRectangular([In] int NumberOfRows, [In] int NumberOfColumns, [In] int NumberOfLevels, [In] double DistBetweenRows, [In] double DistBetweenCols, [In] double DistBetweenLevels);
        
        /// <summary>
        /// The function highlights (dashes) a specified object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1287)]
        public virtual extern void Highlight([In] bool HighlightFlag);
        
        /// <summary>
        /// The function copies a specified object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1288)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Copy();
        
        /// <summary>
        /// The function moves a specified object or a group of objects from one location to another.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1289)]
        public virtual extern void Move([In, MarshalAs(UnmanagedType.Struct)] object FromPoint, [In, MarshalAs(UnmanagedType.Struct)] object ToPoint);
        
        /// <summary>
        /// The function rotates a specified object or set of objects in the XY plane.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1290)]
        public virtual extern void Rotate([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double RotationAngle);
        
        /// <summary>
        /// The function rotates a specified object or a set of objects anywhere in 3D space.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1291)]
        public virtual extern void Rotate3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In] double RotationAngle);
        
        /// <summary>
        /// The function mirrors (reflects) a specified object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1292)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Mirror([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2);
        
        /// <summary>
        /// The function mirrors (reflects) a specified object in 3D space.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1293)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Mirror3D([In, MarshalAs(UnmanagedType.Struct)] object Point1, [In, MarshalAs(UnmanagedType.Struct)] object Point2, [In, MarshalAs(UnmanagedType.Struct)] object point3);
        
        /// <summary>
        /// The objects ScaleEntity function scales a specified object about a given base point by a specified scale factor.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1294)]
        public virtual extern void ScaleEntity([In, MarshalAs(UnmanagedType.Struct)] object BasePoint, [In] double ScaleFactor);
        
        /// <summary>
        /// The TransformBy function moves, rotates, and scales a specified object in 3D space.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1295)]
        public virtual extern void TransformBy([In, MarshalAs(UnmanagedType.Struct)] object TransformationMatrix);
        
        /// <summary>
        /// Returns nothing; failures can only surface as a COMException.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1296)]
        public virtual extern void Update();

        /// <summary>
        /// Returns two VARIANT corner points that must be cast before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1297)]
        public virtual extern void GetBoundingBox([Out, MarshalAs(UnmanagedType.Struct)] out object MinPoint, [Out, MarshalAs(UnmanagedType.Struct)] out object MaxPoint);
        
        /// <summary>
        /// The function obtains a list of points at which a specified objects intersects the current object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1298)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object IntersectWith([In, MarshalAs(UnmanagedType.IDispatch)] object IntersectObject, [In] ZcExtendOption option);
    }
}

/*
 * Extension methods that work out a bounding box for AutoCAD entities and block references, plus a
 * check for a frame marker in a block's extension dictionary. The extent methods try several
 * sources in turn and return null instead of throwing. For a plain entity, GeometricExtents is
 * used when Bounds exists; otherwise it falls back to best-fit block extents or to the MText form
 * of a multiline attribute. The three block-reference variants combine DwgHelper.ComputeExtent,
 * which reports through the ref hasPolyline flag, with the block's own extents. They differ in
 * which source is tried first and which ComputeExtent overload is called.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Operation
{
    internal static class DBObjectExtension
    {
        public static Extents3d? TryGetExtent(this Entity obj, Transaction tran)
        {
            try
            {
                // Bounds is null when the entity has no computable extents, and reading
                // GeometricExtents then throws, so it is read only after this check.
                if (obj.Bounds != null)
                    return obj.GeometricExtents;
                else if (obj is BlockReference)
                    return (obj as BlockReference).GeometryExtentsBestFit();
                else if (obj is AttributeReference)
                {
                    var ar = obj as AttributeReference;
                    // Only multiline attributes have an MText form; a single-line attribute with
                    // null Bounds falls through to null.
                    if (ar.MTextAttribute != null)
                        return ar.MTextAttribute.TryGetExtent(tran);
                }
                else if (obj is AttributeDefinition)
                {
                    var ad = obj as AttributeDefinition;
                    if (ad.MTextAttributeDefinition != null)
                        return ad.MTextAttributeDefinition.TryGetExtent(tran);
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any failure is logged at debug level and reported as null, so callers must treat
                // null as unknown extents.
                Logger.Default.Debug(ex);
                return null;
            }
        }

        public static Extents3d? TryGetExtentByPolylineFast(this BlockReference blockRef, Transaction tran, ref bool hasPolyline)
        {
            try
            {
                var extent = DwgHelper.ComputeExtent(blockRef, tran, -1, ref hasPolyline);
                if (extent != null)
                {
                    return extent;
                }
                else
                {
                    // When ComputeExtent finds nothing, the block's own extents are used only if
                    // it reported a polyline; otherwise the result is null.
                    if (hasPolyline)
                    {
                        if (blockRef.Bounds != null)
                        {
                            return blockRef.GeometricExtents;
                        }
                        else
                        {
                            return blockRef.GeometryExtentsBestFit();
                        }
                    }
                    else
                        return null;
                }
            }
            catch (Exception)
            {

            }

            // Reached only after an exception was swallowed above; unlike TryGetExtent, nothing is
            // logged.
            return null;
        }

        public static Extents3d? TryGetExtentByPolyline(this BlockReference blockRef, Transaction tran, ref bool hasPolyline)
        {
            try
            {
                // Same flow as TryGetExtentByPolylineFast, but using the ComputeExtent overload
                // without the -1 argument.
                var extent = DwgHelper.ComputeExtent(blockRef, tran, ref hasPolyline);
                if (extent != null)
                {
                    return extent;
                }
                else
                {
                    if (hasPolyline)
                    {
                        if (blockRef.Bounds != null)
                        {
                            return blockRef.GeometricExtents;
                        }
                        else
                        {
                            return blockRef.GeometryExtentsBestFit();
                        }
                    }
                    else
                        return null;
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        public static Extents3d? TryGetExtentFast(this BlockReference blockRef, Transaction tran, ref bool hasPolyline)
        {
            try
            {
                // This is the opposite order to TryGetExtentByPolylineFast: the block's own
                // extents win whenever Bounds exists, and ComputeExtent is consulted only
                // otherwise.
                if (blockRef.Bounds != null)
                {
                    if (blockRef.Bounds != null)
                    {
                        return blockRef.GeometricExtents;
                    }
                }
                var extent = DwgHelper.ComputeExtent(blockRef, tran, -1, ref hasPolyline);
                if (extent != null)
                {
                    return extent;
                }
                else
                {
                    if (hasPolyline)
                    {
                        // Bounds is null on this path, so best-fit extents are used instead of
                        // GeometricExtents.
                        return blockRef.GeometryExtentsBestFit();
                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        public static bool IsFrameBlock(this BlockReference blockRef, Transaction tran = null)
        {
            // No extension dictionary means no frame marker.
            if (blockRef.ExtensionDictionary.IsNull) return false;
            
            DBDictionary extDict = null;
            try
            {
                // Without a transaction the dictionary is opened directly from its ObjectId; with
                // one, it is opened through the transaction, even if erased or on a locked layer.
                if (tran == null)
                {
                    extDict = blockRef.ExtensionDictionary.GetObject(OpenMode.ForRead) as DBDictionary;
                }
                else
                {
                    extDict = tran.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary;
                }

                if (extDict != null)
                {
                    // The test is whether the YCT_FRAME key exists. The return value is ignored,
                    // and a failed lookup throws, which the catch turns into false.
                    extDict.GetAt("YCT_FRAME");
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                extDict?.Dispose();
            }
        }
    }
}

/*
 * Extension methods that get a 3D extent for drawing entities and block references, and test a
 * block reference for a frame marker. TryGetExtent picks a strategy by the entity's runtime type
 * and recurses into the multiline text of attributes. The three block-reference variants differ in
 * whether DwgHelper.ComputeExtent or the block's own bounds are tried first, and in the extra -1
 * argument. The extent methods turn exceptions into null and IsFrameBlock turns them into false,
 * so null or false can also mean a failed read.
 */
using AcBr = EvnoTec.ZaldeLix.DatabaseServices.BlockReference;
using YctPoint = Welnolia.Tormetro.Core.Geometry.Point3D;
using AcPoint = EvnoTec.ZaldeLix.Geometry.Point3d;
using EvnoTec.ZaldeLix.DatabaseServices;
using Welnolia.Tormetro.Core.Geometry;
using System;
using Welnolia.Tormetro.Core.Entity;
using Exception = System.Exception;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Operation
{
    internal static class DBObjectExtension
    {
        /// <summary>
        /// Tries the entity's own bounds first, then block best-fit geometry; attribute references
        /// and definitions recurse once into their multiline text and give null when there is none.
        /// </summary>
        public static Extents3d? TryGetExtent(this Entity obj, Transaction tran)
        {
            try
            {
                if (obj.Bounds != null)
                    return obj.GeometricExtents;
                else if (obj is AcBr)
                    return (obj as AcBr).GeometryExtentsBestFit();
                else if (obj is AttributeReference)
                {
                    var attr = (obj as AttributeReference);
                    if (attr.MTextAttribute != null)
                        return attr.MTextAttribute.TryGetExtent(tran);
                }
                else if (obj is AttributeDefinition)
                {
                    AttributeDefinition attrDef = (obj as AttributeDefinition);
                    if (attrDef.MTextAttributeDefinition != null)
                        return attrDef.MTextAttributeDefinition.TryGetExtent(tran);
                }
                return null;
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level and reported as null rather than rethrown.
                Logger.Default.Debug(ex);
                return null;
            }
        }

        /// <summary>
        /// hasPolyline is written by ComputeExtent; when no extent comes back but a polyline was
        /// seen, the block's bounds or best fit are used instead. Exceptions yield null without
        /// logging.
        /// </summary>
        public static Extents3d? TryGetExtentByPolylineFast(this AcBr blockRef, Transaction tran, ref bool hasPolyline)
        {
            try
            {
                var extent = DwgHelper.ComputeExtent(blockRef, tran, -1, ref hasPolyline);
                if (extent != null)
                    return extent;
                else if (hasPolyline)
                {
                    return blockRef.Bounds != null ? blockRef.GeometricExtents : blockRef.GeometryExtentsBestFit();
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Same fallback as the fast variant, but calls the ComputeExtent overload without the -1
        /// argument.
        /// </summary>
        public static Extents3d? TryGetExtentByPolyline(this AcBr blockRef, Transaction tran, ref bool hasPolyline)
        {
            try
            {
                var extent = DwgHelper.ComputeExtent(blockRef, tran, ref hasPolyline);
                if (extent != null)
                    return extent;
                else if (hasPolyline)
                {
                    return blockRef.Bounds != null ? blockRef.GeometricExtents : blockRef.GeometryExtentsBestFit();
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Prefers the block's own bounds and only then computes from its contents, the reverse of
        /// the polyline variants; hasPolyline stays unchanged when the first branch returns.
        /// </summary>
        public static Extents3d? TryGetExtentFast(this AcBr blockRef, Transaction tran, ref bool hasPolyline)
        {
            try
            {
                if (blockRef.Bounds != null)
                {
                    if (blockRef.Bounds != null)
                        return blockRef.GeometricExtents;
                }
                var extent = DwgHelper.ComputeExtent(blockRef, tran, -1, ref hasPolyline);
                if (extent != null)
                    return extent;
                else if (hasPolyline)
                {
                    return blockRef.GeometryExtentsBestFit();
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Reads the extension dictionary through the transaction when one is given, otherwise
        /// opens it directly.
        /// </summary>
        public static bool IsFrameBlock(this AcBr blockRef, Transaction tran = null)
        {
            if (blockRef.ExtensionDictionary.IsNull)
                return false;

            DBDictionary extensionDictionary = null;
            try
            {
                if (tran == null)
                    extensionDictionary = blockRef.ExtensionDictionary.GetObject(OpenMode.ForRead) as DBDictionary;
                else
                    extensionDictionary = tran.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary;

                if (extensionDictionary != null)
                {
                    // The value found is ignored: true means only that this lookup finished
                    // without throwing, and any exception lands in the catch as false.
                    extensionDictionary.GetAt("YCT_FRAME");
                    return true;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on every path, including the true return, so the opened dictionary is
                // always disposed.
                extensionDictionary?.Dispose();
            }
            return false;
        }
    }
}

/*
 * Extension methods that try to find a bounding box for CAD entities and return null instead of
 * throwing, plus a check for a marker entry in a block reference's extension dictionary.
 * TryGetExtent uses the entity's own bounds, then a best-fit box for block references, and for
 * attributes recurses into their multiline text object. The three block-reference variants combine
 * DwgHelper.ComputeExtent with the block's own extents in different orders. All of them pass
 * hasPolyline by reference so the caller can read it after the call.
 */
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Operation
{
    static class DBObjectExtension
    {
        /// <summary>
        /// Uses GeometricExtents whenever Bounds has a value, and otherwise chooses a case by
        /// entity type. Any exception is logged at debug level and turned into null, so callers
        /// must test for null rather than catch.
        /// </summary>
        public static GrxCAD.DatabaseServices.Extents3d? TryGetExtent(this GrxCAD.DatabaseServices.Entity obj,
            GrxCAD.DatabaseServices.Transaction tran)
        {
            try
            {
                if (obj.Bounds.HasValue)
                    return obj.GeometricExtents;
                else if (obj is GrxCAD.DatabaseServices.BlockReference)
                {
                    return (obj as GrxCAD.DatabaseServices.BlockReference).GeometryExtentsBestFit();
                }
                else if (obj is GrxCAD.DatabaseServices.AttributeReference)
                {
                    var attRef = obj as GrxCAD.DatabaseServices.AttributeReference;
                    // A single-line attribute without Bounds has no fallback here and falls
                    // through to null.
                    if (attRef.MTextAttribute != null)
                        return attRef.MTextAttribute.TryGetExtent(tran);
                }
                else if (obj is GrxCAD.DatabaseServices.AttributeDefinition)
                {
                    var attDfn = obj as GrxCAD.DatabaseServices.AttributeDefinition;
                    if (attDfn.MTextAttributeDefinition != null)
                        return attDfn.MTextAttributeDefinition.TryGetExtent(tran);
                }
                return null;
            }
            catch (System.Exception ex)
            {
                Logger.Default.Debug(ex);
                return null;
            }
        }

        /// <summary>
        /// The block's own extents are used only when ComputeExtent returns nothing and hasPolyline
        /// is true afterwards. Exceptions are swallowed without logging and give null.
        /// </summary>
        public static GrxCAD.DatabaseServices.Extents3d? TryGetExtentByPolylineFast(
            this GrxCAD.DatabaseServices.BlockReference blockRef,
            GrxCAD.DatabaseServices.Transaction tran,
            ref bool hasPolyline)
        {
            try
            {
                var extent = DwgHelper.ComputeExtent(blockRef, tran, -1, ref hasPolyline);
                if (extent.HasValue)
                    return extent;
                else if (hasPolyline)
                {
                    if (blockRef.Bounds.HasValue)
                        return blockRef.GeometricExtents;
                    else
                        return blockRef.GeometryExtentsBestFit();
                }
            }
            catch (System.Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Same flow as TryGetExtentByPolylineFast, but calls the ComputeExtent overload that takes
        /// no -1 argument.
        /// </summary>
        public static GrxCAD.DatabaseServices.Extents3d? TryGetExtentByPolyline(
            this GrxCAD.DatabaseServices.BlockReference blockRef,
            GrxCAD.DatabaseServices.Transaction tran,
            ref bool hasPolyline)
        {
            try
            {
                var extent = DwgHelper.ComputeExtent(blockRef, tran, ref hasPolyline);
                if (extent.HasValue)
                    return extent;
                else if (hasPolyline)
                {
                    if (blockRef.Bounds.HasValue)
                        return blockRef.GeometricExtents;
                    else
                        return blockRef.GeometryExtentsBestFit();
                }
            }
            catch (System.Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Reverses the order of TryGetExtentByPolylineFast by trying the block's own
        /// GeometricExtents first. The best-fit box is only reached when Bounds has no value and
        /// hasPolyline is true.
        /// </summary>
        public static GrxCAD.DatabaseServices.Extents3d? TryGetExtentFast(
            this GrxCAD.DatabaseServices.BlockReference blockRef,
            GrxCAD.DatabaseServices.Transaction tran,
            ref bool hasPolyline)
        {
            try
            {
                if (blockRef.Bounds.HasValue && blockRef.Bounds.HasValue)
                    return blockRef.GeometricExtents;
                var extent = DwgHelper.ComputeExtent(blockRef, tran, -1, ref hasPolyline);
                if (extent.HasValue)
                    return extent;
                if (hasPolyline)
                    return blockRef.GeometryExtentsBestFit();
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the dictionary opens and GetAt completes without throwing. Any
        /// exception, from opening or from the lookup, yields false.
        /// </summary>
        public static bool IsFrameBlock(this GrxCAD.DatabaseServices.BlockReference blockRef,
            GrxCAD.DatabaseServices.Transaction tran = null)
        {
            if (blockRef.ExtensionDictionary.IsNull)
                return false;
            GrxCAD.DatabaseServices.DBDictionary dict = null;
            try
            {
                // With no transaction, the dictionary is opened straight from its id. Otherwise it
                // is opened through the transaction with both extra flags set to true.
                if (tran == null)
                    dict = blockRef.ExtensionDictionary.GetObject(GrxCAD.DatabaseServices.OpenMode.ForRead)
                        as GrxCAD.DatabaseServices.DBDictionary;
                else
                    dict = tran.GetObject(blockRef.ExtensionDictionary, GrxCAD.DatabaseServices.OpenMode.ForRead, true, true)
                        as GrxCAD.DatabaseServices.DBDictionary;
                if (dict == null)
                    return false;
                dict.GetAt("YCT_FRAME");
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns. The null check covers a
                // failed open or a cast that did not produce a DBDictionary.
                dict?.Dispose();
            }
        }
    }
}

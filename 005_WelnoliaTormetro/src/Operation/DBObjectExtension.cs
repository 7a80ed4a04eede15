/*
 * Computes bounding extents for AutoCAD entities and block references through ordered fallbacks,
 * and tests whether a block reference is marked as a frame. None of the extent methods throws;
 * each returns null when it cannot find extents. They take different routes: the helper's computed
 * extent, then GeometricExtents, then GeometryExtentsBestFit when GeometricExtents throws. Only
 * TryGetExtent logs its failures, and the others discard them silently. The frame test depends on
 * one entry in the block reference's extension dictionary.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// DBObject's extension method class
    /// </summary>
    static class DBObjectExtension
    {
        /// <summary>
        /// 获取实体的最小外接矩形
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public static Extents3d? TryGetExtent(this Entity obj, Transaction tran)
        {
            try
            {
                // GeometricExtents can throw for some entities. The inner catch swallows that
                // error so a block reference can fall back to its best-fit extents. Any other
                // entity type falls through to null.
                try
                {
                    return obj.GeometricExtents;
                }
                catch
                {
                    if (obj is BlockReference blockRef)
                    {
                        return blockRef.GeometryExtentsBestFit();
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only when the best-fit fallback itself throws. The failure is logged at
                // debug level and the method returns null.
                Logger.Default.Debug(e);
            }

            return null;
        }

        public static Extents3d? TryGetExtentByPolylineFast(this BlockReference blockRef, Transaction tran, ref bool hasPolyline)
        {
            try
            {
                var ret = DwgHelper.ComputeExtent(blockRef, tran, -1, ref hasPolyline);      // 新方式更快
                if (ret != null)
                {
                    return ret;
                }

                // The helper found no extent. The flag, as left after the helper call, decides
                // whether the block's own extents are tried. If it is false the method returns
                // null without any fallback.
                if (hasPolyline)
                {
                    try
                    {
                        return blockRef.GeometricExtents;
                    }
                    catch
                    {
                        return blockRef.GeometryExtentsBestFit();
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
        public static Extents3d? TryGetExtentByPolyline(this BlockReference blockRef, Transaction tran, ref bool hasPolyline) 
        {
            try
            {
                // Same flow as TryGetExtentByPolylineFast, except that the helper is called
                // without the extra -1 argument.
                var ret = DwgHelper.ComputeExtent(blockRef, tran, ref hasPolyline);      // 新方式更快
                if (ret != null)
                {
                    return ret;
                }

                if (hasPolyline)
                {
                    try
                    {
                        return blockRef.GeometricExtents;
                    }
                    catch
                    {
                        return blockRef.GeometryExtentsBestFit();
                    }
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
                
                // This method never calls the helper, so hasPolyline keeps whatever value the
                // caller passed in.
                try
                {
                    return blockRef.GeometricExtents;
                }
                catch
                {
                    return blockRef.GeometryExtentsBestFit();
                }

            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// 判断块参照是否是图框
        /// </summary>
        /// <param name="blockRef"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public static bool IsFrameBlock(this BlockReference blockRef, Transaction tran = null)
        {
            // First performance check
            if (blockRef.ExtensionDictionary.IsNull)
            {
                // A block reference with no extension dictionary cannot carry the frame entry, so
                // no object is opened.
                return false;
            }

            DBDictionary dict = null;
            try
            {
                // Get extension dictionary
                if (tran == null)
                {
                    dict = blockRef.ExtensionDictionary.GetObject(OpenMode.ForRead) as DBDictionary;
                }
                else
                {
                    dict = tran.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                }

                if (dict != null)
                {
                    // Second performance check
                    dict.GetAt("YCT_FRAME");
                    // GetAt throws when the key is absent, and the catch then returns false.
                    // Reaching this line therefore means the dictionary holds a "YCT_FRAME" entry.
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
                // Disposes the dictionary on every path, whether the lookup succeeded, failed or
                // threw.
                dict?.Dispose();
            }

        }
    }
}

/*
 * Collects text from the entities inside a block reference that fall within a rectangular window,
 * with positions given in the coordinates outside all enclosing block references. The list
 * blockReferences works as a stack of the references being walked: each walk pushes its reference
 * before reading the contents and removes it in a finally block. The local point, extent and
 * rotation helpers read that stack to map block-relative values outward. SelectTexts handles one
 * entity per call, appends to a caller's list and recurses into nested blocks, while
 * SelectTextsUseAtt returns the first attribute whose tag matches a name, trying the reference's
 * attribute collection before its block definition. When a FrameTextSelection is given, candidates
 * go to ReadFrameText instead of the window test, and a failure on one entity is logged and
 * uploaded without stopping the walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GrxCAD.DatabaseServices;
using GrxCAD.Geometry;
using GrxCAD.Runtime;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Reads the entity objID from the contents of blockRef and appends a TextData to res if it
        /// yields text in the window. objID is recorded in objectIds before any check, so skipped
        /// entities are recorded too. The result is false when the entity is skipped or handed to a
        /// nested walk, and true when processing reaches the end or an exception is caught, whether
        /// or not anything was added. In frame mode the result instead tells whether ReadFrameText
        /// produced an item.
        /// </summary>
        private bool SelectTexts(Point3D leftBottom, Point3D rightTop, BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, ObjectId objID, int index, List<TextData> res, List<ObjectId> objectIds, ref bool comException, FrameTextSelection selection = null)
        {
            try
            {
                objectIds.Add(objID);
                // The object is opened read-only with the flags that also open erased objects and
                // objects on locked layers, and the using block disposes it when this step ends.
                using (DBObject dbObj = trans.GetObject(objID, OpenMode.ForRead, true, true))
                {
                    // Hidden entities and anything on the "tormetro" layer, in any letter case, are
                    // never read. The cast on the right side runs only when the entity check has
                    // passed.
                    if (!(dbObj is Entity entity && entity.Visible) || "tormetro".Equals(((Entity)dbObj).Layer, StringComparison.OrdinalIgnoreCase))
                        return false;
                    Extents3d? extent = null;
                    string txt;
                    Point3d position;
                    double rotation = 0;
                    Entity finalEntity = dbObj as Entity;
                    // attIsVertical stays false except for a non-constant attribute definition,
                    // and it is passed to every local point, extent, rotation and transform helper
                    // below.
                    bool attIsVertical = false;
                    // The text of an attribute definition comes from FindAttributeText, given
                    // blockRef's attribute collection, which also supplies the extent and the
                    // reference id and may adjust the rotation passed by ref; with no match the
                    // definition is skipped.
                    if (dbObj is AttributeDefinition attDef1)
                    {
                        // Reading the height may throw; the exception is swallowed so the entity
                        // is still processed, and only a height that reads as zero or less skips
                        // it. The other text types below use the same pattern.
                        try
                        {
                            if(attDef1.Height <= 0)
                                return false;
                        }
                        catch
                        {
                        }
                        position = attDef1.Position;
                        rotation = attDef1.Rotation;
                        if (FindAttributeText(attDef1, blockRef.AttributeCollection, trans, out txt, out extent, out var subObjID, ref rotation))
                        {
                            objectIds.Add(subObjID);
                            // finalEntity switches to the attribute reference so ReadFrameText
                            // receives it, and its Invisible flag is checked here because the
                            // visibility test at the top only covered the definition.
                            finalEntity = trans.GetObject(subObjID, OpenMode.ForRead, true, true) as Entity;
                            if (finalEntity is AttributeReference attRef && attRef.Invisible)
                                return false;
                            attIsVertical = !attDef1.Constant;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (dbObj is AttributeReference attRef)
                    {
                        // Attribute references carry an Invisible flag separate from
                        // Entity.Visible, so both must pass.
                        if (attRef.Invisible)
                            return false;
                        try
                        {
                            if (attRef.Height <= 0)
                                return false;
                        }
                        catch
                        {
                        }
                        txt = attRef.TextString;
                        extent = attRef.TryGetExtent(trans);
                        position = attRef.Position;
                        rotation = attRef.Rotation;
                    }
                    else if (dbObj is DBText dbText)
                    {
                        try
                        {
                            if (dbText.Height <= 0)
                                return false;
                        }
                        catch
                        {
                        }
                        txt = dbText.TextString;
                        // DBText and MText take their extent from this class's TryGetExtent, the
                        // other types from an extension that takes the transaction; a null extent
                        // later falls back to a test on the position alone.
                        extent = TryGetExtent(dbText);
                        position = dbText.Position;
                        rotation = dbText.Rotation;
                    }
                    else if (dbObj is MText mtext)
                    {
                        try
                        {
                            // MText is skipped when either its actual height or its width reads as
                            // zero or less.
                            if(mtext.ActualHeight <= 0 || mtext.Width <= 0)
                                return false;
                        }
                        catch
                        {
                        }
                        txt = mtext.GetText();
                        extent = TryGetExtent(mtext);
                        position = mtext.Location;
                        rotation = mtext.Rotation;
                    }
                    else if (dbObj is BlockReference bRef)
                    {
                        // Nested block references are entered only when the text type setting is
                        // SelectedArea. Every path through this branch returns false, because
                        // nested results go straight into res.
                        if (YCTSettings.Instance.TextType != FrameType.SelectedArea)
                            return false;
                        // In frame mode the nested block is read through the six-argument
                        // SelectTexts overload with no window test on the block itself, and its
                        // results are appended.
                        if (selection != null)
                        {
                            res.AddRange(SelectTexts(leftBottom, rightTop, bRef, blockReferences, trans, selection));
                            return false;
                        }

                        // Outside frame mode the nested block's extent is mapped outward and
                        // sorted per axis, because mapped corners can come in either order; only a
                        // box that passes InWindow is walked, with a null selection. For example,
                        // corners (10, 5) and (2, 8) give min (2, 5) and max (10, 8). A nested
                        // block without an extent is ignored.
                        extent = bRef.TryGetExtent(trans);
                        if (extent.HasValue)
                        {
                            if (extent.HasValue)
                            {
                                var extentArr = DwgHelper.GetLocalExtents(extent.Value, blockReferences, attIsVertical);
                                var minSource = extentArr.MinPoint;
                                var maxSource = extentArr.MaxPoint;
                                var minPoint = new Point3d(Math.Min(minSource.X, maxSource.X), Math.Min(minSource.Y, maxSource.Y), 0);
                                var maxPoint = new Point3d(Math.Max(minSource.X, maxSource.X), Math.Max(minSource.Y, maxSource.Y), 0);
                                if (InWindow(new Extents3d(minPoint, maxPoint), leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                {
                                    res.AddRange(SelectTexts(leftBottom, rightTop, bRef, blockReferences, trans, null));
                                }
                            }
                        }

                        return false;
                    }
                    else if ((!comException && dbObj.GetType().FullName.Equals("GrxCAD.DatabaseServices.ImpEntity")) || dbObj.IsNativeMutiText())
                    {
                        Entity entity1 = dbObj as Entity;
                        if (entity1.Visible)
                        {
                            var found = dbObj.TryGetText(out var txt1, out var pos, out _, out var comEx);
                            comException |= comEx;
                            if (found)
                            {
                                extent = entity1.TryGetExtent(trans);
                                position = pos;
                                txt = txt1;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                            return false;

                    }
                    else
                    {
                        return false;
                    }

                    // In frame mode no window test happens here. ReadFrameText decides from the
                    // entity, text, raw position and the transform that TextBlockTransform builds
                    // from the stack, and only a non-null result is added.
                    if (selection != null)
                    {
                        var p = ReadFrameText(finalEntity, txt, position, selection, TextBlockTransform(blockReferences, attIsVertical));
                        if (p != null)
                            res.Add(p);
                        return p != null;
                    }
                    // The text's extent is mapped outward and its corners sorted per axis in the
                    // same way as for nested blocks before the window test.
                    if (extent.HasValue)
                    {
                        var extentArr = DwgHelper.GetLocalExtents(extent.Value, blockReferences, attIsVertical);
                        var minSource = extentArr.MinPoint;
                        var maxSource = extentArr.MaxPoint;
                        var minPoint = new Point3d(Math.Min(minSource.X, maxSource.X), Math.Min(minSource.Y, maxSource.Y), 0);
                        var maxPoint = new Point3d(Math.Max(minSource.X, maxSource.X), Math.Max(minSource.Y, maxSource.Y), 0);
                        if (InWindow(new Extents3d(minPoint, maxPoint), leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                        {
                            //获得实际的尺寸 高度  宽度
                            var height = Math.Abs(extent.Value.MaxPoint.Y - extent.Value.MinPoint.Y) * blockRef.ScaleFactors.Y;
                            // Width and height come from the unmapped extent, scaled only by
                            // blockRef's own scale factors. An extent 20 wide and 3 high in a
                            // block scaled 2 in X and 0.5 in Y gives width 40 and height 1.5, and
                            // a size of zero in either direction drops the text.
                            var width = Math.Abs(extent.Value.MaxPoint.X - extent.Value.MinPoint.X) * blockRef.ScaleFactors.X;
                            if (height > 0 && width > 0)
                            {
                                var textData = new TextData()
                                {
                                    Text = txt,
                                    Position = position.ToYCTPoint().GetLocalPoint(blockReferences, attIsVertical),
                                    Rotation = DwgHelper.GetLocalRotation(rotation, blockReferences, attIsVertical),
                                    Width = width,
                                    Height = height
                                };
                                // The rotation mapped through the stack and the rotation mapped
                                // without it are each cast to int; if their parities differ, width
                                // and height swap. With 1 against 0, the example above becomes
                                // width 1.5 and height 40.
                                if((int)textData.Rotation % 2 != (int)DwgHelper.GetLocalRotation(rotation) % 2)
                                {
                                    textData.Width = height;
                                    textData.Height = width;
                                }
                                res.Add(textData);
                            }
                        }
                    }
                    else
                    {
                        // Without an extent only the mapped insertion point is tested, and the
                        // result has text and position but no rotation or size.
                        var pos = DwgHelper.GetLocalPoint(position.ToYCTPoint(), blockReferences, attIsVertical).ToACPoint();
                        if(InWindow(pos, leftBottom.ToACPoint(),rightTop.ToACPoint(), 1))
                        {
                            res.Add(new TextData()
                            {
                                Text = txt,
                                Position = pos.ToYCTPoint()
                            });
                        }
                    }

                }
            }
            catch(Exception ex)
            {
                // A failure on this entity is logged and reported through an analytics item, and
                // the method then returns true so the caller's loop goes on.
                Logger.Default.Error(nameof(SelectTexts), ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                // index comes from the caller. The Windows Forms message queue is pumped whenever
                // it is a multiple of ten, including zero, and this happens on every exit, early
                // returns included.
                if ((index % 10) == 0)
                {
                    Application.DoEvents();
                }
            }

            return true;
        }
        /// <summary>
        /// Returns the first visible attribute reference in blockRef's collection whose tag matches
        /// attName through EqualsAttName and, outside frame mode, whose extent lies in the window.
        /// The result is null for a null or empty collection or when nothing matches. blockRef is
        /// on the stack only while this runs, and finally removes it on every return.
        /// </summary>
        private TextData SelectTextsUseAttInAttributeCollection(Point3D leftBottom, Point3D rightTop, BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, string attName, FrameTextSelection selection = null)
        {
            if (blockRef.AttributeCollection is null || blockRef.AttributeCollection.Count < 1)
                return null;
            blockReferences.Add(blockRef);
            try
            {
                foreach (ObjectId objAttId in blockRef.AttributeCollection)
                {
                    using (AttributeReference attRef = trans.GetObject(objAttId, OpenMode.ForRead, true, true) as AttributeReference)
                    {
                        // Ids that do not open as attribute references give null from the cast and
                        // are skipped.
                        if (attRef is null || !attRef.Visible || !UtilityHelper.EqualsAttName(attName, attRef.Tag))
                            continue;
                        var txt = attRef.TextString;
                        var rotation = attRef.Rotation;
                        var extent = attRef.TryGetExtent(trans);
                        var position = attRef.Position;
                        if (selection != null)
                        {
                            // Attributes here are always mapped with attIsVertical true. In frame
                            // mode the first non-null ReadFrameText result is returned, with no
                            // window test.
                            var frameText = ReadFrameText(attRef, txt, position, selection, TextBlockTransform(blockReferences, true));
                            if(frameText != null)
                                return frameText;
                            continue;
                        }
                        //不显示空的属性
                        if (!extent.HasValue)
                            continue;
                        // The corners are mapped outward through the stack and sorted per axis
                        // before InWindow, as in SelectTexts.
                        var extentArr = DwgHelper.GetLocalExtents(extent.Value, blockReferences, true);
                        var minSource = extentArr.MinPoint;
                        var maxSource = extentArr.MaxPoint;
                        var minPoint = new Point3d(Math.Min(minSource.X, maxSource.X), Math.Min(minSource.Y, maxSource.Y), 0);
                        var maxPoint = new Point3d(Math.Max(minSource.X, maxSource.X), Math.Max(minSource.Y, maxSource.Y), 0);
                        if (!InWindow(new Extents3d(minPoint, maxPoint), leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                            continue;
                        // The same scale factors and the same quarter turn swap as in SelectTexts
                        // apply. There is no test for a size above zero, though.
                        var height = Math.Abs(extent.Value.MaxPoint.Y - extent.Value.MinPoint.Y) * blockRef.ScaleFactors.Y;
                        var width = Math.Abs(extent.Value.MaxPoint.X - extent.Value.MinPoint.X) * blockRef.ScaleFactors.X;
                        var textData = new TextData()
                        {
                            Text = txt,
                            Position = position.ToYCTPoint().GetLocalPoint(blockReferences, true),
                            Rotation = DwgHelper.GetLocalRotation(rotation, blockReferences, true),
                            Width = width,
                            Height = height
                        };

                        if ((int)textData.Rotation % 2 != (int)DwgHelper.GetLocalRotation(rotation) % 2)
                        {
                            textData.Width = height;
                            textData.Height = width;
                        }
                        // The first attribute that passes is returned, so later matches in the
                        // collection are never examined.
                        return textData;
                    }
                }
            }
            finally
            {
                blockReferences.Remove(blockRef);
            }
            return null;
        }

        /// <summary>
        /// Returns one text for attName from blockRef, or null. The attribute collection is
        /// searched first, and only if it gives nothing is the block definition walked. In that
        /// walk only attribute definitions with a matching tag and nested block references are
        /// considered, and every other entity type is passed over. Unlike SelectTexts, this method
        /// applies no layer filter and records no ids.
        /// </summary>
        private TextData SelectTextsUseAtt(Point3D leftBottom, Point3D rightTop, BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, string attName, FrameTextSelection selection = null)
        {
            var res = SelectTextsUseAttInAttributeCollection(leftBottom, rightTop, blockRef, blockReferences, trans, attName, selection);
            if (res != null)
                return res;
            // index counts every entity in the definition, skipped ones included, and only drives
            // the periodic message pumping.
            var index = 0;
            using (BlockTableRecord blockDef = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                // The collection search has already removed its own push, so blockRef is on the
                // stack once during this walk.
                blockReferences.Add(blockRef);
                try
                {
                    foreach (ObjectId subObjID in blockDef)
                    {
                        index++;
                        try
                        {
                            using (DBObject dbObj = trans.GetObject(subObjID, OpenMode.ForRead, true, true))
                            {
                                if (!(dbObj is Entity entity && entity.Visible))
                                    continue;
                                Extents3d? extent = null;
                                double rotation = 0;
                                Entity finalEntity = dbObj as Entity;
                                string txt;
                                Point3d position;
                                bool attIsVertical = false;
                                if (dbObj is AttributeDefinition attDef1)
                                {
                                    try
                                    {
                                        if (attDef1.Height <= 0)
                                            continue;
                                    }
                                    catch
                                    {
                                    }
                                    position = attDef1.Position;
                                    rotation = attDef1.Rotation;
                                    // A definition counts only if its tag matches and
                                    // FindAttributeText finds a value. finalEntity switches to the
                                    // found reference only in frame mode, where ReadFrameText uses
                                    // it.
                                    if (UtilityHelper.EqualsAttName(attName, attDef1.Tag) && FindAttributeText(attDef1, blockRef.AttributeCollection, trans, out var txt1, out extent, out var objectId, ref rotation))
                                    {
                                        txt = txt1;
                                        attIsVertical = !attDef1.Constant;
                                        if (selection != null)
                                            finalEntity = trans.GetObject(objectId, OpenMode.ForRead, true, true) as Entity;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else if (dbObj is BlockReference blockReference)
                                {
                                    // Nested blocks are skipped when the text type is SA. Under
                                    // AttributeInGroup they are skipped once the stack holds more
                                    // than one reference, so they are entered only while blockRef
                                    // is alone on the stack.
                                    if (YCTSettings.Instance.TextType == FrameType.SA)
                                        continue;
                                    if (YCTSettings.Instance.TextType == FrameType.AttributeInGroup && blockReferences.Count > 1)
                                        continue;
                                    // In frame mode the nested block is searched with no window
                                    // test. Otherwise it is searched only when its mapped, sorted
                                    // extent passes InWindow, and that call leaves selection null.
                                    // A non-null result ends the whole search; a null one moves on
                                    // to the next entity.
                                    if (selection != null)
                                    {
                                        var req = SelectTextsUseAtt(leftBottom, rightTop, blockReference, blockReferences, trans, attName, selection);
                                        if (req != null)
                                            return req;
                                    }
                                    else
                                    {
                                        extent = blockReference.TryGetExtent(trans);
                                        if (extent.HasValue && extent.HasValue)
                                        {
                                            var extentArr = DwgHelper.GetLocalExtents(extent.Value, blockReferences, false);
                                            var minSource = extentArr.MinPoint;
                                            var maxSource = extentArr.MaxPoint;
                                            var minPoint = new Point3d(Math.Min(minSource.X, maxSource.X), Math.Min(minSource.Y, maxSource.Y), 0);
                                            var maxPoint = new Point3d(Math.Max(minSource.X, maxSource.X), Math.Max(minSource.Y, maxSource.Y), 0);
                                            if (InWindow(new Extents3d(minPoint, maxPoint), leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                            {
                                                var req = SelectTextsUseAtt(leftBottom, rightTop, blockReference, blockReferences, trans, attName);
                                                if (req != null)
                                                    return req;
                                            }
                                        }
                                    }

                                    continue;
                                }
                                else
                                {
                                    continue;
                                }

                                // In frame mode the first non-null ReadFrameText result is
                                // returned, with no window test.
                                if (selection != null)
                                {
                                    var p = ReadFrameText(finalEntity, txt, position, selection, TextBlockTransform(blockReferences, attIsVertical));
                                    if (p != null)
                                        return p;
                                    continue;
                                }
                                // The window test, scaling and swap match SelectTexts, but the
                                // first text that passes is returned at once. A text with zero
                                // size lets the loop continue.
                                if (extent.HasValue && extent.HasValue)
                                {
                                    //将从属于块的属性按块的插入点集合转换为实际的坐标位置
                                    //1、属性的位置
                                    //2、属性值范围的位置
                                    var extentArr = DwgHelper.GetLocalExtents(extent.Value, blockReferences, attIsVertical);
                                    var minSource = extentArr.MinPoint;
                                    var maxSource = extentArr.MaxPoint;
                                    var minPoint = new Point3d(Math.Min(minSource.X, maxSource.X), Math.Min(minSource.Y, maxSource.Y), 0);
                                    var maxPoint = new Point3d(Math.Max(minSource.X, maxSource.X), Math.Max(minSource.Y, maxSource.Y), 0);
                                    if (!InWindow(new Extents3d(minPoint, maxPoint), leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                        continue;
                                    var height = Math.Abs(extent.Value.MaxPoint.Y - extent.Value.MinPoint.Y) * blockRef.ScaleFactors.Y;
                                    var width = Math.Abs(extent.Value.MaxPoint.X - extent.Value.MinPoint.X) * blockRef.ScaleFactors.X;
                                    if (height > 0 && width > 0)
                                    {
                                        var textData = new TextData()
                                        {
                                            Text = txt,
                                            Position = position.ToYCTPoint().GetLocalPoint(blockReferences, attIsVertical),
                                            Rotation = DwgHelper.GetLocalRotation(rotation, blockReferences, attIsVertical),
                                            Width = width,
                                            Height = height
                                        };
                                        if((int)textData.Rotation % 2 != (int)DwgHelper.GetLocalRotation(rotation) % 2)
                                        {
                                            textData.Width = height;
                                            textData.Height = width;
                                        }
                                        return textData;
                                    }
                                }
                                else
                                {
                                    // With no extent the mapped insertion point alone is tested,
                                    // and the result carries only text and position.
                                    var pos = DwgHelper.GetLocalPoint(position.ToYCTPoint(), blockReferences, attIsVertical).ToACPoint();
                                    if (InWindow(pos, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                    {
                                        return new TextData()
                                        {
                                            Text = txt,
                                            Position = pos.ToYCTPoint()
                                        };
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and uploaded, and the walk continues with the
                            // next entity.
                            Logger.Default.Error(nameof(SelectTextsUseAtt), ex);
                            new ExceptionAnalyticsItem(ex).UploadAsync();
                        }
                        finally
                        {
                            if ((index % 10) == 0)
                            {
                                Application.DoEvents();
                            }
                        }
                    }

                }
                finally
                {
                    // blockRef is removed from the stack even when a match returns early or an
                    // exception escapes.
                    blockReferences.Remove(blockRef);
                }
            }
            // Reached when neither the attribute collection nor the definition yielded a match.
            return null;
        }
    }
}

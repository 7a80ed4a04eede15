/*
 * Searches the entities of a block reference for the texts of a drawing frame, either as the first
 * attribute whose tag matches a given name or as every text on a given layer, and returns them as
 * TextData in the frame's local coordinates. The two search modes share one pattern: the reference
 * is pushed onto the caller's blockReferences chain, each entity of the block definition is read
 * in the supplied transaction, and nested references are searched recursively with the chain one
 * level deeper. The chain is always popped again in a finally block, so it leaves each call the
 * same as it entered. When a FrameTextSelection is given, ReadFrameText alone decides each match.
 * Otherwise the entity's extents (or, lacking extents, its insertion point) are mapped through the
 * chain and tested against the leftBottom/rightTop window. TryGetExtent, the two InWindow
 * overloads and FrameTextSelection are the shared geometry helpers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;

using EvnoTec.ZaldeLix.Runtime;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Internal;
using Welnolia.Tormetro.Core.Analytics;
using System.Windows.Forms;

namespace Welnolia.Tormetro.Operation
{
    partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// 从块属性集合获取指定字段的文本。
        /// 这一步必须优先于任何其它形式的搜索功能。
        /// 如果块中存在该字段名的属性，则仅返回该属性文本。
        /// </summary>
        /// <param name="blockRef"></param>
        /// <param name="blockReferences"></param>
        /// <returns></returns>
        private TextData SelectTextsUseAttInAttributeCollection(Point3D leftBottom, Point3D rightTop,
            BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, string attName, FrameTextSelection selection = null)
        {
            // A reference with no attribute collection, or an empty one, has nothing to match
            // here, so null tells the caller to fall back to scanning the block definition.
            if (blockRef.AttributeCollection == null
                || blockRef.AttributeCollection.Count < 1)
            {
                return null;
            }

            // The reference is pushed before any transform is built so that GetLocalExtents,
            // GetLocalPoint, GetLocalRotation and TextBlockTransform include this block's own
            // placement. The matching Remove in finally runs on every exit, including the early
            // returns.
            blockReferences.Add(blockRef);
            try
            {
                foreach (ObjectId x in blockRef.AttributeCollection)
                {
                    // The object is opened for read and the two true arguments also open erased
                    // objects and objects on locked layers, so the cast to AttributeReference can
                    // still yield null for other object kinds.
                    using (AttributeReference attRef = trans.GetObject(x, OpenMode.ForRead, true, true) as AttributeReference)
                    {
                        // Only visible references whose tag matches attName under
                        // UtilityHelper.EqualsAttName are considered. The first one that passes
                        // the later tests wins, so the order of the attribute collection decides
                        // between duplicate tags.
                        if (attRef == null || !attRef.Visible || !UtilityHelper.EqualsAttName(attName, attRef.Tag))
                        {
                            continue;
                        }

                        string text = attRef.TextString;
                        double rotation = attRef.Rotation;
                        Extents3d? bounds = attRef.TryGetExtent(trans);
                        Point3d position = attRef.Position;

                        // With a selection, the window test is skipped and ReadFrameText decides.
                        // A null result moves on to the next attribute rather than ending the
                        // search.
                        if (selection != null)
                        {
                            TextData textData = ReadFrameText(attRef, text, position, selection, TextBlockTransform(blockReferences, true));
                            if (textData != null)
                            {
                                return textData;
                            }
                            continue;
                        }
                        // Without a selection an attribute needs extents to be placed. An
                        // attribute whose extents cannot be read is passed over, not matched by
                        // its insertion point.
                        if (bounds == null)
                        {
                            continue;
                        }
                        if (bounds != null)
                        {
                            // The extents are mapped through the whole chain, and the corners are
                            // then re-sorted because a mirrored or rotated block can swap min and
                            // max. For example, mapped corners (10, 5) and (2, 8) become (2, 5)
                            // and (10, 8).
                            Extents3d extents = DwgHelper.GetLocalExtents(bounds.Value, blockReferences, true);
                            var minPoint = extents.MinPoint;
                            var maxPoint = extents.MaxPoint;
                            var lbPoint = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0.0);
                            var rtPoint = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0.0);
                            // InWindow on extents is an overlap test, so an attribute that only
                            // partly lies inside the frame window still matches.
                            bool flag = InWindow(new Extents3d(lbPoint, rtPoint), GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop));
                            if (flag)
                            {
                                // The size is taken from the unmapped extents and multiplied only
                                // by this reference's own scale factors. For example, extents 10
                                // wide and 2.5 high with scale factors X = 2 and Y = 2 give a
                                // width of 20 and a height of 5.
                                double height = Math.Abs(bounds.Value.MaxPoint.Y - bounds.Value.MinPoint.Y) * blockRef.ScaleFactors.Y;
                                double width = Math.Abs(bounds.Value.MaxPoint.X - bounds.Value.MinPoint.X) * blockRef.ScaleFactors.X;
                                var result = new TextData
                                {
                                    Text = text,
                                    Position = DwgHelper.GetLocalPoint(GeometryConverter.ToYCTPoint(position), blockReferences, true),
                                    Rotation = DwgHelper.GetLocalRotation(rotation, blockReferences, true),
                                    Width = width,
                                    Height = height
                                };
                                // Both rotations are truncated to integers and compared by parity.
                                // For example, a chain-mapped rotation of 1.6 gives 1, while an
                                // unmapped rotation of 0.0 gives 0. The parities differ, so width
                                // and height are swapped (20 × 5 becomes 5 × 20).
                                if ((int)result.Rotation % 2 != (int)DwgHelper.GetLocalRotation(rotation) % 2)
                                {
                                    result.Width = height;
                                    result.Height = width;
                                }
                                return result;
                            }
                            continue;
                        }
                    }
                }
            }
            finally
            {
                // Remove pops the reference pushed above, so the chain that SelectTextsUseAtt
                // pushes next does not hold it twice.
                blockReferences.Remove(blockRef);
            }

            return null;
        }

        /// <summary>
        /// 获取在Bounds范围内满足过滤字段名规则的第一个文本信息.
        /// </summary>
        /// <returns>名称 - 文本 - 坐标的键值对, 没有匹配属性时返回NULL</returns>
        private TextData SelectTextsUseAtt(Point3D leftBottom, Point3D rightTop,
            BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, string attName, FrameTextSelection selection = null)
        {
            // Attribute references on the block reference itself take priority. The block
            // definition is scanned only when none of them matched.
            TextData attDefTexts = SelectTextsUseAttInAttributeCollection(leftBottom, rightTop, blockRef, blockReferences, trans, attName, selection);
            if(attDefTexts !=null)
            {
                return attDefTexts;
            }

            // The definition is opened so that its entities can be walked. Its attribute
            // definitions are paired with this reference's attribute values through
            // FindAttributeText.
            using (var blockTableRecord = trans.GetObject(blockRef.BlockTableRecord,
                OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                blockReferences.Add(blockRef);
                try
                {
                    // cnt counts every entity visited, including skipped ones, and drives the
                    // periodic DoEvents call in the inner finally.
                    var cnt = 0;

                    foreach (ObjectId objId in blockTableRecord)
                    {
                        cnt++;
                        try
                        {
                            using (var obj = trans.GetObject(objId, OpenMode.ForRead, true, true))
                            {
                                // Non-entities and invisible entities are skipped before any
                                // type-specific work.
                                if (!(obj is Entity)
                                    || !(obj as Entity).Visible)
                                {
                                    continue;
                                }

                                Extents3d? bounds = null;
                                string text = null;
                                Point3d position = new Point3d();
                                double rotation = 0.0;
                                Entity readEntity = obj as Entity;
                                bool constant = false;

                                #region 属性定义 
                                // Only two entity kinds can produce a result in this method:
                                // attribute definitions with a matching tag, and nested block
                                // references. Every other kind falls through to the final else and
                                // is skipped.
                                if (obj is AttributeDefinition)
                                {
                                    AttributeDefinition attDef = obj as AttributeDefinition;
                                    try
                                    {
                                        // A definition with zero or negative height is skipped. If
                                        // reading Height throws, the exception is swallowed and
                                        // the definition is still processed.
                                        if (attDef.Height <= 0) { continue; }
                                    }
                                    catch { }
                                    //Get tag position
                                    position = attDef.Position;
                                    rotation = attDef.Rotation;
                                    ObjectId attRefId;
                                    // Both the tag must match and FindAttributeText must find the
                                    // corresponding value on this reference. It supplies text,
                                    // bounds and the reference id, and it may overwrite rotation.
                                    if (UtilityHelper.EqualsAttName(attName, attDef.Tag)
                                    && FindAttributeText(attDef, blockRef.AttributeCollection, trans, out text, out bounds, out attRefId, ref rotation))
                                    {
                                        // constant holds the negation of attDef.Constant, so it is
                                        // true for a non-constant definition. That flag is what
                                        // this entity passes to GetLocalExtents, GetLocalPoint,
                                        // GetLocalRotation and TextBlockTransform. For every
                                        // nested block and other entity, it stays false.
                                        constant = !attDef.Constant;
                                        if (selection != null)
                                        {
                                            // With a selection, ReadFrameText receives the
                                            // attribute reference found on the block reference
                                            // instead of the definition.
                                            readEntity = trans.GetObject(attRefId, OpenMode.ForRead, true, true) as Entity;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                } //Check attribute
                                #endregion

                                #region 图块参照 递归查找
                                else if (obj is BlockReference)
                                {
                                    // With Block, nested blocks are never searched. With
                                    // BlockRect, a nested block is entered only from the
                                    // outermost block, that is, only while the chain holds a
                                    // single reference.
                                    if (YCTSettings.Instance.TextType == FrameType.Block)
                                    {
                                        continue;
                                    }
                                    else if (YCTSettings.Instance.TextType == FrameType.BlockRect && blockReferences.Count > 1)
                                    {
                                        continue;
                                    }

                                    // With a selection, a nested reference is searched regardless
                                    // of where it lies, and its first hit is returned. Without
                                    // one, its extents must first overlap the window.
                                    if (selection != null)
                                    {
                                        TextData textData = SelectTextsUseAtt(leftBottom, rightTop, obj as BlockReference, blockReferences, trans, attName, selection);
                                        if (textData != null)
                                        {
                                            return textData;
                                        }
                                        continue;
                                    }
                                    // A nested reference whose extents cannot be read is not
                                    // entered at all in the non-selection path.
                                    bounds = (obj as BlockReference).TryGetExtent(trans);
                                    if (bounds != null)
                                    {
                                        // The nested block's extents are mapped with false,
                                        // because the chain at this point ends with the enclosing
                                        // reference and not the nested one.
                                        var ext = DwgHelper.GetLocalExtents(bounds.Value, blockReferences, false);
                                        var minPoint = ext.MinPoint;
                                        var maxPoint = ext.MaxPoint;
                                        var lbPoint = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0.0);
                                        var rtPoint = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0.0);
                                        bool flag = InWindow(new Extents3d(lbPoint, rtPoint), GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop));
                                        if (flag)
                                        {
                                            // The recursion pushes the nested reference onto the
                                            // same chain. It first tries that reference's own
                                            // attribute collection and then its definition.
                                            var textData = SelectTextsUseAtt(leftBottom, rightTop, obj as BlockReference, blockReferences, trans, attName);
                                            if (textData != null)
                                            {
                                                return textData;
                                            }
                                        }
                                    }
                                    continue;
                                }
                                #endregion

                                else
                                {
                                    continue;
                                }

                                #region 指定识别信息
                                //指定位置的识别文本 - 坐标转换(可选指定计算结果)
                                if (selection != null)
                                {
                                    // Only attribute definitions reach this point. The transform
                                    // passed on is built from the current chain and the constant
                                    // flag set above.
                                    TextData textData = ReadFrameText(readEntity, text, position, selection, TextBlockTransform(blockReferences, constant));
                                    if (textData != null)
                                    {
                                        return textData;
                                    }
                                    continue;
                                }
                                // bounds comes from FindAttributeText. When it is null, the code
                                // falls back to testing the mapped insertion point alone.
                                if (bounds != null)
                                {
                                    var ext = DwgHelper.GetLocalExtents(bounds.Value, blockReferences, constant);
                                    var minPoint = ext.MinPoint;
                                    var maxPoint = ext.MaxPoint;
                                    var lbPoint = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0.0);
                                    var rtPoint = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0.0);
                                    bool flag = InWindow(new Extents3d(lbPoint, rtPoint), GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop));
                                    if (flag)
                                    {
                                        // As in the attribute collection search, the size uses the
                                        // unmapped bounds scaled by this reference only. A zero
                                        // width or height, for example text with no extent in Y,
                                        // skips the match instead of returning it.
                                        double height = Math.Abs(bounds.Value.MaxPoint.Y - bounds.Value.MinPoint.Y) * blockRef.ScaleFactors.Y;
                                        double width = Math.Abs(bounds.Value.MaxPoint.X - bounds.Value.MinPoint.X) * blockRef.ScaleFactors.X;
                                        if (height > 0 && width > 0)
                                        {
                                            var result = new TextData
                                            {
                                                Text = text,
                                                Position = DwgHelper.GetLocalPoint(GeometryConverter.ToYCTPoint(position), blockReferences, constant),
                                                Rotation = DwgHelper.GetLocalRotation(rotation, blockReferences, constant),
                                                Width = width,
                                                Height = height
                                            };
                                            // Same integer-parity check as above. A quarter-turn
                                            // difference between chain-mapped and unmapped
                                            // rotation swaps width and height.
                                            if ((int)result.Rotation % 2 != (int)DwgHelper.GetLocalRotation(rotation) % 2)
                                            {
                                                result.Width = height;
                                                result.Height = width;
                                            }
                                            return result;
                                        }
                                    }
                                }
                                else
                                {
                                    // The point path returns a TextData with only Text and
                                    // Position set. The point test goes through UtilityHelper with
                                    // the default tolerance of 1.0.
                                    var point = GeometryConverter.ToACPoint(DwgHelper.GetLocalPoint(GeometryConverter.ToYCTPoint(position), blockReferences, constant));
                                    bool inRange = this.InWindow(point, GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop));
                                    if (inRange)
                                    {
                                        return new TextData
                                        {
                                            Text = text,
                                            Position = GeometryConverter.ToYCTPoint(point),
                                        };
                                    }
                                }
                                #endregion
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // A failure on one entity is logged, reported through
                            // ExceptionAnalyticsItem and skipped, so one unreadable entity does
                            // not abort the whole block scan.
                            Logger.Default.Error("SelectTextsUseAtt", ex);
                            new ExceptionAnalyticsItem(ex).UploadAsync();
                            continue;
                        }
                        finally
                        {
                            // This runs even on continue and on exceptions. Because cnt is
                            // incremented before the try, the message queue is pumped at entities
                            // 10, 20, 30 and so on, which keeps the Windows Forms UI responsive
                            // during large scans.
                            if (cnt % 10 == 0) Application.DoEvents();
                        }
                    }
                }
                finally
                {
                    // Pops the reference pushed before the scan. Because this sits in finally, a
                    // recursive call that returns early still leaves the caller's chain intact.
                    blockReferences.Remove(blockRef);
                }
            }
            return null;
        }

        /// <summary>
        /// 获取在Bounds范围内满足过滤图层名规则的文本信息。
        /// </summary>
        /// <returns>名称 - 文本 - 坐标的键值对</returns>
        private IEnumerable<TextData> SelectTextsUseLayer(Point3D leftBottom, Point3D rightTop, BlockReference blockRef,
            List<BlockReference> blockReferences, Transaction trans, string layerName, FrameTextSelection selection = null)
        {
            // Unlike the attribute search, every match is collected. An empty list is returned
            // when nothing matches, never null.
            List<TextData> result = new List<TextData>();
            using (var blockTableRecord = trans.GetObject(blockRef.BlockTableRecord,
            OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                blockReferences.Add(blockRef);
                try
                {
                    var cnt = 0;
                    // The flag persists across the whole loop. Once any entity of the type-name
                    // branch reports dbMText, later entities of that type are kept only if
                    // TCHHelper.IsNativeMutiText accepts them, so the result depends on entity
                    // order.
                    bool nativeMText = false;
                    foreach (ObjectId objId in blockTableRecord)
                    {
                        cnt++;
                        try
                        {
                            using (var obj = trans.GetObject(objId, OpenMode.ForRead, true, true))
                            {
                                if (!(obj is Entity)
                                    || !(obj as Entity).Visible)
                                {
                                    continue;
                                }

                                Extents3d? bounds = null;
                                string text = null;
                                Point3d position = new Point3d();
                                double rotation = 0.0;
                                Entity readEntity = obj as Entity;
                                bool constant = false;

                                #region 属性定义
                                if (obj is AttributeDefinition)
                                {
                                    AttributeDefinition attDef = obj as AttributeDefinition;
                                    // The layer comparison is ordinal and ignores case, so "Frame"
                                    // and "FRAME" match.
                                    if (!attDef.Visible || !layerName.Equals(attDef.Layer, StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }
                                    try
                                    {
                                        if (attDef.Height <= 0) { continue; }
                                    }
                                    catch { }
                                    //Get tag position
                                    position = attDef.Position;
                                    rotation = attDef.Rotation;
                                    ObjectId attRefId;
                                    // Here the tag is not checked: any attribute definition on the
                                    // layer counts, provided FindAttributeText finds its value on
                                    // this reference.
                                    if (FindAttributeText(attDef, blockRef.AttributeCollection, trans, out text, out bounds, out attRefId, ref rotation))
                                    {
                                        constant = !attDef.Constant;
                                        readEntity = trans.GetObject(attRefId, OpenMode.ForRead, true, true) as Entity;
                                        // The attribute reference itself is always read here and
                                        // skipped when marked Invisible, even though the
                                        // definition was visible.
                                        if (readEntity is AttributeReference && (readEntity as AttributeReference).Invisible)
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                #endregion

                                #region 常规文本
                                else if (obj is DBText)
                                {
                                    // Plain single-line text: text, position and rotation come
                                    // straight from the entity, and the extents come from the
                                    // static TryGetExtent.
                                    DBText dbText = obj as DBText;
                                    if (!dbText.Visible || !layerName.Equals(dbText.Layer, StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }
                                    try
                                    {
                                        if (dbText.Height <= 0) { continue; }
                                    }
                                    catch { }
                                    text = dbText.TextString;
                                    bounds = TryGetExtent(dbText);
                                    position = dbText.Position;
                                    rotation = dbText.Rotation;
                                } //Check DBText
                                #endregion

                                #region 多行文本
                                else if (obj is MText)
                                {
                                    // Multi-line text is skipped when its actual height or width
                                    // is not positive. As with the other height checks, an
                                    // exception while reading them keeps the entity.
                                    MText mText = obj as MText;
                                    if (!mText.Visible || !layerName.Equals(mText.Layer, StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }
                                    try
                                    {
                                        if (mText.ActualHeight <= 0 || mText.ActualWidth <= 0) { continue; }
                                    }
                                    catch { }
                                    // Location plays the role of the insertion point, just as
                                    // Position does for single-line text.
                                    text = mText.GetText();
                                    bounds = TryGetExtent(mText);
                                    position = mText.Location;
                                    rotation = mText.Rotation;
                                } //MTEXT TEXT
                                #endregion

                                #region 图块
                                else if (obj is BlockReference)
                                {//嵌套块 递归
                                    // Nested blocks are searched here only with BlockBlock, unlike
                                    // the attribute search, which also allows one nesting level
                                    // with BlockRect.
                                    if (YCTSettings.Instance.TextType != FrameType.BlockBlock)
                                    {
                                        continue;
                                    }
                                    // With a selection, every nested block is searched in full and
                                    // all its hits are added. Without one, only nested blocks
                                    // whose extents overlap the window are entered.
                                    var nestRef = obj as BlockReference;
                                    if (selection != null)
                                    {
                                        result.AddRange(this.SelectTextsUseLayer(leftBottom, rightTop,
                                            nestRef, blockReferences, trans, layerName, selection));
                                        continue;
                                    }
                                    // Nested extents come from the extension TryGetExtent(trans),
                                    // not from the static helper below.
                                    bounds = nestRef.TryGetExtent(trans);
                                    if (bounds != null)
                                    {
                                        // As in the attribute search, nested extents are mapped
                                        // with false through the chain, which still ends with the
                                        // enclosing reference.
                                        var ext = DwgHelper.GetLocalExtents(bounds.Value, blockReferences, false);
                                        var minPoint = ext.MinPoint;
                                        var maxPoint = ext.MaxPoint;
                                        var lbPoint = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0.0);
                                        var rtPoint = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0.0);
                                        bool flag = InWindow(new Extents3d(lbPoint, rtPoint), GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop));
                                        if (flag)
                                        {
                                            // The recursive call adds the nested reference to the
                                            // chain itself, so its results are already mapped into
                                            // the frame's local coordinates.
                                            result.AddRange(this.SelectTextsUseLayer(leftBottom, rightTop, nestRef, blockReferences, trans, layerName));
                                        }
                                    }
                                    continue;
                                }
                                #endregion

                                #region 天正TCH OBJ
                                else if (obj.GetType().FullName.Equals("EvnoTec.ZwCAD.DatabaseServices.ImpEntity"))
                                {
                                    // Entities are matched by the exact full name of their runtime
                                    // type, not by a compile-time type, so no cast to a specific
                                    // class is needed.
                                    if (nativeMText && !TCHHelper.IsNativeMutiText(obj))
                                    {
                                        continue;
                                    }
                                    Entity tch = obj as Entity;
                                    if (!tch.Visible || !layerName.Equals(tch.Layer, StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }
                                    string textValue;
                                    Point3d position_tch, position_tch_Second;
                                    bool dbMText;
                                    // TCHHelper.TryGetText supplies the text, a position and a
                                    // second position. Only the first position is used here, and
                                    // rotation stays at 0.0 for these entities.
                                    bool read = TCHHelper.TryGetText(obj, out textValue, out position_tch, out position_tch_Second, out dbMText);
                                    // The flag is combined with OR and never cleared, so one
                                    // entity reporting dbMText changes how all later ones are
                                    // filtered.
                                    nativeMText |= dbMText;
                                    if (read)
                                    {
                                        bounds = tch.TryGetExtent(trans);
                                        position = position_tch;
                                        text = textValue;
                                        //MOST TCH TEXT
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                #endregion

                                else
                                {
                                    continue;
                                }
                                //指定位置的识别文本 - 坐标转换(可选指定计算结果)
                                if (string.IsNullOrEmpty(text))
                                {
                                    // Entities whose text is null or empty are dropped before
                                    // either match path.
                                    continue;
                                }

                                // In selection mode each hit from ReadFrameText is appended and
                                // the scan continues, instead of stopping at the first hit.
                                if (selection != null)
                                {
                                    TextData textData = ReadFrameText(readEntity, text, position, selection, TextBlockTransform(blockReferences, constant));
                                    if (textData != null)
                                    {
                                        result.Add(textData);
                                    }
                                    continue;
                                }
                                if (bounds != null)
                                {
                                    // Same overlap test as the other paths: corners are re-sorted
                                    // after mapping, then checked against the window.
                                    var ext = DwgHelper.GetLocalExtents(bounds.Value, blockReferences, constant);
                                    var minPoint = ext.MinPoint;
                                    var maxPoint = ext.MaxPoint;
                                    var lbPoint = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0.0);
                                    var rtPoint = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0.0);
                                    bool flag = InWindow(new Extents3d(lbPoint, rtPoint), GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop));
                                    if (flag)
                                    {
                                        // For example, bounds 4 wide and 1 high under scale
                                        // factors X = 0.5 and Y = 0.5 give width 2 and height 0.5.
                                        // Both are positive, so the text is added.
                                        double height = Math.Abs(bounds.Value.MaxPoint.Y - bounds.Value.MinPoint.Y) * blockRef.ScaleFactors.Y;
                                        double width = Math.Abs(bounds.Value.MaxPoint.X - bounds.Value.MinPoint.X) * blockRef.ScaleFactors.X;
                                        if (height > 0 && width > 0)
                                        {
                                            TextData textData = new TextData
                                            {
                                                Text = text,
                                                Position = DwgHelper.GetLocalPoint(GeometryConverter.ToYCTPoint(position), blockReferences, constant),
                                                Rotation = DwgHelper.GetLocalRotation(rotation, blockReferences, constant),
                                                Width = width,
                                                Height = height
                                            };
                                            if ((int)textData.Rotation % 2 != (int)DwgHelper.GetLocalRotation(rotation) % 2)
                                            {
                                                textData.Width = height;
                                                textData.Height = width;
                                            }
                                            result.Add(textData);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without bounds, the text is kept if its mapped insertion
                                    // point lies within the window. Only Text and Position are
                                    // filled.
                                    var point = GeometryConverter.ToACPoint(DwgHelper.GetLocalPoint(GeometryConverter.ToYCTPoint(position), blockReferences, constant));
                                    bool inRange = this.InWindow(point, GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop));
                                    if (inRange)
                                    {
                                        TextData textData = new TextData
                                        {
                                            Text = text,
                                            Position = GeometryConverter.ToYCTPoint(point),
                                        };
                                        result.Add(textData);
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // The error is logged under this method's name and reported, and the
                            // loop moves on to the next entity.
                            Logger.Default.Error("SelectTextsUseLayer", ex);
                            new ExceptionAnalyticsItem(ex).UploadAsync();
                            continue;
                        }
                        finally
                        {
                            // Same pumping cadence as in the attribute search: every tenth entity
                            // visited, whatever the outcome.
                            if (cnt % 10 == 0) Application.DoEvents();
                        }
                    }
                }
                finally
                {
                    // Keeps the shared chain balanced for the caller, including after recursive
                    // calls.
                    blockReferences.Remove(blockRef);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when Bounds is null, without reading GeometricExtents. It also returns null
        /// if either property throws, so callers only ever need a null check.
        /// </summary>
        public static Extents3d? TryGetExtent(Entity entity)
        {
            Extents3d? bounds;
            try
            {
                bounds = entity.Bounds;
                bounds = bounds != null ? entity.GeometricExtents : default(Extents3d?);
            }
            catch
            {
                bounds = default(Extents3d?);
            }
            return bounds;
        }
        /// <summary>
        /// Tests whether two boxes overlap: the only rejections are boxes entirely to the right of,
        /// left of, above or below the window, and touching edges count as inside. For example,
        /// extents X 0..10 against window X 10..20 pass the X tests.
        /// </summary>
        public static bool InWindow(Extents3d extents, Point3d leftBottom, Point3d rightTop, double tolerance = 1.0)
        {
            if (extents.MinPoint.X > rightTop.X)
            {
                return false;
            }
            if (extents.MaxPoint.X < leftBottom.X)
            {
                return false;
            }
            if (extents.MinPoint.Y > rightTop.Y)
            {
                return false;
            }
            if (extents.MaxPoint.Y < leftBottom.Y)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Tests whether a point lies inside the window, with each of the four comparisons
        /// delegated to UtilityHelper and the tolerance passed on, 1.0 by default.
        /// </summary>
        private bool InWindow(Point3d pos, Point3d leftBottom, Point3d rightTop, double tolerance = 1.0)
        {
            return UtilityHelper.DoubleLargerEqual(pos.X, leftBottom.X, tolerance) &&
                UtilityHelper.DoubleLessEqual(pos.X, rightTop.X, tolerance) &&
                UtilityHelper.DoubleLargerEqual(pos.Y, leftBottom.Y, tolerance) &&
                UtilityHelper.DoubleLessEqual(pos.Y, rightTop.Y, tolerance);
        }
        private sealed partial class FrameTextSelection
        {
            /// <summary>
            /// The matrix that callers combine with chain transforms. It starts as identity and is
            /// composed when a selection is re-based onto another space.
            /// </summary>
            internal readonly Matrix3d WorldToLocal;
            /// <summary>
            /// Min and Max are the window corners converted once to the CAD point type.
            /// </summary>
            internal readonly Point3d Min;
            internal readonly Point3d Max;
            /// <summary>
            /// The window as given, carried unchanged into every derived selection.
            /// </summary>
            internal readonly Rectangle WorldBounds;
            /// <summary>
            /// Builds the root selection: no transform yet, and the window corners taken directly
            /// from the rectangle.
            /// </summary>
            internal FrameTextSelection(Rectangle worldBounds)
            {
                this.WorldToLocal = Matrix3d.Identity;
                this.Min = GeometryConverter.ToACPoint(worldBounds.LeftBottom);
                this.Max = GeometryConverter.ToACPoint(worldBounds.RightTop);
                this.WorldBounds = worldBounds;
            }

            /// <summary>
            /// Derives a selection that shares the window of paper and whose matrix is paper's
            /// matrix multiplied by modelToPaper. The window itself is never transformed.
            /// </summary>
            internal FrameTextSelection(FrameTextSelection paper, Matrix3d modelToPaper)
            {
                this.WorldToLocal = paper.WorldToLocal * modelToPaper;
                this.Min = paper.Min;
                this.Max = paper.Max;
                this.WorldBounds = paper.WorldBounds;
            }
        }
    }
}

/*
 * Searches a block reference for text inside a rectangular window. It works in two ways: by
 * attribute tag, returning the first hit, or by layer, collecting every hit. Each search walks the
 * block's attribute references or its definition's entities and recurses into nested block
 * references. The blockReferences list acts as a stack: every level pushes its block on entry and
 * removes it in a finally clause, so the helpers GetLocalPoint, GetLocalExtents, GetLocalRotation
 * and TextBlockTransform always see the chain from the outermost block down to the current one.
 * When a FrameTextSelection is passed, the hit test is handed to ReadFrameText together with the
 * chain transform. Otherwise each candidate's world extents are brought into the chain's local
 * frame, tested against the window with InWindow, and turned into a TextData with position,
 * rotation and size. Errors on single entities are logged and uploaded without stopping the scan,
 * and the Windows message queue is pumped every tenth entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.DotNetPart;

namespace Welnolia.Tormetro.Operation
{
    partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Returns the first visible attribute reference whose tag matches attName and that hits
        /// the window, or null if there is none. The block is pushed onto blockReferences while its
        /// attributes are scanned, so the local-frame helpers treat it as the innermost block. The
        /// finally clause pops it on every exit path, including exceptions, so the caller's list
        /// comes back unchanged.
        /// </summary>
        private TextData SelectTextsUseAttInAttributeCollection(Point3D leftBottom, Point3D rightTop, BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, string attName, FrameTextSelection selection = null)
        {
            // Returning before the push leaves blockReferences untouched for blocks without
            // attributes; SelectTextsUseAtt then falls back to scanning the block definition.
            if (blockRef.AttributeCollection == null || blockRef.AttributeCollection.Count < 1)
            {
                return null;
            }
            blockReferences.Add(blockRef);
            try
            {
                foreach (ObjectId oid in blockRef.AttributeCollection)
                {
                    // Both trailing true arguments also open erased objects and objects on locked
                    // layers; the as-cast yields null for any other type, and the next test skips
                    // it.
                    using (AttributeReference attRef = trans.GetObject(oid, OpenMode.ForRead, true, true) as AttributeReference)
                    {
                        if (attRef != null && attRef.Visible && attName.EqualsAttName(attRef.Tag))
                        {
                            string str = attRef.TextString;
                            double rotation = attRef.Rotation;
                            Extents3d? extents3D = attRef.TryGetExtent(trans);
                            Point3d position = attRef.Position;
                            // In selection mode the hit test belongs to ReadFrameText, which gets
                            // the transform for the current chain with true, the same value
                            // SelectTextsUseAtt derives for non-constant definitions. A null
                            // result moves on to the next matching attribute instead of ending the
                            // search.
                            if (selection != null)
                            {
                                TextData textData = ReadFrameText(attRef, str, position, selection, TextBlockTransform(blockReferences, true));
                                if (textData != null)
                                {
                                    return textData;
                                }
                                continue;
                            }
                            // Without extents there is nothing to test against the window here, so
                            // the attribute is skipped.
                            if (extents3D == null)
                            {
                                continue;
                            }
                            if (extents3D != null)
                            {
                                Extents3d extents3D2 = extents3D.Value;
                                // The world extents are brought into the chain's local frame. A
                                // rotation or mirror in the chain can swap which corner is
                                // smaller, so the next two lines rebuild min and max per axis and
                                // flatten Z to 0. Example: transformed corners (10, 8) and (4, 2)
                                // give leftBottom2 (4, 2) and rightTop2 (10, 8).
                                Extents3d value = DwgHelper.GetLocalExtents(extents3D2, blockReferences, true);
                                Point3d minPoint = value.MinPoint;
                                Point3d maxPoint = value.MaxPoint;
                                Point3d leftBottom2 = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0.0);
                                Point3d rightTop2 = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0.0);
                                // This is an overlap test, not containment, so a text lying partly
                                // inside the window is accepted.
                                if (InWindow(new Extents3d(leftBottom2, rightTop2), leftBottom.ToACPoint(), rightTop.ToACPoint()))
                                {
                                    Point3d point3d = extents3D2.MaxPoint;
                                    double y = point3d.Y;
                                    extents3D2 = extents3D.Value;
                                    point3d = extents3D2.MinPoint;
                                    // Height comes from the extents' Y span and is scaled by the Y
                                    // scale factor, width from the X span scaled by the X factor;
                                    // the extents are in world space, so this multiplies by the
                                    // outer block's scale on top of what the extents already
                                    // carry.
                                    double height = Math.Abs(y - point3d.Y) * blockRef.ScaleFactors.Y;
                                    Point3d point3d2 = extents3D2.MaxPoint;
                                    double x = point3d2.X;
                                    extents3D2 = extents3D.Value;
                                    point3d2 = extents3D2.MinPoint;
                                    double width = Math.Abs(x - point3d2.X) * blockRef.ScaleFactors.X;
                                    TextData textData2 = new TextData
                                    {
                                        Text = str,
                                        Position = position.ToYCTPoint().GetLocalPoint(blockReferences, true),
                                        Rotation = rotation.GetLocalRotation(blockReferences, true),
                                        Width = width,
                                        Height = height
                                    };
                                    // Both rotations are cast to int, which truncates the radians,
                                    // and their parities are compared: the chain-local rotation
                                    // against GetLocalRotation() without a chain. When the
                                    // parities differ, width and height trade places. Example:
                                    // values 1.6 and 0.2 truncate to 1 and 0, so a 30 by 5 box is
                                    // stored as width 5, height 30.
                                    if ((((int)textData2.Rotation) % 2) != ((((int)rotation.GetLocalRotation()) % 2)))
                                    {
                                        textData2.Width = height;
                                        textData2.Height = width;
                                    }
                                    // The first matching attribute inside the window wins; any
                                    // remaining attributes are not visited.
                                    return textData2;
                                }
                                continue;
                            }
                            Point3d pos = position.ToYCTPoint().GetLocalPoint(blockReferences, true).ToACPoint();
                            if (InWindow(pos, leftBottom.ToACPoint(), rightTop.ToACPoint()))
                            {
                                return new TextData
                                {
                                    Text = str,
                                    Position = pos.ToYCTPoint()
                                };
                            }
                        }
                    }
                }
            }
            finally
            {
                // Pops the block pushed above, so the caller's chain is restored whether the
                // method returns or throws.
                blockReferences.Remove(blockRef);
            }
            return null;
        }

        /// <summary>
        /// Finds the first text for tag attName in blockRef. It tries the instance's attribute
        /// references first, then scans the block definition. There, matching attribute definitions
        /// are resolved through FindAttributeText, and nested block references are searched
        /// recursively, depth-first and in definition order, subject to
        /// YCTSettings.Instance.TextType. Returns null when nothing matches.
        /// </summary>
        private TextData SelectTextsUseAtt(Point3D leftBottom, Point3D rightTop, BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, string attName, FrameTextSelection selection = null)
        {
            // A hit among the instance's own attribute references takes precedence over anything
            // found in the definition.
            TextData textData = SelectTextsUseAttInAttributeCollection(leftBottom, rightTop, blockRef, blockReferences, trans, attName, selection);
            if (textData != null)
            {
                return textData;
            }
            // The attribute-collection attempt has already pushed and popped blockRef, so it is
            // pushed again here for the definition scan.
            using (BlockTableRecord blockTableRecord = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                if (blockTableRecord != null)
                {
                    blockReferences.Add(blockRef);
                    try
                    {
                        // count grows before the try, so every entity counts toward the DoEvents
                        // cadence, skipped ones included; continue statements still run the
                        // finally clause. Example: 25 entities pump messages after the 10th and
                        // the 20th.
                        int count = 0;
                        foreach (ObjectId objectId in blockTableRecord)
                        {
                            count++;
                            try
                            {
                                using (DBObject dbobject = trans.GetObject(objectId, OpenMode.ForRead, true, true))
                                {
                                    // Only visible entities are candidates; other database objects
                                    // in the record are ignored.
                                    if (dbobject is Entity && (dbobject as Entity).Visible)
                                    {
                                        Extents3d? extents3D = default(Extents3d?);
                                        string text = null;
                                        Point3d position = default(Point3d);
                                        double rotation = 0.0;
                                        Entity entity = dbobject as Entity;
                                        // flag is later passed to the local-transform helpers; it
                                        // starts false and only attribute definitions change it.
                                        bool flag = false;
                                        AttributeDefinition attributeDefinition = null;
                                        if (dbobject is AttributeDefinition)
                                        {
                                            attributeDefinition = (dbobject as AttributeDefinition);
                                            try
                                            {
                                                // If reading Height throws, the exception is
                                                // swallowed and the definition is still processed;
                                                // only a readable non-positive height skips it.
                                                if (attributeDefinition.Height <= 0.0)
                                                {
                                                    continue;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            position = attributeDefinition.Position;
                                            rotation = attributeDefinition.Rotation;
                                            // The tag test runs first, so FindAttributeText is
                                            // only called for matching tags. It must supply the
                                            // text, its extents and the attribute reference id,
                                            // and it may adjust rotation. If either test fails,
                                            // the definition is skipped.
                                            if (!attName.EqualsAttName(attributeDefinition.Tag) || !FindAttributeText(attributeDefinition, blockRef.AttributeCollection, trans, out string attText, out extents3D, out ObjectId attId, ref rotation))
                                            {
                                                continue;
                                            }
                                            text = attText;
                                            // Constant definitions get false and non-constant ones
                                            // get true, the same value used for attribute
                                            // references in
                                            // SelectTextsUseAttInAttributeCollection.
                                            flag = !attributeDefinition.Constant;
                                            if (selection != null)
                                            {
                                                // In selection mode ReadFrameText reads the
                                                // attribute reference found by FindAttributeText
                                                // instead of the definition.
                                                entity = (trans.GetObject(attId, OpenMode.ForRead, true, true) as Entity);
                                            }
                                        }
                                        else if (dbobject is BlockReference)
                                        {
                                            // With OnlyAtt, nested blocks are never searched.
                                            if (YCTSettings.Instance.TextType == FrameType.OnlyAtt)
                                            {
                                                continue;
                                            }
                                            // blockReferences already holds blockRef here, so a
                                            // count above 1 means blockRef is itself nested. With
                                            // AttInSameBlock, nested blocks are therefore searched
                                            // only one level below the outermost block.
                                            if (YCTSettings.Instance.TextType == FrameType.AttInSameBlock && blockReferences.Count > 1)
                                            {
                                                continue;
                                            }
                                            BlockReference blockRef2 = dbobject as BlockReference;
                                            if (selection != null)
                                            {
                                                // With a selection, every nested block is entered
                                                // with no extents pre-check and the selection is
                                                // passed on. A null result continues with the next
                                                // entity.
                                                TextData textData2 = SelectTextsUseAtt(leftBottom, rightTop, blockRef2, blockReferences, trans, attName, selection);
                                                if (textData2 != null)
                                                {
                                                    return textData2;
                                                }
                                                continue;
                                            }
                                            else
                                            {
                                                // Without a selection, a nested block is entered
                                                // only when its extents, brought into the chain's
                                                // frame with false, overlap the window. A block
                                                // without extents is skipped.
                                                extents3D = blockRef2.TryGetExtent(trans);
                                                if (extents3D != null)
                                                {
                                                    Extents3d value = extents3D.Value;
                                                    Extents3d value2 = DwgHelper.GetLocalExtents(value, blockReferences, false);
                                                    Point3d minPoint = value2.MinPoint;
                                                    Point3d maxPoint = value2.MaxPoint;
                                                    Point3d leftBottom2 = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0.0);
                                                    Point3d rightTop2 = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0.0);
                                                    if (InWindow(new Extents3d(leftBottom2, rightTop2), leftBottom.ToACPoint(), rightTop.ToACPoint()))
                                                    {
                                                        TextData textData3 = SelectTextsUseAtt(leftBottom, rightTop, blockRef2, blockReferences, trans, attName);
                                                        if (textData3 != null)
                                                        {
                                                            return textData3;
                                                        }
                                                    }
                                                }
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // In tag mode, any other entity type is not a
                                            // candidate.
                                            continue;
                                        }
                                        // Only attribute definitions that passed the tag and
                                        // lookup tests reach this point.
                                        if (selection != null)
                                        {
                                            TextData textData4 = ReadFrameText(entity, text, position, selection, TextBlockTransform(blockReferences, flag));
                                            if (textData4 != null)
                                            {
                                                return textData4;
                                            }
                                        }
                                        else if (extents3D != null)
                                        {
                                            Extents3d value = extents3D.Value;
                                            // flag chooses how the extents are mapped, so constant
                                            // and non-constant attributes are placed differently
                                            // in the local frame.
                                            Extents3d value3 = DwgHelper.GetLocalExtents(value, blockReferences, flag);
                                            Point3d minPoint = value3.MinPoint;
                                            Point3d maxPoint = value3.MaxPoint;
                                            Point3d leftBottom2 = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0.0);
                                            Point3d rightTop2 = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0.0);
                                            if (InWindow(new Extents3d(leftBottom2, rightTop2), leftBottom.ToACPoint(), rightTop.ToACPoint()))
                                            {
                                                Point3d point3d = extents3D.Value.MaxPoint;
                                                double y = point3d.Y;
                                                Extents3d value4 = extents3D.Value;
                                                point3d = value4.MinPoint;
                                                // Unlike the attribute-collection path, a box with
                                                // zero height or width is rejected here, and the
                                                // scan continues with the next entity.
                                                double height = Math.Abs(y - point3d.Y) * blockRef.ScaleFactors.Y;
                                                Point3d point3d2 = extents3D.Value.MaxPoint;
                                                double x = point3d2.X;
                                                value4 = extents3D.Value;
                                                point3d2 = value4.MinPoint;
                                                double width = Math.Abs(x - point3d2.X) * blockRef.ScaleFactors.X;
                                                if (height > 0.0 && width > 0.0)
                                                {
                                                    TextData textData5 = new TextData
                                                    {
                                                        Text = text,
                                                        Position = position.ToYCTPoint().GetLocalPoint(blockReferences, flag),
                                                        Rotation = rotation.GetLocalRotation(blockReferences, flag),
                                                        Width = width,
                                                        Height = height
                                                    };
                                                    // Same parity comparison of truncated rotations as
                                                    // in SelectTextsUseAttInAttributeCollection: width
                                                    // and height swap when the parities differ.
                                                    if ((((int)textData5.Rotation) % 2) != ((((int)rotation.GetLocalRotation()) % 2)))
                                                    {
                                                        textData5.Width = height;
                                                        textData5.Height = width;
                                                    }
                                                    return textData5;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When FindAttributeText gives no extents, only the
                                            // insertion point in the chain's frame is tested,
                                            // using the tolerant point overload of InWindow. The
                                            // result carries just Text and Position; Rotation,
                                            // Width and Height keep their defaults.
                                            Point3d pos = position.ToYCTPoint().GetLocalPoint(blockReferences, flag).ToACPoint();
                                            if (InWindow(pos, leftBottom.ToACPoint(), rightTop.ToACPoint()))
                                            {
                                                return new TextData
                                                {
                                                    Text = text,
                                                    Position = pos.ToYCTPoint()
                                                };
                                            }
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // A failure on one entity is logged and reported through
                                // analytics, and the loop moves on to the next entity.
                                Logger.Default.Error("SelectTextsUseAtt", ex);
                                new ExceptionAnalyticsItem(ex, "").UploadAsync();
                            }
                            finally
                            {
                                if (count % 10 == 0)
                                {
                                    // Application.DoEvents processes queued window messages every
                                    // tenth entity during long scans.
                                    Application.DoEvents();
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Pops blockRef so the caller's chain is unchanged on return, and so a
                        // recursive caller continues with its own chain.
                        blockReferences.Remove(blockRef);
                    }
                }
            }
            // Reached when neither the attributes nor the definition yielded a text inside the
            // window.
            return null;
        }

        /// <summary>
        /// Collects every visible text on layerName, compared case-insensitively, from blockRef's
        /// definition. Candidates are attribute definitions resolved to their references, DBText,
        /// MText, entities of runtime type ImpEntity read through TCHHelper, and, under
        /// BlockWithLayer, the contents of nested blocks. Unlike SelectTextsUseAtt it does not stop
        /// at the first hit. It returns an empty list, never null, when nothing matches or the
        /// definition cannot be opened.
        /// </summary>
        private IEnumerable<TextData> SelectTextsUseLayer(Point3D leftBottom, Point3D rightTop, BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, string layerName, FrameTextSelection selection = null)
        {
            List<TextData> textDatas = new List<TextData>();

            using (BlockTableRecord blockTableRecord = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                if (blockTableRecord != null)
                {
                    blockReferences.Add(blockRef);
                    try
                    {
                        int count = 0;
                        // has_layer_text is written by the last out argument of
                        // TCHHelper.TryGetText. Once it is true, later ImpEntity objects in this
                        // definition are skipped, while DBText, MText and attribute definitions
                        // are still examined.
                        bool has_layer_text = false;
                        foreach (ObjectId objectId in blockTableRecord)
                        {
                            count++;
                            try
                            {
                                using (DBObject dbobject = trans.GetObject(objectId, OpenMode.ForRead, true, true))
                                {
                                    if (dbobject is Entity && (dbobject as Entity).Visible)
                                    {
                                        Extents3d? extents3D = null;
                                        string text = null;
                                        Point3d position = default(Point3d);
                                        double rotation = 0.0;
                                        Entity entity = dbobject as Entity;
                                        bool frame_dynamic = false;
                                        if (dbobject is AttributeDefinition)
                                        {
                                            AttributeDefinition attributeDefinition = dbobject as AttributeDefinition;
                                            // The layer compared is the attribute definition's,
                                            // not that of the attribute reference on the instance.
                                            if (!attributeDefinition.Visible || !layerName.Equals(attributeDefinition.Layer, StringComparison.OrdinalIgnoreCase))
                                            {
                                                continue;
                                            }
                                            try
                                            {
                                                if (attributeDefinition.Height <= 0.0)
                                                {
                                                    continue;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            position = attributeDefinition.Position;
                                            rotation = attributeDefinition.Rotation;
                                            // Unlike tag mode, FindAttributeText is called for
                                            // every definition on the layer, whatever its tag.
                                            if (!FindAttributeText(attributeDefinition, blockRef.AttributeCollection, trans, out string attText, out extents3D, out ObjectId attId, ref rotation))
                                            {
                                                continue;
                                            }
                                            text = attText;
                                            frame_dynamic = !attributeDefinition.Constant;
                                            // Here the entity is replaced by the attribute
                                            // reference in both modes, and an invisible reference
                                            // is skipped even though its definition is visible.
                                            entity = (trans.GetObject(attId, OpenMode.ForRead, true, true) as Entity);
                                            if (entity is AttributeReference && ((AttributeReference)entity).Invisible)
                                            {
                                                continue;
                                            }
                                        }
                                        else if (dbobject is DBText)
                                        {
                                            DBText dBText = dbobject as DBText;
                                            if (!dBText.Visible || !layerName.Equals(dBText.Layer, StringComparison.OrdinalIgnoreCase))
                                            {
                                                continue;
                                            }
                                            try
                                            {
                                                if (dBText.Height <= 0.0)
                                                {
                                                    continue;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            text = dBText.TextString;
                                            // Uses the static TryGetExtent below, which returns
                                            // null instead of throwing when extents cannot be
                                            // computed.
                                            extents3D = TryGetExtent(dBText);
                                            position = dBText.Position;
                                            rotation = dBText.Rotation;
                                        }
                                        else if (dbobject is MText)
                                        {
                                            MText mText = dbobject as MText;
                                            if (!mText.Visible || !layerName.Equals(mText.Layer, StringComparison.OrdinalIgnoreCase))
                                            {
                                                continue;
                                            }
                                            try
                                            {
                                                // MText needs a positive actual height and width; if
                                                // reading them throws, the exception is ignored and
                                                // the MText is kept.
                                                if (mText.ActualHeight <= 0.0 || mText.ActualWidth <= 0.0)
                                                {
                                                    continue;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            text = mText.GetText();
                                            extents3D = TryGetExtent(mText);
                                            position = mText.Location;
                                            rotation = mText.Rotation;
                                        }
                                        else if (dbobject is BlockReference)
                                        {
                                            // Nested blocks are searched only under the
                                            // BlockWithLayer setting; otherwise they are ignored.
                                            if (YCTSettings.Instance.TextType != FrameType.BlockWithLayer)
                                            {
                                                continue;
                                            }
                                            BlockReference blockRef2 = dbobject as BlockReference;
                                            if (selection != null)
                                            {
                                                // With a selection, all results from a nested block
                                                // are appended with no window pre-check. Without
                                                // one, only blocks whose local extents overlap the
                                                // window are entered. Both recursions share
                                                // blockReferences, which is restored when they
                                                // return.
                                                textDatas.AddRange(SelectTextsUseLayer(leftBottom, rightTop, blockRef2, blockReferences, trans, layerName, selection));
                                                continue;
                                            }
                                            extents3D = blockRef2.TryGetExtent(trans);
                                            if (extents3D != null)
                                            {
                                                Extents3d value = extents3D.Value;
                                                Extents3d value2 = DwgHelper.GetLocalExtents(value, blockReferences, false);
                                                Point3d minPoint = value2.MinPoint;
                                                Point3d maxPoint = value2.MaxPoint;
                                                Point3d leftBottom2 = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0.0);
                                                Point3d rightTop2 = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0.0);
                                                if (InWindow(new Extents3d(leftBottom2, rightTop2), leftBottom.ToACPoint(), rightTop.ToACPoint()))
                                                {
                                                    textDatas.AddRange(SelectTextsUseLayer(leftBottom, rightTop, blockRef2, blockReferences, trans, layerName));
                                                }
                                            }
                                            continue;
                                        }
                                        else if (!has_layer_text && dbobject.GetType().FullName.Equals("Autodesk.AutoCAD.DatabaseServices.ImpEntity"))
                                        {
                                            Entity entity2 = dbobject as Entity;
                                            if (!entity2.Visible || !layerName.Equals(entity2.Layer, StringComparison.OrdinalIgnoreCase))
                                            {
                                                continue;
                                            }
                                            if (TCHHelper.TryGetText(dbobject, out string s, out Point3d point3d, out Point3d point3d2, out has_layer_text))
                                            {
                                                extents3D = entity2.TryGetExtent(trans);
                                                position = point3d;
                                                text = s;
                                            }
                                        }
                                        // Candidates with null or empty text are dropped in both
                                        // modes.
                                        if (!string.IsNullOrEmpty(text))
                                        {
                                            if (selection != null)
                                            {
                                                // Every non-null ReadFrameText result is kept, so
                                                // one definition can add several entries.
                                                TextData textData = ReadFrameText(entity, text, position, selection, TextBlockTransform(blockReferences, frame_dynamic));
                                                if (textData != null)
                                                {
                                                    textDatas.Add(textData);
                                                }
                                            }
                                            else if (extents3D != null)
                                            {
                                                Extents3d value = extents3D.Value;
                                                // frame_dynamic plays the role flag plays in tag
                                                // mode: true only for non-constant attribute
                                                // definitions, false for DBText, MText and
                                                // ImpEntity.
                                                Extents3d value3 = DwgHelper.GetLocalExtents(value, blockReferences, frame_dynamic);
                                                Point3d minPoint = value3.MinPoint;
                                                Point3d maxPoint = value3.MaxPoint;
                                                Point3d leftBottom2 = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0.0);
                                                Point3d rightTop2 = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0.0);
                                                if (InWindow(new Extents3d(leftBottom2, rightTop2), leftBottom.ToACPoint(), rightTop.ToACPoint()))
                                                {
                                                    // Same sizing as tag mode: the world-extent spans
                                                    // are scaled by blockRef's factors, zero-size boxes
                                                    // are rejected, and width and height swap when the
                                                    // truncated rotation parities differ.
                                                    double height = Math.Abs(extents3D.Value.MaxPoint.Y - extents3D.Value.MinPoint.Y) * blockRef.ScaleFactors.Y;
                                                    double width = Math.Abs(extents3D.Value.MaxPoint.X - extents3D.Value.MinPoint.X) * blockRef.ScaleFactors.X;
                                                    if (height > 0.0 && width > 0.0)
                                                    {
                                                        TextData textData = new TextData
                                                        {
                                                            Text = text,
                                                            Position = position.ToYCTPoint().GetLocalPoint(blockReferences, frame_dynamic),
                                                            Rotation = rotation.GetLocalRotation(blockReferences, frame_dynamic),
                                                            Width = width,
                                                            Height = height
                                                        };
                                                        if ((((int)textData.Rotation) % 2) != ((((int)rotation.GetLocalRotation()) % 2)))
                                                        {
                                                            textData.Width = height;
                                                            textData.Height = width;
                                                        }
                                                        textDatas.Add(textData);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Fallback for candidates without extents, such as
                                                // an ImpEntity whose TryGetExtent gives null: the
                                                // local insertion point is tested with the tolerant
                                                // point overload of InWindow.
                                                Point3d pos = position.ToYCTPoint().GetLocalPoint(blockReferences, frame_dynamic).ToACPoint();
                                                if (InWindow(pos, leftBottom.ToACPoint(), rightTop.ToACPoint()))
                                                {
                                                    textDatas.Add(new TextData
                                                    {
                                                        Text = text,
                                                        Position = pos.ToYCTPoint()
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                Logger.Default.Error("SelectTextsUseLayer", ex);
                                new ExceptionAnalyticsItem(ex, "").UploadAsync();
                            }
                            finally
                            {
                                if (count % 10 == 0)
                                {
                                    Application.DoEvents();
                                }
                            }
                        }
                    }
                    finally
                    {
                        blockReferences.Remove(blockRef);
                    }
                }
            }
            // Entries follow the definition's entity order, with results from a nested block
            // inserted where its block reference appears.
            return textDatas;
        }
        /// <summary>
        /// Returns GeometricExtents only when Bounds has a value. It returns null when Bounds is
        /// null or when reading either property throws, so callers can treat null as "no extents"
        /// without their own try block.
        /// </summary>
        public static Extents3d? TryGetExtent(Entity entity)
        {
            Extents3d? result;
            try
            {
                Extents3d? bounds = entity.Bounds;
                if (bounds != null)
                {
                    result = new Extents3d?(entity.GeometricExtents);
                }
                else
                {
                    Extents3d? extents3d = null;
                    result = extents3d;
                }
            }
            catch
            {
                Extents3d? extents3d2 = null;
                result = extents3d2;
            }
            return result;
        }
        /// <summary>
        /// Tests whether two axis-aligned boxes overlap in X and Y; Z is ignored. The comparisons
        /// are strict, so boxes that only touch still count as overlapping. Example: extents X
        /// 5..15, Y 0..4 against a window from (10, 2) to (20, 8) returns true, while extents
        /// starting at X 21 lie past rightTop.X 20 and return false. The window corners are used as
        /// given, so leftBottom must be the smaller corner.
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
        /// Tests whether a point lies inside the window, with tolerance passed on to
        /// UtilityHelper's comparisons. The four results are combined with the non-short-circuit
        /// &amp;, so all four comparisons always run.
        /// </summary>
        private bool InWindow(Point3d pos, Point3d leftBottom, Point3d rightTop, double tolerance = 1.0)
        {
            return UtilityHelper.DoubleLargerEqual(pos.X, leftBottom.X, tolerance) & UtilityHelper.DoubleLessEqual(pos.X, rightTop.X, tolerance) & UtilityHelper.DoubleLargerEqual(pos.Y, leftBottom.Y, tolerance) & UtilityHelper.DoubleLessEqual(pos.Y, rightTop.Y, tolerance);
        }

        private sealed partial class FrameTextSelection
        {
            /// <summary>
            /// Transform tied to the selection: identity for a selection built straight from world
            /// bounds, and composed for a derived one.
            /// </summary>
            internal readonly Matrix3d WorldToLocal;
            /// <summary>
            /// Min and Max are the window corners as AutoCAD points; derived selections copy them
            /// unchanged.
            /// </summary>
            internal readonly Point3d Min;
            internal readonly Point3d Max;
            internal readonly Rectangle WorldBounds;

            /// <summary>
            /// Builds a selection directly in world coordinates: the transform is identity and the
            /// corners come from the rectangle.
            /// </summary>
            internal FrameTextSelection(Rectangle worldBounds)
            {
                WorldToLocal = Matrix3d.Identity;
                Min = worldBounds.LeftBottom.ToACPoint();
                Max = worldBounds.RightTop.ToACPoint();
                WorldBounds = worldBounds;
            }

            /// <summary>
            /// Derives a selection for content mapped through modelToPaper. The window and bounds
            /// are copied from paper, and only the transform changes. Matrix3d products apply the
            /// right operand first, so modelToPaper is applied before paper.WorldToLocal; repeated
            /// derivation stacks further transforms on the right.
            /// </summary>
            internal FrameTextSelection(FrameTextSelection paper, Matrix3d modelToPaper)
            {
                WorldToLocal = paper.WorldToLocal * modelToPaper;
                Min = paper.Min;
                Max = paper.Max;
                WorldBounds = paper.WorldBounds;
            }
        }
    }
}

/*
 * Finds text in the active AutoCAD drawing that lies inside a rectangle given in world
 * coordinates, and turns each hit into a TextData holding its string and position, plus rotation,
 * height and width when extents can be read. SelectTextsInView chooses a strategy from
 * YCTSettings: by attribute tag, by layer, by a separate text rectangle, or all three in that
 * order until one yields text. If that finds nothing and a frame is given, it falls back to a
 * search through viewports. The attribute and text-rectangle searches lock the document, build a
 * DXF selection filter, select with the crossing polygon from SelectCrossingPolygonByWcsBounds,
 * and read the hits in one transaction; block references go to SelectTexts or SelectTextsUseAtt
 * with the same corners and transaction.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using System;
using System.Collections.Generic;
using System.Linq;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Platform;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Point = System.Drawing.Point;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Each call builds a new PrintOrderDisplay bound to whichever document is active at that
        /// moment, so switching drawings later does not retarget an earlier display.
        /// </summary>
        public IPrintOrderDisplay CreatePrintOrderDisplay()
        {
            // MdiActiveDocument is read at call time rather than cached in a field, because the
            // active drawing can change between calls.
            return new PrintOrderDisplay(Application.DocumentManager.MdiActiveDocument);
        }

        /// <summary>
        /// Starts as true for the parameterless constructor; the dictionary constructor sets it to
        /// false.
        /// </summary>
        private bool _analyzerAll = true;
        /// <summary>
        /// Stays null unless the dictionary constructor is used, so any reader must allow for null
        /// when _analyzerAll is true.
        /// </summary>
        private Dictionary<string, ObjectId[]> _analyzerObjectIds;
        /// <summary>
        /// Static, so one list is shared by every DwgDatabase instance rather than held per object.
        /// </summary>
        private static List<string> _availableDevices;

        /// <summary>
        /// Leaves _analyzerAll true and _analyzerObjectIds null.
        /// </summary>
        public DwgDatabase()
        {
        }

        /// <summary>
        /// Records the given object id groups and clears _analyzerAll; the dictionary is stored as
        /// passed, so later changes the caller makes to it are visible here.
        /// </summary>
        public DwgDatabase(Dictionary<string, ObjectId[]> objectIds)
        {
            _analyzerAll = false;
            _analyzerObjectIds = objectIds;
        }

        /// <summary>
        /// 获取比例值
        /// </summary>
        public string ScaleText => Extension.GetCannoscaleText(Application.DocumentManager.MdiActiveDocument.Database);

        /// <summary>
        /// Returns a fresh Jigger on every call; no state is shared between the jiggers handed out.
        /// </summary>
        public IJigger GetJigger()
        {
            return new Jigger();
        }

        /// <summary>
        /// 屏幕坐标转CAD世界坐标
        /// </summary>
        public Point3D ScreenToWCS(Point pt)
        {
            // Editor.PointToWorld maps a screen pixel position, given as a System.Drawing.Point
            // through the alias above, onto a world-coordinate point in the active view.
            var wcsPt = Application.DocumentManager.MdiActiveDocument.Editor.PointToWorld(pt);
            // Copies the AutoCAD point into the add-in's own Point3D so callers need no AutoCAD
            // geometry types.
            return new Point3D(wcsPt.X, wcsPt.Y, wcsPt.Z);
        }

        /// <summary>
        /// Shared by the text-rectangle and attribute searches. The corners come in world
        /// coordinates, but the editor's selection methods take points in the current UCS, so each
        /// corner is mapped through the inverse of the UCS matrix first. Without this step, the
        /// selection would miss or shift whenever the user's UCS is not the world system.
        /// </summary>
        internal static PromptSelectionResult SelectCrossingPolygonByWcsBounds(Editor ed, Point3D leftBottom, Point3D rightTop, SelectionFilter selectionFilter)
        {
            var fromUcs = ed.CurrentUserCoordinateSystem.Inverse();
            var pts = new Point3dCollection();
            // Corners go in order: left-bottom, right-bottom, right-top, left-top. This gives a
            // non-self-crossing quadrilateral; the two lower corners take leftBottom.Z and the two
            // upper ones take rightTop.Z.
            pts.Add(new Autodesk.AutoCAD.Geometry.Point3d(leftBottom.X, leftBottom.Y, leftBottom.Z).TransformBy(fromUcs));
            pts.Add(new Autodesk.AutoCAD.Geometry.Point3d(rightTop.X, leftBottom.Y, leftBottom.Z).TransformBy(fromUcs));
            pts.Add(new Autodesk.AutoCAD.Geometry.Point3d(rightTop.X, rightTop.Y, rightTop.Z).TransformBy(fromUcs));
            pts.Add(new Autodesk.AutoCAD.Geometry.Point3d(leftBottom.X, rightTop.Y, rightTop.Z).TransformBy(fromUcs));

            // A crossing selection also returns objects that only touch the polygon edge. The
            // callers therefore test extents or position again with InWindow before accepting a
            // hit.
            return ed.SelectCrossingPolygon(pts, selectionFilter);
        }

        /// <summary>
        /// The three strategies in the explicit branches run once each. The final else chains them,
        /// and each later search runs only while the list is still empty. For example, if the tag
        /// search returns nothing and the layer search returns two texts, the text-rectangle search
        /// is skipped and two items come back.
        /// </summary>
        public IEnumerable<TextData> SelectTextsInView(Rectangle frameBound, string attName, string layerName, Rectangle textBound)
        {
            var texts = new List<TextData>();


            if (YCTSettings.Instance.WenziShibieFangshi == WenziShibieFangshi.ByAttName)
            {
                texts.AddRange(SelectTextsInViewByAttName(frameBound, attName));
            }
            else if (YCTSettings.Instance.WenziShibieFangshi == WenziShibieFangshi.ByLayerName)
            {
                texts.AddRange(SelectTextsInViewByLayerName(frameBound, layerName));
            }
            else if (YCTSettings.Instance.WenziShibieFangshi == WenziShibieFangshi.ByCoordinate)
            {
                texts.AddRange(SelectTextsInViewByTextBound(textBound));
            }
            else
            {
                // Any mode not matched above falls through to this chain, whose first step is the
                // attribute tag search.
                texts.AddRange(SelectTextsInViewByAttName(frameBound, attName));
                if (texts.Count < 1)
                {
                    texts.AddRange(SelectTextsInViewByLayerName(frameBound, layerName));
                }

                if (texts.Count < 1)
                {
                    texts.AddRange(SelectTextsInViewByTextBound(textBound));
                }
            }

            // This second fallback needs frameBound. A null textBound is passed on as a null
            // selection rather than being wrapped. The current mode is handed along so the
            // viewport search can follow the same setting.
            if (texts.Count == 0 && frameBound != null)
            {
                texts.AddRange(SelectTextsThroughViewports(new FrameTextSelection(frameBound), textBound == null ? null : new FrameTextSelection(textBound), attName, layerName, YCTSettings.Instance.WenziShibieFangshi));
            }

            return texts;
        }

        /// <summary>
        /// The public entry runs without a FrameTextSelection. Hits are then judged by InWindow
        /// against textBound instead of by ReadFrameText.
        /// </summary>
        public IEnumerable<TextData> SelectTextsInViewByTextBound(Rectangle textBound)
        {
            return SelectTextsInViewByTextBound(textBound, null);
        }

        /// <summary>
        /// The search returns an empty list for a null rectangle. Otherwise it gathers visible
        /// attribute definitions, single-line text, multiline text, certain custom text objects
        /// and, when enabled, block references. When selection is non-null, each text found goes to
        /// ReadFrameText. When it is null, the text must fall inside the window and is built into a
        /// TextData here.
        /// </summary>
        private IEnumerable<TextData> SelectTextsInViewByTextBound(Rectangle textBound, FrameTextSelection selection)
        {
            if (textBound == null)
            {
                return new List<TextData>();
            }

            // The layer setting is lower-cased and split on '|', with empty pieces dropped. For
            // example, "A|B||c" gives a, b and c. An empty setting gives no layers, and then no
            // layer clause is added to the filter.
            var tumingLayers = string.IsNullOrEmpty(YCTSettings.Instance.SmartTumingtuhaoLayer) ? new string[0] : YCTSettings.Instance.SmartTumingtuhaoLayer.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var leftBottom = textBound.LeftBottom;
            var rightTop = textBound.RightTop;
            var result = new List<TextData>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                List<TypedValue> filterLst = new List<TypedValue>();
                // Top-level filter items are ANDed. This group code 60 item therefore applies to
                // every entity type in the OR block that follows.
                filterLst.Add(new TypedValue(60, 0));
                filterLst.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                // Block references are selected only when TextType is not None. The same setting
                // is checked again when a BlockReference is read, further down.
                if (YCTSettings.Instance.TextType != FrameType.None)
                {
                    filterLst.Add(new TypedValue((int)DxfCode.Start, "INSERT"));
                }

                filterLst.Add(new TypedValue((int)DxfCode.Start, "MTEXT"));
                filterLst.Add(new TypedValue((int)DxfCode.Start, "TEXT"));
                filterLst.Add(new TypedValue((int)DxfCode.Start, "ATTDEF"));
                filterLst.Add(new TypedValue((int)DxfCode.Start, "TCH_MTEXT"));
                filterLst.Add(new TypedValue((int)DxfCode.Start, "TCH_MTEXTNEW"));
                filterLst.Add(new TypedValue((int)DxfCode.Start, "TCH_TEXT"));
                filterLst.Add(new TypedValue((int)DxfCode.Start, "TCH_TEXTNEW"));

                filterLst.Add(new TypedValue((int)DxfCode.Operator, "or>"));

                // The layer names form their own OR block, which is ANDed with the type block. An
                // entity must have one of the listed types and also sit on one of the listed
                // layers.
                if (tumingLayers.Length > 0)
                {
                    filterLst.Add(new TypedValue((int)DxfCode.Operator, "<or"));

                    foreach (var item in tumingLayers)
                    {
                        filterLst.Add(new TypedValue((int)DxfCode.LayerName, item.EscapeLayerName()));
                    }

                    filterLst.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                }


                SelectionFilter selectionFilter = new SelectionFilter(filterLst.ToArray());

                var psr = SelectCrossingPolygonByWcsBounds(ed, leftBottom, rightTop, selectionFilter);

                if (psr.Status == PromptStatus.OK)
                {

                    // One transaction covers every selected object. It is committed in finally
                    // even after an exception, so it is always closed; objects are only opened for
                    // read.
                    using (var trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            int progress = 0;
                            // Stays false until TCHHelper.TryGetText sets it through its out
                            // parameter. After that, later ImpEntity objects fail the branch test
                            // and fall through to the final else, where they are skipped.
                            var hasImpEntity = false;
                            foreach (var selectedObj in psr.Value)
                            {
                                progress++;
                                // The try sits inside the loop. A failure on one object is logged
                                // and the loop goes on with the next one.
                                try
                                {
                                    // The two extra true arguments open the object even if it is
                                    // erased or on a locked layer. Erased objects are then dropped
                                    // by the check below.
                                    using (var dbObject = trans.GetObject(selectedObj.ObjectId, OpenMode.ForRead, true, true))
                                    {
                                        if (dbObject.IsErased)
                                        {
                                            continue;
                                        }
                                        Extents3d? extents = null;
                                        Point3d position = default;
                                        string text = string.Empty;
                                        double rotation = 0;
                                        if (dbObject is AttributeDefinition attDef)
                                        {
                                            if (attDef.Visible)
                                            {
                                                // If reading Height throws, the empty catch lets the
                                                // object through as if its height were valid. Only a
                                                // height that reads as zero or less rejects it.
                                                try
                                                {
                                                    if (attDef.Height <= 0)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                catch
                                                {
                                                }

                                                // Hidden attribute definitions skip this block and
                                                // keep an empty text, so the empty-text check below
                                                // drops them.
                                                extents = attDef.TryGetExtent(trans);
                                                position = attDef.Position;
                                                // An attribute definition contributes its tag, not
                                                // its default value.
                                                text = attDef.Tag;
                                                rotation = attDef.Rotation;
                                            }
                                        }
                                        else if (dbObject is DBText dbText)
                                        {
                                            // Text on the add-in's own "tormetro" layer is ignored
                                            // in any letter case, so labels it placed earlier are
                                            // not read back.
                                            if (dbText.Visible && !"tormetro".Equals(dbText.Layer, StringComparison.OrdinalIgnoreCase))
                                            {
                                                try
                                                {
                                                    if (dbText.Height <= 0)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                catch
                                                {
                                                }

                                                extents = dbText.TryGetExtent(trans);
                                                position = dbText.Position;
                                                text = dbText.TextString;
                                                rotation = dbText.Rotation;
                                            }
                                        }
                                        else if (dbObject is MText mText)
                                        {
                                            if (mText.Visible)
                                            {
                                                try
                                                {
                                                    // Both dimensions must be positive; as for other
                                                    // text types, an exception here keeps the object.
                                                    if (mText.ActualHeight <= 0 || mText.ActualWidth <= 0)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                catch
                                                {
                                                }

                                                extents = mText.TryGetExtent(trans);
                                                position = mText.Location;
                                                // Extension.GetText is used instead of reading the
                                                // raw contents, so the stored string is whatever
                                                // that helper derives from the MText.
                                                text = Extension.GetText(mText);
                                                rotation = mText.Rotation;
                                            }
                                        }
                                        else if (dbObject is BlockReference br)
                                        {
                                            if (YCTSettings.Instance.TextType != FrameType.None)
                                            {
                                                if (br.Visible)
                                                {
                                                    // Texts found inside the block are added straight to
                                                    // the result. The local text stays empty, so the
                                                    // empty-text check then skips the rest of the loop
                                                    // body for this reference.
                                                    var texts_1 = SelectTexts(leftBottom, rightTop, br, new List<BlockReference>(), trans, selection);
                                                    result.AddRange(texts_1);
                                                }
                                            }
                                        }
                                        else if (!hasImpEntity && dbObject.GetType().FullName.Equals("Autodesk.AutoCAD.DatabaseServices.ImpEntity"))
                                        {
                                            // The type is matched by its full name string because
                                            // the branch only needs to recognise the class.
                                            // TCHHelper.TryGetText must succeed before any text is
                                            // taken, and no rotation is set for these objects.
                                            var impEntity = dbObject as Entity;
                                            if (impEntity.Visible && TCHHelper.TryGetText(dbObject, out var txtStr, out var location, out var iconLocation, out hasImpEntity))
                                            {
                                                extents = impEntity.TryGetExtent(trans);
                                                position = location;
                                                text = txtStr;
                                            }
                                        }
                                        else
                                        {
                                            // Any other selected type is ignored.
                                            continue;
                                        }

                                        if (string.IsNullOrEmpty(text))
                                        {
                                            continue;
                                        }

                                        if (selection != null)
                                        {
                                            // The identity matrix means the entity's own
                                            // coordinates are used as is. A null result from
                                            // ReadFrameText simply adds nothing.
                                            var td_1 = ReadFrameText(dbObject as Entity, text, position, selection, Matrix3d.Identity);
                                            if (td_1 != null)
                                            {
                                                result.Add(td_1);
                                            }

                                            continue;
                                        }
                                        else
                                        {
                                            // Size comes from the extents box. For example, min
                                            // (10,5) and max (40,8) give a height of 3 and a width
                                            // of 30. Both must be positive and the box must pass
                                            // InWindow before a TextData is added.
                                            if (extents.HasValue && extents != null)
                                            {
                                                var OBJECTheigh = Math.Abs(extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                                                var OBJECTwidth = Math.Abs(extents.Value.MaxPoint.X - extents.Value.MinPoint.X);
                                                if (OBJECTheigh > 0 && OBJECTwidth > 0 && InWindow(extents.Value, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                                {
                                                    result.Add(new TextData
                                                    {
                                                        Text = text,
                                                        Position = position.ToYCTPoint(),
                                                        Rotation = DwgHelper.GetLocalRotation(rotation),
                                                        Height = OBJECTheigh,
                                                        Width = OBJECTwidth
                                                    });
                                                }
                                            }
                                            else
                                            {
                                                // Without extents, only the insertion point is
                                                // tested. The TextData then carries text and
                                                // position but no rotation or size.
                                                if (InWindow(position, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                                {
                                                    result.Add(new TextData { Text = text, Position = position.ToYCTPoint() });
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    Logger.Default.Error("SelectTextsInViewByTextBound", exception);
                                }

                                // Every tenth object, pending Windows messages are pumped so the
                                // host window stays responsive during long selections.
                                if (progress % 10 == 0)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }
                        }
                        finally
                        {
                            // Committing a transaction that only read objects closes it without
                            // changing the drawing.
                            trans.Commit();
                        }
                    }
                }
                else
                    Logger.Default.WarnFormat("Select no objects.");
            }

            return result;
        }

        /// <summary>
        /// The public entry runs without a FrameTextSelection, so matches are judged by InWindow
        /// against frameBound.
        /// </summary>
        public IEnumerable<TextData> SelectTextsInViewByAttName(Rectangle frameBound, string attName)
        {
            return SelectTextsInViewByAttName(frameBound, attName, null);
        }

        /// <summary>
        /// The search returns an empty list when the frame is null or the tag is empty. It stops at
        /// the first match and returns a list of at most one element. That element comes either
        /// from a block reference through SelectTextsUseAtt or from a loose attribute definition
        /// whose default value matches attName.
        /// </summary>
        private IEnumerable<TextData> SelectTextsInViewByAttName(Rectangle frameBound, string attName, FrameTextSelection selection)
        {
            if (frameBound == null || string.IsNullOrEmpty(attName))
            {
                return new List<TextData>();
            }

            string[] tumingLayers = string.IsNullOrEmpty(YCTSettings.Instance.SmartTumingtuhaoLayer) ? new string[0] : YCTSettings.Instance.SmartTumingtuhaoLayer.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var leftBottom = frameBound.LeftBottom;
            var rightTop = frameBound.RightTop;
            var result = new List<TextData>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                List<TypedValue> filterLst = new List<TypedValue>();
                filterLst.Add(new TypedValue(60, 0));
                filterLst.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                // The filter accepts either any block reference or an attribute definition whose
                // tag equals attName. The nested AND block ties the tag test only to ATTDEF, so
                // block references are not required to carry that tag at this stage.
                filterLst.Add(new TypedValue((int)DxfCode.Start, "INSERT"));
                filterLst.Add(new TypedValue((int)DxfCode.Operator, "<and"));
                filterLst.Add(new TypedValue((int)DxfCode.Start, "ATTDEF"));
                filterLst.Add(new TypedValue((int)DxfCode.AttributeTag, attName));
                filterLst.Add(new TypedValue((int)DxfCode.Operator, "and>"));

                filterLst.Add(new TypedValue((int)DxfCode.Operator, "or>"));

                // As in the text-rectangle search, the layer list becomes an OR block that every
                // selected entity must also satisfy.
                if (tumingLayers.Length > 0)
                {
                    filterLst.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                    foreach (string item in tumingLayers)
                    {
                        filterLst.Add(new TypedValue((int)DxfCode.LayerName, item.EscapeLayerName()));
                    }

                    filterLst.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                }

                SelectionFilter selectionFilter = new SelectionFilter(filterLst.ToArray());

                var psr = SelectCrossingPolygonByWcsBounds(ed, leftBottom, rightTop, selectionFilter);
                if (psr.Status == PromptStatus.OK)
                {
                    using (var trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            int progress = 0;

                            foreach (var selectedObj in psr.Value)
                            {
                                progress++;

                                // Unlike the text-rectangle search, there is no per-object try
                                // here. An exception from one object ends the whole loop, though
                                // the finally still commits the transaction.
                                using (var dbObject = trans.GetObject(selectedObj.ObjectId, OpenMode.ForRead, true, true))
                                {
                                    if (dbObject.IsErased)
                                    {
                                        continue;
                                    }

                                    Extents3d? extents = null;
                                    Point3d position = default;
                                    string text = string.Empty;
                                    double rotation = 0;
                                    AttributeDefinition attDef = null;
                                    if (dbObject is AttributeDefinition)
                                    {
                                        attDef = dbObject as AttributeDefinition;

                                        if (attDef.Visible)
                                        {
                                            try
                                            {
                                                if (attDef.Height <= 0)
                                                {
                                                    continue;
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            extents = attDef.TryGetExtent(trans);
                                            position = attDef.Position;
                                            text = attDef.Tag;
                                            rotation = attDef.Rotation;
                                        }
                                    }
                                    else if (dbObject is BlockReference br)
                                    {
                                        if (br.Visible)
                                        {
                                            // A fresh empty list of block references is passed in.
                                            // The first non-null hit ends the whole search at
                                            // once, even if more objects remain in the selection.
                                            var single = SelectTextsUseAtt(leftBottom, rightTop, br, new List<BlockReference>(), trans, attName, selection);
                                            if (single != null)
                                            {
                                                result.Add(single);
                                                return result;
                                            }
                                        }
                                    }

                                    // Only attribute definitions set text. Block references that
                                    // gave no hit reach this check with empty text and go on to
                                    // the next object, which is why attDef is non-null past this
                                    // point.
                                    if (string.IsNullOrEmpty(text))
                                    {
                                        continue;
                                    }

                                    // The filter already matched the tag. This extra test compares
                                    // attName with the definition's default value through
                                    // UtilityHelper.EqualsAttName.
                                    if (UtilityHelper.EqualsAttName(attName, attDef.TextString))
                                    {
                                        if (selection != null)
                                        {
                                            var td_1 = ReadFrameText(attDef, text, position, selection, Matrix3d.Identity);
                                            if (td_1 != null)
                                            {
                                                result.Add(td_1);
                                                return result;
                                            }

                                            // A null from ReadFrameText moves on to the next
                                            // object instead of ending the search.
                                            continue;
                                        }
                                        else
                                        {
                                            if (extents.HasValue && extents != null)
                                            {
                                                // The search ends here once the extents fall inside
                                                // the window, whether or not the height and width
                                                // test below added an entry.
                                                if (InWindow(extents.Value, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                                {
                                                    var OBJECTheigh = Math.Abs(extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                                                    var OBJECTwidth = Math.Abs(extents.Value.MaxPoint.X - extents.Value.MinPoint.X);
                                                    if (OBJECTheigh > 0 && OBJECTwidth > 0)
                                                    {
                                                        result.Add(new TextData
                                                        {
                                                            Text = text,
                                                            Position = position.ToYCTPoint(),
                                                            Rotation = DwgHelper.GetLocalRotation(rotation),
                                                            Height = OBJECTheigh,
                                                            Width = OBJECTwidth
                                                        });
                                                    }

                                                    return result;
                                                }
                                            }
                                            else
                                            {
                                                // Without extents, the insertion point decides. A
                                                // point inside the window ends the search with a
                                                // TextData carrying no size or rotation.
                                                if (InWindow(position, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                                {
                                                    result.Add(new TextData { Text = text, Position = position.ToYCTPoint() });
                                                    return result;
                                                }
                                            }
                                        }
                                    }
                                }

                                // This is the same every-ten-objects message pump as in the
                                // text-rectangle search. It is reached only for objects that did
                                // not end the search or continue early.
                                if (progress % 10 == 0)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }
                        }
                        finally
                        {
                            trans.Commit();
                        }
                    }
                }
                else
                    Logger.Default.WarnFormat("Select no objects.");
            }

            // This point is reached only when nothing matched, or when the selection failed and a
            // warning was logged, so the list returned here is empty.
            return result;
        }

        /// <summary>
        /// The public entry passes a null FrameTextSelection, so the layer search runs without
        /// frame-based reading.
        /// </summary>
        public IEnumerable<TextData> SelectTextsInViewByLayerName(Rectangle frameBound, string layerName)
        {
            return SelectTextsInViewByLayerName(frameBound, layerName, null);
        }
    }

}

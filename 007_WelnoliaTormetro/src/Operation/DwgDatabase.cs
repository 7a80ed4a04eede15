/*
 * Connects the active document of the drawing engine to the IDatabase interface, and its main job
 * is finding text inside a rectangular area of the drawing. SelectTextsInView uses YCTSettings to
 * pick a strategy: by attribute tag, by layer, by a text bound, or a smart chain that tries each
 * in turn until something is found. If nothing turns up and a frame bound exists, it falls back to
 * a search through viewports. Each search locks the active document, builds a selection filter,
 * selects with a crossing polygon made by SelectCrossingPolygonByWcsBounds, and reads the hits in
 * a transaction committed in a finally block. The public overloads pass a null FrameTextSelection,
 * so hits are kept by window tests on extents or insertion points; a non-null selection hands each
 * hit to ReadFrameText instead.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;

using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Geometry;

using DrawingPoint = System.Drawing.Point;
using DrawingColor = System.Drawing.Color;
using DrawingDataTable = System.Data.DataTable;


using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.ApplicationServices;

using Exception = System.Exception;

using DocumentApp = EvnoTec.ZaldeLix.ApplicationServices.Application;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// System operation class, provide access to CAD system(.dwg file).
    /// </summary>
    partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Object ids keyed by string, set only by the constructor that takes a dictionary; the
        /// parameterless constructor leaves this null.
        /// </summary>
        private Dictionary<string, EvnoTec.ZaldeLix.DatabaseServices.ObjectId[]> _analyzerObjectIds;
        /// <summary>
        /// Static, so one list is shared by every DwgDatabase instance rather than held per object.
        /// </summary>
        private static List<string> _availableDevices;

        public IPrintOrderDisplay CreatePrintOrderDisplay()
        {
            // The display is bound to whichever document is active at the moment of the call, so
            // switching documents later does not move an existing display.
            return new PrintOrderDisplay(DocumentApp.DocumentManager.MdiActiveDocument);
        }

#pragma warning disable CA1416 // 验证平台兼容性

        /// <summary>
        /// Evaluated on every read against the database of the document active at that time, so two
        /// reads can differ if the user switches drawings between them.
        /// </summary>
        public string ScaleText => Extension.GetCannoscaleText(DocumentApp.DocumentManager.MdiActiveDocument.Database);
        /// <summary>
        /// True for the parameterless constructor; the dictionary constructor sets it to false
        /// along with storing the id map.
        /// </summary>
        bool _analyzerAll = true;
        public DwgDatabase()
        {
        }
        public DwgDatabase(Dictionary<string, ObjectId[]> objectIds)
        {
            // Stores the caller's dictionary reference itself, so later changes the caller makes
            // to that dictionary are visible through _analyzerObjectIds.
            _analyzerAll = false;
            _analyzerObjectIds = objectIds;
        }

        /// <summary>
        /// Gets jigger object.
        /// </summary>
        /// <returns></returns>
        public IJigger GetJigger()
        {
            // A new Jigger is created on each call, so callers do not share jig state.
            return new Jigger();
        }
        /// <summary>
        /// Get WCS location from screen.
        /// </summary>
        /// <param name="pt">The screen point.</param>
        /// <returns>WCS point.</returns>
        public Point3D ScreenToWCS(DrawingPoint pt)
        {
            DrawingPoint point = pt;
            // PointToWorld maps the screen pixel to a world point through the active document's
            // editor; the result is then copied field by field into the library-neutral Point3D.
            Point3d point3d = DocumentApp.DocumentManager.MdiActiveDocument.Editor.PointToWorld(point);
            return new Point3D(point3d.X, point3d.Y, point3d.Z);
        }

        internal static PromptSelectionResult SelectCrossingPolygonByWcsBounds(EvnoTec.ZaldeLix.EditorInput.Editor ed, Point3D leftBottom, Point3D rightTop, SelectionFilter selectionFilter)
        {
            // The editor's polygon selection takes points in the current UCS, so the WCS corners
            // are transformed by the inverse of the UCS matrix; with the UCS equal to WCS this is
            // the identity and the points pass through unchanged.
            Matrix3d curUCSMatrix = ed.CurrentUserCoordinateSystem.Inverse();
            Point3dCollection pts = new Point3dCollection();
            // Corners are added in the order left-bottom, right-bottom, right-top, left-top. For
            // leftBottom (0,0,0) and rightTop (10,5,0) the polygon is (0,0), (10,0), (10,5),
            // (0,5), which traces the rectangle without self-crossing.
            pts.Add(new Point3d(leftBottom.X, leftBottom.Y, leftBottom.Z).TransformBy(curUCSMatrix));
            pts.Add(new Point3d(rightTop.X, leftBottom.Y, leftBottom.Z).TransformBy(curUCSMatrix));
            // The two top corners take their Z from rightTop and the two bottom corners from
            // leftBottom, so a bound with different Z values gives a sloped polygon before the UCS
            // transform.
            pts.Add(new Point3d(rightTop.X, rightTop.Y, rightTop.Z).TransformBy(curUCSMatrix));
            pts.Add(new Point3d(leftBottom.X, rightTop.Y, rightTop.Z).TransformBy(curUCSMatrix));
            // A crossing selection also returns entities that only partly overlap the polygon,
            // which is why the callers repeat a window test on each hit's extent or position.
            return ed.SelectCrossingPolygon(pts, selectionFilter);
        }

        #region ISelectEngine 成员

        
        /// <summary>
        /// Select all texts in view.
        /// </summary>
        /// <param name="frameBound">The frame bounds.</param>
        /// <param name="attName">The name of the attribute.</param>
        /// <param name="layerName">The name of the layer.</param>
        /// <param name="textBound">The text bounds.</param>
        /// <returns>The selected text.</returns>
        public IEnumerable<TextData> SelectTextsInView(Rectangle frameBound, string attName, string layerName, Rectangle textBound)
        {
            // Results from several strategies can accumulate here, but each later step in the
            // smart chain runs only while the list is still empty.
            List<TextData> textList = new List<TextData>();
            // The setting is read on each call, so a change to WenziShibieFangshi takes effect on
            // the next search without rebuilding this object.
            if (YCTSettings.Instance.WenziShibieFangshi == WenziShibieFangshi.Att)
            {
                // 根据属性查找
                textList.AddRange(SelectTextsInViewByAttName(frameBound, attName));
            }
            else if (YCTSettings.Instance.WenziShibieFangshi == WenziShibieFangshi.Layer)
            {
                // 根据图层查找
                textList.AddRange(SelectTextsInViewByLayerName(frameBound, layerName));
            }
            else if (YCTSettings.Instance.WenziShibieFangshi == WenziShibieFangshi.SelectFrame)
            {
                // 使用打印范围查找
                textList.AddRange(SelectTextsInViewByTextBound(textBound));
            }
            else
            {
                // 智能识别
                // 根据属性查找
                textList.AddRange(SelectTextsInViewByAttName(frameBound, attName));
                // In smart mode the attribute search goes first; an empty attName or null
                // frameBound makes it return nothing at once, so the chain moves straight on to
                // the layer search.
                if (textList.Count < 1)
                {
                    // 根据图层查找
                    textList.AddRange(SelectTextsInViewByLayerName(frameBound, layerName));
                }

                // Runs only when both the attribute and layer searches returned nothing; a null
                // textBound makes this step return an empty list too.
                if (textList.Count < 1)
                {
                    // 使用打印范围查找
                    textList.AddRange(SelectTextsInViewByTextBound(textBound));
                }
            }

            //没有选到内容时，通过视口查找
            if (textList.Count == 0 && frameBound != null)
            {
                // Viewport fallback: the frame bound becomes a FrameTextSelection, and a null
                // textBound is passed on as a null selection rather than wrapped. The current mode
                // is forwarded so the viewport search can apply the same strategy.
                textList.AddRange(SelectTextsThroughViewports(
                    new FrameTextSelection(frameBound),
                    textBound == null ? null : new FrameTextSelection(textBound),
                    attName,
                    layerName,
                    YCTSettings.Instance.WenziShibieFangshi));
            }
            // The list can be empty; no step returns null.
            return textList;
        }
        
        /// <summary>
        /// Select all texts to be numbered in view by text bound.
        /// </summary>
        /// <param name="textBound">The text bounds.</param>
        /// <returns>The selected text.</returns>
        public IEnumerable<TextData> SelectTextsInViewByTextBound(Rectangle textBound)
        {
            // A null selection makes the private overload accept hits by its own extent or
            // position window tests instead of calling ReadFrameText.
            return SelectTextsInViewByTextBound(textBound, null);
        }

        private IEnumerable<TextData> SelectTextsInViewByTextBound(Rectangle textBound, FrameTextSelection selection)
        {
            // A missing bound yields an empty list rather than an exception, which lets the smart
            // chain and viewport fallback in SelectTextsInView continue.
            if (textBound == null)
                return new List<TextData>();

            // 获取要排除的图层
            string[] xqjcExclude = string.IsNullOrEmpty(YCTSettings.Instance.SmartTumingtuhaoLayer) ?
                new string[0] : YCTSettings.Instance.SmartTumingtuhaoLayer.ToLower().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            // The text bound gives both the selection polygon and the window used later in
            // InWindow to accept each hit.
            Point3D leftBottom = textBound.LeftBottom;
            Point3D rightTop = textBound.RightTop;
            var textList = new List<TextData>();
            Document doc = DocumentApp.DocumentManager.MdiActiveDocument;
            // The lock covers filtering, selection and the transaction, so all reading happens
            // while the document is locked.
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                List<TypedValue> filterValue = new List<TypedValue>();
                // DXF group 60 with value 0 keeps only visible entities; the type list below is
                // grouped inside an or-block, so an entity of any listed type passes.
                filterValue.Add(new TypedValue((int)DxfCode.Visibility, 0));
                filterValue.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                // Block references are selected only when TextType is not Block. The
                // BlockReference branch below checks the same condition, so both places must
                // change together.
                if (YCTSettings.Instance.TextType != FrameType.Block)
                {
                    filterValue.Add(new TypedValue((int)DxfCode.Start, "INSERT"));
                }
                filterValue.Add(new TypedValue((int)DxfCode.Start, "MTEXT"));
                filterValue.Add(new TypedValue((int)DxfCode.Start, "TEXT"));
                filterValue.Add(new TypedValue((int)DxfCode.Start, "ATTDEF"));
                filterValue.Add(new TypedValue((int)DxfCode.Start, "TCH_MTEXT"));
                filterValue.Add(new TypedValue((int)DxfCode.Start, "TCH_MTEXTNEW"));
                filterValue.Add(new TypedValue((int)DxfCode.Start, "TCH_TEXT"));
                filterValue.Add(new TypedValue((int)DxfCode.Start, "TCH_TEXTNEW"));
                filterValue.Add(new TypedValue((int)DxfCode.Operator, "or>"));

                // Top-level filter entries combine with AND, so when SmartTumingtuhaoLayer holds
                // names, this or-group restricts the selection to entities on one of those layers.
                // Names are lower-cased, split on '|' with empty parts dropped, and passed through
                // DwgHelper.EscapeLayerName.
                if (xqjcExclude.Length > 0)
                {
                    filterValue.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                    foreach (var i in xqjcExclude)
                    {
                        filterValue.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(i)));
                    }
                    filterValue.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                }

                #region 过滤器
                // Built after the lists are complete, since the SelectionFilter takes a snapshot
                // array of the typed values.
                SelectionFilter filter = new SelectionFilter(filterValue.ToArray());
                PromptSelectionResult result = SelectCrossingPolygonByWcsBounds(ed, leftBottom, rightTop, filter);
                #endregion

                // Any status other than OK, such as an empty selection, only logs a warning and
                // returns the empty list.
                if (result.Status == PromptStatus.OK)
                {
                    // The transaction is committed in the finally block whether the loop ends
                    // normally or throws, so it is never left open.
                    using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            int cnt = 0;
                            // Once any custom entity reports that it was newly materialized, later
                            // custom entities are read only if TCHHelper.IsNativeMutiText accepts
                            // them.
                            bool hasTCH = false; // 图纸是否已天正立面、剖面，决定是否要用天正方法读取文字

                            foreach (SelectedObject selObj in result.Value)
                            {
                                cnt++;
                                // The per-object try means one unreadable entity is logged and
                                // skipped while the rest of the selection is still processed.
                                try
                                {
                                    // Objects may come back erased, which is why IsErased is
                                    // checked right after opening; the using disposes each object
                                    // before the next one opens.
                                    using (DBObject obj = trans.GetObject(selObj.ObjectId, OpenMode.ForRead, true, true))
                                    {
                                        if (obj.IsErased)
                                        {
                                            continue;
                                        }

                                        // Each branch below fills these four values; a branch that
                                        // does not match leaves text empty, and the empty-text
                                        // check after the branches then skips the object.
                                        Extents3d? extent = null;
                                        Point3d textPoint = default;
                                        string text = string.Empty;
                                        double textRadian = 0;
                                        /*
                                         * 查找文字
                                         */
                                        if (obj is AttributeDefinition)
                                        {
                                            // Attribute definitions report their Tag as the text,
                                            // not their default value.
                                            AttributeDefinition attDef = obj as AttributeDefinition;
                                            if (attDef.Visible)
                                            {
                                                // Reading Height may throw; the empty catch lets
                                                // such an object fall through and be read anyway,
                                                // while a height of zero or less skips it.
                                                try
                                                {
                                                    if (attDef.Height <= 0)
                                                        continue;
                                                }
                                                catch { }
                                                extent = attDef.TryGetExtent(trans);
                                                textPoint = attDef.Position;
                                                text = attDef.Tag;
                                                textRadian = attDef.Rotation;
                                            }
                                        }
                                        else if (obj is DBText)
                                        {
                                            DBText dbtext = obj as DBText;
                                            // Text on the "tormetro" layer is ignored, compared
                                            // without regard to case.
                                            if (dbtext.Visible && !"tormetro".Equals(dbtext.Layer, StringComparison.OrdinalIgnoreCase))
                                            {
                                                try
                                                {
                                                    if (dbtext.Height <= 0)
                                                        continue;
                                                }
                                                catch { }
                                                // TryGetExtent may give no value; the acceptance
                                                // step below then falls back to testing only the
                                                // insertion point.
                                                extent = dbtext.TryGetExtent(trans);
                                                textPoint = dbtext.Position;
                                                text = dbtext.TextString;
                                                textRadian = dbtext.Rotation;
                                            }
                                        }
                                        else if (obj is MText)
                                        {
                                            MText mtext = obj as MText;
                                            if (mtext.Visible)
                                            {
                                                try
                                                {
                                                    // Multiline text is judged by its rendered
                                                    // ActualHeight and ActualWidth, so an empty or
                                                    // collapsed paragraph with either at zero is
                                                    // skipped.
                                                    if (mtext.ActualHeight <= 0 || mtext.ActualWidth <= 0)
                                                        continue;
                                                }
                                                catch { }
                                                extent = mtext.TryGetExtent(trans);
                                                textPoint = mtext.Location;
                                                // GetText is used rather than the raw contents, and
                                                // Location serves as the insertion point.
                                                text = mtext.GetText();
                                                textRadian = mtext.Rotation;
                                            }
                                        }
                                        else if (obj is BlockReference)
                                        {
                                            // Block contents are searched recursively by
                                            // SelectTexts with the same bound and selection; each
                                            // top-level block starts with a fresh empty
                                            // BlockReference list. The block's own text stays
                                            // empty, so the block itself is then skipped.
                                            BlockReference br = obj as BlockReference;
                                            if (YCTSettings.Instance.TextType != FrameType.Block && br.Visible)
                                            {
                                                //遍历块中的文字
                                                textList.AddRange(SelectTexts(leftBottom, rightTop, br, new List<BlockReference>(), trans, selection));
                                            }
                                        }
                                        else if (!obj.GetType().FullName.Equals("EvnoTec.ZwCAD.DatabaseServices.ImpEntity")) //其他目标类型
                                        {
                                            // Only objects whose runtime type full name is exactly
                                            // that string reach the custom-text branch below;
                                            // every other type is skipped here.
                                            continue;
                                        }
                                        else
                                        {
                                            //判断是否原生天正多行文字
                                            if (hasTCH && !TCHHelper.IsNativeMutiText(obj))
                                                continue;

                                            // The custom branch reads through TCHHelper rather
                                            // than the typed properties used for standard text.
                                            Entity ent = obj as Entity;
                                            //刚使用天正立面功能，还未实体化之前，跳过
                                            if (!ent.Visible)
                                                continue;

                                            // 当作天正文字查找，如果是天正图纸需要实体化的，返回实体化状态
                                            string tchText;
                                            Point3d tchPosition, tchSecondPoint;
                                            bool tch_newly_impersted;
                                            // TryGetText gives the text and position and reports
                                            // whether reading materialized the entity; the second
                                            // point is not used here.
                                            bool found = TCHHelper.TryGetText(obj, out tchText, out tchPosition, out tchSecondPoint, out tch_newly_impersted);

                                            // The flag only ever turns on, so after the first
                                            // newly materialized entity the native-text check
                                            // above applies for the rest of the loop.
                                            hasTCH |= tch_newly_impersted;

                                            if (!found)
                                                continue;

                                            // Rotation stays 0 for these entities because
                                            // TryGetText gives no angle.
                                            extent = ent.TryGetExtent(trans);
                                            textPoint = tchPosition;
                                            text = tchText;
                                        }

                                        /*
                                         * 选取文字
                                         */
                                        if (string.IsNullOrEmpty(text))
                                        {
                                            // Invisible standard text also ends up here, since its
                                            // branch left text empty.
                                            continue;
                                        }

                                        if (selection != null)
                                        {
                                            // With a selection, acceptance is fully delegated to
                                            // ReadFrameText; the identity matrix means coordinates
                                            // are taken as they are in the current space, with no
                                            // block transform.
                                            TextData textData = ReadFrameText(obj as Entity, text, textPoint, selection, Matrix3d.Identity);
                                            if (textData != null)
                                                textList.Add(textData);
                                        }
                                        else
                                        {
                                            if (extent != null && extent.HasValue)
                                            {
                                                // Size comes from the axis-aligned extent, not the
                                                // text's own height. For MinPoint (2,3) and MaxPoint
                                                // (12,5), height is 2 and width is 10, even when the
                                                // text is rotated.
                                                double height = Math.Abs(extent.Value.MaxPoint.Y - extent.Value.MinPoint.Y);
                                                double width = Math.Abs(extent.Value.MaxPoint.X - extent.Value.MinPoint.X);
                                                // The extent must have a positive size and pass
                                                // InWindow against the bound with argument 1; a
                                                // zero-area extent is dropped even if it lies in the
                                                // window.
                                                if (height > 0 && width > 0 && InWindow(extent.Value, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                                {
                                                    textList.Add(new TextData
                                                    {
                                                        Text = text,
                                                        Position = textPoint.ToYCTPoint(),
                                                        Rotation = DwgHelper.GetLocalRotation(textRadian),
                                                        Height = height,
                                                        Width = width,
                                                    });
                                                }
                                            }
                                            else
                                            {
                                                // Without an extent only the insertion point is
                                                // tested, and the TextData carries no rotation,
                                                // height or width.
                                                if (InWindow(textPoint, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                                {
                                                    textList.Add(new TextData
                                                    {
                                                        Text = text,
                                                        Position = textPoint.ToYCTPoint(),
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The log entry names this method, and the loop goes on to the
                                    // next selected object.
                                    Logger.Default.Error("SelectTextsInViewByTextBound", ex);
                                }
                                // 执行1次/10个
                                if (cnt % 10 == 0)
                                {
                                    // Pumps the Windows message queue every tenth item so the UI
                                    // stays responsive. An item that hits a continue skips this
                                    // check, so the pump runs only when an item whose count is a
                                    // multiple of ten reaches the end of the loop body.
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }
                        }
                        finally
                        {
                            // All objects were opened for read, so the commit only ends the
                            // transaction.
                            trans.Commit();
                        }
                    }
                }
                else
                {
                    // The warning text is fixed, so it does not say which strategy found nothing.
                    Logger.Default.WarnFormat("Select no objects.");
                }
            }
            return textList;
        }
        /// <summary>
        /// Select all texts in view.
        /// </summary>
        /// <param name="frameBound">The frame bounds.</param>
        /// <param name="attName">The name of the attribute.</param>
        /// <returns>The selected text.</returns>
        public IEnumerable<TextData> SelectTextsInViewByAttName(Rectangle frameBound, string attName)
        {
            // Forwards with a null FrameTextSelection, so hits are accepted by the extent or
            // insertion-point window test.
            return SelectTextsInViewByAttName(frameBound, attName, null);
        }

        private IEnumerable<TextData> SelectTextsInViewByAttName(Rectangle frameBound, string attName, FrameTextSelection selection)
        {
            // Returns empty for a missing frame or tag, which the smart chain in SelectTextsInView
            // treats as a cue to try the layer search.
            if (frameBound == null || string.IsNullOrEmpty(attName))
                return new List<TextData>();

            // 获取要排除的图层
            string[] xqjcExclude = string.IsNullOrEmpty(YCTSettings.Instance.SmartTumingtuhaoLayer) ?
                new string[0] : YCTSettings.Instance.SmartTumingtuhaoLayer.ToLower().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            Point3D leftBottom = frameBound.LeftBottom;
            Point3D rightTop = frameBound.RightTop;
            var textList = new List<TextData>();
            Document doc = DocumentApp.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                List<TypedValue> filterValue = new List<TypedValue>();
                // Filter: visible, and either any block reference or an attribute definition whose
                // tag equals attName, and, when layer names are set, on one of those layers, since
                // top-level entries combine with AND.
                filterValue.Add(new TypedValue((int)DxfCode.Visibility, 0));
                filterValue.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                filterValue.Add(new TypedValue((int)DxfCode.Start, "INSERT"));
                filterValue.Add(new TypedValue((int)DxfCode.Operator, "<and"));
                filterValue.Add(new TypedValue((int)DxfCode.Start, "ATTDEF"));
                filterValue.Add(new TypedValue((int)DxfCode.AttributeTag, attName));
                filterValue.Add(new TypedValue((int)DxfCode.Operator, "and>"));
                filterValue.Add(new TypedValue((int)DxfCode.Operator, "or>"));

                if (xqjcExclude.Length > 0)
                {
                    filterValue.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                    foreach (var i in xqjcExclude)
                    {
                        filterValue.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(i)));
                    }
                    filterValue.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                }

                SelectionFilter filter = new SelectionFilter(filterValue.ToArray());
                // Selection uses the frame bound, not a text bound, so the attribute may lie
                // anywhere the frame covers.
                PromptSelectionResult result = SelectCrossingPolygonByWcsBounds(ed, leftBottom, rightTop, filter);
                if (result.Status == PromptStatus.OK)
                {
                    using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            int cnt = 0;

                            // This loop has no per-object try, so an exception ends the search;
                            // the finally still commits and the exception reaches the caller.
                            foreach (SelectedObject selObj in result.Value)
                            {
                                cnt++;
                                using (DBObject obj = trans.GetObject(selObj.ObjectId, OpenMode.ForRead, true, true))
                                {
                                    if (obj.IsErased)
                                    {
                                        continue;
                                    }

                                    Extents3d? extent = null;
                                    Point3d textPoint = default;
                                    string text = null;
                                    double textRadian = 0;

                                    // Kept outside the branches because the tag comparison after
                                    // them reads attDef.TextString; when text is set, attDef is
                                    // never null at that point.
                                    AttributeDefinition attDef = null;

                                    /*
                                     * 查找文字
                                     */
                                    if (obj is AttributeDefinition)
                                    {
                                        attDef = obj as AttributeDefinition;
                                        if (attDef.Visible)
                                        {
                                            try
                                            {
                                                if (attDef.Height <= 0)
                                                    continue;
                                            }
                                            catch { }
                                            extent = attDef.TryGetExtent(trans);
                                            textPoint = attDef.Position;
                                            // The Tag goes into the result text, while the match
                                            // against attName below compares the definition's
                                            // TextString.
                                            text = attDef.Tag;
                                            textRadian = attDef.Rotation;
                                        }
                                    }
                                    /*
                                     * 选取文字
                                     */
                                    else if (obj is BlockReference br)
                                    {
                                        if (br.Visible)
                                        {
                                            // SelectTextsUseAtt gives at most one TextData per
                                            // block; the first non-null result ends the whole
                                            // search.
                                            TextData textDataUseAtt = SelectTextsUseAtt(leftBottom, rightTop, br, new List<BlockReference>(), trans, attName, selection);
                                            if (textDataUseAtt != null)
                                            {
                                                textList.Add(textDataUseAtt);
                                                // Returning from inside the using and try still runs
                                                // the finally, so the transaction is committed
                                                // before the method exits.
                                                return textList;
                                            }
                                        }
                                    }
                                    // Block references and invisible definitions leave text null
                                    // and are skipped here.
                                    if (string.IsNullOrEmpty(text))
                                    {
                                        continue;
                                    }

                                    // UtilityHelper.EqualsAttName does the comparison, so its
                                    // rules, not plain string equality, decide a match.
                                    if (UtilityHelper.EqualsAttName(attName, attDef.TextString))
                                    {
                                        if (selection != null)
                                        {
                                            // With a selection, the first definition ReadFrameText
                                            // accepts ends the search; a rejected one moves the
                                            // loop on to the next object.
                                            TextData textData = ReadFrameText(attDef, text, textPoint, selection, Matrix3d.Identity);
                                            if (textData != null)
                                            {
                                                textList.Add(textData);
                                                return textList;
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            if (extent != null && extent.HasValue)
                                            {
                                                // An extent inside the window ends the search even
                                                // when its height or width is zero, in which case
                                                // the list is returned as it stands, possibly empty.
                                                if (InWindow(extent.Value, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                                {
                                                    double height = Math.Abs(extent.Value.MaxPoint.Y - extent.Value.MinPoint.Y);
                                                    double width = Math.Abs(extent.Value.MaxPoint.X - extent.Value.MinPoint.X);
                                                    if (height > 0 && width > 0)
                                                    {
                                                        textList.Add(new TextData
                                                        {
                                                            Text = text,
                                                            Position = textPoint.ToYCTPoint(),
                                                            Rotation = DwgHelper.GetLocalRotation(textRadian),
                                                            Height = height,
                                                            Width = width,
                                                        });
                                                    }
                                                    // At most one TextData is ever returned by this
                                                    // method.
                                                    return textList;
                                                }
                                            }
                                            else
                                            {
                                                // Without an extent the insertion point decides, and
                                                // a point outside the window lets the loop go on to
                                                // the next object.
                                                if (InWindow(textPoint, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                                                {
                                                    textList.Add(new TextData
                                                    {
                                                        Text = text,
                                                        Position = textPoint.ToYCTPoint(),
                                                    });
                                                    return textList;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Pumps messages every tenth object, so a long scan keeps the UI
                                // responsive.
                                if (cnt % 10 == 0)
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
                {
                    // Reached when the selection status is not OK; the returned list is empty.
                    Logger.Default.WarnFormat("Select no objects.");
                }
            }
            // Reached when no match ended the search early, so the list is empty here unless the
            // loop found nothing to return.
            return textList;
        }
        /// <summary>
        /// Select all texts in view.
        /// </summary>
        /// <param name="frameBound">The frame bounds.</param>
        /// <param name="layerName">The name of the layer.</param>
        /// <returns>The selected text.</returns>
        public IEnumerable<TextData> SelectTextsInViewByLayerName(Rectangle frameBound, string layerName)
        {
            // Like the other public wrappers, passes a null FrameTextSelection so acceptance uses
            // window tests rather than ReadFrameText.
            return SelectTextsInViewByLayerName(frameBound, layerName, null);
        }

        #endregion
    }
}

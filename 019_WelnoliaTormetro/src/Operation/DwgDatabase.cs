/*
 * Implements part of IDatabase for the active GrxCAD drawing, mostly reading text out of a
 * rectangular area. SelectTextsInView chooses a strategy from
 * YCTSettings.Instance.WenziShibieFangshi: attribute name, layer name, text rectangle, or all
 * three tried in turn. If every strategy comes back empty, it searches through viewports instead.
 * Each strategy builds a SelectionFilter and runs a crossing-polygon selection through
 * SelectCrossingPolygonByWcsBounds. It then locks the document and opens each hit in a
 * transaction, turning it into TextData. The private overloads take an optional
 * FrameTextSelection; when one is given, matched entities go through ReadFrameText instead of the
 * local rectangle test.
 */
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.FileQuery;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Operation;
using System;
using System.Collections.Generic;
using System.Linq;
using GCApp = GrxCAD.ApplicationServices;
using GCColor = GrxCAD.Colors;
using YCPoint = Welnolia.Tormetro.Core.Geometry.Point3D;
using YCRect = Welnolia.Tormetro.Core.Geometry.Rectangle;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// CAD数据库操作实现
    /// </summary>
    partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// 打印顺序着色显示器
        /// </summary>
        /// <returns></returns>
        public IPrintOrderDisplay CreatePrintOrderDisplay()
        {
            // The display is bound to whichever document is active at the moment of the call.
            // Switching documents later does not move it.
            return new PrintOrderDisplay(Application.DocumentManager.MdiActiveDocument);
        }

        /// <summary>
        /// 比例文本
        /// </summary>
        public string ScaleText
        {
            get
            {
                // Reads the current annotation scale text from the active document's database on
                // every access, so the value follows the document that is active when it is read.
                return Application.DocumentManager.MdiActiveDocument.Database.GetCannoscaleText();
            }
        }
        /// <summary>
        /// True by default, meaning no id restriction. The second constructor clears it.
        /// </summary>
        private bool _analyzerAll = true;
        /// <summary>
        /// Stays null when the default constructor is used. It is only filled by the constructor
        /// that takes an id dictionary.
        /// </summary>
        private Dictionary<string, ObjectId[]> _analyzerObjectIds;
        private static List<string> _availableDevices;

        /// <summary>
        /// DWG数据库
        /// </summary>
        public DwgDatabase()
        {

        }

        /// <summary>
        /// DWG数据库
        /// </summary>
        /// <param name="objectIds">解析对象ID字典</param>
        public DwgDatabase(Dictionary<string, ObjectId[]> objectIds)
        {
            // Clears _analyzerAll and keeps the caller's dictionary as is; no copy is made here.
            // The default constructor leaves the flag true and the dictionary null.
            _analyzerAll = false;
            _analyzerObjectIds = objectIds;
        }

        /// <summary>
        /// 获取动态拖拽对象
        /// </summary>
        /// <returns></returns>
        public IJigger GetJigger()
        {
            // Returns a fresh Jigger on each call, so no drag state is shared between callers.
            return new Jigger();
        }

        /// <summary>
        /// 用鼠标拾取坐标，获得图元坐标
        /// </summary>
        /// <param name="pt">像素坐标系中的位置</param>
        /// <returns>图元坐标系中的坐标</returns>
        public YCPoint ScreenToWCS(System.Drawing.Point pt)
        {
            // Editor.PointToWorld maps a pixel position in the current view to world coordinates.
            // The result is repackaged into the plugin's own point type with X, Y and Z unchanged.
            var draggedPoint = Application.DocumentManager.MdiActiveDocument.Editor.PointToWorld(pt);
            return new YCPoint(draggedPoint.X, draggedPoint.Y, draggedPoint.Z);
        }

        /// <summary>
        /// Builds a four-corner polygon from two WCS corners and transforms each corner by the
        /// inverse of the current UCS, because SelectCrossingPolygon expects UCS points. Corner
        /// order runs (minX,minY), (maxX,minY), (maxX,maxY), (minX,maxY). The first two corners
        /// take leftBottom.Z and the last two take rightTop.Z. For example, corners (0,0) and
        /// (100,50) give (0,0), (100,0), (100,50), (0,50) before the transform.
        /// </summary>
        internal static PromptSelectionResult SelectCrossingPolygonByWcsBounds(Editor ed, YCPoint leftBottom, YCPoint rightTop, SelectionFilter selectionFilter)
        {
            // 生成框选区域 - 将世界坐标转换为用户坐标系
            var m = ed.CurrentUserCoordinateSystem.Inverse();
            // The corner order must follow the rectangle's perimeter so that the polygon does not
            // cross itself.
            var polygon = new Point3dCollection();
            polygon.Add(new Point3d(leftBottom.X, leftBottom.Y, leftBottom.Z).TransformBy(m));
            polygon.Add(new Point3d(rightTop.X, leftBottom.Y, leftBottom.Z).TransformBy(m));
            polygon.Add(new Point3d(rightTop.X, rightTop.Y, rightTop.Z).TransformBy(m));
            polygon.Add(new Point3d(leftBottom.X, rightTop.Y, rightTop.Z).TransformBy(m));
            // 执行框选
            var selection = ed.SelectCrossingPolygon(polygon, selectionFilter);
            // The caller must check Status before reading Value, because a failed or empty
            // selection is reported through the status.
            return selection;
        }

        /// <summary>
        /// 读取视口内的文本
        /// </summary>
        /// <param name="frameBound">视口边界坐标</param>
        /// <param name="attName">属性名称</param>
        /// <param name="layerName">图层名称</param>
        /// <param name="textBound">文本的边界坐标</param>
        /// <returns>视口内的文本</returns>
        public IEnumerable<TextData> SelectTextsInView(YCRect frameBound, string attName, string layerName, YCRect textBound)
        {
            // Results from every strategy collect in this one list. Its count decides whether the
            // fallback strategies and the viewport search run.
            var textList = new List<TextData>();
            // 优先按属性名称搜索
            if (YCTSettings.Instance.WenziShibieFangshi == WenziShibieFangshi.按属性名称识别)
            {
                // In attribute-name mode only the attribute search runs. An empty result there
                // still reaches the viewport search further down.
                textList.AddRange(SelectTextsInViewByAttName(frameBound, attName));
            }
            // 按图层名称识别
            else if (YCTSettings.Instance.WenziShibieFangshi == WenziShibieFangshi.按图层名称识别)
            {
                textList.AddRange(SelectTextsInViewByLayerName(frameBound, layerName));
            }
            // 适应模式：用文本范围识别
            else if (YCTSettings.Instance.WenziShibieFangshi == WenziShibieFangshi.按文本范围适应)
            {
                // Text-rectangle mode ignores frameBound for the direct search. frameBound only
                // matters again if the viewport search is needed.
                textList.AddRange(SelectTextsInViewByTextBound(textBound));
            }
            // 先用属性名称搜索，再用图层名称，最后再用范围搜索，直到找到为止
            else
            {
                // Any other mode value chains the strategies. Each later step runs only while
                // nothing has been found, so results from different strategies are never mixed.
                textList.AddRange(SelectTextsInViewByAttName(frameBound, attName));
                if (textList.Count < 1)
                {
                    textList.AddRange(SelectTextsInViewByLayerName(frameBound, layerName));
                }
                if (textList.Count < 1)
                {
                    textList.AddRange(SelectTextsInViewByTextBound(textBound));
                }
            }

            // 未取得任何文字时，通过视口补查
            if (textList.Count == 0 && frameBound != null)
            {
                // Runs only when every direct search found nothing and a frame rectangle exists. A
                // null textBound is passed through as null, not wrapped in a FrameTextSelection,
                // and the current recognition mode is forwarded so the viewport search can apply
                // it.
                textList.AddRange(SelectTextsThroughViewports(
                    new FrameTextSelection(frameBound),
                    textBound == null ? null : new FrameTextSelection(textBound),
                    attName,
                    layerName,
                    YCTSettings.Instance.WenziShibieFangshi));
            }

            // Returns an empty list rather than null when nothing matches.
            return textList;
        }

        /// <summary>
        /// 用矩形框选的方式读取文字（不需要块对象）
        /// </summary>
        /// <param name="textBound"></param>
        /// <returns></returns>
        public IEnumerable<TextData> SelectTextsInViewByTextBound(YCRect textBound)
        {
            // The public entry passes a null selection, so matches are judged by the rectangle
            // test and returned as plain TextData.
            return SelectTextsInViewByTextBound(textBound, null);
        }

        /// <summary>
        /// When selection is non-null, every readable text is handed to ReadFrameText and the
        /// rectangle test is skipped. When it is null, only text whose extents (or position, if
        /// there are no extents) pass InWindow is returned.
        /// </summary>
        private IEnumerable<TextData> SelectTextsInViewByTextBound(YCRect textBound, FrameTextSelection selection)
        {
            if (textBound == null)
            {
                // A null rectangle returns an empty list straight away, without touching the
                // document.
                return new List<TextData>();
            }

            // 忽略以下选框中的图层
            var ignoreLayerList = string.IsNullOrEmpty(YCTSettings.Instance.SmartTumingtuhaoLayer) ? new string[0] : YCTSettings.Instance.SmartTumingtuhaoLayer.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            var rectLeftButtom = textBound.LeftBottom;
            var rectRightTop = textBound.RightTop;
            // 文字列表
            var textList = new List<TextData>();
            // 锁定文档
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The document stays locked while selecting and opening objects. The lock is released
            // when this using block ends, after the transaction has finished.
            using (doc.LockDocument())
            {
                // 编辑器
                Editor ed = doc.Editor;

                // 创建一个结果缓冲区，使用类型和图层作为过滤条件
                var selectOptions = new List<TypedValue>();
                // Group 60 equal to 0 keeps only visible entities. The grouped type list after it
                // is combined with this condition.
                selectOptions.Add(new TypedValue((int)DxfCode.Visibility, 0));//可见对象
                selectOptions.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                // When TextType is Mtext, block references are left out of the filter. The
                // matching check at the BlockReference branch keeps the two in step.
                if (YCTSettings.Instance.TextType != FrameType.Mtext)
                {
                    selectOptions.Add(new TypedValue((int)DxfCode.Start, "INSERT"));
                }
                selectOptions.Add(new TypedValue((int)DxfCode.Start, "MTEXT"));
                selectOptions.Add(new TypedValue((int)DxfCode.Start, "TEXT"));
                selectOptions.Add(new TypedValue((int)DxfCode.Start, "ATTDEF"));//24.8.15增加对ATTDEF选项类型的选取
                selectOptions.Add(new TypedValue((int)DxfCode.Start, "TCH_MTEXT"));
                selectOptions.Add(new TypedValue((int)DxfCode.Start, "IAEC_MTEXT"));
                selectOptions.Add(new TypedValue((int)DxfCode.Start, "TCH_MTEXTNEW"));
                selectOptions.Add(new TypedValue((int)DxfCode.Start, "TCH_TEXT"));
                selectOptions.Add(new TypedValue((int)DxfCode.Start, "TCH_TEXTNEW"));
                selectOptions.Add(new TypedValue((int)DxfCode.Start, "IAEC_TEXT"));
                selectOptions.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                // These layer conditions are combined with the type group at the top level of the
                // filter, so only entities on one of the listed layers are selected. Each name is
                // passed through DwgHelper.EscapeLayerName before it becomes a filter value.
                if (ignoreLayerList.Length > 0)
                {
                    selectOptions.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                    foreach (var layerName in ignoreLayerList)
                    {
                        selectOptions.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(layerName)));
                    }
                    selectOptions.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                }
                var selectFilter = new SelectionFilter(selectOptions.ToArray());

                // 执行框选
                var selection = SelectCrossingPolygonByWcsBounds(ed, rectLeftButtom, rectRightTop, selectFilter);
                // Any status other than OK, including a cancelled or empty selection, skips the
                // transaction, logs a warning and returns the empty list.
                if (PromptStatus.OK == selection.Status)
                {
                    // 开始事务
                    using (var tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // 循环获取文本
                            int readedCount = 0;
                            // Once any TCH text reports that it needs escaping, later ImpEntity
                            // and ImpCurve objects no longer enter the TCH branch by type name.
                            // Only objects that TCHHelper.IsNativeMutiText accepts still get
                            // there.
                            bool needEscapeTchText = false;
                            foreach (var selectedObj in selection.Value)
                            {
                                readedCount++;
                                try
                                {
                                    // Opening with the last two arguments true lets erased objects
                                    // and objects on locked layers open without throwing. Erased
                                    // ones are then skipped just below.
                                    using (DBObject dbObj = tr.GetObject(selectedObj.ObjectId, OpenMode.ForRead, true, true))
                                    {
                                        if (dbObj.IsErased)
                                        {
                                            continue;
                                        }
                                        Extents3d? geometricExtent = null;//构造边界的框
                                        Point3d position = new Point3d();
                                        string text = string.Empty;//构造属性的字符串

                                        double rotationDegree = 0;

                                        // 属性块
                                        if (dbObj is AttributeDefinition)
                                        {
                                            var attDef = dbObj as AttributeDefinition;
                                            if (attDef.Visible)
                                            {
                                                // If reading Height throws, the exception is
                                                // swallowed and the attribute definition is still
                                                // processed. Only a readable height of zero or less
                                                // skips it.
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
                                                // TryGetExtent may give no value. In that case the
                                                // position-only path further down is used.
                                                geometricExtent = attDef.TryGetExtent(tr);
                                                position = attDef.Position;
                                                // For an attribute definition the collected text is
                                                // its Tag, not a value.
                                                text = attDef.Tag;
                                                rotationDegree = attDef.Rotation;
                                            }
                                        }
                                        // 普通文字
                                        else if (dbObj is DBText)
                                        {
                                            var dbText = dbObj as DBText;
                                            // Text on the "tormetro" layer is ignored in any letter
                                            // case. This excludes the plug-in's own marker text.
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
                                                geometricExtent = dbText.TryGetExtent(tr);
                                                position = dbText.Position;
                                                text = dbText.TextString;
                                                rotationDegree = dbText.Rotation;
                                            }
                                        }
                                        // 普通MText
                                        else if (dbObj is MText)
                                        {
                                            var dbMText = dbObj as MText;
                                            if (dbMText.Visible)
                                            {
                                                try
                                                {
                                                    // MText is skipped when either actual dimension is
                                                    // zero or negative. As with the other types, an
                                                    // exception while reading the size does not skip the
                                                    // object.
                                                    if (dbMText.ActualHeight <= 0 || dbMText.ActualWidth <= 0)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                                geometricExtent = dbMText.TryGetExtent(tr);
                                                position = dbMText.Location;
                                                text = dbMText.GetText();
                                                rotationDegree = dbMText.Rotation;
                                            }
                                        }
                                        // 块参照
                                        else if (dbObj is BlockReference)
                                        {
                                            var br = dbObj as BlockReference;
                                            if (YCTSettings.Instance.TextType != FrameType.Mtext &&
                                                br.Visible)
                                            {
                                                // The block's nested text is gathered by
                                                // SelectTexts, starting with an empty list of parent
                                                // references. The selection object is passed down so
                                                // nested text can reach ReadFrameText as well.
                                                // Nothing is added at this level, because text stays
                                                // empty.
                                                textList.AddRange(SelectTexts(rectLeftButtom, rectRightTop, br, new List<BlockReference>(), tr, selection));
                                            }
                                        }
                                        // 天正对象
                                        else if (!needEscapeTchText && (dbObj.GetType().FullName.Equals("GrxCAD.DatabaseServices.ImpEntity") || dbObj.GetType().FullName.Equals("GrxCAD.DatabaseServices.ImpCurve")) || TCHHelper.IsNativeMutiText(dbObj))
                                        {
                                            var tchObj = dbObj as Entity;
                                            if (tchObj.Visible)
                                            {
                                                string tchText;
                                                Point3d tchPosition;
                                                Point3d tchTextSize;
                                                bool tchNeedEscape;
                                                // The escape flag is merged into needEscapeTchText
                                                // even when no text is found. tchTextSize is read
                                                // but not used here, and the rotation stays 0 for
                                                // these objects.
                                                bool tchFound = TCHHelper.TryGetText(dbObj, out tchText, out tchPosition, out tchTextSize, out tchNeedEscape);
                                                needEscapeTchText |= tchNeedEscape;
                                                if (tchFound)
                                                {
                                                    geometricExtent = tchObj.TryGetExtent(tr);
                                                    position = tchPosition;
                                                    text = tchText;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any other entity type is dropped without logging.
                                            continue;    //不认识的对象
                                        }
                                        // This also drops invisible entities, zero-height text,
                                        // and TCH objects whose text lookup failed, because their
                                        // text was never set.
                                        if (string.IsNullOrEmpty(text))
                                        {
                                            continue;
                                        }
                                        if (selection != null)
                                        {
                                            // The identity matrix means no block transform is
                                            // applied, since this entity was selected directly and
                                            // not through a block reference. A null result is
                                            // dropped, and the rectangle test below is skipped
                                            // either way.
                                            var frameText = ReadFrameText(dbObj as Entity, text, position, selection, Matrix3d.Identity);
                                            if (frameText != null)
                                            {
                                                textList.Add(frameText);
                                            }
                                            continue;
                                        }

                                        // 取得有效的几何边界
                                        if (geometricExtent.HasValue)
                                        {
                                            // Size comes from the extents box, not from the text
                                            // height. For example, extents from (10,20) to (40,25)
                                            // give height 5 and width 30. An entity is kept only
                                            // when both sizes are positive and InWindow accepts
                                            // its extents.
                                            double height = Math.Abs(geometricExtent.Value.MaxPoint.Y - geometricExtent.Value.MinPoint.Y);
                                            double width = Math.Abs(geometricExtent.Value.MaxPoint.X - geometricExtent.Value.MinPoint.X);
                                            if (height > 0 && width > 0 && InWindow(geometricExtent.Value, rectLeftButtom.ToACPoint(), rectRightTop.ToACPoint()))
                                            {
                                                textList.Add(new TextData()
                                                {
                                                    Text = text,
                                                    Position = position.ToYCTPoint(),
                                                    Rotation = DwgHelper.GetLocalRotation(rotationDegree),
                                                    Height = height,
                                                    Width = width
                                                });
                                            }
                                        }
                                        // 取不到Extend，用对象的原点
                                        else if (InWindow(position, rectLeftButtom.ToACPoint(), rectRightTop.ToACPoint()))
                                        {
                                            // Without extents, only text and position are filled
                                            // in. Rotation, height and width keep their defaults,
                                            // and the entity is kept if InWindow accepts its
                                            // position.
                                            textList.Add(new TextData()
                                            {
                                                Text = text,
                                                Position = position.ToYCTPoint(),
                                            });
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    // A failure on one object is logged and the loop moves on to
                                    // the next one.
                                    Welnolia.Tormetro.Core.Common.Logger.Default.Error("SelectTextsInViewByTextBound", ex);
                                }
                                if (readedCount % 10 == 0)
                                {
                                    // Pumping Windows messages every tenth object keeps the host
                                    // UI responsive during large selections.
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }
                        }
                        finally
                        {
                            // The transaction is committed in finally, so it ends the same way
                            // whether or not the loop threw. Objects were only opened for reading.
                            tr.Commit();
                        }
                    }
                }
                else
                {
                    Welnolia.Tormetro.Core.Common.Logger.Default.WarnFormat("Select no objects.");
                }
            }
            return textList;
        }

        /// <summary>
        ///  用属性名称识别的方式读取文字属性
        /// </summary>
        /// <param name="frameBound"></param>
        /// <returns></returns>
        public IEnumerable<TextData> SelectTextsInViewByAttName(YCRect frameBound, string attName)
        {
            // The public entry passes a null selection, so a match is checked against frameBound
            // by InWindow.
            return SelectTextsInViewByAttName(frameBound, attName, null);
        }

        private IEnumerable<TextData> SelectTextsInViewByAttName(YCRect frameBound, string attName, FrameTextSelection selection)
        {
            // Both a frame rectangle and a non-empty attribute name are required. Otherwise an
            // empty list is returned before the document is touched.
            if (frameBound == null || string.IsNullOrEmpty(attName))
            {
                return new List<TextData>();
            }

            // 忽略以下选框中的图层
            var ignoreLayerList = string.IsNullOrEmpty(YCTSettings.Instance.SmartTumingtuhaoLayer) ? new string[0] : YCTSettings.Instance.SmartTumingtuhaoLayer.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            var rectLeftButtom = frameBound.LeftBottom;
            var rectRightTop = frameBound.RightTop;
            // 文字列表
            var textList = new List<TextData>();
            // 锁定文档
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                // 编辑器
                Editor ed = doc.Editor;
                // 创建一个结果缓冲区，使用类型和图层作为过滤条件
                var selectOptions = new List<TypedValue>();
                // Selects any block reference, or an attribute definition whose tag group equals
                // attName. The ignore-layer group added below further restricts both kinds.
                selectOptions.AddRange(new TypedValue[]
                {
                    new TypedValue((int)DxfCode.Visibility, 0),//可见对象
                    new TypedValue((int)DxfCode.Operator, "<or"),
                    new TypedValue((int)DxfCode.Start, "INSERT"),
                    new TypedValue((int)DxfCode.Operator, "<and"),
                    new TypedValue((int)DxfCode.Start, "ATTDEF"),
                    new TypedValue((int)DxfCode.AttributeTag, attName),
                    new TypedValue((int)DxfCode.Operator, "and>"),
                    new TypedValue((int)DxfCode.Operator, "or>"),
                });
                if (ignoreLayerList.Length > 0)
                {
                    selectOptions.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                    foreach (var layerName in ignoreLayerList)
                    {
                        selectOptions.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(layerName)));
                    }
                    selectOptions.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                }
                var selectFilter = new SelectionFilter(selectOptions.ToArray());
                // 执行框选
                var selection = SelectCrossingPolygonByWcsBounds(ed, rectLeftButtom, rectRightTop, selectFilter);
                if (PromptStatus.OK == selection.Status)
                {
                    // 开始事务
                    using (var tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // 循环获取文本
                            int readedCount = 0;
                            foreach (var selectedObj in selection.Value)
                            {
                                readedCount++;
                                // This loop has no per-object try/catch, so an exception here
                                // leaves the loop. The finally block still commits the
                                // transaction, and the exception then propagates to the caller.
                                using (DBObject dbObj = tr.GetObject(selectedObj.ObjectId, OpenMode.ForRead, true, true))
                                {
                                    if (dbObj.IsErased)
                                    {
                                        continue;
                                    }
                                    Extents3d? geometricExtent = null;//构造边界的框
                                    Point3d position = new Point3d();
                                    string text = string.Empty;//构造属性的字符串
                                    double rotationDegree = 0;

                                    // Stays null for every type except AttributeDefinition.
                                    // Because text is filled in only for visible attribute
                                    // definitions, the comparison at the attName check only runs
                                    // with dbAtt set.
                                    AttributeDefinition dbAtt = null;
                                    // 属性块
                                    if (dbObj is AttributeDefinition)
                                    {
                                        dbAtt = dbObj as AttributeDefinition;
                                        if (dbAtt.Visible)
                                        {
                                            try
                                            {
                                                if (dbAtt.Height <= 0)
                                                {
                                                    continue;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            geometricExtent = dbAtt.TryGetExtent(tr);
                                            position = dbAtt.Position;
                                            text = dbAtt.Tag;
                                            rotationDegree = dbAtt.Rotation;
                                        }
                                    }
                                    // 块参照
                                    else if (dbObj is BlockReference)
                                    {
                                        var br = dbObj as BlockReference;
                                        if (br.Visible)
                                        {
                                            // The first block reference that yields a frame text
                                            // through SelectTextsUseAtt ends the whole scan. At
                                            // most one result comes from this path.
                                            var frameText = SelectTextsUseAtt(rectLeftButtom, rectRightTop, br, new List<BlockReference>(), tr, attName, selection);
                                            if (frameText != null)
                                            {
                                                textList.Add(frameText);
                                                break;
                                            }
                                        }
                                    }

                                    //不认识的对象：排除

                                    if (string.IsNullOrEmpty(text))
                                    {
                                        continue;
                                    }

                                    // Compares attName with the definition's TextString using
                                    // UtilityHelper.EqualsAttName, while the stored text is its
                                    // Tag.
                                    if (Welnolia.Tormetro.Core.Common.UtilityHelper.EqualsAttName(attName, dbAtt.TextString))
                                    {
                                        if (selection != null)
                                        {
                                            var frameText = ReadFrameText(dbAtt, text, position, selection, Matrix3d.Identity);
                                            if (frameText != null)
                                            {
                                                textList.Add(frameText);
                                                // A ReadFrameText hit ends the scan. A null result
                                                // continues with the next selected object, so the
                                                // rectangle test is never used when a selection is
                                                // present.
                                                break;
                                            }
                                            continue;
                                        }

                                        // 取得有效的几何边界
                                        if (geometricExtent.HasValue)
                                        {
                                            if (InWindow(geometricExtent.Value, rectLeftButtom.ToACPoint(), rectRightTop.ToACPoint()))
                                            {
                                                double height = Math.Abs(geometricExtent.Value.MaxPoint.Y - geometricExtent.Value.MinPoint.Y);
                                                double width = Math.Abs(geometricExtent.Value.MaxPoint.X - geometricExtent.Value.MinPoint.X);
                                                if (height > 0 && width > 0)
                                                {
                                                    textList.Add(new TextData()
                                                    {
                                                        Text = text,
                                                        Position = position.ToYCTPoint(),
                                                        Rotation = DwgHelper.GetLocalRotation(rotationDegree),
                                                        Height = height,
                                                        Width = width
                                                    });
                                                }
                                                // Once the extents pass InWindow, the loop ends even
                                                // if a zero height or width kept the entry out of
                                                // the list. Such a case returns nothing from this
                                                // match.
                                                break;
                                            }
                                        }
                                        // 取不到Extend，用对象的原点
                                        else if (InWindow(position, rectLeftButtom.ToACPoint(), rectRightTop.ToACPoint()))
                                        {
                                            // Without extents, the first definition whose position
                                            // passes InWindow is returned, with only text and
                                            // position set, and the scan stops.
                                            textList.Add(new TextData() { Text = text, Position = position.ToYCTPoint() });
                                            break;
                                        }
                                    }
                                }
                                if (readedCount % 10 == 0)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }
                        }
                        finally
                        {
                            tr.Commit();
                        }
                    }
                }
                else
                {
                    Welnolia.Tormetro.Core.Common.Logger.Default.WarnFormat("Select no objects.");
                }
            }
            // Holds at most one entry, because every successful match above breaks out of the
            // loop.
            return textList;
        }

        /// <summary>
        /// 用图层名称识别的方式读取文字属性
        /// </summary>
        /// <param name="frameBound"></param>
        /// <param name="layerName"></param>
        /// <returns></returns>
        public IEnumerable<TextData> SelectTextsInViewByLayerName(YCRect frameBound, string layerName)
        {
            // The public entry passes a null selection to the private layer-name overload, so
            // matches there are judged against frameBound.
            return SelectTextsInViewByLayerName(frameBound, layerName, null);
        }
    }
}

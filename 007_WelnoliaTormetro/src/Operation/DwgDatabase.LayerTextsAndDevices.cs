/*
 * Reads and changes the active CAD drawing: collects text on a layer inside a frame rectangle,
 * lists plot style sheets and plot devices, extracts and recognises frame block references, zooms
 * to an object, erases frames and writes extension data onto a frame.
 * SelectTextsInViewByLayerName, FocusOnObject, CleanFrame and SetFrameExData lock the active
 * document and open objects through a transaction. Frames are recognised by keys in a block
 * reference's extension dictionary: IsFrameBlock resolves YCT_FRAME against a FrameCollection and
 * reads YCT_FRAME_SCALE, CleanFrame erases references carrying YCT_FRAME, and SetFrameExData
 * writes Xrecords into that same dictionary. The plot device methods share _availableDevices: they
 * match its entries against device names without extension and order results by it. The
 * ExtractFrameBlocks overloads pass their work to InternalExtractFrameBlocks and move onto the
 * main thread through CyvovelHelper when needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Internal;

namespace Welnolia.Tormetro.Operation
{
    partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Collects text on layerName that lies in frameBound. A crossing selection over the frame
        /// bounds uses a type and layer filter, and each hit is read according to its type. If
        /// selection is given, the hit goes to ReadFrameText. Otherwise the method checks the hit
        /// against the window and measures it itself. Block references found by the filter are
        /// expanded through SelectTextsUseLayer, and their results are added without the checks
        /// below.
        /// </summary>
        IEnumerable<TextData> SelectTextsInViewByLayerName(Rectangle frameBound, string layerName, FrameTextSelection selection)
        {
            // A null frame or an empty layer name gives an empty list before the document is
            // locked or anything is selected.
            if (frameBound == null || string.IsNullOrEmpty(layerName))
            {
                return new List<TextData>();
            }

            // The frame-layer setting is a '|'-separated list that is lower-cased, with empty
            // pieces dropped. For example "TK||Frame" gives ["tk", "frame"]. An empty setting
            // gives no extra layers.
            var frameTumingtuhaoLayers = string.IsNullOrEmpty(YCTSettings.Instance.SmartTumingtuhaoLayer)
                ? new string[0]
                : YCTSettings.Instance.SmartTumingtuhaoLayer.ToLower().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            var leftBottom = frameBound.LeftBottom;
            var rightTop = frameBound.RightTop;
            var results = new List<TextData>();

            // The active document stays locked for the whole selection and read, and is released
            // when the using block ends, also on exceptions.
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var ed = doc.Editor;
                List<TypedValue> filter = new List<TypedValue>();
                // DXF group 60 with value 0 limits the selection to visible entities. Visibility
                // is tested again for each entity below.
                filter.Add(new TypedValue(60, 0));
                // The outer OR joins two branches: block references on the frame layers, when the
                // text type is not Block, and text-like entities on the requested layer.
                filter.Add(new TypedValue((int)DxfCode.Operator, "<or"));

                // Block references are selected only for non-Block text types, because only then
                // is frame text read from inside blocks. With Block, the OR holds just the text
                // branch.
                if (YCTSettings.Instance.TextType != FrameType.Block)
                {
                    // The block branch requires an INSERT. When frame layers are configured, it
                    // also requires a layer equal to layerName or to one of those layers. With no
                    // frame layers configured, INSERTs on any layer pass this branch.
                    filter.Add(new TypedValue((int)DxfCode.Operator, "<and"));
                    //块参照
                    filter.Add(new TypedValue((int)DxfCode.Start, "INSERT"));
                    //图框所在图层
                    if (frameTumingtuhaoLayers.Length > 0)
                    {
                        filter.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                        filter.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(layerName)));
                        foreach (var l in frameTumingtuhaoLayers)
                        {
                            filter.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(l)));
                        }

                        filter.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                    }

                    filter.Add(new TypedValue((int)DxfCode.Operator, "and>"));
                }

                // The text branch accepts any of the listed text types, including the TCH_ ones,
                // but only on layerName.
                filter.Add(new TypedValue((int)DxfCode.Operator, "<and"));
                filter.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                filter.Add(new TypedValue((int)DxfCode.Start, "MTEXT"));
                filter.Add(new TypedValue((int)DxfCode.Start, "TEXT"));
                filter.Add(new TypedValue((int)DxfCode.Start, "ATTDEF"));
                filter.Add(new TypedValue((int)DxfCode.Start, "TCH_MTEXT"));
                filter.Add(new TypedValue((int)DxfCode.Start, "TCH_MTEXTNEW"));
                filter.Add(new TypedValue((int)DxfCode.Start, "TCH_TEXT"));
                filter.Add(new TypedValue((int)DxfCode.Start, "TCH_TEXTNEW"));
                filter.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                filter.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(layerName)));
                filter.Add(new TypedValue((int)DxfCode.Operator, "and>"));
                filter.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                SelectionFilter valf = new SelectionFilter(filter.ToArray());
                // A crossing selection also returns entities that only touch the region. When
                // selection is null, the InWindow tests below drop those.
                var res = SelectCrossingPolygonByWcsBounds(ed, leftBottom, rightTop, valf);

                if (res.Status == PromptStatus.OK)
                {
                    // This flag is set as soon as any TCH text reads as encrypted and is never
                    // reset. After that, later ImpEntity hits that are not native multi-text are
                    // skipped, so the result depends on the order of the selection set.
                    bool encryptTCHText = false; // 判断是否包含加密的天正文字
                    using (var tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            foreach (SelectedObject id in res.Value)
                            {
                                using (var ent = tr.GetObject(id.ObjectId, OpenMode.ForRead, true, true))
                                {
                                    if (ent.IsErased)
                                        continue;

                                    Extents3d? box = null;
                                    Point3d position = new Point3d();
                                    string text = string.Empty;
                                    double angle = 0;

                                    // Each text branch fills box, position, text and angle only
                                    // when the entity is visible and on layerName, compared
                                    // case-insensitively. Otherwise text stays empty, and the
                                    // empty-text test below drops the hit.
                                    if (ent is AttributeDefinition)
                                    {
                                        AttributeDefinition dbText = ent as AttributeDefinition;
                                        if (dbText.Visible)
                                        {
                                            if (layerName.Equals(dbText.Layer, System.StringComparison.OrdinalIgnoreCase))
                                            {
                                                // A zero or negative height skips the entity. An
                                                // exception while reading the height is swallowed,
                                                // and the entity is kept.
                                                try
                                                {
                                                    if (dbText.Height <= 0)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                catch { }
                                                box = dbText.TryGetExtent(tr);
                                                position = dbText.Position;
                                                text = dbText.Tag; // ATT二次定义时默认值不起作用，如果需要属性值参与，需要用AttributeReference
                                                angle = dbText.Rotation;
                                            }
                                        }
                                    }
                                    else if (ent is DBText)
                                    {
                                        DBText dbText = ent as DBText;
                                        if (dbText.Visible)
                                        {
                                            if (layerName.Equals(dbText.Layer, System.StringComparison.OrdinalIgnoreCase))
                                            {

                                                try
                                                {
                                                    if (dbText.Height <= 0)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                catch { }
                                                box = dbText.TryGetExtent(tr);
                                                position = dbText.Position;
                                                text = dbText.TextString;
                                                angle = dbText.Rotation;
                                            }
                                        }
                                    }
                                    else if (ent is MText)
                                    {
                                        MText dbText = ent as MText;
                                        if (dbText.Visible)
                                        {
                                            if (layerName.Equals(dbText.Layer, System.StringComparison.OrdinalIgnoreCase))
                                            {
                                                // MText is judged by its measured ActualHeight and
                                                // ActualWidth, so text where either is zero is
                                                // skipped.
                                                try
                                                {
                                                    if (dbText.ActualHeight <= 0 || dbText.ActualWidth <= 0)
                                                    {
                                                        continue; // 为文本做一个容错处理，实际测量文本宽高不能小于设置的最小值                                                       
                                                    }
                                                }
                                                catch { }
                                                box = dbText.TryGetExtent(tr);
                                                position = dbText.Location;
                                                text = dbText.GetText();
                                                angle = dbText.Rotation;
                                            }
                                        }
                                    }
                                    else if (ent is BlockReference)
                                    {
                                        BlockReference blockRef = ent as BlockReference;

                                        //文本来自块参照
                                        //图框由于天正块参照时找不到文本对应的块名，先用全部块
                                        if (YCTSettings.Instance.TextType != FrameType.Block && blockRef.Visible)
                                        {
                                            // Texts inside the reference are collected with the
                                            // same frame corners, transaction, layer and
                                            // selection, starting from a new empty list of
                                            // references. Because the loop continues right after,
                                            // they skip the empty-text, window and size checks
                                            // below.
                                            results.AddRange(SelectTextsUseLayer(leftBottom, rightTop, blockRef, new List<BlockReference>(), tr, layerName, selection));
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        // Entities of no known text type are compared by full type
                                        // name. Only ImpEntity is read as TCH text; any other type
                                        // keeps empty text and is dropped.
                                        if (ent.GetType().FullName.Equals("EvnoTec.ZwCAD.DatabaseServices.ImpEntity"))
                                        {
                                            //天正块中块
                                            //如果加密状态下且不包含任何文字，那么结束新天正文字判断
                                            if (encryptTCHText && !TCHHelper.IsNativeMutiText(ent))
                                            {
                                                continue;
                                            }
                                            //天正文字
                                            Entity dbText = ent as Entity;
                                            if (!dbText.Visible || !layerName.Equals(dbText.Layer, System.StringComparison.OrdinalIgnoreCase))
                                            {
                                                continue;
                                            }
                                            string str;
                                            Point3d minPoint, maxPoint;
                                            bool encrypt;
                                            // TryGetText returns the string, a min/max point pair
                                            // and an encrypted flag. That flag is merged into
                                            // encryptTCHText even when reading fails.
                                            bool result = TCHHelper.TryGetText(ent, out str, out minPoint, out maxPoint, out encrypt);
                                            encryptTCHText |= encrypt;
                                            if (!result)
                                            {
                                                continue;
                                            }
                                            box = dbText.TryGetExtent(tr);
                                            // The lower corner from TryGetText becomes the
                                            // position, and the angle is left at 0 for these
                                            // entities.
                                            position = minPoint;
                                            text = str;
                                        }
                                    }

                                    // Empty text covers hidden entities, other layers, types that
                                    // were not read and strings that are really empty.
                                    if (string.IsNullOrEmpty(text))
                                    {
                                        continue;
                                    }

                                    if (selection != null)
                                    {
                                        // With a selection, ReadFrameText decides whether and how
                                        // the text is kept, using an identity transform so
                                        // positions are taken as selected. The window and size
                                        // checks below do not run for this path.
                                        var t = ReadFrameText(ent as Entity, text, position, selection, EvnoTec.ZaldeLix.Geometry.Matrix3d.Identity);
                                        if (t != null)
                                        {
                                            results.Add(t);
                                        }
                                        continue;
                                    }

                                    // With extents, InWindow must accept the box against the frame
                                    // corners, and both box sides must be positive. Height and
                                    // width come from the box, not from the entity's own height.
                                    if (box.HasValue && box != null)
                                    {
                                        if (InWindow((Extents3d)box, GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop), 1) == false)
                                        {
                                            continue;
                                        }
                                        // For example, a box from (10,20) to (40,25) gives a
                                        // height of 5 and a width of 30. A box of zero height,
                                        // such as one from (10,20) to (40,20), is dropped.
                                        double cxheight = Math.Abs(((Extents3d)box).MaxPoint.Y - ((Extents3d)box).MinPoint.Y);
                                        double cxwidth = Math.Abs(((Extents3d)box).MaxPoint.X - ((Extents3d)box).MinPoint.X);
                                        if (cxheight <= 0 || cxwidth <= 0)
                                        {
                                            continue; // 为文本做一个容错处理，实际测量文本宽高不能小于设置的最小值                                                       
                                        }
                                        results.Add(new TextData
                                        {
                                            Text = text,
                                            Position = GeometryConverter.ToYCTPoint(position),
                                            Rotation = DwgHelper.GetLocalRotation(angle),
                                            Height = cxheight,
                                            Width = cxwidth
                                        });
                                    }
                                    else
                                    {
                                        // Without extents, only the point is tested. The result
                                        // holds just text and position, with rotation, height and
                                        // width left at their defaults.
                                        if (InWindow(position, GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop), 1) == false)
                                        {
                                            continue;
                                        }

                                        results.Add(new TextData
                                        {
                                            Text = text,
                                            Position = GeometryConverter.ToYCTPoint(position)
                                        });
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Committed in finally, so an exception in the loop still ends the
                            // transaction before it propagates.
                            tr.Commit();
                        }
                    }
                }
                else
                {
                    // A selection that did not return OK only logs a warning, and the method still
                    // returns the empty list.
                    Logger.Default.WarnFormat("Select no objects.");
                }
            }

            return results;
        }


        /// <summary>
        /// Lists plot style sheets that match the drawing's style mode, comparing lower-cased
        /// names. It keeps .ctb files when PSTYLEMODE is 1 and .stb files when it is 0. Other
        /// extensions are ignored, and any other mode value gives an empty list.
        /// </summary>
        public IEnumerable<string> GetStyleSheets()
        {
            var styleSheets = new List<string>();
            try
            {
                short pStypeMode = 0;
                try
                {
                    // If the variable cannot be read, the failure is logged and reported. The mode
                    // then stays 0, so .stb sheets are listed.
                    pStypeMode = Convert.ToInt16(Application.GetSystemVariable("PSTYLEMODE"));
                }
                catch (Exception e)
                {
                    Logger.Default.Warn("读取系统变量PSTYLEMODE失败", e);
                    new ExceptionAnalyticsItem(e, "读取系统变量PSTYLEMODE", false).UploadAsync();
                }
                foreach (var style in PlotSettingsValidator.Current.GetPlotStyleSheetList())
                {
                    if (pStypeMode == 1 & style.ToLower().EndsWith(".ctb"))
                    {
                        styleSheets.Add(style);
                    }
                    else if (pStypeMode == 0 & style.ToLower().EndsWith(".stb"))
                    {
                        styleSheets.Add(style);
                    }
                }

            }
            catch (Exception e)
            {
                // Any other error is logged, and whatever was gathered so far is returned; the
                // method does not throw.
                Logger.Default.Error("GetStyleSheets error", e);
            }
            return styleSheets;
        }

        public IEnumerable<string> GetYctAvaiableDevices()
        {
            // Returns a new list, so callers cannot change _availableDevices through it.
            return _availableDevices.ToList();
        }

        /// <summary>
        /// Builds the plot device list. Devices whose names without extension appear in
        /// _availableDevices come first, in that list's order. All other devices follow in the
        /// order found, each prefixed with "[其他]". For example, devices "A.pc3", "X.pc3" and
        /// "B.pc3" with _availableDevices ["B", "A"] give ["B.pc3", "A.pc3", "[其他]X.pc3"].
        /// </summary>
        public IEnumerable<string> GetPlotDevices()
        {
            List<string> remain = new List<string>();
            // res maps a name without extension to its full device name. remain keeps the
            // unmatched full names without duplicates.
            Dictionary<string, string> res = new Dictionary<string, string>();
            foreach (var var in PlotSettingsValidator.Current.GetPlotDeviceList())
            {
                // 如果出图设备中有"无"设备，不再添加; 分连两步判断主要因为若设备名称中包含（）时，会导致parse失败
                if (var == "无" || var == "(无)")
                {
                    continue;
                }

                // The English placeholder names are compared case-insensitively, while the Chinese
                // ones must match exactly.
                if (var.ToLower() == "none" || var.ToLower() == "(none)")
                {
                    continue;
                }

                if (var.ToLower() == "empty" || var.ToLower() == "(empty)")
                {
                    continue;
                }

                var deviceWithoutExt = PathHelper.GetFileNameWithoutExtension(var);
                if (_availableDevices.Contains(deviceWithoutExt))
                {
                    res.Add(deviceWithoutExt, var);
                }
                else
                {
                    if (!remain.Contains(var))
                    {
                        remain.Add(var);
                    }
                }
            }

            // 若失败重试，若不加载设备，打印机列表更新会存在延迟
            if (res.Count < 1)
            {
                // The list is refreshed once and scanned again. remain still holds the entries
                // from the first pass, and its Contains check stops them from being added twice.
                // If nothing matches even after the refresh, the result holds only prefixed
                // entries.
                RefreshDevicesList();
                foreach (var var in PlotSettingsValidator.Current.GetPlotDeviceList())
                {
                    // 如果出图设备中有"无"设备，不再添加; 分连两步判断主要因为若设备名称中包含（）时，会导致parse失败
                    if (var == "无" || var == "(无)")
                    {
                        continue;
                    }

                    if (var.ToLower() == "none" || var.ToLower() == "(none)")
                    {
                        continue;
                    }

                    if (var.ToLower() == "empty" || var.ToLower() == "(empty)")
                    {
                        continue;
                    }

                    var deviceWithoutExt = PathHelper.GetFileNameWithoutExtension(var);
                    if (_availableDevices.Contains(deviceWithoutExt))
                    {
                        res.Add(deviceWithoutExt, var);
                    }
                    else
                    {
                        if (!remain.Contains(var))
                        {
                            remain.Add(var);
                        }
                    }
                }
            }

            // Iterating _availableDevices rather than res fixes the output order to the configured
            // order.
            var final = _availableDevices.Where(p => res.ContainsKey(p)).Select(p => res[p]).ToList();

            if (remain.Count > 0)
            {
                final.AddRange(remain.Select(p => "[其他]" + p).ToList());
            }
            return final;
        }

        /// <summary>
        /// Applied to GetPlotDevices output, this keeps the matched devices and drops the "[其他]"
        /// entries, unless a prefixed name is itself listed in _availableDevices.
        /// </summary>
        public IEnumerable<string> GetYctPlotDevices()
        {
            return GetYctPlotDevices(GetPlotDevices());
        }

        public IEnumerable<string> GetYctPlotDevices(IEnumerable<string> allDevices)
        {
            // The match uses the name without extension, the same key GetPlotDevices uses.
            return allDevices.Where(p => _availableDevices.Contains(PathHelper.GetFileNameWithoutExtension(p))).ToList();
        }

        /// <summary>
        /// Failures are logged and swallowed, so GetPlotDevices goes on with whatever list the
        /// validator returns next.
        /// </summary>
        void RefreshDevicesList()
        {
            try
            {
                AppHelper.AcadInfo.RefreshPlotterConfig(); //打印机列表Dirty,重置为Clean,重读列表
            }
            catch (Exception e)
            {
                Logger.Default.Error("刷新打印设备列表失败", e);
            }
        }

        /// <summary>
        /// The string is handed to the active document's SendStringToExecute; no result or status
        /// comes back to the caller.
        /// </summary>
        public void RunCommand(string command)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute(command, false, false, false);
        }

        /// <summary>
        /// Extracts frames from the spaces that GetPrintRangeSpaceNames returns, with no per-space
        /// id filter. When invoking is needed, both the space lookup and the extraction run inside
        /// the same main-thread call.
        /// </summary>
        public IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress)
        {

            IEnumerable<FrameBlock> result = null;

            // Database access must run on the CAD main thread. When the caller is on another
            // thread, the work is marshalled with CyvovelHelper.Invoke, and result is assigned inside
            // the callback before it is returned.
            if (CyvovelHelper.NeedInvoke)
            {
                CyvovelHelper.Invoke(() =>
                {

                    var spaceNames = GetPrintRangeSpaceNames();
                    result = InternalExtractFrameBlocks(spaceNames, frameCollection, null, context, frameReadProgress);
                });
            }
            else
            {
                var spaceNames = GetPrintRangeSpaceNames();
                result = InternalExtractFrameBlocks(spaceNames, frameCollection, null, context, frameReadProgress);
            }
            return result;
        }

        /// <param name="spaceNames">空间（布局空间或模型空间）名称集合，名称可以是模糊匹配模式,如果会传，则遍历所有空间查找图框</param>
        public IEnumerable<FrameBlock> ExtractFrameBlocks(List<string> spaceNames, Core.Entity.FrameCollection frameCollection, AsyncContext context, Core.Entity.FrameReadProgress frameReadProgress)
        {

            IEnumerable<FrameBlock> result = null;

            if (CyvovelHelper.NeedInvoke)
            {
                CyvovelHelper.Invoke(() =>
                {
                    result = InternalExtractFrameBlocks(spaceNames, frameCollection, null, context, frameReadProgress);
                });
            }
            else
            {
                result = InternalExtractFrameBlocks(spaceNames, frameCollection, null, context, frameReadProgress);
            }
            return result;
        }


        /// <param name="idDic">key 为空间名， value 为该空间名对应的图框id</param>
        public IEnumerable<FrameBlock> ExtractFrameBlocks(Core.Entity.FrameCollection frameCollection, Dictionary<string, List<long>> idDic, AsyncContext context, Core.Entity.FrameReadProgress frameReadProgress)
        {
            IEnumerable<FrameBlock> result = null;

            if (CyvovelHelper.NeedInvoke)
            {
                CyvovelHelper.Invoke(() =>
                {
                    result = InternalExtractFrameBlocks(new List<string>(idDic.Keys), frameCollection, idDic, context, frameReadProgress);
                });
            }
            else
            {
                result = InternalExtractFrameBlocks(new List<string>(idDic.Keys), frameCollection, idDic, context, frameReadProgress);
            }
            return result;
        }


        #region Frame
        /// <summary>
        /// Decides whether a block reference is a registered frame by its extension dictionary. If
        /// it is, the method returns the frame, scale, insertion point, rotation and bounds. The
        /// outputs start as null, scale 1.0 and Rotation0, and keep those values on the early
        /// returns. When bounds cannot be computed, frame, position and rotation are already set,
        /// but false is returned.
        /// </summary>
        public static bool IsFrameBlock(BlockReference blockRef, FrameCollection frameCollection, Transaction tx, out Frame frame, out double scale, out Point3D position, out Rotation rotation, out Rectangle frameRect)
        {
            frame = null;
            scale = 1.0;
            position = null;
            rotation = Rotation.Rotation0;
            frameRect = null;
            // Rejected before anything is opened: erased references, references with no block
            // definition or an erased one, and references without an extension dictionary.
            if (blockRef.IsErased || blockRef.BlockTableRecord.IsNull || blockRef.BlockTableRecord.IsErased || blockRef.ExtensionDictionary.IsNull)
                return false;
            using (var extDic = tx.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
            {
                string strScale, strFrameGuid;
                // A missing YCT_FRAME_SCALE keeps scale at 1.0. A present value that does not
                // parse leaves 0, because double.TryParse writes 0 on failure. For example "2.5"
                // gives 2.5 and "abc" gives 0.
                if (DwgHelper.GetTextValue(tx, extDic, "YCT_FRAME_SCALE", out strScale))
                {
                    double.TryParse(strScale, out scale);
                }
                // YCT_FRAME must parse as a decimal id, which is looked up in frameCollection. An
                // id with no stored frame rejects the block, and a missing or unparsable key falls
                // through to the final false.
                if (DwgHelper.GetTextValue(tx, extDic, "YCT_FRAME", out strFrameGuid)
                    && decimal.TryParse(strFrameGuid, out var id))
                {
                    //图块变换之前就存储了所以支持01版本
                    frame = frameCollection.ResolveStoredFrame(id);
                    if (frame == null)
                    {
                        return false;//不是有效的且有定义注册号的新版本图框图块
                    }
                    #region Frame Geometry

                    var isAligned = false;
                    var origin = blockRef.Position;
                    position = new Point3D(origin.X, origin.Y, origin.Z);
                    rotation = blockRef.GetYCTRotation();
                    var frameBounds = blockRef.TryGetExtentByPolylineFast(tx, ref isAligned);
                    // Without bounds the block is rejected, even though a frame was resolved.
                    if (!frameBounds.HasValue)
                    {
                        return false;
                    }
                    // frameRect takes the min and max corners of the extents, converted to the YCT
                    // point type.
                    frameRect = new Rectangle()
                    {
                        LeftBottom = frameBounds.Value.MinPoint.ToYCTPoint(),
                        RightTop = frameBounds.Value.MaxPoint.ToYCTPoint(),
                    };


                    #endregion
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Zooms the current view to the extents of the object with the given handle value. The
        /// view is left unchanged if the handle resolves to no object or to an erased one, if the
        /// object is not an entity, or if it has no extents.
        /// </summary>
        public void FocusOnObject(long id)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var ed = doc.Editor;
                var db = doc.Database;
                // The long is turned into a handle and resolved in the active document's database.
                var handle = new Handle(id);
                var objId = db.GetObjectId(false, handle, 0);
                if (objId == ObjectId.Null || objId.IsErased)
                {
                    return;
                }
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        using (Entity obj = tr.GetObject(objId, OpenMode.ForRead, true, true) as Entity)
                        {
                            if (obj != null)
                            {
                                using (var viewTable = doc.Editor.GetCurrentView())
                                {
                                    var entityBounds = obj.TryGetExtent(tr);
                                    if (!entityBounds.HasValue || entityBounds == null)
                                    {
                                        return;
                                    }
                                    var maxPoint = entityBounds.Value.MaxPoint;
                                    var minPoint = entityBounds.Value.MinPoint;
                                    // The center is taken relative to the view target, and the
                                    // width and height equal the extents. For example, extents
                                    // (100,200)-(300,260) with target (0,0) give center (200,230),
                                    // width 200 and height 60.
                                    viewTable.CenterPoint = new Point2d((maxPoint.X + minPoint.X) / 2 - viewTable.Target.X, (maxPoint.Y + minPoint.Y) / 2 - viewTable.Target.Y);
                                    viewTable.Width = maxPoint.X - minPoint.X;
                                    viewTable.Height = maxPoint.Y - minPoint.Y;
                                    doc.Editor.SetCurrentView(viewTable);

                                }
                            }
                        }
                    }
                    finally
                    {
                        // Committed in finally, so this also runs on the early return when extents
                        // are missing.
                        tr.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Erases every block reference that carries a YCT_FRAME key in its extension dictionary
        /// and returns how many were erased. The search walks all block table records, so
        /// references inside block definitions are found as well as those in model and paper space.
        /// </summary>
        public int CleanFrame()
        {
            var cleanTotalCount = 0;
            var anyError = false;
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var db = doc.Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {

                    // 1. 从Block表开始，遍历每一个块表记录
                    var btable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    foreach (var btrid in btable)
                    {
                        var btrecord = (BlockTableRecord)tr.GetObject(btrid, OpenMode.ForRead);
                        if (btrecord.IsFromExternalReference || btrecord.IsFromOverlayReference || btrecord.IsDependent)
                        {
                            //不更新外部引用，叠加引用或隐含块
                            continue;
                        }
                        //2. 从BlockTableRecord中开始遍历，得到实体。这个实体中块定义中的实体，与平常常见的并不同
                        foreach (var entid in btrecord)
                        {
                            // Each entity is handled in its own try block. A failure is logged and
                            // recorded in anyError without stopping the rest.
                            try
                            {
                                var brf = tr.GetObject(entid, OpenMode.ForRead) as BlockReference;
                                if (brf == null || brf.IsErased || brf.ExtensionDictionary.IsNull)
                                {
                                    continue;
                                }
                                var extDid = tr.GetObject(brf.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                                if (extDid.Contains("YCT_FRAME"))
                                {
                                    // The reference is upgraded to write only once it is known to
                                    // be erased.
                                    brf.UpgradeOpen();
                                    brf.Erase();
                                    cleanTotalCount++;
                                }
                            }
                            catch (Exception e)
                            {
                                anyError = true;
                                Logger.Default.Error("CleanFrame Erase error", e);
                            }
                        }
                    }
                    // The commit comes after the loop, so successful erasures are kept even when
                    // some entities failed.
                    tr.Commit();
                }

                // The regen redraws the drawing so the erased frames disappear from the screen.
                doc.Editor.Regen();
            }

            if (anyError)
            {
                // This is thrown after the commit and regen. The caller gets the exception instead
                // of the count, and the erasures that did succeed stay in the drawing.
                throw new InvalidOperationException("部分易出图图幅未能清理，请查看日志后重试。");
            }


            return cleanTotalCount;
        }
        #endregion

        /// <summary>
        /// Stores dataVal under dataKey in the extension dictionary of the block reference with the
        /// given handle value, creating the dictionary if needed. An existing entry with the same
        /// key is replaced. Throws ArgumentException when the handle resolves to no id or the
        /// object is not a block reference.
        /// </summary>
        public void SetFrameExData(long frameObjID, string dataKey, string dataVal)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var db = doc.Database;
                ObjectId id = db.GetObjectId(false, new Handle(frameObjID), 0);
                if (id.IsNull)
                {
                    throw new ArgumentException("Invalid frame object id.");
                }
                using (doc.LockDocument())
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The reference is opened for read even though
                            // CreateExtensionDictionary may be called. It is upgraded to write
                            // before that call.
                            using (var bref = tr.GetObject(id, OpenMode.ForRead, true, true) as BlockReference)
                            {
                                if (bref == null)
                                {
                                    throw new ArgumentException("The object is not BlockReference.");
                                }
                                if (bref.ExtensionDictionary.IsNull)
                                {
                                    bref.UpgradeOpen();
                                    bref.CreateExtensionDictionary();
                                }
                                using (var dbDict = tr.GetObject(bref.ExtensionDictionary, OpenMode.ForWrite, true, true) as DBDictionary)
                                {
                                    // The Xrecord holds a single string under DXF group 1, the
                                    // group for text values. It is put into the dictionary first
                                    // and then registered with the transaction.
                                    var data = new Xrecord();
                                    var rb = new ResultBuffer();
                                    rb.Add(new TypedValue((Int32)1, dataVal));
                                    data.Data = rb;
                                    dbDict[dataKey] = data;
                                    tr.AddNewlyCreatedDBObject(data, true);
                                }
                            }
                        }
                        finally
                        {
                            // Committed in finally, so the transaction also ends when the
                            // ArgumentException for a non-block object is thrown.
                            tr.Commit();
                        }
                    }
                }
            }
        }
    }
}

/*
 * Collects drawing text for a title-block frame, lists plot style sheets and plot devices, runs
 * commands, erases tagged frame blocks and reads frame data back from block references, all
 * through the AutoCAD .NET API. Text collection first runs a crossing selection over the frame's
 * bounding box with a DXF filter, sorts each hit by entity kind and recurses into block
 * references. If that finds nothing, it scans the current space for TEXT entities. Frame blocks
 * are recognised by "YCT_FRAME" entries in a block reference's extension dictionary: CleanFrame
 * erases them and IsFrameBlock reads them back into a frame, scale, position, rotation and
 * rectangle. Device listing matches installed plotters against _availableDevices by file name
 * without extension, and registers config folders and refreshes only when nothing matches.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.PlottingServices;
using Newtonsoft.Json;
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
using AcPoint3d = Autodesk.AutoCAD.Geometry.Point3d;
using ACB = System.StringComparison;
using ACSelectionFilter = Autodesk.AutoCAD.EditorInput.SelectionFilter;

namespace Welnolia.Tormetro.Operation
{
    partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Returns texts on layerName inside frameBound, or an empty list when either is missing.
        /// With a non-null selection, each hit is handed to ReadFrameText; otherwise TextData is
        /// built directly from the extents or the insertion point. An empty result from the
        /// selection pass triggers the current-space fallback below.
        /// </summary>
        private IEnumerable<TextData> SelectTextsInViewByLayerName(Rectangle frameBound, string layerName, FrameTextSelection selection)
        {
            // 未找到图框的情况下，返回空表格
            if (frameBound == null || string.IsNullOrEmpty(layerName))
            {
                return new List<TextData>();
            }

            // Several layer names can be given, separated by '|', and are lower-cased. For example
            // "A|B||" gives ["a","b"], because empty entries are dropped.
            var tuHaoLayerNames = string.IsNullOrEmpty(YCTSettings.Instance.SmartTumingtuhaoLayer)
                ? new string[0]
                : YCTSettings.Instance.SmartTumingtuhaoLayer.ToLower().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var leftBottom = frameBound.LeftBottom;
            var rightTop = frameBound.RightTop;

            var res = new List<TextData>();

            // Works on the active document and locks it for the selection and the read
            // transaction.
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var ed = doc.Editor;

                // 构造SelectionFilter
                var lstFilters = new List<TypedValue>();
                // DXF group 60 with value 0 keeps only visible entities, and it is ANDed with the
                // whole OR group that follows.
                lstFilters.Add(new TypedValue(60, 0));
                lstFilters.Add(new TypedValue(-4, "<or"));
                // The INSERT branch exists only when the text type is not FrameType.Text, so
                // otherwise only text entities on layerName can match.
                if (YCTSettings.Instance.TextType != FrameType.Text) // INSERT（块）图层筛选
                {
                    lstFilters.Add(new TypedValue(-4, "<and"));
                    lstFilters.Add(new TypedValue(0, "INSERT"));
                    // The layer restriction on INSERT is added only when extra layers are
                    // configured, so with an empty list every visible block reference passes the
                    // filter.
                    if (tuHaoLayerNames.Length > 0)
                    {
                        // Group 8 is the layer name. The main layer and each extra layer are ORed,
                        // and every name is escaped so that wildcard characters match literally.
                        lstFilters.Add(new TypedValue(-4, "<or"));
                        lstFilters.Add(new TypedValue(8, DwgHelper.EscapeLayerName(layerName)));
                        foreach (var name in tuHaoLayerNames)
                        {
                            lstFilters.Add(new TypedValue(8, DwgHelper.EscapeLayerName(name)));
                        }
                        lstFilters.Add(new TypedValue(-4, "or>"));
                    }
                    lstFilters.Add(new TypedValue(-4, "and>"));
                }
                // 文字对象类型筛选
                lstFilters.Add(new TypedValue(-4, "<and"));
                // Group 0 is the entity type. These are the plain and the TCH_ text types accepted
                // in the second branch.
                lstFilters.Add(new TypedValue(-4, "<or"));
                lstFilters.Add(new TypedValue(0, "MTEXT"));
                lstFilters.Add(new TypedValue(0, "TEXT"));
                lstFilters.Add(new TypedValue(0, "ATTDEF"));
                // 天正相关
                lstFilters.Add(new TypedValue(0, "TCH_MTEXT"));
                lstFilters.Add(new TypedValue(0, "TCH_MTEXTNEW"));
                lstFilters.Add(new TypedValue(0, "TCH_TEXT"));
                lstFilters.Add(new TypedValue(0, "TCH_TEXTNEW"));
                lstFilters.Add(new TypedValue(-4, "or>"));
                // 图层筛选
                lstFilters.Add(new TypedValue(8, DwgHelper.EscapeLayerName(layerName)));
                lstFilters.Add(new TypedValue(-4, "and>"));
                lstFilters.Add(new TypedValue(-4, "or>"));

                var selectionFilter = new ACSelectionFilter(lstFilters.ToArray());
                // The crossing selection uses the frame's WCS corners, so an entity that only
                // partly overlaps the frame is still returned here. The window check further down
                // decides whether it is kept.
                var res0 = SelectCrossingPolygonByWcsBounds(ed, leftBottom, rightTop, selectionFilter);
                if (res0.Status == PromptStatus.OK)
                {
                    // The transaction opens the selected objects for reading.
                    using (var tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Becomes true once TCHHelper.TryGetText reports it through its last
                            // out argument, after which later ImpEntity objects are no longer
                            // examined.
                            var tchTextFound = false;
                            foreach (SelectedObject dbObjectId in res0.Value)
                            {
                                // The two trailing true arguments allow erased objects and objects
                                // on locked layers to be opened, so erased ones are skipped
                                // explicitly just below.
                                using (var dbObject = tr.GetObject(dbObjectId.ObjectId, OpenMode.ForRead, true, true))
                                {
                                    if (dbObject.IsErased)
                                    {
                                        continue;
                                    }

                                    // These locals stay at their defaults when an object is not on
                                    // layerName or is invisible. The empty content then makes the
                                    // object be skipped below.
                                    Extents3d? extents = null;
                                    AcPoint3d position = new AcPoint3d();
                                    string content = string.Empty;
                                    double rotation = 0.0;

                                    // AttributeDefinition derives from DBText, so its case must
                                    // come first or its tag would be read as the text string.
                                    switch (dbObject)
                                    {
                                        case AttributeDefinition dbText:
                                            // The layer is re-checked case-insensitively because a
                                            // block reference's extra layers also pass the
                                            // selection filter.
                                            if (dbText.Visible && layerName.Equals(dbText.Layer, ACB.OrdinalIgnoreCase))
                                            {
                                                // 极小字号放弃
                                                try { if (dbText.Height <= 0.0) continue; } catch { }
                                                // For an attribute definition the tag, not a value,
                                                // is used as the content. If reading Height throws,
                                                // the exception is swallowed and the object is still
                                                // processed.
                                                extents = dbText.TryGetExtent(tr);
                                                position = dbText.Position;
                                                content = dbText.Tag;
                                                rotation = dbText.Rotation;
                                            }
                                            break;

                                        case DBText dbText:
                                            if (dbText.Visible && layerName.Equals(dbText.Layer, ACB.OrdinalIgnoreCase))
                                            {
                                                // Zero or negative height skips the object. A
                                                // failure reading the height is ignored.
                                                try { if (dbText.Height <= 0.0) continue; } catch { }
                                                extents = dbText.TryGetExtent(tr);
                                                position = dbText.Position;
                                                content = dbText.TextString;
                                                rotation = dbText.Rotation;
                                            }
                                            break;

                                        case MText mText:
                                            if (mText.Visible && layerName.Equals(mText.Layer, ACB.OrdinalIgnoreCase))
                                            {
                                                // MText needs both a positive actual height and a
                                                // positive width to be used. Its content is the
                                                // plain text from GetText, and its position is
                                                // Location.
                                                try { if (mText.ActualHeight <= 0.0 || mText.ActualWidth <= 0.0) continue; } catch { }
                                                extents = mText.TryGetExtent(tr);
                                                position = mText.Location;
                                                content = mText.GetText();
                                                rotation = mText.Rotation;
                                            }
                                            break;

                                        // Visible block references are not turned into TextData
                                        // here. Their texts on layerName come from
                                        // SelectTextsUseLayer, which starts with an empty
                                        // BlockReference list.
                                        case BlockReference br:
                                            if (YCTSettings.Instance.TextType != FrameType.Text && br.Visible)
                                            {
                                                res.AddRange(SelectTextsUseLayer(leftBottom, rightTop, br, new List<BlockReference>(), tr, layerName, selection));
                                            }
                                            break;

                                        default:
                                            // The proxy type is recognised by its runtime full
                                            // name, since it is matched as a string and not
                                            // through a case pattern.
                                            if (!tchTextFound && dbObject.GetType().FullName.Equals("Autodesk.AutoCAD.DatabaseServices.ImpEntity"))
                                            {
                                                var visitor = dbObject as Entity;
                                                // TCHHelper.TryGetText supplies the text and two
                                                // points, and only the first point is used as the
                                                // position. Rotation stays 0 for these objects.
                                                if (visitor.Visible && layerName.Equals(visitor.Layer, ACB.OrdinalIgnoreCase)
                                                    && (TCHHelper.TryGetText(dbObject, out string text, out AcPoint3d pos1, out AcPoint3d pos2, out tchTextFound)))
                                                {
                                                    extents = visitor.TryGetExtent(tr);
                                                    position = pos1;
                                                    content = text;
                                                }
                                            }
                                            break;
                                    }

                                    // Block references and rejected objects reach this line with
                                    // empty content and are skipped.
                                    if (string.IsNullOrEmpty(content)) { continue; }

                                    if (selection != null)
                                    {
                                        // Passes the entity with an identity matrix because
                                        // top-level objects are already in world coordinates. A
                                        // null result is dropped.
                                        var text = ReadFrameText(dbObject as Entity, content, position, selection, Matrix3d.Identity);
                                        if (text != null)
                                        {
                                            res.Add(text);
                                        }
                                    }
                                    else
                                    {
                                        // Without a selection, an object with extents must lie in
                                        // the frame window. InWindow is given the corners and a
                                        // tolerance argument of 1.
                                        if (extents != null)
                                        {
                                            if (!InWindow(extents.Value, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1d)) { continue; }
                                            // min holds the extents' Y span and max the X span,
                                            // stored as Height and Width. For example, extents
                                            // from (10,20) to (40,25) give Height 5 and Width 30.
                                            // A zero span on either axis drops the text.
                                            var min = Math.Abs(extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                                            var max = Math.Abs(extents.Value.MaxPoint.X - extents.Value.MinPoint.X);
                                            if (min <= 0.0) { continue; }
                                            if (max <= 0.0) { continue; }
                                            res.Add(new TextData
                                            {
                                                Text = content,
                                                Position = position.ToYCTPoint(),
                                                Rotation = DwgHelper.GetLocalRotation(rotation),
                                                Height = min,
                                                Width = max
                                            });
                                        }
                                        else
                                        {
                                            // When no extents could be computed, only the
                                            // insertion point is tested and the TextData carries
                                            // no rotation or size.
                                            if (InWindow(position, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1d))
                                            {
                                                res.Add(new TextData
                                                {
                                                    Text = content,
                                                    Position = position.ToYCTPoint()
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Commit sits in finally so that the transaction is ended even when
                            // the loop throws. The exception still propagates out of the method.
                            tr.Commit();
                        }
                    }
                }
                else
                {
                    Logger.Default.WarnFormat("Select no objects.");
                }

                // The fallback also runs when the selection failed or returned no objects, for
                // example when the frame area is not visible in the current view.
                if (res.Count == 0)
                {
                    res.AddRange(SelectLayerTextsWithoutExtents(doc.Database, frameBound, layerName, selection));
                }
            }
            return res;
        }

        /// <summary>
        /// Walks every object of the current space in one read transaction and keeps visible,
        /// non-empty TEXT entities on layerName with a positive height whose layer is neither off
        /// nor frozen. Only texts whose extents cannot be computed reach the ReadFrameText or
        /// TryGetTextData step and are added.
        /// </summary>
        private IEnumerable<TextData> SelectLayerTextsWithoutExtents(Database db, Rectangle frameBound, string layerName, FrameTextSelection selection)
        {
            var res = new List<TextData>();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                foreach (ObjectId id in btr)
                {
                    if (id.IsErased)
                    {
                        continue;
                    }
                    var oc = id.ObjectClass;
                    // Checking the DXF name on the ObjectId's class avoids opening objects that
                    // are not TEXT.
                    if (oc.DxfName != "TEXT")
                    {
                        continue;
                    }
                    var text = tr.GetObject(id, OpenMode.ForRead) as DBText;
                    if (text == null)
                    {
                        continue;
                    }

                    // The runtime class is checked again after the cast because subclasses of
                    // DBText, such as attribute definitions, have a different DXF name.
                    var rxClass = text.GetRXClass();
                    if (rxClass.DxfName != "TEXT")
                    {
                        continue;
                    }
                    if (text.IsErased)
                    {
                        continue;
                    }
                    // The owner check keeps only texts that sit directly in the current space and
                    // not those nested in block definitions.
                    if (text.OwnerId != db.CurrentSpaceId)
                    {
                        continue;
                    }
                    if (!text.Visible)
                    {
                        continue;
                    }
                    if (!layerName.Equals(text.Layer, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (text.Height <= 0.0)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(text.TextString))
                    {
                        continue;
                    }

                    // Unlike the selection path, this path also rejects texts on layers that are
                    // off or frozen.
                    var layer = (LayerTableRecord)tr.GetObject(text.LayerId, OpenMode.ForRead);
                    if (layer.IsOff || layer.IsFrozen)
                    {
                        continue;
                    }

                    var extents = TryGetExtent(text);
                    TextData data;
                    if (!extents.HasValue)
                    {
                        if (selection != null)
                        {
                            data = ReadFrameText(text, text.TextString, text.Position, selection, Matrix3d.Identity);
                        }
                        else
                        {
                            // Without a selection, TryGetTextData decides from the frame corners
                            // and the insertion point whether data is produced. A null data result
                            // is dropped.
                            TryGetTextData(extents, text.Position, text.TextString, frameBound.LeftBottom, frameBound.RightTop, out data);
                        }
                        if (data != null)
                        {
                            res.Add(data);
                        }
                    }
                }
                tr.Commit();
            }
            return res;
        }

        /// <summary>
        /// Lists the plot style sheets that fit the current style mode. PSTYLEMODE 1 means
        /// colour-dependent, so .ctb files are listed; 0 means named styles, so .stb files are
        /// listed. If the variable cannot be read, type stays 0 and .stb files are returned. A
        /// failure while enumerating is logged and yields whatever was collected so far.
        /// </summary>
        public IEnumerable<string> GetStyleSheets()
        {
            var res = new List<string>();
            try
            {
                short type = 0;
                try
                {
                    type = Convert.ToInt16(Application.GetSystemVariable("PSTYLEMODE"));
                }
                catch (Exception ex)
                {
                    Logger.Default.Warn(@"读取系统变量PSTYLEMODE失败", ex);
                    // Besides logging, the read failure is reported as an analytics item. The
                    // false argument is passed through as it stands.
                    new ExceptionAnalyticsItem(ex, "读取系统变量PSTYLEMODE", false).UploadAsync();
                }

                foreach (var item in PlotSettingsValidator.Current.GetPlotStyleSheetList())
                {
                    try
                    {
                        if (type == 1 && item.ToLower().EndsWith(@".ctb"))
                        {
                            res.Add(item);
                        }
                        else if (type == 0 && item.ToLower().EndsWith(@".stb"))
                        {
                            res.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one sheet name is logged and the loop continues with the
                        // next.
                        Logger.Default.Warn(@"读取打印样式失败：" + item, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error(@"GetStyleSheets error", ex);
            }
            return res;
        }

        /// <summary>
        /// Returns a new list built from _availableDevices, so callers do not hold the set itself.
        /// </summary>
        public IEnumerable<string> GetYctAvaiableDevices()
        {
            return _availableDevices.ToList();
        }

        /// <summary>
        /// Builds the plotter list: entries whose file name without extension is in
        /// _availableDevices come first, in _availableDevices order, followed by every other device
        /// prefixed with "[其他]". For example, from ["None","Foo.pc3","Bar.pc3"] with "Foo"
        /// available, the result is ["Foo.pc3","[其他]Bar.pc3"].
        /// </summary>
        public IEnumerable<string> GetPlotDevices()
        {
            var others = new List<string>();
            Dictionary<string, string> res = new Dictionary<string, string>();
            foreach (var item in PlotSettingsValidator.Current.GetPlotDeviceList())
            {
                // Placeholder entries meaning "no device", in Chinese or English and with or
                // without parentheses, are ignored.
                if (item == @"无" || item == @"(无)" || item.ToLower() == @"none" || item.ToLower() == @"(none)" || item.ToLower() == @"empty" || item.ToLower() == @"(empty)")
                {
                    continue;
                }
                // res is keyed by the bare name, so each available device maps to the full entry
                // that AutoCAD reports.
                var name = PathHelper.GetFileNameWithoutExtension(item);
                if (_availableDevices.Contains(name))
                {
                    res.Add(name, item);
                }
                else if (!others.Contains(item))
                {
                    others.Add(item);
                }
            }

            // When nothing matched, the plotter config folder is registered, the plotter list is
            // refreshed and the whole scan is repeated. others keeps entries from the earlier
            // pass, and Contains prevents duplicates.
            if (res.Count < 1)
            {
                TormetroApplication.AddPrinterConfigDir();
                RefreshDevicesList();
                foreach (var item in PlotSettingsValidator.Current.GetPlotDeviceList())
                {
                    if (item == @"无" || item == @"(无)" || item.ToLower() == @"none" || item.ToLower() == @"(none)" || item.ToLower() == @"empty" || item.ToLower() == @"(empty)")
                    {
                        continue;
                    }
                    var name = PathHelper.GetFileNameWithoutExtension(item);
                    if (_availableDevices.Contains(name))
                    {
                        res.Add(name, item);
                    }
                    else if (!others.Contains(item))
                    {
                        others.Add(item);
                    }
                }
            }

            // Third attempt: the config folder is registered with the registry variant, then the
            // list is refreshed and scanned again.
            if (res.Count < 1)
            {
                TormetroApplication.AddPrinterConfigDirWithReg();
                RefreshDevicesList();
                foreach (var item in PlotSettingsValidator.Current.GetPlotDeviceList())
                {
                    if (item == @"无" || item == @"(无)" || item.ToLower() == @"none" || item.ToLower() == @"(none)" || item.ToLower() == @"empty" || item.ToLower() == @"(empty)")
                    {
                        continue;
                    }
                    var name = PathHelper.GetFileNameWithoutExtension(item);
                    if (_availableDevices.Contains(name))
                    {
                        res.Add(name, item);
                    }
                    else if (!others.Contains(item))
                    {
                        others.Add(item);
                    }
                }
            }

            // Ordering comes from _availableDevices, not from the order of AutoCAD's device list.
            var avaiableDevices = _availableDevices.Where(p => res.ContainsKey(p)).Select(p => res[p]).ToList();

            if (others.Count > 0)
            {
                avaiableDevices.AddRange(others.Select(p => @"[其他]" + p).ToList());
            }

            return avaiableDevices;
        }
        
        public IEnumerable<string> GetYctPlotDevices()
        {
            return GetYctPlotDevices(GetPlotDevices());
        }

        /// <summary>
        /// Keeps the entries whose file name without extension is in _availableDevices, with their
        /// full names preserved.
        /// </summary>
        public IEnumerable<string> GetYctPlotDevices(IEnumerable<string> allDevices)
        {
            return allDevices.Where(p => _availableDevices.Contains(PathHelper.GetFileNameWithoutExtension(p))).ToList();
        }

        /// <summary>
        /// A failed refresh is only logged, and the caller then scans whatever device list AutoCAD
        /// already holds.
        /// </summary>
        private void RefreshDevicesList()
        {
            try
            {
                AppHelper.AcadInfo.RefreshPlotterConfig();
            }
            catch (Exception e)
            {
                Logger.Default.Error(@"刷新打印设备列表失败", e);
            }
        }
        /// <summary>
        /// Queues the command string on the active document. The false arguments mean it does not
        /// activate the document, does not wrap up an inactive document and does not echo. The
        /// string runs after the current command finishes, so it must carry its own terminator.
        /// </summary>
        public void RunCommand(string command)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute(command, false, false, false);
        }

        /// <summary>
        /// Erases every block reference whose extension dictionary has a "YCT_FRAME" key, across
        /// all local block table records, and returns how many were erased. A failure on a single
        /// entity is logged and the scan goes on. The commit keeps the successful erasures, and
        /// only afterwards is an exception thrown if any entity failed.
        /// </summary>
        public int CleanFrame()
        {
            int cleaned = 0;
            bool frameFailed = false;
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var db = doc.Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    foreach (ObjectId btrId in bt)
                    {
                        var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                        // Externally referenced, overlay and dependent block records are skipped.
                        // Their contents come from other drawings and are not erased here.
                        if (btr.IsFromExternalReference || btr.IsFromOverlayReference || btr.IsDependent)
                        {
                            continue;
                        }
                        foreach (ObjectId brId in btr)
                        {
                            try
                            {
                                var br = tr.GetObject(brId, OpenMode.ForRead) as BlockReference;
                                if (br == null || br.IsErased || br.ExtensionDictionary.IsNull)
                                {
                                    continue;
                                }

                                var extDct = (DBDictionary)tr.GetObject(br.ExtensionDictionary, OpenMode.ForRead);
                                if (!extDct.Contains("YCT_FRAME"))
                                {
                                    continue;
                                }
                                // The reference is opened for read first and upgraded to write
                                // only after it is confirmed as a tagged frame.
                                br.UpgradeOpen();
                                br.Erase();
                                cleaned++;
                            }
                            catch (Exception ex)
                            {
                                frameFailed = true;
                                Logger.Default.Error($"{nameof(CleanFrame)} Erase error",ex);
                            }
                        }
                    }
                    tr.Commit();
                }
                // Regen redraws the editor so that the erased frames disappear from the screen.
                doc.Editor.Regen();
            }

            if (frameFailed)
            {
                throw new InvalidOperationException("部分易出图图幅未能清理，请查看日志后重试。");
            }
            return cleaned;
        }

        /// <summary>
        /// Extracts frame blocks from the spaces in the print range. When the call is not on the
        /// AutoCAD thread, the work is wrapped in ACadHelper.Invoke and the delegate assigns
        /// result, which is then returned.
        /// </summary>
        public IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            IEnumerable<FrameBlock> result = null;
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() =>
                {
                    result = InternalExtractFrameBlocks(GetPrintRangeSpaceNames(), frameCollection, null, context, frameReadProgress);
                });
            }
            else
            {
                result = InternalExtractFrameBlocks(GetPrintRangeSpaceNames(), frameCollection, null, context, frameReadProgress);
            }
            return result;
        }

        /// <summary>
        /// Same as the previous overload, but for the given space names and with no id filter.
        /// </summary>
        public IEnumerable<FrameBlock> ExtractFrameBlocks(List<string> spaceNames, FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            IEnumerable<FrameBlock> result = null;
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() =>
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

        /// <summary>
        /// The space names are taken from idDic's keys, and idDic itself is passed on as the id
        /// filter.
        /// </summary>
        public IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection, Dictionary<string, List<long>> idDic, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            IEnumerable<FrameBlock> result = null;
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() =>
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
        /// <summary>
        /// Recognises a frame block through its extension dictionary. "YCT_FRAME" must hold a
        /// decimal that frameCollection resolves to a Frame, and "YCT_FRAME_SCALE", when present,
        /// supplies the scale, which otherwise defaults to 1.0. Position and rotation are set
        /// before the extents check, so callers should read the out values only when the method
        /// returns true.
        /// </summary>
        public static bool IsFrameBlock(BlockReference blockRef, FrameCollection frameCollection, Transaction tx, out Frame frame, out double scale, out Point3D position, out Rotation rotation, out Rectangle frameRect)
        {
            frame = null;
            scale = 1.0;
            position = null;
            rotation = Rotation.No;
            frameRect = null;

            // An erased reference, one without a block definition or one without an extension
            // dictionary is rejected before any dictionary lookup.
            if (blockRef.IsErased
                || blockRef.BlockTableRecord.IsNull
                || blockRef.BlockTableRecord.IsErased
                || blockRef.ExtensionDictionary.IsNull)
            {
                return false;
            }

            // The two true arguments allow an erased or locked dictionary to be opened as well.
            using (var extDct = tx.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
            {
                if (DwgHelper.GetTextValue(tx, extDct, "YCT_FRAME_SCALE", out string scaleVal))
                {
                    double.TryParse(scaleVal, out scale);
                }

                if (DwgHelper.GetTextValue(tx, extDct, "YCT_FRAME", out string frameDesc))
                {
                    if (!decimal.TryParse(frameDesc, out decimal frameSize))
                    {
                        return false;
                    }

                    // The frame size stored in the dictionary is resolved against the collection.
                    // An unknown size rejects the block.
                    frame = frameCollection.ResolveStoredFrame(frameSize);
                    if (frame == null)
                    {
                        return false;
                    }

                    bool secondCheckSuccess = false;
                    var srcPosition = blockRef.Position;
                    position = new Point3D(srcPosition.X, srcPosition.Y, srcPosition.Z);
                    rotation = blockRef.GetYCTRotation();

                    // The frame rectangle comes from the polyline-based extents of the reference.
                    // No extents means it is not a frame. secondCheckSuccess is passed by ref but
                    // not read afterwards.
                    var frameExtent = blockRef.TryGetExtentByPolylineFast(tx, ref secondCheckSuccess);
                    if (!frameExtent.HasValue)
                    {
                        return false;
                    }

                    // The rectangle uses the world-coordinate min and max corners of the extents.
                    frameRect = new Rectangle
                    {
                        LeftBottom = frameExtent.Value.MinPoint.ToYCTPoint(),
                        RightTop = frameExtent.Value.MaxPoint.ToYCTPoint()
                    };
                    return true;
                }
            }
            return false;
        }
    }
}

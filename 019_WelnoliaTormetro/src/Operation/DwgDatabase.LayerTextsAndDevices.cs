/*
 * Collects the text content of a drawing so it can be read and plotted, and manages plot-related
 * state in the active CAD document. The text selector filters the active document by a layer name,
 * then reads text entities and texts inside block references within a frame rectangle into
 * TextData. The device methods combine the host's plot device list with the `_availableDevices`
 * collection, retrying once after a plotter refresh. Frame block references are recognised by an
 * extension dictionary holding a "YCT_FRAME" key: IsFrameBlock resolves that key to a Frame,
 * CleanFrame erases every block reference carrying it, and SetFrameExData writes text Xrecords
 * into the same dictionary. Methods that touch the database lock the active document and open a
 * transaction, which they commit even when they only read.
 */
using GrxCAD.DatabaseServices;
using GrxCAD.Geometry;
using GrxCAD.Runtime;
using Welnolia.Tormetro.Core;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.DotNetPart;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GrxCAD.EditorInput;
using gs = GrxCAD.GraphicsInterface;
using IApplication = GrxCAD.ApplicationServices.IApplication;
using Application = GrxCAD.ApplicationServices.Application;
using Document = GrxCAD.ApplicationServices.Document;
using Logger = Welnolia.Tormetro.Core.Common.Logger;
using Welnolia.Tormetro.Core.App;
using System;
using Welnolia.Tormetro.Core.Async;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        #region 选择方式2:只选择选框内的图框文字（且要指定文字图层名）
        /// <summary>
        /// 选择方式2:只选择选框内的图框文字（且要指定文字图层名）
        /// </summary>
        private IEnumerable<TextData> SelectTextsInViewByLayerName(Rectangle frameBound, string layerName, FrameTextSelection selection)
        {
            // A null frame or an empty layer name returns an empty list before any selection runs,
            // so callers never get null.
            if (frameBound is null || string.IsNullOrEmpty(layerName))
            {
                return new List<TextData>();
            }
            // The setting is a '|'-separated list of extra layer names, lowercased and stripped of
            // empty parts; "A||B" becomes ["a", "b"], and an empty setting gives no extra layers.
            var globalLayerArr = string.IsNullOrEmpty(YCTSettings.Instance.SmartTumingtuhaoLayer)
                ? new string[0]
                : YCTSettings.Instance.SmartTumingtuhaoLayer.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // Only these two corners matter; they bound both the selection and the later in-window
            // test.
            var minPoint = frameBound.LeftBottom; //图名框左下坐标
            var maxPoint = frameBound.RightTop; //图号框右上坐标
            var txts = new List<TextData>();
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The selection and the database reads below need the document locked.
            using (var docLock = doc.LockDocument())
            {
                var editor = doc.Editor;
                // The filter reads: visible AND (block references on the text layer or an extra
                // layer, OR one of the text entity types on the text layer). Visibility 0 keeps
                // only visible entities.
                var options = new List<TypedValue>();
                options.Add(new TypedValue((int)DxfCode.Visibility, 0));
                options.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                // Block references are selected only when texts are not read as native entities.
                // Their nested texts are then read through SelectTextsUseLayer further down.
                if (YCTSettings.Instance.TextType != FrameType.Native)
                {
                    options.Add(new TypedValue((int)DxfCode.Operator, "<and"));
                    options.Add(new TypedValue((int)DxfCode.Start, "INSERT"));
                    // With no extra layers configured, no layer test is added, so block references
                    // on any layer pass the filter.
                    if (globalLayerArr.Length > 0)
                    {
                        options.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                        options.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(layerName)));
                        foreach (var h in globalLayerArr)
                        {
                            options.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(h)));
                        }
                        options.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                    }
                    options.Add(new TypedValue((int)DxfCode.Operator, "and>"));
                }
                // Besides TEXT, MTEXT and ATTDEF, these names cover the custom text entity types
                // handled by the ImpEntity/TCHHelper branch below.
                options.Add(new TypedValue((int)DxfCode.Operator, "<and"));
                options.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                options.Add(new TypedValue((int)DxfCode.Start, "MTEXT"));
                options.Add(new TypedValue((int)DxfCode.Start, "TEXT"));
                options.Add(new TypedValue((int)DxfCode.Start, "ATTDEF"));
                options.Add(new TypedValue((int)DxfCode.Start, "TCH_MTEXT"));
                options.Add(new TypedValue((int)DxfCode.Start, "IAEC_MTEXT"));
                options.Add(new TypedValue((int)DxfCode.Start, "TCH_MTEXTNEW"));
                options.Add(new TypedValue((int)DxfCode.Start, "TCH_TEXT"));
                options.Add(new TypedValue((int)DxfCode.Start, "TCH_TEXTNEW"));
                options.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                options.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(layerName)));
                options.Add(new TypedValue((int)DxfCode.Operator, "and>"));
                options.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                var filter = new SelectionFilter(options.ToArray());

                // The result can hold entities that only touch the rectangle. When no
                // FrameTextSelection is given, InWindow filters them further down.
                var selectedObjects = SelectCrossingPolygonByWcsBounds(editor, minPoint, maxPoint, filter);
                if (selectedObjects.Status == GrxCAD.EditorInput.PromptStatus.OK)
                {
                    // Commit runs in finally even though nothing is modified, so the transaction
                    // closes on both normal return and exception.
                    using (var trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // After TCHHelper reports a text of its special kind, further
                            // ImpEntity objects are skipped unless IsNativeMutiText accepts them.
                            var hasCatsText = false;
                            foreach (SelectedObject selectedObject in selectedObjects.Value)
                            {
                                // openErased and forceOpenOnLockedLayer are both true, so erased
                                // objects come back and must be skipped explicitly.
                                using (var so = trans.GetObject(selectedObject.ObjectId, OpenMode.ForRead, true, true))
                                {
                                    if (so.IsErased)
                                    {
                                        continue;
                                    }
                                    // Each type branch below fills these four values. A branch
                                    // whose visibility or layer test fails leaves txt empty, so
                                    // the object is dropped at the empty-text check.
                                    Extents3d? ext = null;
                                    Point3d pos = Point3d.Origin;
                                    string txt = string.Empty;
                                    double rotation = 0;
                                    // Visibility and layer are checked again with an ordinal
                                    // case-insensitive comparison, on top of the selection filter.
                                    if (so is AttributeDefinition tdef)
                                    {
                                        if (tdef.Visible && layerName.Equals(tdef.Layer, System.StringComparison.OrdinalIgnoreCase))
                                        {
                                            // If reading Height throws, the exception is swallowed
                                            // and the definition is still processed. Only a
                                            // readable height of zero or less skips it.
                                            try
                                            {
                                                if (tdef.Height <= 0)
                                                {
                                                    continue;
                                                }
                                            }
                                            catch { }
                                            ext = tdef.TryGetExtent(trans);
                                            pos = tdef.Position;
                                            // For attribute definitions the Tag is used as the
                                            // text, not a default value.
                                            txt = tdef.Tag;
                                            rotation = tdef.Rotation;
                                        }
                                    }
                                    else if (so is DBText dbtext)
                                    {
                                        if (dbtext.Visible && layerName.Equals(dbtext.Layer, System.StringComparison.OrdinalIgnoreCase))
                                        {
                                            try
                                            {
                                                if (dbtext.Height <= 0)
                                                {
                                                    continue;
                                                }
                                            }
                                            catch { }
                                            ext = dbtext.TryGetExtent(trans);
                                            pos = dbtext.Position;
                                            txt = dbtext.TextString;
                                            rotation = dbtext.Rotation;
                                        }
                                    }
                                    else if (so is MText mtext)
                                    {
                                        if (mtext.Visible && layerName.Equals(mtext.Layer, System.StringComparison.OrdinalIgnoreCase))
                                        {
                                            try
                                            {
                                                // MText with zero actual height or width is skipped.
                                                // As above, a failure to read the size does not skip
                                                // it.
                                                if (mtext.ActualHeight <= 0 || mtext.ActualWidth <= 0)
                                                {
                                                    continue;
                                                }
                                            }
                                            catch { }
                                            ext = mtext.TryGetExtent(trans);
                                            pos = mtext.Location;
                                            txt = mtext.GetText();
                                            rotation = mtext.Rotation;
                                        }
                                    }
                                    else if (so is BlockReference br)
                                    {
                                        // Block references are expanded only in non-Native mode.
                                        // The empty list is the starting chain of parent blocks
                                        // for the recursive read.
                                        if (YCTSettings.Instance.TextType != FrameType.Native && br.Visible)
                                        {
                                            txts.AddRange(SelectTextsUseLayer(minPoint, maxPoint, br, new List<BlockReference>(), trans, layerName, selection));
                                        }
                                        // Block results are already added, so the shared extent
                                        // and window handling below is bypassed.
                                        continue;
                                    }
                                    else if ((!hasCatsText && so.GetType().FullName.Equals("GrxCAD.DatabaseServices.ImpEntity")) || TCHHelper.IsNativeMutiText(so))
                                    {
                                        var dent = so as Entity;
                                        if (!dent.Visible || !layerName.Equals(dent.Layer, StringComparison.OrdinalIgnoreCase))
                                        {
                                            continue;
                                        }

                                        // The rotation of these entities is not read and stays 0.
                                        var found = TCHHelper.TryGetText(so, out txt, out pos, out _, out var isCatsText);
                                        hasCatsText |= isCatsText;
                                        if (found)
                                        {
                                            ext = dent.TryGetExtent(trans);
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    // Objects yielding no text are dropped, including those whose
                                    // branch test failed above.
                                    if(string.IsNullOrEmpty(txt))
                                    {
                                        continue;
                                    }
                                    // With a selection, ReadFrameText alone decides whether the
                                    // text is kept. No window test is made here, and the identity
                                    // matrix means the entity's own coordinates are used.
                                    if (selection != null)
                                    {
                                        var ff = ReadFrameText(so as Entity, txt, pos, selection, Matrix3d.Identity);
                                        if (ff != null)
                                        {
                                            txts.Add(ff);
                                        }
                                    }
                                    else
                                    {

                                        // With extents, the whole box must lie in the window. Size
                                        // comes from the box: extents (10,20)–(40,25) give height
                                        // 5 and width 30, and a zero size drops the text.
                                        if (ext != null && ext.HasValue)
                                        {
                                            if (!InWindow(ext.Value, GeometryConverter.ToACPoint(minPoint), GeometryConverter.ToACPoint(maxPoint)))
                                            {
                                                continue;
                                            }
                                            var height = Math.Abs(ext.Value.MaxPoint.Y - ext.Value.MinPoint.Y);
                                            var width = Math.Abs(ext.Value.MaxPoint.X - ext.Value.MinPoint.X);
                                            if (height > 0 && width > 0)
                                            {
                                                txts.Add(new TextData
                                                {
                                                    Text = txt,
                                                    Position = GeometryConverter.ToYCTPoint(pos),
                                                    Rotation = DwgHelper.GetLocalRotation(rotation),
                                                    Height = height,
                                                    Width = width
                                                });
                                            }
                                        }
                                        else
                                        {
                                            // Without extents only the insertion point is tested,
                                            // and the TextData carries no rotation or size.
                                            if (InWindow(pos, GeometryConverter.ToACPoint(minPoint), GeometryConverter.ToACPoint(maxPoint)))
                                            {
                                                txts.Add(new TextData
                                                {
                                                    Text = txt,
                                                    Position = GeometryConverter.ToYCTPoint(pos),
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                            // The finally block commits before this value reaches the caller.
                            return txts;
                        }
                        finally
                        {
                            trans.Commit();
                        }
                    }
                }
                else
                {
                    // Any status other than OK, including cancel or empty selection, only logs and
                    // falls through to return the empty list.
                    Logger.Default.WarnFormat("Select no objects.");
                }
            }
            return txts;
        }
        #endregion

        /// <summary>
        /// Lists the plot style tables that match the drawing's plot style mode. PSTYLEMODE 1 keeps
        /// .ctb files and 0 keeps .stb files; any other value yields an empty list.
        /// </summary>
        public IEnumerable<string> GetStyleSheets()
        {
            List<string> list = new List<string>();
            try
            {
                // If reading the variable fails, the mode stays 0, so .stb tables are listed.
                short pstyleMode = 0;
                try
                {
                    pstyleMode = Convert.ToInt16(Application.GetSystemVariable("PSTYLEMODE"));
                }
                catch (System.Exception ex)
                {
                    Logger.Default.Warn("读取系统变量PSTYLEMODE失败", ex);
                    // The upload is started and not awaited.
                    new ExceptionAnalyticsItem(ex, "读取系统变量PSTYLEMODE").UploadAsync();
                }
                foreach (string plotStyle in PlotSettingsValidator.Current.GetPlotStyleSheetList())
                {
                    if (pstyleMode == 1 && plotStyle.ToLower().EndsWith(".ctb"))
                    {
                        list.Add(plotStyle);
                    }
                    else if (pstyleMode == 0 && plotStyle.ToLower().EndsWith(".stb"))
                    {
                        list.Add(plotStyle);
                    }
                }
            }
            catch (System.Exception e)
            {
                // A failure while enumerating is only logged, and whatever was collected so far is
                // returned.
                Logger.Default.Error("GetStyleSheets error", e);
            }
            return list;
        }
        public IEnumerable<string> GetYctAvaiableDevices()
        {
            // ToList hands out a copy, so callers cannot change the shared collection through the
            // result.
            return _availableDevices.ToList();
        }
        public IEnumerable<string> GetPlotDevices()
        {
            // res maps a device's file name without extension to its full listed name; devices not
            // in `_availableDevices` go to otherDevices, without duplicates.
            var otherDevices = new List<string>();
            var res = new Dictionary<string, string>();
            foreach (var item in PlotSettingsValidator.Current.GetPlotDeviceList())
            {
                // Placeholder entries meaning "none" or "empty", in Chinese or English, with or
                // without parentheses, are skipped.
                if (item == "无") continue;
                if (item == "(无)") continue;
                if (item.ToLower() == "none") continue;
                if (item.ToLower() == "(none)") continue;
                if (item.ToLower() == "empty") continue;
                if (item.ToLower() == "(empty)") continue;
                var key = PathHelper.GetFileNameWithoutExtension(item);
                if (_availableDevices.Contains(key))
                {
                    // Dictionary.Add throws if two listed devices share the same name without
                    // extension.
                    res.Add(key, item);
                }
                else
                {
                    if (!otherDevices.Contains(item)) otherDevices.Add(item);
                }
            }
            //没有易图设备，就刷新设备列表
            if (res.Count < 1)
            {
                RefreshDevicesList();
                foreach (var item in PlotSettingsValidator.Current.GetPlotDeviceList())
                {
                    if (item == "无") continue;
                    if (item == "(无)") continue;
                    if (item.ToLower() == "none") continue;
                    if (item.ToLower() == "(none)") continue;
                    if (item.ToLower() == "empty") continue;
                    if (item.ToLower() == "(empty)") continue;
                    var key = PathHelper.GetFileNameWithoutExtension(item);
                    if (_availableDevices.Contains(key))
                    {
                        res.Add(key, item);
                    }
                    else
                    {
                        if (!otherDevices.Contains(item)) otherDevices.Add(item);
                    }
                }
            }
            // Known devices come out in `_availableDevices` order, then the others with a "[其他]"
            // prefix. Available ["A","B"] and listed ["B.pc3","Foo.pc3"] give ["B.pc3",
            // "[其他]Foo.pc3"].
            var devices = _availableDevices.Where(p => res.ContainsKey(p))
                .Select(p => res[p]).ToList();
            if (otherDevices.Count > 0)
            {
                devices.AddRange(otherDevices.Select(p => "[其他]" + p).ToList());
            }
            return devices;
        }
        public IEnumerable<string> GetYctPlotDevices()
        {
            return GetYctPlotDevices(GetPlotDevices());
        }
        /// <summary>
        /// Keeps only entries whose name without extension appears in `_availableDevices`, in the
        /// input order.
        /// </summary>
        public IEnumerable<string> GetYctPlotDevices(IEnumerable<string> allDevices)
        {
            return allDevices.Where(p => _availableDevices.Contains(PathHelper.GetFileNameWithoutExtension(p))).ToList();
        }

        /// <summary>
        /// A refresh failure is only logged, so GetPlotDevices goes on with whatever list the host
        /// then reports.
        /// </summary>
        private void RefreshDevicesList()
        {
            try
            {
                AppHelper.AcadInfo.RefreshPlotterConfig();
            }
            catch (System.Exception e)
            {
                Logger.Default.Error("刷新打印设备列表失败", e);
            }
        }


        /// <summary>
        /// The string is queued to the active document's command line, not run synchronously, so it
        /// runs after the caller returns control.
        /// </summary>
        public void RunCommand(string command)
        {
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(command, false, false, false);
        }
        /// <summary>
        /// 清理图幅
        /// </summary>
        /// <returns>共清理出图图框的个数</returns>
        public int CleanFrame()
        {
            // flag counts erased frames; failedCount counts entities whose inspection or erase
            // threw.
            int flag = 0;
            int failedCount = 0;
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (var docLock = doc.LockDocument())
            {
                var db = doc.Database;
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    //扫描模型空间与图纸空间，清除全部图幅
                    foreach (ObjectId btrId in (SymbolTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead))
                    {
                        BlockTableRecord btr = (BlockTableRecord)trans.GetObject(btrId, OpenMode.ForRead);
                        if (!btr.IsFromExternalReference
                            && !btr.IsFromOverlayReference
                            && !btr.IsDependent)
                        {
                            foreach (ObjectId id in btr)
                            {
                                try
                                {
                                    //扫描发现图幅
                                    var br = trans.GetObject(id, OpenMode.ForRead) as BlockReference;
                                    // Only block references with an extension dictionary can carry
                                    // the frame mark.
                                    if (br == null || br.IsErased || br.ExtensionDictionary.IsNull)
                                    {
                                        continue;
                                    }
                                    using (DBDictionary dbDict = (DBDictionary)trans.GetObject(br.ExtensionDictionary, OpenMode.ForRead))
                                    {
                                        //清除图幅
                                        if (dbDict.Contains("YCT_FRAME"))
                                        {
                                            // The reference was opened for read, so it must be
                                            // upgraded before Erase.
                                            br.UpgradeOpen();
                                            br.Erase();
                                            flag++;
                                        }
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    // One failing entity does not stop the scan; it is counted and
                                    // the loop continues.
                                    failedCount++;
                                    Logger.Default.Error("CleanFrame Erase error", e);
                                }
                            }
                        }
                    }
                    // Erasures made before any failure are committed even when the method later
                    // throws.
                    trans.Commit();
                }
                // The regen refreshes the display after the erasures.
                doc.Editor.Regen();
            }
            // If anything failed, the caller gets an exception instead of the erased count,
            // although the successful erasures are kept.
            if (failedCount > 0)
            {
                throw new InvalidOperationException("部分易出图图幅未能清理，请查看日志后重试。");
            }
            return flag;
        }

        public IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            IEnumerable<FrameBlock> res = null;

            // When the caller is off the CAD thread, the work runs on it through
            // GcadHelper.Invoke. The result is captured in res, so this relies on Invoke returning
            // only after the delegate has run.
            if (GcadHelper.NeedInvoke)
            {
                GcadHelper.Invoke(() =>
                {
                    // This overload reads the spaces from GetPrintRangeSpaceNames and passes no id
                    // filter.
                    res = InternalExtractFrameBlocks(GetPrintRangeSpaceNames(), frameCollection, null, context, frameReadProgress);
                });

            }
            else
            {
                res = InternalExtractFrameBlocks(GetPrintRangeSpaceNames(), frameCollection, null, context, frameReadProgress);
            }
            return res;
        }

        public IEnumerable<FrameBlock> ExtractFrameBlocks(List<string> spaceNames, FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            IEnumerable<FrameBlock> res = null;

            if (GcadHelper.NeedInvoke)
            {
                GcadHelper.Invoke(() =>
                {
                    // Same as above, but the caller chooses the spaces.
                    res = InternalExtractFrameBlocks(spaceNames, frameCollection, null, context, frameReadProgress);
                });

            }
            else
            {
                res = InternalExtractFrameBlocks(spaceNames, frameCollection, null, context, frameReadProgress);
            }
            return res;
        }

        public IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection, Dictionary<string, List<long>> idDic, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            IEnumerable<FrameBlock> res = null;

            if (GcadHelper.NeedInvoke)
            {
                GcadHelper.Invoke(() =>
                {
                    // The dictionary keys become the space names, and the dictionary itself is
                    // passed as the id filter for each space.
                    res = InternalExtractFrameBlocks(new List<string>(idDic.Keys), frameCollection, idDic, context, frameReadProgress);
                });

            }
            else
            {
                res = InternalExtractFrameBlocks(new List<string>(idDic.Keys), frameCollection, idDic, context, frameReadProgress);
            }
            return res;
        }

        /// <summary>
        /// Decides whether a block reference is a stored frame and returns its Frame, scale,
        /// insertion point, rotation and bounding rectangle.
        /// </summary>
        public static bool IsFrameBlock(BlockReference blockRef, FrameCollection frameCollection,
            Transaction tx,
            out Frame frame, out double scale, out Point3D position, out Rotation rotation, out Rectangle frameRect)
        {
            // The out values start at these defaults. frame, position and rotation may already be
            // set when the method returns false because the extents are missing.
            frame = null;
            scale = 1;
            position = null;
            rotation = Rotation.Degree0;
            frameRect = null;
            if (blockRef.IsErased || blockRef.BlockTableRecord.IsNull
                || blockRef.BlockTableRecord.IsErased || blockRef.ExtensionDictionary.IsNull)
            {
                return false;
            }

            using (DBDictionary dbDict = tx.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
            {
                // A missing scale key keeps 1. A present but unparsable value makes TryParse set
                // scale to 0.
                if (DwgHelper.GetTextValue(tx, dbDict, "YCT_FRAME_SCALE", out string strScale))
                {
                    double.TryParse(strScale, out scale);
                }
                // The YCT_FRAME value must parse as a decimal id, which ResolveStoredFrame looks
                // up in the collection. An unknown id returns false.
                if (DwgHelper.GetTextValue(tx, dbDict, "YCT_FRAME", out string strUUID) &&
                    decimal.TryParse(strUUID, out decimal uuid))
                {
                    //查询图幅
                    frame = frameCollection.ResolveStoredFrame(uuid);
                    if (frame is null)
                    {
                        return false;
                    }
                    var byPolyline = false;
                    var position3d = blockRef.Position;
                    position = new Point3D(position3d.X, position3d.Y, position3d.Z);
                    rotation = blockRef.GetYCTRotation();
                    // The rectangle comes from the block's extents; no extents means the block is
                    // not treated as a frame.
                    var bounds = blockRef.TryGetExtentByPolylineFast(tx, ref byPolyline);
                    if (bounds is null)
                    {
                        return false;
                    }
                    frameRect = new Rectangle
                    {
                        LeftBottom = bounds.Value.MinPoint.ToYCTPoint(),
                        RightTop = bounds.Value.MaxPoint.ToYCTPoint()
                    };
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Centres the current view on the object whose handle value is id and fits the view to its
        /// extents.
        /// </summary>
        public void FocusOnObject(long id)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var db = doc.Database;
                var ed = doc.Editor;
                var handle = new Handle(id);
                // createIfNotFound is false. An unknown handle or an erased object makes the
                // method return without changing the view.
                var objId = db.GetObjectId(false, handle, 0);
                if (objId == ObjectId.Null || objId.IsErased)
                {
                    return;
                }
                using (var trans = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        using (var entity = trans.GetObject(objId, OpenMode.ForRead, true, true) as Entity)
                        {
                            if (entity != null)
                            {
                                using (var view = doc.Editor.GetCurrentView())
                                {
                                    var bounds = entity.TryGetExtent(trans);
                                    // An entity without computable extents leaves the view
                                    // unchanged; finally still commits.
                                    if (bounds is null || bounds == null)
                                    {
                                        return;
                                    }

                                    var right = bounds.Value.MaxPoint;
                                    var left = bounds.Value.MinPoint;
                                    // The view centre is set relative to the view target. With
                                    // extents (0,0)–(100,50) and target (0,0), the centre becomes
                                    // (50,25), the width 100 and the height 50.
                                    view.CenterPoint = new Point2d(
                                        (left.X + right.X) / 2 - view.Target.X,
                                        (left.Y + right.Y) / 2 - view.Target.Y
                                    );
                                    view.Width = right.X - left.X;
                                    view.Height = right.Y - left.Y;
                                    doc.Editor.SetCurrentView(view);
                                }
                            }
                        }
                    }
                    finally
                    {
                        trans.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Stores one text value under dataKey in a block reference's extension dictionary,
        /// replacing any entry with that key. Writing the key "YCT_FRAME" marks the block for
        /// CleanFrame.
        /// </summary>
        public void SetFrameExData(long frameObjID, string dataKey, string dataVal)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var db = doc.Database;
                var handle = new Handle(frameObjID);
                var objId = db.GetObjectId(false, handle, 0);
                // A handle that does not resolve throws instead of silently doing nothing.
                if (objId.IsNull)
                {
                    throw new ArgumentException("Invalid frame object id.");
                }
                using (doc.LockDocument())
                {
                    using (var trans = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (BlockReference br = trans.GetObject(objId, OpenMode.ForRead, true, true) as BlockReference)
                            {
                                if (br is null)
                                {
                                    throw new ArgumentException("The object is not BlockReference.");
                                }
                                // The dictionary is created on demand; the reference must be
                                // upgraded to write first.
                                if (br.ExtensionDictionary.IsNull)
                                {
                                    br.UpgradeOpen();
                                    br.CreateExtensionDictionary();
                                }
                                using (DBDictionary dbDict = trans.GetObject(br.ExtensionDictionary, OpenMode.ForWrite, true, true) as DBDictionary)
                                {
                                    // The Xrecord holds one DxfCode.Text value. It is put into the
                                    // dictionary before AddNewlyCreatedDBObject registers it with
                                    // the transaction.
                                    Xrecord record = new Xrecord();
                                    ResultBuffer rb = new ResultBuffer();
                                    rb.Add(new TypedValue((int)DxfCode.Text, dataVal));
                                    record.Data = rb;
                                    dbDict[dataKey] = record;
                                    trans.AddNewlyCreatedDBObject(record, true);
                                }
                            }
                        }
                        finally
                        {
                            trans.Commit();
                        }
                    }
                }
            }
        }
    }
}

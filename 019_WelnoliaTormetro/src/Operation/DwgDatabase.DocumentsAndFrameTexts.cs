/*
 * Supports batch printing of drawings. A static constructor registers the output device names.
 * Other methods choose which model or layout spaces to print, switch to a space and zoom to its
 * extents, and open and close drawings with the FILEDIA and PROXYNOTICE system variables set to
 * zero for the duration of the call. OpenDwgForPrint ties the newly opened document to a
 * BatchDrawingOpen request, and CloseActiveDwgFile closes a document only while
 * IsCurrentPrintDocument still matches that request. Title-block text is read by SelectFrameTexts
 * according to the configured recognition mode. When nothing is found, it falls back to
 * SelectTextsThroughViewports, which maps model-space entities into paper space through each
 * layout viewport.
 */
using System;
using System.Collections.Generic;
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using GrxCAD.Interop;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Views.Forms;
using Welnolia.Tormetro.Core.Geometry;
using System.Linq;
using System.IO;
using Welnolia.Tormetro.Views;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Runs once per type load and fills _availableDevices in a fixed order. The list's order
        /// is the order in which the names are added here.
        /// </summary>
        static DwgDatabase()
        {
            // Seven names are added with no duplicate check, so adding a name twice would list it
            // twice.
            _availableDevices = new List<string>();
            _availableDevices.Add(Devices.GPDF);
            _availableDevices.Add(Devices.GPDF_HDI);
            _availableDevices.Add(Devices.GPDF_THR);
            _availableDevices.Add(Devices.GDWF);
            _availableDevices.Add(Devices.GJPG);
            _availableDevices.Add(Devices.GPNG);
            _availableDevices.Add(Devices.GSVG); 
        }
        /// <summary>
        /// For the Layout and ModelAndLayout ranges, starts from GetAllSpaceNames, drops "Model"
        /// when the range is Layout only, then removes every paper layout whose block table record
        /// holds no entity. Example: {Model, Layout1, Layout2} with range Layout and an empty
        /// Layout2 gives {Layout1}.
        /// </summary>
        public List<string> GetPrintRangeSpaceNames()
        {
            if (YCTSettings.Instance.PrintRange == PrintRange.Layout || YCTSettings.Instance.PrintRange == PrintRange.ModelAndLayout)
            {
                List<string> spaceNames = GetAllSpaceNames();
                if (YCTSettings.Instance.PrintRange == PrintRange.Layout)
                {
                    // List.Remove uses ordinal string equality, so only an entry spelled exactly
                    // "Model" is dropped. Nothing happens if that entry is absent.
                    spaceNames.Remove("Model");
                }
                // The lambda reads the database, so it needs a document lock and a read
                // transaction. It prunes the captured spaceNames list in place, and the return
                // below reads that same list.
                Action action = () =>
                {
                    Document mdiActiveDocument = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                    using (mdiActiveDocument.LockDocument())
                    {
                        using (Transaction transaction = mdiActiveDocument.Database.TransactionManager.StartTransaction())
                        {
                            DBDictionary object2 = (DBDictionary)transaction.GetObject(mdiActiveDocument.Database.LayoutDictionaryId, OpenMode.ForRead);
                            foreach (DBDictionaryEntry entry in object2)
                            {
                                Layout value = (Layout)transaction.GetObject(entry.Value, OpenMode.ForRead);
                                // Model-type layouts are never pruned for being empty. Only
                                // layouts still present in the list are inspected.
                                if (!value.ModelType && spaceNames.Contains(entry.Key))
                                {
                                    BlockTableRecord btr = (BlockTableRecord)transaction.GetObject(value.BlockTableRecordId, OpenMode.ForRead);
                                    bool hasContent = false;
                                    // Only the existence of an entity matters, so the loop stops
                                    // at the first id instead of counting them all.
                                    foreach (ObjectId id in btr)
                                    {
                                        hasContent = true;
                                        break;
                                    }
                                    if (!hasContent)
                                        spaceNames.Remove(entry.Key);
                                }
                            }
                        }
                    }
                };
                // When called off the host thread, the action is marshalled through GcadHelper.
                // The pruning only shows up in the returned list if the action has run by the time
                // of the return.
                if (GcadHelper.NeedInvoke)
                    GcadHelper.Invoke(action);
                else
                    action();
                return spaceNames;
            }
            else
            {
                // Any other PrintRange value yields a one-element list holding the current space
                // name.
                return new List<string>(new[] { GetCurrentSpaceName() });
            }
        }

        /// <summary>
        /// Works through the COM application object. If the active layout already has the requested
        /// name, it only leaves model space and zooms. Otherwise it activates the first layout
        /// whose name is an ordinal, case-sensitive match. If no layout matches, nothing changes.
        /// Every exception is swallowed, so callers get no signal about whether the switch
        /// happened.
        /// </summary>
        public void SwitchToSpaceAndZoomAll(string spaceName)
        {
            try
            {
                // Both branches run identical steps. The first is marshalled to the host thread
                // when required, so a change to one branch must be mirrored in the other.
                if (GcadHelper.NeedInvoke)
                {
                    GcadHelper.Invoke(() =>
                    {
                        // Exceptions raised inside the marshalled action are caught here and never
                        // reach the caller.
                        try
                        {
                            GrxCAD.Interop.GcadApplication app = (GrxCAD.Interop.GcadApplication)GrxCAD.ApplicationServices.Application.AcadApplication;
                            if (app.ActiveDocument.ActiveLayout.Name.Equals(spaceName))
                            {
                                if (!app.ActiveDocument.ActiveLayout.ModelType)
                                {
                                    // On a paper layout, turning MSpace off makes ZoomExtents act
                                    // on paper space rather than inside an active viewport.
                                    app.ActiveDocument.MSpace = false;
                                }
                                app.ZoomExtents();
                            }
                            else
                            {
                                foreach (GrxCAD.Interop.GcadLayout layout in app.ActiveDocument.Layouts)
                                {
                                    if (layout.Name.Equals(spaceName))
                                    {
                                        app.ActiveDocument.ActiveLayout = layout;
                                        if (!app.ActiveDocument.ActiveLayout.ModelType)
                                        {
                                            app.ActiveDocument.MSpace = false;
                                        }
                                        app.ZoomExtents();
                                        break;
                                    }
                                }
                            }
                        }
                        catch { }
                    });
                }
                else
                {
                    GrxCAD.Interop.GcadApplication app = (GrxCAD.Interop.GcadApplication)GrxCAD.ApplicationServices.Application.AcadApplication;
                    if (app.ActiveDocument.ActiveLayout.Name.Equals(spaceName))
                    {
                        if (!app.ActiveDocument.ActiveLayout.ModelType)
                        {
                            app.ActiveDocument.MSpace = false;
                        }
                        app.ZoomExtents();
                    }
                    else
                    {
                        foreach (GrxCAD.Interop.GcadLayout layout in app.ActiveDocument.Layouts)
                        {
                            if (layout.Name.Equals(spaceName))
                            {
                                app.ActiveDocument.ActiveLayout = layout;
                                if (!app.ActiveDocument.ActiveLayout.ModelType)
                                {
                                    app.ActiveDocument.MSpace = false;
                                }
                                app.ZoomExtents();
                                break;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Saves PROXYNOTICE and FILEDIA and sets them to zero while opening, then restores them in
        /// the finally block. It opens the file through the managed DocumentManager and falls back
        /// to COM Documents.Open on failure. With no request, a successful open returns true. With
        /// a request, the method refuses a document that was already open and checks that the
        /// active document matches the request before calling Confirm.
        /// </summary>
        public bool OpenDwgForPrint(string fullFileName,
            BatchDrawingOpen request = null)
        {
            object proxyVal = null;
            object filediaVal = null;
            try
            {
                proxyVal = GrxCAD.ApplicationServices.Application.GetSystemVariable("PROXYNOTICE");
                filediaVal = GrxCAD.ApplicationServices.Application.GetSystemVariable("FILEDIA");
                // A variable is written only when its value is nonzero. The restore in the finally
                // block applies the same test, so a variable that was already zero is never
                // touched.
                if (proxyVal != null && (short)proxyVal != 0) GrxCAD.ApplicationServices.Application.SetSystemVariable("PROXYNOTICE", 0);
                if (filediaVal != null && (short)filediaVal != 0) GrxCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", 0);
                var dm = GrxCAD.ApplicationServices.Application.DocumentManager;
                Document existing = null;
                // The scan runs before opening so that the check after opening can tell when Open
                // handed back a document the user already had open.
                if (request != null)
                {
                    foreach (Document d in dm)
                    {
                        if (request.Matches(d.Name)) { existing = d; break; }
                    }
                }

                Document doc;
                try
                {
                    doc = dm.Open(fullFileName, false);
                    dm.MdiActiveDocument = doc;
                }
                catch (Exception openEx)
                {
                    Logger.Default.Error("托管开图失败：" + fullFileName, openEx);
                    // The COM fallback opens the same path and makes it active. The managed
                    // Document is then read back from MdiActiveDocument, so doc may be null or a
                    // different document if activation did not take effect.
                    var acad = (GrxCAD.Interop.GcadApplication)GrxCAD.ApplicationServices.Application.AcadApplication;
                    GcadDocument comDoc = acad.Documents.Open(fullFileName, false, Type.Missing);
                    acad.ActiveDocument = comDoc;
                    doc = dm.MdiActiveDocument; // COM path：互操作打开图后从同一活动文档确认
                    if (request != null)
                    {
                        // With a request, the COM document must match the queued path and still be
                        // the active COM document. Otherwise the throw reaches the outer catch,
                        // which calls request.Fail.
                        if (!request.Matches(comDoc.FullName) || comDoc != acad.ActiveDocument)
                            throw new InvalidDataException("打开的文档与队列文件不符");
                    }
                }

                // Without a request, success means only that opening did not throw. No identity
                // checks are made.
                if (request == null) return true;
                if (existing != null && doc == existing)
                {
                    // 托管命令不拥有用户原文件；失败但绝不可关闭或覆盖它。
                    request.Fail("CAD 返回了原先已打开的文档，为保留用户图纸已跳过");
                    return false;
                }
                // The document must exist, be the active one and match the request by name. Any
                // mismatch throws, so the request receives the message through Fail.
                if (doc == null || doc != dm.MdiActiveDocument || !request.Matches(doc.Name))
                    throw new InvalidDataException("当前活动文档与队列文件不符");
                // Confirm receives the document and the current layout name from CTAB, and its
                // return value becomes the method's result.
                return request.Confirm(doc, (string)GrxCAD.ApplicationServices.Application.GetSystemVariable("CTAB"));
            }
            catch (Exception ex)
            {
                // With a request, every exception is recorded on it before false is returned.
                if (request != null) request.Fail(ex.Message);
                Logger.Default.Error("文件打开失败：" + fullFileName, ex);
                return false;
            }
            finally
            {
                // The restore runs after both success and failure. Each variable is restored in
                // its own try, so a failure on one still lets the other be restored.
                try { if (proxyVal != null && (short)proxyVal != 0) GrxCAD.ApplicationServices.Application.SetSystemVariable("PROXYNOTICE", proxyVal); } 
                catch (Exception ex) { Logger.Default.Error("恢复PROXYNOTICE失败", ex); }
                try { if (filediaVal != null && (short)filediaVal != 0) GrxCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", filediaVal); } 
                catch (Exception ex) { Logger.Default.Error("恢复FILEDIA失败", ex); }
            }
        }

        /// <summary>
        /// True only when an active document exists, is the very object stored on the request, and
        /// still matches the request by name.
        /// </summary>
        public bool IsCurrentPrintDocument(BatchDrawingOpen request)
        {
            var active = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            return active != null && active == request.Document && request.Matches(active.Name);
        }

        /// <summary>
        /// Sets FILEDIA to zero around the close, as OpenDwgForPrint does. With a request, it
        /// closes only while the active document is still that request's document. Without one, it
        /// closes whatever document is active. Both the managed path and the COM path discard
        /// unsaved changes.
        /// </summary>
        public void CloseActiveDwgFile(BatchDrawingOpen request = null)
        {
            object filediaVal = null;
            try
            {
                filediaVal = GrxCAD.ApplicationServices.Application.GetSystemVariable("FILEDIA");
                if (filediaVal != null && (short)filediaVal != 0)
                    GrxCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", 0);

                try
                {
                    // Returning here still passes through the finally block, so FILEDIA is
                    // restored.
                    if (request != null && !IsCurrentPrintDocument(request)) return;
                    GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.CloseAndDiscard();
                }
                catch
                {
                    var acad = (GrxCAD.Interop.GcadApplication)GrxCAD.ApplicationServices.Application.AcadApplication;
                    // The guard is repeated because the exception may have come from the first
                    // guard itself. Without it, the COM path could close a document that is not
                    // the request's.
                    if (request != null && !IsCurrentPrintDocument(request)) return;
                    acad.ActiveDocument.Close(false, Type.Missing);
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("关闭失败", ex);
            }
            finally
            {
                // Failures while restoring FILEDIA are ignored silently here, unlike in
                // OpenDwgForPrint, which logs them.
                try { if (filediaVal != null && (short)filediaVal != 0) GrxCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", filediaVal); } catch { }
            }
        }

        /// <summary>
        /// Anything other than a block reference returns false, with the out values left at null
        /// and Rotate0. Otherwise it delegates to IsFrameBlock with the shared FrameCollection and
        /// discards the scale and base point.
        /// </summary>
        private bool ExtractFrame(DBObject ent, Transaction tx, out Frame selectedFrame, out Rectangle frameRect, out Rotation frameRotation)
        {
            selectedFrame = null; frameRect = null; frameRotation = Rotation.Rotate0;
            if (!(ent is BlockReference)) return false;
            double d; Point3D o;
            return IsFrameBlock(ent as BlockReference, FrameCollection.Instance, tx, out selectedFrame, out d, out o, out frameRotation, out frameRect);
        }
        /// <summary>
        /// Collects the tags of visible attribute references in collection order, and tags may
        /// repeat. Opening with openErased and forceOpenOnLockedLayer both true lets erased
        /// attributes or attributes on locked layers be read instead of throwing. Ids that are not
        /// attribute references are skipped.
        /// </summary>
        private List<string> GetAttTags(BlockReference blockRef, Transaction trans)
        {
            List<string> list = new List<string>();
            foreach (ObjectId attRefId in blockRef.AttributeCollection)
            {
                using (AttributeReference attRef = trans.GetObject(attRefId, OpenMode.ForRead, true, true) as AttributeReference)
                {
                    if (attRef != null && attRef.Visible)
                    {
                        list.Add(attRef.Tag); 
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 由当前读字文字定位图框图块，再派生官方拖拽框四角几何。
        /// </summary>
        internal static FrameGeometry GetMarkedFrameGeometry(BlockReference block, FrameCollection frames, Transaction transaction)
        {
            // A null block, or one that IsFrameBlock rejects, yields null before any frame block
            // is generated.
            if (block == null) return null;
            Frame frame; double scale; Point3D base2d; Rotation lt; Rectangle bounds;
            if (!IsFrameBlock(block, frames, transaction, out frame, out scale, out base2d, out lt, out bounds)) return null;
            bool ignored;
            // The frame bounds are passed in both rectangle positions.
            var frameBlock = GenerateFrameBlock(
                block, base2d, bounds, frame, scale, lt, bounds, transaction, out ignored);
            // Geometry is returned only when GenerateFrameBlock sets its out flag and reports
            // IsStardandFrame. Any other combination gives null.
            return ignored && frameBlock.IsStardandFrame ? frameBlock.Geometry : null;
        }

        /// <summary>
        /// A null local rectangle yields an empty list. Otherwise the rectangle is placed on the
        /// frame geometry, and texts are selected whose bounds fall within its world bounds.
        /// </summary>
        private IEnumerable<TextData> SelectFrameTexts(FrameGeometry geometry, Rectangle localBounds)
        {
            if (localBounds == null) return new List<TextData>();
            FrameTextSelection area = new FrameTextSelection(geometry, localBounds);
            return SelectTextsInViewByTextBound(area.WorldBounds, area);
        }

        /// <summary>
        /// Uses the recognition mode stored in YCTSettings.
        /// </summary>
        private IEnumerable<TextData> SelectFrameTexts(
            FrameGeometry geometry, Rectangle localFrame, string attName, string layerName,
            Rectangle localTextBounds)
        {
            return SelectFrameTexts(geometry, localFrame, attName, layerName, localTextBounds, YCTSettings.Instance.WenziShibieFangshi);
        }

        /// <summary>
        /// In Default mode, the bounds-based read runs first, and the viewport scan runs only when
        /// that read finds nothing. AttName and LayerName each run a single query. SmartReading
        /// tries attribute name, then layer name, then text bounds, stopping at the first that
        /// finds anything. Example: attribute name finds 0 and layer name finds 2, so those 2 are
        /// returned. Any non-Default mode that ends empty falls back to the viewport scan.
        /// </summary>
        public IEnumerable<TextData> SelectFrameTexts(
            FrameGeometry geometry, Rectangle localFrame, string attName,
            string layerName, Rectangle localTextBounds, WenziShibieFangshi mode)
        {
            if (mode == WenziShibieFangshi.Default)
            {
                List<TextData> legacy = new List<TextData>(SelectFrameTexts(geometry, localTextBounds));
                return legacy.Count > 0 ? legacy : SelectTextsThroughViewports(
                    new FrameTextSelection(geometry, localFrame),
                    localTextBounds == null ? null : new FrameTextSelection(geometry, localTextBounds),
                    attName, layerName, mode);
            }
            FrameTextSelection frame = new FrameTextSelection(geometry, localFrame);
            List<TextData> texts = new List<TextData>();
            if (mode == WenziShibieFangshi.AttName || mode == WenziShibieFangshi.SmartReading)
                texts.AddRange(SelectTextsInViewByAttName(frame.WorldBounds, attName, frame));
            if (mode == WenziShibieFangshi.LayerName || (mode == WenziShibieFangshi.SmartReading && texts.Count == 0))
                texts.AddRange(SelectTextsInViewByLayerName(frame.WorldBounds, layerName, frame));
            if (mode == WenziShibieFangshi.SmartReading && texts.Count == 0)
                texts.AddRange(SelectFrameTexts(geometry, localTextBounds));
            if (texts.Count == 0)
                texts.AddRange(SelectTextsThroughViewports(frame, localTextBounds == null ? null : new FrameTextSelection(geometry, localTextBounds), attName, layerName, mode));
            return texts;
        }

        /// <summary>
        /// 布局中视口里的模型空间字段不属于布局顶层图块属性。
        /// 通过视口扫描补读，并继续复用图框和文字字段的原识别规则。
        /// </summary>
        private IEnumerable<TextData> SelectTextsThroughViewports(
            FrameTextSelection frame, FrameTextSelection textArea,
            string attName, string layerName, WenziShibieFangshi mode)
        {
            List<TextData> texts = new List<TextData>();
            // Reads from whichever document is active. A true TileMode means the model tab is
            // current, which leaves no layout viewports to scan.
            Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            // 无图框或无当前文档时无法定位标题栏，返回空列表而不是 null。
            if (doc == null || doc.Database.TileMode || frame == null)
                return texts;

            // 扫描当前布局视口，加载模型空间实体并解析字段文字。
            try
            {
                using (doc.LockDocument())
                {
                    using (Transaction transaction = doc.Database.TransactionManager.StartTransaction())
                    {
                        // CurrentSpaceId is used, so if it resolves to model space, the check
                        // below returns an empty list.
                        BlockTableRecord paperSpace = (BlockTableRecord)transaction.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);

                        // 当前空间不是纸空间布局时不读取。
                        if (!paperSpace.IsLayout || paperSpace.Name == BlockTableRecord.ModelSpace)
                            return texts;

                        List<ViewportTextRead> viewports = new List<ViewportTextRead>();

                        // 枚举所有视口对象，先找出与本体图框相交的视口。
                        foreach (ObjectId id in paperSpace)
                        {
                            // Erased ids are skipped before opening, so erased viewports are never
                            // read.
                            if (id.IsErased)
                                continue;

                            Viewport viewport = transaction.GetObject(id, OpenMode.ForRead) as Viewport;
                            // Viewport number 1 is the layout's own paper-space view and not a
                            // floating viewport, so it is skipped together with viewports that are
                            // off.
                            if (viewport == null || viewport.Number == 1 || !viewport.On)
                                continue;

                            GrxCAD.Geometry.Point3d center = viewport.CenterPoint;
                            double width = viewport.Width;
                            double height = viewport.Height;
                            // A zero size would produce an empty rectangle, and a zero ViewHeight
                            // would make the height / ViewHeight scale divide by zero.
                            if (width <= 0.0 || height <= 0.0 || viewport.ViewHeight <= 0.0)
                                continue;

                            // The box is built in paper units from the viewport's centre and size.
                            // Example: centre (100,50), width 40 and height 20 give min (80,40)
                            // and max (120,60).
                            Point3D min = new Point3D(center.X - width / 2.0, center.Y - height / 2.0, 0.0);
                            Point3D max = new Point3D(center.X + width / 2.0, center.Y + height / 2.0, 0.0);
                            // Viewports whose box fails InWindow against the frame's world
                            // corners, with tolerance argument 1.0, are left out.
                            if (!InWindow(new Extents3d(GeometryConverter.ToACPoint(min), GeometryConverter.ToACPoint(max)),
                                GeometryConverter.ToACPoint(frame.WorldBounds.LeftBottom),
                                GeometryConverter.ToACPoint(frame.WorldBounds.RightTop), 1.0))
                                continue;

                            // 变换未知的模型空间视口先降级，而不是把字段映射到错误位置。
                            if (viewport.PerspectiveOn || viewport.FrontClipOn || viewport.BackClipOn)
                            {
                                // A single unsupported viewport ends the whole scan with an empty
                                // result, even when other viewports qualify.
                                ReportViewportText(doc, "透视或深度裁剪视口未补读，请设置纸空间页级图名图号。");
                                return texts;
                            }

                            Point3D[] clip = null;
                            // A non-rectangular clip is accepted only from a closed polyline with
                            // at least three vertices and no bulged segment. Its vertices are kept
                            // in paper coordinates.
                            if (viewport.NonRectClipOn)
                            {
                                ObjectId clipId = viewport.NonRectClipEntityId;
                                Polyline poly = clipId.IsNull ? null : transaction.GetObject(viewport.NonRectClipEntityId, OpenMode.ForRead) as Polyline;
                                if (poly == null || !poly.Closed || poly.NumberOfVertices < 3)
                                {
                                    ReportViewportText(doc, "此视口裁剪边界暂不支持读字，请设置纸空间页级图名图号。");
                                    return texts;
                                }
                                clip = new Point3D[poly.NumberOfVertices];
                                for (int i = 0; i < clip.Length; i++)
                                {
                                    if (Math.Abs(poly.GetBulgeAt(i)) > 1e-10)
                                    {
                                        ReportViewportText(doc, "弧形裁剪视口未补读，请设置纸空间页级图名图号。");
                                        return texts;
                                    }
                                    clip[i] = GeometryConverter.ToYCTPoint(poly.GetPoint3dAt(i));
                                }
                            }
                            // PlaneToWorld followed by a displacement to ViewTarget maps
                            // view-plane coordinates into model space.
                            Matrix3d modelToView =
                                Matrix3d.Displacement(viewport.ViewTarget - Point3d.Origin) *
                                Matrix3d.PlaneToWorld(viewport.ViewDirection);
                            // Applying the negative twist about the view direction through the
                            // target completes the view-to-model mapping.
                            modelToView = Matrix3d.Rotation(-viewport.TwistAngle, viewport.ViewDirection, viewport.ViewTarget) * modelToView;
                            // The inverse takes model points into view coordinates. The transform
                            // then shifts by ViewCenter, scales by height / ViewHeight and moves
                            // to the viewport centre. Example: ViewHeight 200 and height 20 give a
                            // scale of 0.1, so a point 100 units right of ViewCenter lands 10
                            // paper units right of the centre.
                            Matrix3d viewToPaper = Matrix3d.Displacement(center - Point3d.Origin) *
                                Matrix3d.Scaling(height / viewport.ViewHeight, Point3d.Origin) *
                                Matrix3d.Displacement(new Vector3d(-viewport.ViewCenter.X, -viewport.ViewCenter.Y, 0.0)) *
                                modelToView.Inverse();
                            // Each entry shares the open transaction, so its objects are valid
                            // only inside this using block. AllowedLayers splits the setting on
                            // '|' and drops empty parts. A null setting gives an empty array.
                            viewports.Add(new ViewportTextRead
                            {
                                Transaction = transaction, ModelToPaper = viewToPaper,
                                Frozen = viewport.GetFrozenLayers(), Clip = clip,
                                Rectangle = new[]
                                {
                                    min, new Point3D(max.X, min.Y, 0.0),
                                    max, new Point3D(min.X, max.Y, 0.0)
                                },
                                AttName = attName, LayerName = layerName,
                                AllowedLayers = (YCTSettings.Instance.SmartTumingtuhaoLayer ?? string.Empty)
                                    .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                            });
                        }

                        // When no viewport qualifies, the model-space walk is skipped entirely.
                        if (viewports.Count == 0)
                            return texts;

                        BlockTable blockTable = (BlockTable)transaction.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                        BlockTableRecord modelSpace = (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                        // SmartReading tries AttName, LayerName and Default in that order,
                        // returning at the first step that finds text. Any other mode runs one
                        // step.
                        foreach (WenziShibieFangshi step in mode == WenziShibieFangshi.SmartReading
                            ? new[] { WenziShibieFangshi.AttName, WenziShibieFangshi.LayerName, WenziShibieFangshi.Default }
                            : new[] { mode })
                        {
                            // The Default step tests the text area, while the other steps test the
                            // whole frame. A step is skipped when its selection is null or the
                            // name it needs is empty.
                            FrameTextSelection test = step == WenziShibieFangshi.Default ? textArea : frame;
                            if (test == null || (step == WenziShibieFangshi.AttName && string.IsNullOrEmpty(attName)) ||
                                (step == WenziShibieFangshi.LayerName && string.IsNullOrEmpty(layerName)))
                                continue;
                            List<TextData> viewportTexts = new List<TextData>();
                            foreach (ViewportTextRead viewport in viewports)
                            {
                                // Viewports wholly outside the tested area are skipped. The rest
                                // share one result list, so hits from several viewports accumulate
                                // in the same step.
                                if (ViewportOutsideTextArea(viewport.Rectangle, test)) continue;
                                // The viewport entry is reused for each step with a new mode, a
                                // selection mapped through ModelToPaper, and the shared list. All
                                // of model space is then walked once per viewport per step,
                                // starting from the identity transform at depth 0.
                                viewport.Mode = step; viewport.Selection = new FrameTextSelection(test, viewport.ModelToPaper); viewport.Texts = viewportTexts;
                                foreach (ObjectId entityId in modelSpace)
                                    ReadViewportEntity(entityId, Matrix3d.Identity, ObjectId.Null, viewport, 0);
                            }
                            if (viewportTexts.Count == 0) continue;
                            // For name- and layer-based steps, every hit must carry ordinal-equal
                            // text. Example: two viewports both showing "A-01" give one result,
                            // while "A-01" and "A-02" end with a message and an empty list. The
                            // Default step returns all its hits unchanged.
                            if (step != WenziShibieFangshi.Default)
                            {
                                string firstText = viewportTexts[0].Text;
                                foreach (TextData text in viewportTexts)
                                    if (!string.Equals(firstText, text.Text, StringComparison.Ordinal))
                                    {
                                        ReportViewportText(doc, "视口内存在多组字段，未自动选取，请设置纸空间页级图名图号。");
                                        return texts;
                                    }
                                return new[] { viewportTexts[0] };
                            }
                            return viewportTexts;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during the scan is logged and reported on the command line, and the
                // method then returns the empty list.
                Logger.Default.Error("读取布局视口字段失败", ex);
                ReportViewportText(doc, "视口字段读取未完成，请检查图纸或设置纸空间页级图名图号。");
            }

            // 未命中任何视口或文字类型不匹配时返回空结果，由调用方跳过或给出未命中提示。
            return texts;
        }


        /// <summary>
        /// 判定视口整体是否落在文字区域外。
        /// </summary>
        private static bool ViewportOutsideTextArea(Point3D[] rectangle, FrameTextSelection area)
        {
            // Whenever the inputs cannot be judged, the method answers false ("not outside"), so
            // the viewport is still scanned. This covers null or malformed corners, a tilted local
            // frame, non-finite values and a degenerate area.
            if (rectangle == null || rectangle.Length != 4 || area == null) return false;
            // The world Z axis is carried into the area's local frame. Any X or Y component there
            // means the local plane is not parallel to paper space.
            Vector3d z = Vector3d.ZAxis.TransformBy(area.WorldToLocal);
            if (z.X != 0 || z.Y != 0) return false; // 正面视口沿当前 UCS Z 压平；非正面不猜

            foreach (double value in new[] { z.Z, area.Min.X, area.Min.Y, area.Min.Z, area.Max.X, area.Max.Y, area.Max.Z })
                if (double.IsNaN(value) || double.IsInfinity(value)) return false;
            if (area.Min.X >= area.Max.X || area.Min.Y >= area.Max.Y || area.Min.Z > area.Max.Z) return false;

            double minX = double.PositiveInfinity, minY = double.PositiveInfinity;
            double maxX = double.NegativeInfinity, maxY = double.NegativeInfinity;
            foreach (Point3D corner in rectangle)
            {
                if (corner == null) return false;
                // Each corner is carried into the area's local frame, and a local bounding box is
                // built from the results.
                Point3d p = GeometryConverter.ToACPoint(corner).TransformBy(area.WorldToLocal);
                foreach (double value in new[] { p.X, p.Y, p.Z })
                    if (double.IsNaN(value) || double.IsInfinity(value)) return false;
                minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y);
            }
            if (minX >= maxX || minY >= maxY) return false;

            Vector3d xAxis = Vector3d.XAxis.TransformBy(area.WorldToLocal), yAxis = Vector3d.YAxis.TransformBy(area.WorldToLocal);
            // The tolerance scales with how strongly the world X and Y axes are stretched in local
            // coordinates. Example: an identity transform gives 1e-8 on both axes.
            double epsilonX = 1e-8 * (Math.Abs(xAxis.X) + Math.Abs(yAxis.X)), epsilonY = 1e-8 * (Math.Abs(xAxis.Y) + Math.Abs(yAxis.Y));
            // The viewport counts as outside only when the two boxes are separated on X or on Y
            // beyond the tolerance. Touching or overlapping boxes stay inside, and Z is not
            // compared.
            return minX > area.Max.X + epsilonX || maxX < area.Min.X - epsilonX ||
                minY > area.Max.Y + epsilonY || maxY < area.Min.Y - epsilonY;
        }

        /// <summary>
        /// Logs a warning and echoes the same text on doc's command line with a fixed prefix, so
        /// doc must not be null.
        /// </summary>
        private static void ReportViewportText(Document doc, string message)
        {
            Logger.Default.Warn(message);
            doc.Editor.WriteMessage("\n易出图：" + message);
        }

        /// <summary>
        /// Case-insensitive exact match against each allowed name. An empty array always yields
        /// false.
        /// </summary>
        private static bool ViewportLayerMatches(string layer, string[] allowed)
        {
            foreach (string item in allowed)
                if (string.Equals(layer, item, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
    }
}

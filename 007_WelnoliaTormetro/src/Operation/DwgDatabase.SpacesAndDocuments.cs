/*
 * Finds and shows title-block frames, reports view and space state, lists and switches layouts,
 * and opens and closes drawings for batch printing, all against the active CAD document.
 * SetFrameName zooms to a clicked entity and, when it is a frame block, opens a modeless
 * SelectRegionForm. The layout helpers use the COM application object and move their work onto the
 * CAD thread through CyvovelHelper when NeedInvoke is set. OpenDwgForPrint and CloseActiveDwgFile
 * check every step against a BatchDrawingOpen request so that a user's own open drawing is neither
 * reused nor closed. The SelectFrameTexts overloads recognise the text inside a frame using
 * several searches in a fixed fallback order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Views.Window;
using YApp = EvnoTec.ZaldeLix.ApplicationServices.Application;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : Welnolia.Tormetro.Core.Interface.IDatabase
    {
        /// <summary>
        /// Zooms the view to the entity whose handle value is objectId, then, if the entity is a
        /// recognised frame block, shows the region-selection form for it.
        /// </summary>
        public void SetFrameName(long objectId)
        {
            // Zero is treated as "no object", so nothing is zoomed or shown.
            if (objectId == 0)
                return;

            try
            {
                Document doc = YApp.DocumentManager.MdiActiveDocument;
                // The document lock is held over both the view change and the read transaction,
                // and is released when the method returns.
                using (var docLock = doc.LockDocument())
                {
                    var editor = doc.Editor;
                    var database = doc.Database;
                    Handle handle = new Handle(objectId);
                    // Passing false means a handle that is not in the database yields
                    // ObjectId.Null instead of creating an entry, and that case returns quietly.
                    ObjectId id = database.GetObjectId(false, handle, 0);
                    if (id == ObjectId.Null || id.IsErased)
                        return;

                    // The transaction only reads, and the finally block commits it on every exit,
                    // including the early return when there are no extents.
                    using (Transaction tx = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The two true flags also open erased objects and objects on locked
                            // layers; the entity is disposed when the block ends.
                            using (Entity ent = tx.GetObject(id, OpenMode.ForRead, true, true) as Entity)
                            {
                                if (ent != null)
                                {
                                    Welnolia.Tormetro.Core.Entity.Frame selectedFrame;
                                    Welnolia.Tormetro.Core.Geometry.Rectangle frameRect;
                                    Welnolia.Tormetro.Core.Entity.Rotation frameRotation;

                                    using (ViewTableRecord currentView = doc.Editor.GetCurrentView())
                                    {
                                        var extents = ent.TryGetExtent(tx);
                                        // An entity without extents stops the whole method, so
                                        // neither the view change nor the form happens.
                                        if (!extents.HasValue)
                                        {
                                            return;
                                        }
                                        var maxPt = extents.Value.MaxPoint;
                                        var minPt = extents.Value.MinPoint;
                                        // The view centre is relative to the view target, so the
                                        // target is subtracted. For example, extents
                                        // (0,0)-(100,50) with target (10,0) give centre (40,25),
                                        // width 100 and height 50.
                                        currentView.CenterPoint = new Point2d(
                                            (minPt.X + maxPt.X) / 2 - currentView.Target.X,
                                            (minPt.Y + maxPt.Y) / 2 - currentView.Target.Y);
                                        currentView.Width = maxPt.X - minPt.X;
                                        currentView.Height = maxPt.Y - minPt.Y;
                                        doc.Editor.SetCurrentView(currentView);
                                    }

                                    // ExtractFrame returns false for anything that is not a
                                    // recognised frame block, and in that case only the zoom
                                    // remains.
                                    if (ExtractFrame(ent, tx, out selectedFrame, out frameRect, out frameRotation))
                                    {
                                        // The marked geometry passed last can be null when the
                                        // block is not a standard frame.
                                        Form form = new SelectRegionForm(new DwgDatabase(), new Jigger(), selectedFrame, FrameCollection.Instance, frameRect, frameRotation,
                                            GetMarkedFrameGeometry(ent as BlockReference, FrameCollection.Instance, tx));
                                        form.ShowInTaskbar = true;
                                        form.StartPosition = FormStartPosition.CenterParent;
                                        // Show is modeless, with the CAD main window as owner, so
                                        // this returns while the form stays open and the
                                        // transaction is then committed.
                                        form.Show(new WinWrap(YApp.MainWindow.Handle));
                                    }
                                }
                            }
                        }
                        finally
                        {
                            tx.Commit();
                        }
                    }
                }
            }
            catch ( Exception ex)
            {
                // Any failure, including having no active document, is only logged.
                Logger.Default.Error("SetFrameName error", ex);
            }
        }

        /// <summary>
        /// Returns the rectangle covered by the current view, or null when no document is
        /// available.
        /// </summary>
        public Welnolia.Tormetro.Core.Geometry.Rectangle GetCurrentViewBounds()
        {
            Welnolia.Tormetro.Core.Geometry.Rectangle rect = null;
            // When the caller is off the CAD thread, the work is marshalled through
            // CyvovelHelper.Invoke and the result comes back through the captured variable.
            if (CyvovelHelper.NeedInvoke)
            {
                CyvovelHelper.Invoke(() => { rect = GetCurrentViewBoundsInternal(); });
            }
            else
            {
                rect = GetCurrentViewBoundsInternal();
            }
            return rect;
        }

        /// <summary>
        /// Falls back from the MDI active document to CurrentDocument. The rectangle is the view
        /// centre plus and minus half the width and height at Z 0; for example, centre (50,20) with
        /// width 100 and height 40 gives (0,0)-(100,40).
        /// </summary>
        private Welnolia.Tormetro.Core.Geometry.Rectangle GetCurrentViewBoundsInternal()
        {
            Document doc = YApp.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                doc = YApp.DocumentManager.CurrentDocument;
            }
            if (doc == null)
            {
                return null;
            }

            using (ViewTableRecord currentView = doc.Editor.GetCurrentView())
            {
                var center = currentView.CenterPoint;
                var w = currentView.Width;
                var h = currentView.Height;
                return new Welnolia.Tormetro.Core.Geometry.Rectangle()
                {
                    LeftBottom = new Welnolia.Tormetro.Core.Geometry.Point3D(center.X - w/2, center.Y - h/2,0),
                    RightTop = new Welnolia.Tormetro.Core.Geometry.Point3D(center.X + w / 2, center.Y + h / 2,0)
                };
            }
        }

        public IntPtr GetApplicationMainWindowHandle()
        {
            return YApp.MainWindow.Handle;
        }

        /// <summary>
        /// Uses the COM document's ActiveSpace and is false when the application cannot be cast or
        /// has no active document.
        /// </summary>
        public bool IsPaperSpace()
        {
            ZWCAD.CyvovelApplication cyvovelApp = YApp.CyvovelApplication as ZWCAD.CyvovelApplication;
            return cyvovelApp != null && cyvovelApp.ActiveDocument != null && cyvovelApp.ActiveDocument.ActiveSpace == ZWCAD.ZcActiveSpace.zcPaperSpace;
        }

        /// <summary>
        /// 在模型空间中
        /// </summary>
        /// <returns></returns>
        public bool IsInModel()
        {
            // TILEMODE is true only on the Model tab, so the answer is false on any layout tab,
            // whatever its viewport state.
            var doc = YApp.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            if (db.TileMode) // 模型空间为true
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 在图纸空间中
        /// </summary>
        /// <returns></returns>
        public bool IsInLayout()
        {
            // True on any layout tab, whether the user works on the sheet or inside a floating
            // viewport.
            return !IsInModel();
        }

        /// <summary>
        /// 在图纸空间中的图纸模式
        /// </summary>
        /// <returns></returns>
        public bool IsInLayoutPaper()
        {
            // True only on a layout tab where the editor's current viewport is the layout's own
            // paper-space viewport, that is, not inside a floating viewport.
            var doc = YApp.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var editor = doc.Editor;
            // 如果当前是模型空间直接返回
            if (db.TileMode)
            {
                return false;
            }

            // 如果没有图纸空间视口，返回
            if (db.PaperSpaceVportId == EvnoTec.ZaldeLix.DatabaseServices.ObjectId.Null)
            {
                return false;
            }
            // 如果没有视口，返回
            if (editor.CurrentViewportObjectId == EvnoTec.ZaldeLix.DatabaseServices.ObjectId.Null)
            {
                return false;
            }

            // 是不是，若是返回true
            if (editor.CurrentViewportObjectId == db.PaperSpaceVportId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 在图纸空间中的视口模式
        /// </summary>
        /// <returns></returns>
        public bool IsInLayoutViewport()
        {
            // True on a layout tab when a floating viewport is active.
            return IsInLayout() && !IsInLayoutPaper();
        }

        /// <summary>
        /// 获取当前空间名称
        /// </summary>
        /// <returns></returns>
        public string GetCurrentSpaceName()
        {
            return GetCurrentSpaceNameEx();
        }
        /// <summary>
        /// Collects the name of every layout of the active document in COM order, including the
        /// model layout. The list is filled by the same loop either on the CAD thread or directly.
        /// </summary>
        public List<string> GetAllSpaceNames()
        {
            List<string> spaceNames = new List<string>();
            if (CyvovelHelper.NeedInvoke)
            {
                CyvovelHelper.Invoke(() =>
                {
                    ZWCAD.CyvovelApplication app = (ZWCAD.CyvovelApplication)YApp.CyvovelApplication;
                    var layouts = app.ActiveDocument.Layouts;
                    foreach (ZWCAD.CyvovelLayout layout in layouts)
                        spaceNames.Add(layout.Name);
                });
            }
            else
            {
                ZWCAD.CyvovelApplication app = (ZWCAD.CyvovelApplication)YApp.CyvovelApplication;
                var layouts = app.ActiveDocument.Layouts;
                foreach (ZWCAD.CyvovelLayout layout in layouts)
                    spaceNames.Add(layout.Name);
            }
            return spaceNames;
        }
        /// <summary>
        /// Builds the list of spaces to print from the PrintRange setting.
        /// </summary>
        public List<string> GetPrintRangeSpaceNames()
        {
            PrintRange range = YCTSettings.Instance.PrintRange;
            if (range == PrintRange.AllLayout || range == PrintRange.ModelAndLayout)
            {
                List<string> spaceNames = GetAllSpaceNames();
                // "Model" is dropped for AllLayout and kept for ModelAndLayout.
                if (YCTSettings.Instance.PrintRange == PrintRange.AllLayout)
                    spaceNames.Remove("Model");

                // Removes from the list each paper-space layout whose block table record holds no
                // object ids. The model layout is never removed here because of the ModelType
                // check.
                Action action = () =>
                {
                    var doc = YApp.DocumentManager.MdiActiveDocument;
                    using (doc.LockDocument())
                    {
                        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                        {
                            //打开布局字典
                            foreach (DBDictionaryEntry entry in (DBDictionary)tr.GetObject(doc.Database.LayoutDictionaryId, OpenMode.ForRead))
                            {
                                //打开布局
                                EvnoTec.ZaldeLix.DatabaseServices.Layout layout = (EvnoTec.ZaldeLix.DatabaseServices.Layout)tr.GetObject(entry.Value, OpenMode.ForRead);
                                // Only paper layouts still in the list are tested, so for
                                // ModelAndLayout "Model" stays whatever it contains.
                                if (!layout.ModelType && spaceNames.Contains(entry.Key))
                                {
                                    //打开块表记录
                                    EvnoTec.ZaldeLix.DatabaseServices.BlockTableRecord blockTableRecord = (EvnoTec.ZaldeLix.DatabaseServices.BlockTableRecord)tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead);
                                    bool hasEntity = false;
                                    // The loop only checks whether the record yields at least one
                                    // id, and stops at the first one.
                                    foreach (ObjectId id in blockTableRecord)
                                    {
                                        hasEntity = true;
                                        break;
                                    }
                                    if (!hasEntity)
                                    {
                                        spaceNames.Remove(entry.Key);
                                    }
                                }
                            }
                        }
                    }
                };
                // The dictionary walk needs the document lock and transaction on the CAD thread,
                // hence the same marshalling as the other helpers.
                if (CyvovelHelper.NeedInvoke)
                {
                    CyvovelHelper.Invoke(action);
                }
                else
                {
                    action();
                }
                return spaceNames;
            }
            else
            {
                // Any other range prints only the current space, as a one-item list.
                return new List<string>() { GetCurrentSpaceName() };
            }

        }
        /// <summary>
        /// Activates the layout whose name equals spaceName, comparing case-sensitively, and zooms
        /// to extents. An unknown name changes nothing, and every exception is swallowed on both
        /// paths.
        /// </summary>
        public void SwitchToSpaceAndZoomAll(string spaceName)
        {
            try
            {
                if (CyvovelHelper.NeedInvoke)
                {
                    CyvovelHelper.Invoke(() =>
                    {
                        try
                        {
                            ZWCAD.CyvovelApplication app = (ZWCAD.CyvovelApplication)YApp.CyvovelApplication;
                            if (app.ActiveDocument.ActiveLayout.Name.Equals(spaceName))
                            {
                                // Turning MSpace off on a paper layout leaves any floating
                                // viewport, so ZoomExtents acts on the sheet instead of the
                                // viewport's model view.
                                if (!app.ActiveDocument.ActiveLayout.ModelType)
                                    app.ActiveDocument.MSpace = false;
                                app.ZoomExtents();
                                return;
                            }
                            var layouts = app.ActiveDocument.Layouts;
                            foreach (ZWCAD.CyvovelLayout layout in layouts)
                            {
                                if (layout.Name.Equals(spaceName))
                                {
                                    app.ActiveDocument.ActiveLayout = layout;
                                    if (!app.ActiveDocument.ActiveLayout.ModelType)
                                        app.ActiveDocument.MSpace = false;
                                    app.ZoomExtents();
                                    break;
                                }
                            }
                        }
                        catch { }
                    });
                    // The marshalled path has done all the work, so the direct path below must not
                    // run as well.
                    return;
                }

                ZWCAD.CyvovelApplication application = (ZWCAD.CyvovelApplication)YApp.CyvovelApplication;
                // Same steps as the marshalled branch: zoom only if already active, otherwise
                // search the layouts, activate and zoom.
                if (application.ActiveDocument.ActiveLayout.Name.Equals(spaceName))
                {
                    if (!application.ActiveDocument.ActiveLayout.ModelType)
                        application.ActiveDocument.MSpace = false;
                    application.ZoomExtents();
                    return;
                }
                var layouts2 = application.ActiveDocument.Layouts;
                foreach (ZWCAD.CyvovelLayout layout in layouts2)
                {
                    if (layout.Name.Equals(spaceName))
                    {
                        application.ActiveDocument.ActiveLayout = layout;
                        if (!application.ActiveDocument.ActiveLayout.ModelType)
                            application.ActiveDocument.MSpace = false;
                        application.ZoomExtents();
                        break;
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Opens a drawing for printing while proxy notices and file dialogs are turned off.
        /// Without a request it returns true once the open succeeds; with a request the result is
        /// checked and handed to request.Confirm, and any mismatch is reported through request.Fail
        /// and returns false.
        /// </summary>
        public bool OpenDwgForPrint(string fullFileName, BatchDrawingOpen request = null)
        {
            object proxyNotice = null;
            object fileDia = null;
            try
            {
                proxyNotice = YApp.GetSystemVariable("PROXYNOTICE");
                fileDia = YApp.GetSystemVariable("FILEDIA");
                // These system variables are stored as short values and are changed only when they
                // are not already 0. The finally block uses the same test to restore them.
                if (proxyNotice != null && (short)proxyNotice != 0)
                {
                    YApp.SetSystemVariable("PROXYNOTICE", 0);
                }
                if (fileDia != null && (short)fileDia != 0)
                {
                    YApp.SetSystemVariable("FILEDIA", 0);
                }

                var documents = YApp.DocumentManager;
                Document previous = null;
                if (request != null)
                {
                    // The matching document that is already open is recorded before opening, so
                    // the later check can tell whether CAD gave back that one instead of a new
                    // copy.
                    foreach (Document document in documents)
                    {
                        if (request.Matches(document.Name))
                        {
                            previous = document;
                            break;
                        }
                    }
                }

                Document doc;
                try
                {
                    // The false argument asks for a non-read-only open, and the new document is
                    // made active so the checks below see it.
                    doc = documents.Open(fullFileName, false);
                    documents.MdiActiveDocument = doc;
                }
                catch (Exception firstEx)
                {
                    Logger.Default.Error("托管开图失败：" + fullFileName, firstEx);
                    // If the managed open throws, the drawing is opened again through COM. It is
                    // made active unless a request is present and it is already the active
                    // document.
                    ZWCAD.CyvovelApplication app = (ZWCAD.CyvovelApplication)YApp.CyvovelApplication;
                    ZWCAD.CyvovelDocument cyvovelDoc = app.Documents.Open(fullFileName, false);
                    if (request == null || !ReferenceEquals(cyvovelDoc, app.ActiveDocument))
                    {
                        app.ActiveDocument = cyvovelDoc;
                    }
                    doc = documents.MdiActiveDocument;

                    if (request != null)
                    {
                        // With a request, the COM document must match by full name and be the
                        // active one, and otherwise the throw is reported through the outer catch.
                        if (!request.Matches(cyvovelDoc.FullName) || !ReferenceEquals(cyvovelDoc, app.ActiveDocument))
                        {
                            throw new InvalidDataException("打开的文档与队列文件不符");
                        }
                    }

                }

                // Callers without a request get success without any of the checks below.
                if (request == null)
                    return true;

                // This case returns false without throwing, so it is reported through Fail but not
                // logged as an error.
                if (previous != null && ReferenceEquals(doc, previous))
                {
                    request.Fail("CAD 返回了原先已打开的文档，为保留用户图纸已跳过");
                    return false;
                }

                // The document must exist, be the active document and match the request by name;
                // otherwise the throw sends the message to request.Fail.
                if (doc == null || !ReferenceEquals(doc, documents.MdiActiveDocument) || !request.Matches(doc.Name))
                {
                    throw new InvalidDataException("当前活动文档与队列文件不符");
                }

                // CTAB gives the name of the current layout tab, which Confirm receives with the
                // document, and Confirm's result becomes the return value.
                return request.Confirm(doc, (string)YApp.GetSystemVariable("CTAB"));
            }
            catch (Exception ex)
            {
                // The exception message is passed to the request before logging, so a failed open
                // also marks that queue entry.
                if (request != null)
                    request.Fail(ex.Message);
                Logger.Default.Error("文件打开失败：" + fullFileName, ex);
                return false;
            }
            finally
            {
                // Each restore has its own try, so a failure restoring PROXYNOTICE still lets
                // FILEDIA be restored.
                try
                {
                    if (proxyNotice != null && (short)proxyNotice != 0)
                    {
                        YApp.SetSystemVariable("PROXYNOTICE", proxyNotice);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("恢复PROXYNOTICE失败", ex);
                }
                try
                {
                    if (fileDia != null && (short)fileDia != 0)
                    {
                        YApp.SetSystemVariable("FILEDIA", fileDia);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("恢复FILEDIA失败", ex);
                }
            }

        }
        /// <summary>
        /// True only when the active document is the exact Document object held by the request and
        /// its name still matches the request.
        /// </summary>
        public bool IsCurrentPrintDocument(BatchDrawingOpen request)
        {
            var doc = YApp.DocumentManager.MdiActiveDocument;
            return doc != null && ReferenceEquals(doc, request.Document) && request.Matches(doc.Name);
        }
        /// <summary>
        /// Closes the active drawing without saving, with FILEDIA set to 0 meanwhile. When a
        /// request is given and the active document is not its document, nothing is closed.
        /// </summary>
        public void CloseActiveDwgFile(BatchDrawingOpen request = null)
        {
            object fileDia = YApp.GetSystemVariable("FILEDIA");
            //禁用该系统变量防止ProWF保存是弹出"另存为"对话框
            try
            {
                if (fileDia != null && (short)fileDia != 0)
                {
                    YApp.SetSystemVariable("FILEDIA", 0);
                }
                try
                {
                    // Returning here still runs the outer finally, so FILEDIA is restored.
                    if (request != null && !IsCurrentPrintDocument(request))
                        return;
                    //关闭当前文件
                    YApp.DocumentManager.MdiActiveDocument.CloseAndDiscard();
                }
                catch
                {
                    // If the managed close fails, the request is checked again and the COM
                    // document is closed with false, which discards changes.
                    var app = (ZWCAD.CyvovelApplication)YApp.CyvovelApplication;
                    if (request != null && !IsCurrentPrintDocument(request))
                        return;
                    app.ActiveDocument.Close(false);
                }

            }
            catch (Exception ex)
            {
                Logger.Default.Error("关闭失败", ex);
            }
            finally
            {
                // FILEDIA is restored only when it had been changed, that is, when it was nonzero.
                if (fileDia != null && (short)fileDia != 0)
                {
                    YApp.SetSystemVariable("FILEDIA", fileDia);
                }
            }
        }
        /// <summary>
        /// Wraps IsFrameBlock to give the frame, its local rectangle and its rotation for the
        /// region form.
        /// </summary>
        private bool ExtractFrame(
            DBObject ent,
            Transaction tx,
            out Welnolia.Tormetro.Core.Entity.Frame selectedFrame,
            out Welnolia.Tormetro.Core.Geometry.Rectangle frameRect,
            out Welnolia.Tormetro.Core.Entity.Rotation frameRotation)
        {
            selectedFrame = null;
            frameRect = null;
            frameRotation = Welnolia.Tormetro.Core.Entity.Rotation.Rotation0;

            // Only block references can be frames; anything else returns false, with the out
            // values left null and Rotation0.
            if (!(ent is BlockReference br))
                return false;

            // The scale and base point from IsFrameBlock are not needed by the form and are
            // discarded.
            return IsFrameBlock(
                ent as BlockReference,
                FrameCollection.Instance,
                tx,
                out selectedFrame,
                out _,
                out _,
                out frameRotation,
                out frameRect);
        }
        /// <summary>
        /// Returns the tags of visible attribute references in collection order. Ids that are not
        /// attribute references and invisible attributes are skipped, and duplicate tags are kept.
        /// </summary>
        private List<string> GetAttTags(BlockReference blockRef, Transaction trans)
        {
            List<string> attTags = new List<string>();
            foreach (ObjectId id in blockRef.AttributeCollection)
            {
                using (AttributeReference attRef = trans.GetObject(id, OpenMode.ForRead, true, true) as AttributeReference)
                {
                    if (attRef != null && attRef.Visible)
                    {
                        attTags.Add(attRef.Tag);
                    }
                }
            }
            return attTags;
        }
        /// <summary>
        /// Fills _availableDevices once with the six output devices in a fixed order.
        /// </summary>
        static DwgDatabase()
        {
            _availableDevices = new List<string>();
            _availableDevices.Add(Devices.ZPDF);
            _availableDevices.Add(Devices.ZDWF);
            _availableDevices.Add(Devices.ZJPG);
            _availableDevices.Add(Devices.ZPNG);
            _availableDevices.Add(Devices.ZSVG);
            _availableDevices.Add(Devices.ZEPS);
        }
        /// <summary>
        /// Returns the geometry of a block only when it is a recognised frame, GenerateFrameBlock
        /// succeeds and the result is a standard frame. Every other case, including a null block,
        /// gives null.
        /// </summary>
        internal static FrameGeometry GetMarkedFrameGeometry(BlockReference block, FrameCollection frames, Transaction transaction)
        {
            if (block == null)
                return null;

            Welnolia.Tormetro.Core.Entity.Frame frame;
            double scale;
            Point3D frameBasePoint;
            Rotation rotation;
            Rectangle localFrame;
            if (!IsFrameBlock(block, frames, transaction, out frame, out scale, out frameBasePoint, out rotation, out localFrame))
                return null;

            bool success;
            // The local frame rectangle is passed in both rectangle positions.
            var frameBlock = GenerateFrameBlock(
                block,
                frameBasePoint,
                localFrame,
                frame,
                scale,
                rotation,
                localFrame,
                transaction,
                out success);

            return success && frameBlock.IsStardandFrame ? frameBlock.Geometry : null;
        }
        /// <summary>
        /// Selects texts by their text bounds inside the world area of a local rectangle within the
        /// frame. A null rectangle gives an empty list instead of a search.
        /// </summary>
        private IEnumerable<TextData> SelectFrameTexts(
            FrameGeometry geometry,
            Rectangle localBounds)
        {
            if (localBounds == null)
                return new List<TextData>();

            var selection = new FrameTextSelection(
                geometry,
                localBounds);

            return SelectTextsInViewByTextBound(
                selection.WorldBounds,
                selection);
        }
        /// <summary>
        /// Uses the recognition mode from the current settings.
        /// </summary>
        private IEnumerable<TextData> SelectFrameTexts(
            Welnolia.Tormetro.Core.Geometry.FrameGeometry geometry,
            Welnolia.Tormetro.Core.Geometry.Rectangle localFrame,
            string attName,
            string layerName,
            Rectangle localTextBounds)
        {
            return SelectFrameTexts(
                geometry,
                localFrame,
                attName,
                layerName,
                localTextBounds,
                YCTSettings.Instance.WenziShibieFangshi);
        }

        /// <summary>
        /// 文字识别方式：[0]文字框 [1]属性图名框 [2]图层名称框 [3]文字框及属性图名框及图层名称框
        /// </summary>
        /// <param name="geometry">图框数学几何</param>
        /// <param name="localFrame">图框本地外轮廓，用于基于注记所在布局空间进行识别</param>
        /// <param name="attName">属性图名框名称</param>
        /// <param name="layerName">图层名称框名称</param>
        /// <param name="localTextBounds">文字框本地范围，用于兼容显式框选的文字框</param>
        /// <param name="mode">识别方式</param>
        /// <returns>识别到的文字集合</returns>
        public IEnumerable<TextData> SelectFrameTexts(
            FrameGeometry geometry,
            Rectangle localFrame,
            string attName,
            string layerName,
            Rectangle localTextBounds,
            WenziShibieFangshi mode)
        {
            // SelectFrame searches the text frame first and goes through viewports only when that
            // gives nothing. An empty list is returned directly when localTextBounds is null.
            if (mode == WenziShibieFangshi.SelectFrame)
            {
                // The texts are copied into a list so the empty case can be checked with Count.
                var textFromTextBound = new List<TextData>(
                    SelectFrameTexts(geometry, localTextBounds));
                if (textFromTextBound.Count == 0)
                {
                    // The viewport search gets the whole-frame range plus the text-frame range
                    // when one exists, and passes the same mode through.
                    return SelectTextsThroughViewports(
                        new FrameTextSelection(geometry, localFrame),
                        localTextBounds == null ? null : new FrameTextSelection(geometry, localTextBounds),
                        attName,
                        layerName,
                        mode);
                }

                return textFromTextBound;
            }

            // This single frame range is the search area for every later step except the
            // text-frame step.
            var frameRange = new FrameTextSelection(geometry, localFrame);
            var result = new List<TextData>();

            if (mode == WenziShibieFangshi.Att || mode == WenziShibieFangshi.Blend)
            {
                // The attribute search runs for Att and for Blend; in Blend it is the first
                // attempt.
                result.AddRange(SelectTextsInViewByAttName(
                    frameRange.WorldBounds,
                    attName,
                    frameRange));
            }

            // && binds tighter than ||. So Layer always searches by layer, while
            // Blend searches by layer only when the attribute search found
            // nothing.
            if (mode == WenziShibieFangshi.Layer || mode == WenziShibieFangshi.Blend && result.Count == 0)
            {
                result.AddRange(SelectTextsInViewByLayerName(
                    frameRange.WorldBounds,
                    layerName,
                    frameRange));
            }

            // Blend's third attempt uses the explicit text frame, which adds nothing when
            // localTextBounds is null.
            if (mode == WenziShibieFangshi.Blend && result.Count == 0)
            {
                result.AddRange(SelectFrameTexts(geometry, localTextBounds));
            }

            // Any mode that still has no text falls back to searching through viewports with the
            // same frame range. This also applies to Blend after all three
            // direct searches have failed.
            if (result.Count == 0)
            {
                result.AddRange(SelectTextsThroughViewports(
                    frameRange,
                    localTextBounds == null ? null : new FrameTextSelection(geometry, localTextBounds),
                    attName,
                    layerName,
                    mode));
            }

            // For example, in Blend mode, if the attribute search finds two texts, the layer,
            // text-frame and viewport searches are all skipped and those two are returned.
            return result;
        }
    }
}

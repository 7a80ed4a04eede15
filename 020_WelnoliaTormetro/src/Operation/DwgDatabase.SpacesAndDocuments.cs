/*
 * Connects the IDatabase operations to the running AutoCAD session for the active drawing. It
 * switches highlighting between block references found by handle, and zooms to a chosen block
 * before opening a region dialog for it. It also reports the view bounds and which space is
 * current, lists and switches layouts, and opens or closes drawings for batch printing. Handles
 * arrive as long values and are turned back into ObjectIds through the active database, inside a
 * document lock and a transaction. Several methods run their AutoCAD work through
 * ACadHelper.Invoke when ACadHelper.NeedInvoke is true, and directly otherwise. Opening and
 * closing drawings sets the PROXYNOTICE and FILEDIA system variables to 0 for a while and later
 * writes back only the values that were changed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.ParseDwg;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;
using Welnolia.Tormetro.Views.Window;
using Autodesk.AutoCAD.Interop;
using System.Collections;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// 切换目标ObjectId高亮显示
        /// </summary>
        /// <param name="oldObjectId">旧ObjectId，传0表示没有旧目标</param>
        /// <param name="newObjectId">新ObjectId，传0表示没有新目标</param>
        public void SwitchHighlight(long oldObjectId, long newObjectId)
        {
            // Passing the same value twice, including 0 and 0, does nothing, so an unchanged
            // selection is never unhighlighted and then highlighted again.
            if (oldObjectId == newObjectId)
            {
                return;
            }

            try
            {
                var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                // The document lock is held for both handle lookups, the transaction and the
                // screen refresh, so the active drawing cannot change between those steps.
                using (var docLock = doc.LockDocument())
                {
                    var editor = doc.Editor;
                    var db = doc.Database;

                    ObjectId oldObjId = ObjectId.Null, newObjId = ObjectId.Null;

                    // 获取旧ObjectId
                    if (oldObjectId != 0)
                    {
                        // The long is used as an AutoCAD handle value, and GetObjectId with false
                        // does not create an id when none is found. A null or erased result is
                        // treated as absent, so a stale handle just means there is no old target.
                        Handle oldHandle = new Handle(oldObjectId);
                        oldObjId = db.GetObjectId(false, oldHandle, 0);
                        if (oldObjId == ObjectId.Null || oldObjId.IsErased)
                        {
                            oldObjId = ObjectId.Null;
                        }
                    }

                    // 获取新ObjectId
                    if (newObjectId != 0)
                    {
                        Handle newHandle = new Handle(newObjectId);
                        newObjId = db.GetObjectId(false, newHandle, 0);
                        if (newObjId == ObjectId.Null || newObjId.IsErased)
                        {
                            newObjId = ObjectId.Null;
                        }
                    }

                    // 检查是否都为空
                    if (newObjId == ObjectId.Null && oldObjId == ObjectId.Null)
                    {
                        return;
                    }

                    bool anyHighlightChanged = false;

                    using (var tr = doc.TransactionManager.StartTransaction() as Autodesk.AutoCAD.DatabaseServices.Transaction)
                    {
                        try
                        {
                            // 先处理旧高亮（取消）
                            if (oldObjId != ObjectId.Null)
                            {
                                // The entity is opened with openErased and forceOpenOnLockedLayer
                                // set to true, so objects on locked layers can still be read. Only
                                // BlockReference entities are unhighlighted; other entity types
                                // are ignored and do not count as a change.
                                using (var oldEnt = tr.GetObject(oldObjId, OpenMode.ForRead, true, true) as Autodesk.AutoCAD.DatabaseServices.Entity)
                                {
                                    if (oldEnt is BlockReference oldBlkRef)
                                    {
                                        oldBlkRef.Unhighlight();
                                        anyHighlightChanged = true;
                                    }
                                }
                            }

                            // 再处理新高亮
                            if (newObjId != ObjectId.Null)
                            {
                                using (var newEnt = tr.GetObject(newObjId, OpenMode.ForRead, true, true) as Autodesk.AutoCAD.DatabaseServices.Entity)
                                {
                                    if (newEnt is BlockReference newBlkRef)
                                    {
                                        newBlkRef.Highlight();
                                        anyHighlightChanged = true;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The commit sits in finally, so it runs even when a highlight call
                            // throws; the exception still reaches the outer catch and is logged.
                            tr.Commit();
                        }
                    }

                    // 只有当真正修改了高亮状态时才刷新
                    if (anyHighlightChanged)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Application.UpdateScreen();
                        editor.UpdateScreen();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only logged, so callers never see a failure from this method.
                Logger.Default.Error("Highlight error", ex);
            }
        }

        /// <summary>
        /// Zooms the current view onto the entity named by the handle value, and opens a
        /// SelectRegionForm for it when it is recognised as a frame block. A value of 0, or a
        /// handle that does not resolve to a live object, returns without doing anything.
        /// </summary>
        public void SetFrameName(long objectId)
        {
            if(objectId == 0)
            {
                return;
            }
            try
            {
                var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                using (var docLock = doc.LockDocument())
                {
                    var db = doc.Database;
                    Handle h = new Handle(objectId);
                    ObjectId id = db.GetObjectId(false, h, 0);
                    if (id == ObjectId.Null || id.IsErased)
                    {
                        return;
                    }
                    using (var tr = doc.TransactionManager.StartTransaction() as Autodesk.AutoCAD.DatabaseServices.Transaction)
                    {
                        try
                        {
                            using (var ent = tr.GetObject(id, OpenMode.ForRead, true, true) as Autodesk.AutoCAD.DatabaseServices.Entity)
                            {
                                if (ent != null)
                                {
                                    Frame selectedFrame = null;
                                    Rectangle rect = null;
                                    Rotation rotation;

                                    using (var view = doc.Editor.GetCurrentView())
                                    {
                                        // If no extent can be found the method returns here; the
                                        // view is left unchanged and the finally block still
                                        // commits the transaction.
                                        Extents3d? extents = ent.TryGetExtent(tr);
                                        if (!extents.HasValue || !extents.HasValue)
                                        {
                                            return;
                                        }
                                        Point3d maxPt = extents.Value.MaxPoint;
                                        Point3d minPt = extents.Value.MinPoint;
                                        // The view CenterPoint is set relative to the view target,
                                        // so the target X and Y are subtracted from the extents
                                        // midpoint. For extents (0,0)-(420,297) and target (10,5),
                                        // the center becomes (200,143.5), with width 420 and
                                        // height 297, so the view fits the block's bounding box.
                                        view.CenterPoint = new Autodesk.AutoCAD.Geometry.Point2d((minPt.X + maxPt.X) / 2 - view.Target.X, (minPt.Y + maxPt.Y) / 2 - view.Target.Y);
                                        view.Width = maxPt.X - minPt.X;
                                        view.Height = maxPt.Y - minPt.Y;

                                        // The new view is applied before the form appears, so the
                                        // user sees the chosen block while working in the dialog.
                                        doc.Editor.SetCurrentView(view);
                                    }

                                    // ExtractFrame returns false for anything that is not a frame
                                    // block; in that case the method only zooms.
                                    if (ExtractFrame(ent, tr, out selectedFrame, out rect, out rotation))
                                    {
                                        // The form gets a new DwgDatabase and Jigger, the
                                        // recognised frame, its local rectangle and rotation, and
                                        // the geometry from GetMarkedFrameGeometry, which is null
                                        // for a non-standard frame. ent as BlockReference is
                                        // non-null here because ExtractFrame already required a
                                        // BlockReference.
                                        Form form = new SelectRegionForm(new DwgDatabase(), new Jigger(), selectedFrame, FrameCollection.Instance, rect, rotation, GetMarkedFrameGeometry(ent as BlockReference, FrameCollection.Instance, tr)) as Form;
                                        form.ShowInTaskbar = true;
                                        form.StartPosition = FormStartPosition.CenterParent;
                                        // Show is used rather than ShowDialog, so the form is
                                        // modeless and this method returns at once. The AutoCAD
                                        // main window handle, wrapped in WinWrap, becomes the
                                        // owner.
                                        form.Show(new WinWrap(Autodesk.AutoCAD.ApplicationServices.Application.MainWindow.Handle));
                                    }
                                }
                            }
                        }
                        finally
                        {
                            tr.Commit();
                        }
                    }
                }
            }
            catch(System.Exception ex)
            {
                // As in SwitchHighlight, failures are logged and not rethrown.
                Logger.Default.Error("SetFrameName error", ex);
            }
        }

        /// <summary>
        /// 获取当前视图的边界
        /// </summary>
        /// <returns>当前视图的边界矩形，如果无法获取则返回null</returns>
        public Rectangle GetCurrentViewBounds()
        {
            // rect is captured by the lambda, so the value assigned inside ACadHelper.Invoke is
            // the one returned. It stays null when no document is available.
            Rectangle rect = null;
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() =>
                {
                    rect = GetCurrentViewBoundsInternal();
                });
            }
            else
            {
                rect = GetCurrentViewBoundsInternal();
            }
            return rect;
        }

        private Rectangle GetCurrentViewBoundsInternal()
        {
            // When there is no MDI active document, CurrentDocument is tried before giving up with
            // null.
            var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            if (doc == null)
            {
                doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument;
            }

            if (doc == null)
            {
                return null;
            }

            using (var view = doc.Editor.GetCurrentView())
            {
                var center = view.CenterPoint;
                double width = view.Width;
                double height = view.Height;

                // Calculate view bounds based on center and dimensions
                var rect = new Rectangle
                {
                    LeftBottom = new Point3D(center.X - width / 2, center.Y - height / 2, 0),
                    RightTop = new Point3D(center.X + width / 2, center.Y + height / 2, 0)
                };

                return rect;
            }
        }
        /// <summary>
        /// 获取AutoCAD主窗口句柄
        /// </summary>
        /// <returns></returns>
        public nint GetApplicationMainWindowHandle()
        {
            // Returns the raw native handle of the AutoCAD main window as nint, for use as an
            // owner by callers.
            return Autodesk.AutoCAD.ApplicationServices.Application.MainWindow.Handle;
        }

        /// <summary>
        /// 当前空间是否为图纸空间
        /// </summary>
        /// <returns></returns>
        public bool IsPaperSpace()
        {
            // Reads the space through the COM application object; a null application or a missing
            // active document gives false instead of an exception.
            AcadApplication app = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication as AcadApplication;
            return app != null
                && app.ActiveDocument != null
                && app.ActiveDocument.ActiveSpace == AcActiveSpace.acPaperSpace;
        }

        /// <summary>
        /// 是否在模型空间
        /// </summary>
        public bool IsInModel()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // TileMode is true only while the Model tab is active, so any layout tab returns
            // false, even when a floating viewport is active inside it.
            if (doc.Database.TileMode)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否在布局中
        /// </summary>
        /// <returns></returns>
        public bool IsInLayout()
        {
            // This is the plain complement of IsInModel, so it is true on every layout tab,
            // whether the sheet or a viewport is current.
            return !IsInModel();
        }

        /// <summary>
        /// 是否在布局图纸中
        /// </summary>
        /// <returns></returns>
        public bool IsInLayoutPaper()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            // On the Model tab there is no paper to be in.
            if (db.TileMode)
            {
                return false;
            }

            // A missing paper space viewport id, or no current viewport, cannot be compared, so
            // both cases count as not being on the paper.
            if (db.PaperSpaceVportId == ObjectId.Null)
            {
                return false;
            }

            if (ed.CurrentViewportObjectId == ObjectId.Null)
            {
                return false;
            }

            // On a layout tab the current viewport is the paper space viewport while the sheet
            // itself is being edited. When a floating viewport is active its id differs, and the
            // result is false.
            if (ed.CurrentViewportObjectId == db.PaperSpaceVportId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 是否在布局视口中
        /// </summary>
        public bool IsInLayoutViewport()
        {
            // True only on a layout tab where the current viewport is not the paper space
            // viewport, which means inside a floating viewport.
            return IsInLayout() && !IsInLayoutPaper();
        }

        /// <summary>
        /// 获取当前空间名称
        /// </summary>
        /// <returns></returns>
        public string GetCurrentSpaceName()
        {
            // Delegates to GetCurrentSpaceNameEx, which produces the name.
            return GetCurrentSpaceNameEx();
        }

        /// <summary>
        /// 获取全部空间名称
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllSpaceNames()
        {
            // The names are keyed by TabOrder so the list follows tab order. Tabs with orders 0
            // Model, 2 B and 1 A come back as Model, A, B.
            SortedList<int, string> spaceNames = new SortedList<int, string>();
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() =>
                {
                    AcadApplication acadApplication = ((AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication);
                    // The COM Layouts collection includes the Model layout;
                    // GetPrintRangeSpaceNames relies on this when it removes "Model".
                    foreach (AcadLayout layout in acadApplication.ActiveDocument.Layouts)
                    {
                        spaceNames.Add(layout.TabOrder, layout.Name);
                    }
                });
            }
            else
            {
                AcadApplication acadApplication = ((AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication);
                foreach (AcadLayout layout in acadApplication.ActiveDocument.Layouts)
                {
                    spaceNames.Add(layout.TabOrder, layout.Name);
                }
            }
            // Returns a new list copied from the sorted values, so callers can change it freely.
            return new List<string>(spaceNames.Values);
        }

        /// <summary>
        /// 获取打印范围空间名称列表
        /// </summary>
        public List<string> GetPrintRangeSpaceNames()
        {
            // Only the two multi-space ranges produce several names; any other setting returns
            // just the current space name.
            var printRange = YCTSettings.Instance.PrintRange;
            if (printRange == PrintRange.MULTI_DRAWING_SPACE ||
                printRange == PrintRange.MULTI_DRAWING_SPACE_ONLY)
            {
                List<string> spaces = GetAllSpaceNames();
                if (YCTSettings.Instance.PrintRange == PrintRange.MULTI_DRAWING_SPACE)
                {
                    // MULTI_DRAWING_SPACE drops the model space by the exact name "Model", while
                    // MULTI_DRAWING_SPACE_ONLY keeps it.
                    spaces.Remove("Model");
                }

                Action action = () =>
                    {
                        var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                        using (var docLock = doc.LockDocument())
                        {
                            using (var trans = doc.Database.TransactionManager.StartTransaction())
                            {
                                var dict = (DBDictionary)trans.GetObject(doc.Database.LayoutDictionaryId, OpenMode.ForRead);
                                foreach (DBDictionaryEntry item in dict)
                                {
                                    Layout layout = (Layout)trans.GetObject(item.Value, OpenMode.ForRead);
                                    // Only paper layouts are checked, so the model space is never
                                    // removed for being empty.
                                    if (layout.ModelType == false)
                                    {
                                        if (spaces.Contains(item.Key))
                                        {
                                            // Layouts are read from the layout dictionary, whose
                                            // keys are the layout names, so item.Key can be
                                            // matched against the names in spaces.
                                            var blockTableRecord = (BlockTableRecord)trans.GetObject(layout.BlockTableRecordId, OpenMode.ForRead);

                                            bool hasEnt = false;
                                            // Reading the first id is enough to tell an empty
                                            // block table record from a non-empty one, without
                                            // walking every entity.
                                            foreach (var id in blockTableRecord)
                                            {
                                                hasEnt = true;
                                                break;
                                            }

                                            // For example, with Model, Layout1 holding objects and
                                            // Layout2 holding none, MULTI_DRAWING_SPACE yields
                                            // ["Layout1"].
                                            if (hasEnt == false)
                                            {
                                                spaces.Remove(item.Key);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    };
                if (ACadHelper.NeedInvoke)
                {
                    ACadHelper.Invoke(action);
                }
                else
                {
                    action();
                }
                return spaces;
            }
            // The single-space case still returns a list, so callers handle both ranges the same
            // way.
            return new List<string>(new string[] { GetCurrentSpaceName() });
        }

        /// <summary>
        /// 切换到指定空间并缩放显示图范围
        /// </summary>
        /// <param name="spaceName"></param>
        public void SwitchToSpaceAndZoomAll(string spaceName)
        {
            // Exceptions are swallowed on both paths and no result is reported, so callers cannot
            // tell whether the switch took place.
            try
            {
                if (ACadHelper.NeedInvoke)
                {
                    ACadHelper.Invoke(() =>
                    {
                        try
                        {
                            AcadApplication acadApplication = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                            // When the named layout is already active it is not activated again;
                            // only the space and the zoom are adjusted. string.Equals makes the
                            // match case-sensitive and ordinal.
                            if (acadApplication.ActiveDocument.ActiveLayout.Name.Equals(spaceName))
                            {
                                if (acadApplication.ActiveDocument.ActiveLayout.ModelType == false)
                                {
                                    // Setting MSpace to false on a paper layout leaves any active
                                    // floating viewport, so ZoomExtents zooms the whole sheet and
                                    // not the model seen through a viewport.
                                    acadApplication.ActiveDocument.MSpace = false;
                                }
                                acadApplication.ZoomExtents();
                            }
                            else
                            {
                                // If no layout has the given name, the loop ends without changing
                                // the active layout or the zoom.
                                foreach (AcadLayout layout in acadApplication.ActiveDocument.Layouts)
                                {
                                    if (layout.Name.Equals(spaceName))
                                    {
                                        acadApplication.ActiveDocument.ActiveLayout = layout;
                                        if (acadApplication.ActiveDocument.ActiveLayout.ModelType == false)
                                        {
                                            acadApplication.ActiveDocument.MSpace = false;
                                        }
                                        acadApplication.ZoomExtents();
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    });
                }
                else
                {
                    // The same logic runs here without ACadHelper.Invoke.
                    AcadApplication acadApplication = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                    if (acadApplication.ActiveDocument.ActiveLayout.Name.Equals(spaceName))
                    {
                        if (acadApplication.ActiveDocument.ActiveLayout.ModelType == false)
                        {
                            acadApplication.ActiveDocument.MSpace = false;
                        }
                        acadApplication.ZoomExtents();
                    }
                    else
                    {
                        foreach (AcadLayout layout in acadApplication.ActiveDocument.Layouts)
                        {
                            if (layout.Name.Equals(spaceName))
                            {
                                acadApplication.ActiveDocument.ActiveLayout = layout;
                                if (acadApplication.ActiveDocument.ActiveLayout.ModelType == false)
                                {
                                    acadApplication.ActiveDocument.MSpace = false;
                                }
                                acadApplication.ZoomExtents();
                                break;
                            }
                        }
                    }

                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Saves PROXYNOTICE and FILEDIA into the caller's variables and sets each to 0 only if it
        /// was non-zero, so RestoreOpenDialogs can tell from the saved value which ones were
        /// changed. The values are cast to short, the type these integer system variables are read
        /// as here.
        /// </summary>
        private static void SuppressOpenDialogs(ref object proxyNotice, ref object fileDia)
        {
            proxyNotice = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("PROXYNOTICE");
            fileDia = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("FILEDIA");
            if (proxyNotice != null && (short)proxyNotice != 0)
                Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("PROXYNOTICE", 0);
            if (fileDia != null && (short)fileDia != 0)
                Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", 0);
        }

        /// <summary>
        /// Writes back only the saved values that are non-zero, which are exactly the ones
        /// SuppressOpenDialogs set to 0. A null saved value, meaning suppression never ran, leaves
        /// the variable alone. Each variable is restored in its own try, so a failure on
        /// PROXYNOTICE does not keep FILEDIA from being restored.
        /// </summary>
        private static void RestoreOpenDialogs(object proxyNotice, object fileDia)
        {
            try
            {
                if (proxyNotice != null && (short)proxyNotice != 0)
                    Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("PROXYNOTICE", proxyNotice);
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("恢复PROXYNOTICE失败", ex);
            }

            try
            {
                if (fileDia != null && (short)fileDia != 0)
                    Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", fileDia);
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("恢复FILEDIA失败", ex);
            }
        }

        /// <summary>
        /// True only when an active document exists, it is the same Document object held by the
        /// request (compared by reference, not just by name), and request.Matches also accepts its
        /// name.
        /// </summary>
        public bool IsCurrentPrintDocument(BatchDrawingOpen request)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            return doc != null && object.ReferenceEquals(doc, request.Document) && request.Matches(doc.Name);
        }

        /// <summary>
        /// Treats standard IO, access and invalid-data exceptions as definite failures. AutoCAD
        /// runtime exceptions count only when their status is one of four file-level values; any
        /// other exception type or status returns false.
        /// </summary>
        private static bool IsDefiniteOpenFailure(System.Exception error)
        {
            if (error is System.IO.IOException || error is UnauthorizedAccessException || error is System.IO.InvalidDataException)
            {
                return true;
            }
            Autodesk.AutoCAD.Runtime.Exception acadError = error as Autodesk.AutoCAD.Runtime.Exception;
            if (acadError == null)
            {
                return false;
            }

            // The ErrorStatus is compared by its enum member name as a string.
            string status = acadError.ErrorStatus.ToString();
            return status == "FileNotFound" || status == "FileAccessErr" || status == "DwgCorrupted" || status == "InvalidDwgVersion";
        }

        /// <summary>
        /// Defers the request and schedules one open attempt on the AutoCAD Idle event. The handler
        /// calls request.DetachIdle before anything else; RemoveIdleHandler, assigned below, is the
        /// delegate that takes retry off Idle.
        /// </summary>
        private void QueuePrintOpen(BatchDrawingOpen request)
        {
            request.Defer();
            EventHandler retry = null;
            retry = (sender, args) =>
            {
                request.DetachIdle();
                // If StartRetry returns false the handler stops here. FinishRetry is not called on
                // this path because the try block is never entered.
                if (!request.StartRetry())
                {
                    return;
                }

                // These start as null so that RestoreOpenDialogs does nothing if the attempt fails
                // before SuppressOpenDialogs runs.
                object proxyNotice = null;
                object fileDia = null;
                try
                {
                    DocumentCollection documents = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
                    // A drawing already open under the requested path fails the request instead of
                    // being reused, because this code cannot show that the document came from this
                    // attempt. The finally block still runs after this return.
                    foreach (Document existing in documents)
                    {
                        if (request.Matches(existing.Name))
                        {
                            request.Fail("目标文件已打开，无法确认由本次操作打开");
                            return;
                        }
                    }
                    AcadApplication app = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                    // Dialogs are suppressed just before Open, so proxy notices and file dialogs
                    // do not stop the open halfway.
                    SuppressOpenDialogs(ref proxyNotice, ref fileDia);
                    Logger.Default.Info("提交异常开图：" + request.PathName + "，已等待 " + request.WaitMilliseconds + " ms");
                    // The drawing is opened with read-only set to false.
                    AcadDocument opened = app.Documents.Open(request.PathName, false, Type.Missing);
                    Document active = documents.MdiActiveDocument;
                    // The open is accepted only when the opened COM document is the active one and
                    // both its full name and the active Document's name match the request. Any
                    // mismatch is thrown as InvalidDataException, so it follows the same Fail and
                    // log path as a real open error.
                    if (active == null || opened != app.ActiveDocument
                        || !request.Matches(opened.FullName) || !request.Matches(active.Name))
                    {
                        throw new System.IO.InvalidDataException("重试后活动文档与队列文件不符");
                    }
                    // CTAB holds the name of the current layout tab, which is passed to Confirm
                    // with the active document.
                    string layoutName = (string)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("CTAB");
                    if (request.Confirm(active, layoutName))
                    {
                        Logger.Default.Info("异常开图已确认：" + active.Name + "，布局 " + layoutName + "，耗时 " + request.WaitMilliseconds + " ms");
                    }
                    else
                    {
                        // When Confirm returns false, the drawing just opened is closed without
                        // saving.
                        opened.Close(false, Type.Missing);
                        Logger.Default.Info("已关闭迟到的批次文档：" + request.PathName + "，耗时 " + request.WaitMilliseconds + " ms");
                    }
                }
                catch (System.Exception ex)
                {
                    // The exception message becomes the failure reason on the request, and the
                    // full exception is logged with the path.
                    request.Fail(ex.Message);
                    Logger.Default.Error("重试开图失败：" + request.PathName, ex);
                }
                finally
                {
                    // Once StartRetry has succeeded, every path through the handler ends here:
                    // dialog settings are restored and FinishRetry is called.
                    RestoreOpenDialogs(proxyNotice, fileDia);
                    request.FinishRetry();
                }
            };
            // The remover is assigned before the handler is added to Idle, so it is already in
            // place when the first Idle event fires.
            request.RemoveIdleHandler = delegate { Autodesk.AutoCAD.ApplicationServices.Application.Idle -= retry; };
            Autodesk.AutoCAD.ApplicationServices.Application.Idle += retry;
        }

        /// <summary>
        /// Closes the active drawing without saving, with FILEDIA held at 0 during the close. With
        /// a request, the close goes ahead only if IsCurrentPrintDocument confirms that the active
        /// document is the request's; without one, whatever drawing is active is closed.
        /// </summary>
        public void CloseActiveDwgFile(BatchDrawingOpen request = null)
        {
            object fileDia = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("FILEDIA");
            try
            {
                if (fileDia != null && (short)fileDia != 0)
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", 0);
                }
                try
                {
                    if (request != null && !IsCurrentPrintDocument(request))
                    {
                        return;
                    }
                    // CloseAndDiscard throws away unsaved changes.
                    Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.CloseAndDiscard();
                }
                catch
                {
                    // If the first attempt throws, the COM Close with save set to false is tried
                    // instead. The request check is repeated because the exception may have come
                    // from that check itself.
                    AcadApplication app = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                    if (request != null && !IsCurrentPrintDocument(request))
                    {
                        return;
                    }
                    app.ActiveDocument.Close(false, Type.Missing);
                }
            }
            catch (System.Exception err)
            {
                Logger.Default.Error("关闭失败", err);
            }
            finally
            {
                // FILEDIA is restored in finally, including after the early returns, and only if
                // it was non-zero when first read.
                if (fileDia != null && (short)fileDia != 0)
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", fileDia);
                }
            }
        }

        /// <summary>
        /// 尝试提取选区中的距
        /// </summary>
        /// <param name="ent"></param>
        /// <param name="tx"></param>
        /// <param name="selectedFrame"></param>
        /// <param name="frameRect"></param>
        /// <param name="frameRotation"></param>
        /// <returns></returns>
        private bool ExtractFrame(DBObject ent, Autodesk.AutoCAD.DatabaseServices.Transaction tx
            , out Frame selectedFrame, out Welnolia.Tormetro.Core.Geometry.Rectangle frameRect, out Rotation frameRotation)
        {
            // The outputs are preset to null, null and R0 so callers get defined values when the
            // method returns false.
            selectedFrame = null;
            frameRect = null;
            frameRotation = Rotation.R0;

            if ((ent as BlockReference) == null)
            {
                return false;
            }
            // The scale and position from IsFrameBlock are discarded; only the frame, its
            // rectangle and its rotation are passed back.
            if (IsFrameBlock(ent as BlockReference, FrameCollection.Instance, tx, out selectedFrame, out double selectScale, out Point3D selectedPose, out frameRotation, out frameRect) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取属性集合
        /// </summary>
        /// <param name="blockRef"></param>
        /// <returns></returns>
        private List<string> GetAttTags(BlockReference blockRef, Autodesk.AutoCAD.DatabaseServices.Transaction trans)
        {
            // Only visible attribute references are collected, in AttributeCollection order;
            // duplicate tags are kept and invisible ones are skipped.
            var attTags = new List<string>();
            foreach (ObjectId attId in blockRef.AttributeCollection)
            {
                using (var ent = trans.GetObject(attId, OpenMode.ForRead, true, true) as AttributeReference)
                {
                    if (ent != null && ((Autodesk.AutoCAD.DatabaseServices.Entity)ent).Visible == true)
                    {
                        attTags.Add(ent.Tag);
                    }
                }
            }
            return attTags;
        }

        /// <summary>
        /// The static constructor runs once, before the type is first used, and fills
        /// _availableDevices with six devices in this fixed order.
        /// </summary>
        static DwgDatabase()
        {
            _availableDevices = new List<string>();
            _availableDevices.Add(Devices.PDF);
            _availableDevices.Add(Devices.DWF);
            _availableDevices.Add(Devices.PLT);
            _availableDevices.Add(Devices.JPG);
            _availableDevices.Add(Devices.PNG);
            _availableDevices.Add(Devices.PNG2);
        }

        /// <summary>
        /// 按距所在区域查找文字
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="localBounds">目标范围，本地坐标，相对于距标准块中心的坐标</param>
        private IEnumerable<Welnolia.Tormetro.Core.Entity.TextData> SelectFrameTexts(FrameGeometry geometry, Welnolia.Tormetro.Core.Geometry.Rectangle localBounds)
        {
            // A null search area gives an empty list rather than a search.
            if (localBounds == null)
            {
                return new List<Welnolia.Tormetro.Core.Entity.TextData>();
            }

            // FrameTextSelection is built from the frame geometry and the local bounds. Its
            // WorldBounds limit the text search, and the selection object itself is passed along
            // too.
            var request = new FrameTextSelection(geometry, localBounds);
            return SelectTextsInViewByTextBound(request.WorldBounds, request);
        }

        internal static FrameGeometry GetMarkedFrameGeometry(
            BlockReference block,
            Welnolia.Tormetro.Core.Entity.FrameCollection frames,
            Autodesk.AutoCAD.DatabaseServices.Transaction transaction)
        {
            // Returns null for a null block, a block that IsFrameBlock rejects, an invalid
            // generated frame, or a non-standard frame; otherwise it returns the frame's geometry.
            if (block == null)
            {
                return null;
            }
            Frame selectedFrame;
            double selectScale;
            Point3D selectedPose;
            Welnolia.Tormetro.Core.Entity.Rotation rotation;
            Welnolia.Tormetro.Core.Geometry.Rectangle localRect;
            if (!IsFrameBlock(block, frames, transaction,
                out selectedFrame, out selectScale, out selectedPose, out rotation, out localRect))
            {
                return null;
            }
            bool isValid;
            // The same localRect from IsFrameBlock is passed in both rectangle positions of
            // GenerateFrameBlock.
            Welnolia.Tormetro.Core.Entity.FrameBlock frame = GenerateFrameBlock(
                block, selectedPose, localRect, selectedFrame, selectScale, rotation, localRect, transaction, out isValid);
            // IsStardandFrame is checked only after isValid, so a frame that failed to generate is
            // never inspected.
            if (!isValid || !frame.IsStardandFrame)
            {
                return null;
            }
            return frame.Geometry;
        }

        /// <summary>
        /// 按距所在区域查找文字
        /// 
        /// ① 扩大指定区域（按指定倍数从中心放大，为避免文字有的部分在标准距内，有的部分在标准距外的情况）
        /// ② 计算范围内的所有文字框
        /// ③ 找到不完全包含的文字框
        /// ④ 选择方式：鼠标点选
        /// ⑤ 返回：鼠标点选到的文字框对象集合
        /// </summary>
        /// <param name="localFrame">图签本地坐标系，这个坐标系中原点为标准块插入点，与图框矩形同坐标系</param>
        /// <param name="attName"></param>
        /// <param name="layerName"></param>
        /// <param name="localTextBounds">文字搜索本地坐标，相当于上部为1、下部为2</param>
        /// <returns>查找到的文字框对象</returns>
        /// <remarks>
        /// 注意点：图框是多种文字框的一种，不同距设置的左上角并不一定是最终文字的左下角。
        /// </remarks>
        private IEnumerable<Welnolia.Tormetro.Core.Entity.TextData> SelectFrameTexts(FrameGeometry geometry, Welnolia.Tormetro.Core.Geometry.Rectangle localFrame, string attName, string layerName, Welnolia.Tormetro.Core.Geometry.Rectangle localTextBounds)
        {
            // Forwards to the full overload with the current
            // YCTSettings.Instance.WenziShibieFangshi value, so this overload always follows the
            // configured setting at the time of the call.
            return SelectFrameTexts(geometry, localFrame, attName, layerName, localTextBounds, YCTSettings.Instance.WenziShibieFangshi);
        }
    }
}

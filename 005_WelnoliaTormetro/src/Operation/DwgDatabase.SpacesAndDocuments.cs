/*
 * Reads and changes the state of the AutoCAD session: the bounds of the current view, whether the
 * active document is in model space, in a layout's paper space or in a floating viewport, the
 * layout names in tab order, and switching to a space and zooming to its extents. For batch
 * printing, a failed open is retried once on the application's Idle event with the PROXYNOTICE and
 * FILEDIA prompts turned off. The retry checks that the newly active document is the requested
 * file, then either confirms it or closes it. CloseActiveDwgFile only closes the active document
 * when it is still the request's document. Frame methods recognise frame blocks and pick the title
 * texts by attribute name, layer, text bounds or through viewports, depending on the text
 * recognition mode. Calls that touch AutoCAD objects go through ACadHelper.Invoke whenever
 * ACadHelper.NeedInvoke is set.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.DotNetPart;
using Welnolia.Tormetro.DotNetPart.Delegates;
using Welnolia.Tormetro.Views;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Builds the rectangle of the editor's current view as its center plus or minus half the
        /// width and height, with Z set to 0. For example, center (100,50) with width 40 and height
        /// 20 gives (80,40) to (120,60). Returns null when no document is active.
        /// </summary>
        private Rectangle GetCurrentViewBoundsInternal()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return null;
            }

            using (ViewTableRecord viewTableRecord = doc.Editor.GetCurrentView())
            {
                Point2d center = viewTableRecord.CenterPoint;
                double width = viewTableRecord.Width;
                double height = viewTableRecord.Height;

                return new Rectangle
                {
                    LeftBottom = new Point3D(center.X - width / 2.0, center.Y - height / 2.0, 0),
                    RightTop = new Point3D(center.X + width / 2.0, center.Y + height / 2.0, 0),
                };
            }
        }

        /// <summary>
        /// 获取AutoCAD应用程序的主窗口句柄
        /// HWND 是 Windows 操作系统中 "Handle to Window"（窗口句柄）的缩写
        /// </summary>
        /// <returns></returns>
        public IntPtr GetApplicationMainWindowHandle()
        {
            return Autodesk.AutoCAD.ApplicationServices.Application.MainWindow.Handle;
        }

        public bool IsPaperSpace()
        {
            // Asks through the COM object model, so the result is false whenever the COM
            // application or its active document is unavailable, not only when model space is
            // active.
            AcadApplication acad = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication as AcadApplication;
            return acad != null && acad.ActiveDocument != null && acad.ActiveDocument.ActiveSpace == AcActiveSpace.acPaperSpace;
        }
        /// <summary>
        /// TileMode为true，表示正在Model空间来打印图纸
        /// </summary>
        /// <returns></returns>
        public bool IsInModel()
        {
            // Requires an active document, since MdiActiveDocument is dereferenced without a
            // check.
            if (Application.DocumentManager.MdiActiveDocument.Database.TileMode)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsInLayout()
        {
            // This is just the negation of IsInModel, so it is true both in paper space and inside
            // a floating viewport of a layout.
            return !IsInModel();
        }

        /// <summary>
        /// TileMode为false，表示正在图纸空间来打印图纸
        /// </summary>
        /// <returns></returns>
        public bool IsInLayoutPaper()
        {
            // Like IsInModel, this requires an active document.
            Document document = Application.DocumentManager.MdiActiveDocument;
            Database db = document.Database;
            Editor ed = document.Editor;
            if (db.TileMode)
            {
                return false;
            }
            // A layout with no overall paper-space viewport id, or an editor that reports no
            // current viewport, counts as not being in paper space.
            if (db.PaperSpaceVportId == ObjectId.Null)
            {
                return false;
            }
            if (ed.CurrentViewportObjectId == ObjectId.Null)
            {
                return false;
            }
            // Paper space proper means the current viewport is the layout's overall paper-space
            // viewport; any other viewport means model space is being worked through a floating
            // viewport.
            return ed.CurrentViewportObjectId == db.PaperSpaceVportId;
        }

        /// <summary>
        /// TileMode为false，表示正在图纸空间来打印图纸 
        /// 同上 严格来讲Tilemode=false，并且CurrentViewportObjectId = PaperSpaceVportId才表示是布局中使用
        /// </summary>
        /// <returns></returns>
        public bool IsInLayoutViewport()
        {
            // True on a layout tab whose active viewport is a floating one rather than the
            // paper-space viewport.
            return this.IsInLayout() && !this.IsInLayoutPaper();
        }

        /// <summary>
        /// 获取模型空间名称，或当前布局的名称
        /// </summary>
        /// <returns></returns>
        public string GetCurrentSpaceName()
        {
            return GetCurrentSpaceNameEx();
        }

        public List<string> GetAllSpaceNames()
        {
            // Keyed by TabOrder so that the values come out in tab order. Add throws
            // ArgumentException if two layouts report the same tab order.
            SortedList<int, string> spaceNames = new SortedList<int, string>();
            // Both branches enumerate the same layouts; the first is marshalled through
            // ACadHelper.Invoke when the caller needs it.
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() =>
                {
                    foreach (AcadLayout layout in ((AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication).ActiveDocument.Layouts)
                    {
                        spaceNames.Add(layout.TabOrder, layout.Name);
                    }
                });
            }
            else
            {
                foreach (AcadLayout layout in ((AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication).ActiveDocument.Layouts)
                {
                    spaceNames.Add(layout.TabOrder, layout.Name);
                }
            }
            return new List<string>(spaceNames.Values);
        }

        /// <summary>
        /// 返回按布局标签顺序排序的布局名称
        /// </summary>
        /// <returns></returns>
        public List<string> GetPrintRangeSpaceNames()
        {
            // For the current-drawing and current-layout ranges, only the current space name is
            // returned and no layout is filtered out.
            if (YCTSettings.Instance.PrintRange == PrintRange.CurrentDrawing || YCTSettings.Instance.PrintRange == PrintRange.CurrentLayout)
            {
                return new List<string>(new string[] { this.GetCurrentSpaceName() });
            }

            //所有非模型空间布局
            List<string> spaceNames = this.GetAllSpaceNames();
            if (YCTSettings.Instance.PrintRange == PrintRange.AllLayout)
            {
                // The match is an exact, case-sensitive "Model". For ranges other than AllLayout
                // the Model entry is kept.
                spaceNames.Remove("Model");
            }

            // Runs with the document locked inside a read-only transaction. The transaction is
            // never committed, which is harmless because nothing is written.
            Welnolia.Tormetro.DotNetPart.Delegates.Action actionToBeExe = () =>
            {
                #region 排除没有图框的布局
                Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        //获取布局字典
                        DBDictionary layoutDictName = (DBDictionary)trans.GetObject(doc.Database.LayoutDictionaryId, OpenMode.ForRead);
                        //通过布局项目去循环遍历获取
                        foreach (DBDictionaryEntry layoutItem in layoutDictName)
                        {
                            Layout layout = (Layout)trans.GetObject(layoutItem.Value, OpenMode.ForRead);
                            // The model layout is never examined, so a kept "Model" entry is never
                            // removed here.
                            if (layout.ModelType)
                            {
                                continue;
                            }
                            //判断是否已经包含 不含在继续
                            if (!spaceNames.Contains(layoutItem.Key))
                            {
                                // Only names still in the list are tested. Removing from
                                // spaceNames while enumerating the layout dictionary is allowed
                                // because they are different collections.
                                continue;
                            }
                            BlockTableRecord btr = trans.GetObject(layout.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;
                            // The loop sets the flag on the first object of any kind in the
                            // layout's block record. So a layout is kept when its block holds at
                            // least one object, and only a layout with an empty block is removed.
                            bool isFindFrame = false;
                            foreach (ObjectId objectId in btr)
                            {
                                isFindFrame = true;
                                if (isFindFrame)
                                {
                                    break;
                                }
                            }
                            if (!isFindFrame)
                            {
                                spaceNames.Remove(layoutItem.Key);
                            }
                        } 
                        #endregion
                    }
                }
            };
            // The filter runs through ACadHelper.Invoke when marshalling is needed, otherwise
            // directly.
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(actionToBeExe);
            }
            else
            {
                actionToBeExe();
            }
            return spaceNames;
        }

        public void SwitchToSpaceAndZoomAll(string spaceName)
        {
            Welnolia.Tormetro.DotNetPart.Delegates.Action switchAction = () =>
            {
                try
                {
                    AcadApplication acad = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                    // The name compare is exact and case-sensitive. If the layout is already
                    // active, it only forces paper space and zooms.
                    if (acad.ActiveDocument.ActiveLayout.Name.Equals(spaceName))
                    {
                        if (!acad.ActiveDocument.ActiveLayout.ModelType)
                        {
                            // Setting MSpace to false activates paper space, so ZoomExtents acts
                            // on the whole sheet rather than on a floating viewport.
                            acad.ActiveDocument.MSpace = false;
                        }
                        acad.ZoomExtents();
                        return;
                    }
                    // Otherwise the layout with that exact name is activated. If no name matches,
                    // nothing changes and no zoom happens.
                    foreach (AcadLayout layout in acad.ActiveDocument.Layouts)
                    {
                        if (layout.Name.Equals(spaceName))
                        {
                            acad.ActiveDocument.ActiveLayout = layout;
                            if (!acad.ActiveDocument.ActiveLayout.ModelType)
                            {
                                acad.ActiveDocument.MSpace = false;
                            }
                            acad.ZoomExtents();
                            break;
                        }
                    }
                }
                catch
                {
                }
            };
            // Exceptions are swallowed both inside the action and around the marshalling, so the
            // caller gets no sign that the switch failed.
            try
            {
                if (ACadHelper.NeedInvoke)
                {
                    ACadHelper.Invoke(switchAction);
                }
                else
                {
                    switchAction();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves the current PROXYNOTICE and FILEDIA values into the ref arguments and sets each
        /// nonzero one to 0, so opening a drawing shows neither the proxy notice nor the file
        /// dialog. The values are cast to short. Pass the same saved values to RestoreOpenDialogs
        /// afterwards.
        /// </summary>
        private static void SuppressOpenDialogs(ref object proxyNotice, ref object fileDia)
        {
            proxyNotice = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("PROXYNOTICE");
            fileDia = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("FILEDIA");
            if (proxyNotice != null && (short)proxyNotice != 0)
            {
                Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("PROXYNOTICE", 0);
            }
            if (fileDia != null && (short)fileDia != 0)
            {
                Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", 0);
            }
        }

        /// <summary>
        /// Writes back only the values that were nonzero, which are the ones SuppressOpenDialogs
        /// changed. Each restore has its own try block, so if PROXYNOTICE fails to restore, FILEDIA
        /// is still attempted, and both failures are logged.
        /// </summary>
        private static void RestoreOpenDialogs(object proxyNotice, object fileDia)
        {
            try
            {
                if (proxyNotice != null && (short)proxyNotice != 0)
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("PROXYNOTICE", proxyNotice);
                }
            }
            catch (System.Exception error)
            {
                Logger.Default.Error("恢复PROXYNOTICE失败", error);
            }
            try
            {
                if (fileDia != null && (short)fileDia != 0)
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", fileDia);
                }
            }
            catch (System.Exception error)
            {
                Logger.Default.Error("恢复FILEDIA失败", error);
            }
        }

        public bool IsCurrentPrintDocument(BatchDrawingOpen request)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // True only when the active document is the very same instance held by the request and
            // its name also matches the request.
            return doc != null && object.ReferenceEquals(doc, request.Document) && request.Matches(doc.Name);
        }

        /// <summary>
        /// IO, access and invalid-data exceptions, and AutoCAD exceptions whose ErrorStatus name is
        /// one of the four listed, count as definite failures. Every other exception, including
        /// other AutoCAD statuses, returns false.
        /// </summary>
        private static bool IsDefiniteOpenFailure(System.Exception error)
        {
            if (error is IOException || error is UnauthorizedAccessException || error is InvalidDataException)
            {
                return true;
            }
            Autodesk.AutoCAD.Runtime.Exception acadError = error as Autodesk.AutoCAD.Runtime.Exception;
            if (acadError == null)
            {
                return false;
            }
            string status = acadError.ErrorStatus.ToString();
            // Compares by the enum member's name as returned by ToString.
            return status == "FileNotFound" || status == "FileAccessErr" || status == "DwgCorrupted" || status == "InvalidDwgVersion";
        }

        private void QueuePrintOpen(BatchDrawingOpen request)
        {
            // Defers the request, then subscribes a handler that makes one retry the next time
            // AutoCAD raises Idle.
            request.Defer();
            EventHandler retry = null;
            retry = delegate
            {
                // Unsubscribes through RemoveIdleHandler first, so the handler runs once. If
                // StartRetry refuses, it returns before the try block, so no variables are changed
                // and FinishRetry is not called.
                request.DetachIdle();
                if (!request.StartRetry())
                {
                    return;
                }

                object proxyNotice = null;
                object fileDia = null;
                try
                {
                    DocumentCollection documents = Application.DocumentManager;
                    // If a document with the requested name is already open, the request fails
                    // instead of opening it again, because the checks below could not tell that
                    // this retry opened it.
                    foreach (Document document in documents)
                    {
                        if (request.Matches(document.Name))
                        {
                            request.Fail("目标文件已打开，无法确认由本次操作打开");
                            return;
                        }
                    }
                    AcadApplication acad = (AcadApplication)Application.AcadApplication;
                    SuppressOpenDialogs(ref proxyNotice, ref fileDia);
                    Logger.Default.Info("提交异常开图：" + request.PathName + "，已等待 " + request.WaitMilliseconds + " ms");
                    // The second argument is ReadOnly, so the file opens for writing.
                    AcadDocument acadDocument = acad.Documents.Open(request.PathName, false);
                    Document activeDocument = documents.MdiActiveDocument;
                    // The COM document must be the COM active document, and both its full name and
                    // the managed active document's name must match the request. Otherwise the
                    // InvalidDataException is caught below and reported through Fail.
                    if (activeDocument == null || !object.ReferenceEquals(acadDocument, acad.ActiveDocument) || !request.Matches(acadDocument.FullName) || !request.Matches(activeDocument.Name))
                    {
                        throw new InvalidDataException("重试后活动文档与队列文件不符");
                    }
                    // CTAB holds the name of the current layout, which is passed to Confirm
                    // together with the document.
                    string layoutName = (string)Application.GetSystemVariable("CTAB");
                    if (request.Confirm(activeDocument, layoutName))
                    {
                        Logger.Default.Info("异常开图已确认：" + activeDocument.Name + "，布局 " + layoutName + "，耗时 " + request.WaitMilliseconds + " ms");
                    }
                    else
                    {
                        // When Confirm rejects the document, it is closed without saving so that
                        // it does not stay open.
                        acadDocument.Close(false);
                        Logger.Default.Info("已关闭迟到的批次文档：" + request.PathName + "，耗时 " + request.WaitMilliseconds + " ms");
                    }
                }
                catch (System.Exception error)
                {
                    request.Fail(error.Message);
                    Logger.Default.Error("重试开图失败：" + request.PathName, error);
                }
                finally
                {
                    // Runs on every path after StartRetry succeeds, including the early return for
                    // an already-open file, so the system variables are restored and the retry is
                    // always finished.
                    RestoreOpenDialogs(proxyNotice, fileDia);
                    request.FinishRetry();
                }
            };
            // Lets the request unsubscribe the handler. retry is declared as null first so that
            // the delegate can refer to itself.
            request.RemoveIdleHandler = delegate
            {
                Application.Idle -= retry;
            };
            Application.Idle += retry;
        }

        public void CloseActiveDwgFile(BatchDrawingOpen request = null)
        {
            //FILEDIA系统变量控制是不是显示文件对话框。1或者不设置表示显示，0表示不显示
            object fileDia = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("FILEDIA");
            try
            {
                //如果该图纸是用命令加载的，则会提示保存对话框，无法取消，
                //要设置FILEDIA系统变量为0，这样就不会弹出保存对话框
                if (fileDia != null && (short)fileDia != 0)
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", 0);
                }

                try
                {
                    // With a request, the document is closed only while the active document is
                    // still that request's document. Otherwise it returns, and the finally block
                    // still restores FILEDIA.
                    if (request != null && !this.IsCurrentPrintDocument(request))
                    {
                        return;
                    }
                    // CloseAndDiscard drops any unsaved changes.
                    Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.CloseAndDiscard();
                }
                catch
                {
                    // If the managed close throws, it falls back to the COM Close without saving,
                    // repeating the same document check first. A failure here is logged by the
                    // outer catch.
                    AcadApplication acad = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                    if (request != null && !this.IsCurrentPrintDocument(request))
                    {
                        return;
                    }
                    acad.ActiveDocument.Close(SaveChanges: false);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("关闭失败", ex);
            }
            finally
            {
                //还原FILEDIA系统变量，当改为不显示以后，需要将其还原，否则后面的命令会被此设置所影响
                if (fileDia != null && (short)fileDia != 0)
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", fileDia);
                }
            }
        }

        private bool ExtractFrame(DBObject ent, Transaction tx, out Frame selectedFrame, out Rectangle frameRect, out Rotation frameRotation)
        {
            selectedFrame = null;
            frameRect = null;
            frameRotation = Rotation.Zero;

            // Anything other than a block reference returns false with the outputs set to null and
            // Rotation.Zero.
            if (!(ent is BlockReference))
            {
                return false;
            }

            double thickness;
            Point3D origin;
            // Matches the block against the shared FrameCollection.Instance. The thickness and
            // origin outputs are discarded.
            return IsFrameBlock(ent as BlockReference, FrameCollection.Instance, tx, out selectedFrame, out thickness, out origin, out frameRotation, out frameRect);
        }

        private List<string> GetAttTags(BlockReference blockRef, Transaction trans)
        {
            List<string> tagList = new List<string>();
            foreach (ObjectId id in blockRef.AttributeCollection)

            {
                // Opens with openErased and forceOpenOnLockedLayer both true, so attributes that
                // are erased or on locked layers are read as well. Entries that are not
                // AttributeReference become null and are skipped, and only visible attributes
                // contribute their tags.
                using (AttributeReference acAttRef = trans.GetObject(id, OpenMode.ForRead, true, true) as AttributeReference)
                {
                    if (null != acAttRef && acAttRef.Visible)
                    {
                        tagList.Add(acAttRef.Tag);
                    }
                }
            }
            return tagList;
        }

        internal static FrameGeometry GetMarkedFrameGeometry(BlockReference block, FrameCollection frames, Transaction transaction)
        {
            if (block == null)
            {
                return null;
            }
            Frame selectedFrame;
            double thickness;
            Point3D origin;
            Rotation frameRotation;
            Rectangle frameRect;
            // A null block or a block that is not a frame gives null.
            if (!IsFrameBlock(block, frames, transaction, out selectedFrame, out thickness, out origin, out frameRotation, out frameRect))
            {
                return null;
            }
            bool branch4Programmer;
            FrameBlock frameBlock = GenerateFrameBlock(
                block, origin, frameRect, selectedFrame, thickness,
                frameRotation, frameRect, transaction, out branch4Programmer);
            // Returns geometry only when GenerateFrameBlock sets branch4Programmer and the frame
            // block reports IsStardandFrame; in every other case it returns null.
            return branch4Programmer && frameBlock.IsStardandFrame ? frameBlock.Geometry : null;
        }

        private IEnumerable<TextData> SelectFrameTexts(FrameGeometry geometry, Rectangle localBounds)
        {
            // A null local rectangle gives an empty list without querying the drawing.
            if (localBounds == null)
            {
                return new List<TextData>();
            }
            // FrameTextSelection maps the frame-local rectangle to world bounds, and texts are
            // chosen by their own bounds within it.
            FrameTextSelection selection = new FrameTextSelection(geometry, localBounds);
            return this.SelectTextsInViewByTextBound(selection.WorldBounds, selection);
        }

        private IEnumerable<TextData> SelectFrameTexts(FrameGeometry geometry, Rectangle localFrame, string attName, string layerName, Rectangle localTextBounds)
        {
            // Uses the text recognition mode from YCTSettings.
            return this.SelectFrameTexts(geometry, localFrame, attName, layerName, localTextBounds, YCTSettings.Instance.WenziShibieFangshi);
        }

        public IEnumerable<TextData> SelectFrameTexts(
            FrameGeometry geometry, Rectangle localFrame, string attName, string layerName,
            Rectangle localTextBounds, WenziShibieFangshi mode)
        {
            if (mode == WenziShibieFangshi.DuilieMingQufen)
            {
                // Copied into a list so that Count() does not run the selection a second time.
                // Viewports are searched only if nothing is found directly.
                IEnumerable<TextData> exactTexts = new List<TextData>(this.SelectFrameTexts(geometry, localTextBounds));
                return exactTexts.Count() > 0
                    ? exactTexts
                    : this.SelectTextsThroughViewports(
                        new FrameTextSelection(geometry, localFrame),
                        localTextBounds == null ? null : new FrameTextSelection(geometry, localTextBounds),
                        attName,
                        layerName,
                        mode);
            }

            FrameTextSelection selection = new FrameTextSelection(geometry, localFrame);
            List<TextData> selected = new List<TextData>();
            // The attribute-name search runs for ShuxingMiaoshu and Ziong.
            if (mode == WenziShibieFangshi.ShuxingMiaoshu || mode == WenziShibieFangshi.Ziong)
            {
                selected.AddRange(this.SelectTextsInViewByAttName(selection.WorldBounds, attName, selection));
            }
            // && binds tighter than ||, so the layer search runs for Tuceng, or for Ziong only
            // when the attribute search found nothing.
            if (mode == WenziShibieFangshi.Tuceng || mode == WenziShibieFangshi.Ziong && selected.Count == 0)
            {
                selected.AddRange(this.SelectTextsInViewByLayerName(selection.WorldBounds, layerName, selection));
            }
            // For Ziong, selection by text bounds is the third attempt.
            if (mode == WenziShibieFangshi.Ziong && selected.Count == 0)
            {
                selected.AddRange(this.SelectFrameTexts(geometry, localTextBounds));
            }
            // Any mode that still has no texts searches through viewports, passing the text-bounds
            // selection, or null when there are no local text bounds.
            if (selected.Count == 0)
            {
                selected.AddRange(this.SelectTextsThroughViewports(
                    selection,
                    localTextBounds == null ? null : new FrameTextSelection(geometry, localTextBounds),
                    attName,
                    layerName,
                    mode));
            }
            return selected;
        }
    }
}

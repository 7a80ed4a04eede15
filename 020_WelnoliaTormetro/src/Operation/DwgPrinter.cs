/*
 * Produces output for drawing frames in the active AutoCAD document: plots to files, batch plots,
 * interactive previews, and splits each frame's entities into a separate DWG file. The output
 * entry points check authorization, clear BACKGROUNDPLOT and, when notes are disabled, PDFSHX, and
 * make the "tormetro" layer non-plottable; they then pass a list of PlotRequest items to
 * InternalPrint, which chooses BatchPlot or BatchPreview. For each frame, CreateFramePlotView
 * picks a paper through SearchUserDefineMedia and a per-batch cache, and FramePlotView may turn
 * the model view or a temporary copy of the layout so a rotated frame comes out square to the
 * sheet. ConfigValidator then fills a page setup and DoPlot runs the plot engine's document and
 * page sequence. Each frame's result goes out through OnPrindEnd and each finished batch through
 * OnBatchPrintEnd, while finally blocks restore system variables, views, layouts and pending
 * files.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Plotter;
using Welnolia.Tormetro.Views.Properties;
using Autodesk.AutoCAD.ApplicationServices;
using Exception = System.Exception;
using Rectangle = Welnolia.Tormetro.Core.Geometry.Rectangle;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgPrinter :　IPrinter
    {
        /// <summary>
        /// Database helper used to switch to a frame's space and zoom all; every loop calls it only
        /// when a frame's Space differs from the previous frame's, so consecutive frames in one
        /// space share a single switch.
        /// </summary>
        IDatabase _database;
        /// <summary>
        /// Raised once per frame with a success, failure or cancelled PrintResultArg; the catch
        /// blocks of the entry points also raise it with a null frame when a failure cannot be tied
        /// to one frame.
        /// </summary>
        public event　OnPrintEndEventHandler OnPrindEnd;
        /// <summary>
        /// Raised after a whole batch, split or preview returns without an exception escaping;
        /// per-frame failures handled inside the loops do not prevent it.
        /// </summary>
        public event EventHandler<EventArgs> OnBatchPrintEnd;

        /// <summary>
        /// Works on a new DwgDatabase; the other constructor accepts an IDatabase so the space
        /// switching can be supplied from outside.
        /// </summary>
        public DwgPrinter()
        {
            _database = new DwgDatabase();
        }

        public DwgPrinter(IDatabase database)
        {
            this._database = database;
        }

        /// <summary>
        /// YCTPrintException messages are passed through unchanged; any other exception is mapped
        /// by ExceptionHelper, which receives a generic print-failure text as its fallback.
        /// </summary>
        static string GetPrintErrorMessage(Exception exception)
        {
            if (exception is YCTPrintException printException) return printException.Message;
            return ExceptionHelper.GetOperationErrorMessage(exception, "打印失败");
        }

        /// <summary>
        /// Output needs either a registered license or a logged-in user, otherwise
        /// UnauthorizedAccessException is thrown. Both Print overloads and SplitDwg call this
        /// first; Preview does not.
        /// </summary>
        static void EnsureOutputAuthorized()
        {
            if (Core.License.LicenseManager.Instance.Registered || Core.Login.LoginHelper.Instance.IsLogin) return;
            throw new UnauthorizedAccessException("请先登录易出图。");
        }
        
        /// <summary>
        /// Plots one frame to outPath. The request goes through the same batch path as multi-frame
        /// printing, and errors are reported through OnPrindEnd instead of being thrown.
        /// </summary>
        public void Print(FrameBlock frameBlock, string deviceName, string styleSheet, string outPath)
        {
            EnsureOutputAuthorized();
            // A null result means BACKGROUNDPLOT could not be read; the variable is then neither
            // changed nor restored. Value 0 makes the plot run in the foreground, so the output
            // exists when InternalPrint returns.
            var oldValue = GetUserBackgroundPlot();
            if (oldValue != null) SetBackgroundPlot(0);

            // PDFSHX is read and cleared only when the DisableNotes setting is on, which keeps SHX
            // text from being stored as PDF comments; a null result skips both the change and the
            // restore.
            var pdfSHX = YCTSettings.Instance.DisableNotes ? GetPDFSHX() : null;
            if (pdfSHX != null)  SetPDFSHX(0);

            try
            {
                // The frame's space must be current before plotting, because the plot window is
                // computed from the current layout and view.
                _database.SwitchToSpaceAndZoomAll(frameBlock.Space);
                
                // A one-element list lets the single-frame call reuse the batch machinery,
                // including the per-frame OnPrindEnd report raised inside ForeachPlot.
                var plotRequest = new List<PlotRequest>() { new PlotRequest() { FrameBlock = frameBlock, OutPath = outPath } };

                SetFrameNotPlottable();
                InternalPrint(plotRequest, deviceName, styleSheet, false);
            }
            catch (Exception ex)
            {
                // Failures are not rethrown: each is written to the command line, logged, uploaded
                // for analytics and reported as a failed result. ForeachPlot already handles
                // errors per frame, so this catch mostly sees failures from the space switch or
                // from setting up the batch.
                ACadHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                Logger.Default.ErrorFormat("Fail to plot,{0}",ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                // An exception whose message is exactly "eNoFileName" gets the file-name resource
                // text; every other exception gets the mapped message from GetPrintErrorMessage.
                if (ex.Message == "eNoFileName")
                    OnPrindEnd?.Invoke(this, new PrintResultArg(frameBlock, PrintResultArg.Status.Failed) { ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.error_filename });
                else
                    OnPrindEnd?.Invoke(this, new PrintResultArg(frameBlock, PrintResultArg.Status.Failed) { ErrorMsg = GetPrintErrorMessage(ex) });
            }
            finally 
            {
                // Restoring in finally puts back the user's values on success and on failure;
                // SetBackgroundPlot and SetPDFSHX only log their own errors, so a failed restore
                // cannot hide the original exception.
                if (oldValue != null) SetBackgroundPlot(oldValue.Value);
                if (pdfSHX != null) SetPDFSHX(pdfSHX.Value);
            }
        }

        /// <summary>
        /// Entities are written block out at the origin and then transformed by the given matrix, so
        /// the new file holds them in world coordinates. A missing or empty file counts as a
        /// failure.
        /// </summary>
        private static void WriteSplitDwgInWcs(Database source, ObjectIdCollection ids, Matrix3d sourceUcs, string path)
        {
            // Wblock copies the listed entities into a new in-memory database with Point3d.Origin
            // as the base point; the using block disposes that database once it has been saved.
            using (var clone = source.Wblock(ids, Point3d.Origin))
            {
                using (var tr = clone.TransactionManager.StartTransaction())
                {
                    var table = (BlockTable)tr.GetObject(clone.BlockTableId, OpenMode.ForRead);
                    // Every entity in the copy's model space is opened for write and transformed
                    // by sourceUcs inside one transaction, which is committed before SaveAs so the
                    // file holds the transformed geometry.
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                        ((Entity)tr.GetObject(id, OpenMode.ForWrite)).TransformBy(sourceUcs);
                    tr.Commit();
                }
                clone.SaveAs(path, DwgVersion.Current);
            }
            if (!File.Exists(path) || new FileInfo(path).Length == 0)
                throw new IOException("拆图写入未生成有效文件：" + path);
        }
        
        /// <summary>
        /// Writes each requested frame to "&lt;OutPath&gt;.dwg". All items run under one document
        /// lock and one transaction; a failure in one item is reported and the loop moves on. The
        /// canceled callback is polled before each item, and OnBatchPrintEnd is raised after the
        /// loop whether it finished or was cancelled.
        /// </summary>
        public void SplitDwg(List<PlotRequest> frameBlock, DotNetPart.Delegates.Func<bool> canceled)
        {
            EnsureOutputAuthorized();
            try
            {
                SetFrameNotPlottable();
                // Focus goes to the drawing view before the editor makes on-screen selections.
                Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
                var doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    var ed = doc.Editor;
                    var db = doc.Database;
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The COM application object is used for ZoomExtents and, later, for
                            // Wblock or CopyObjects through the document COM interfaces.
                            var acDoc = Application.AcadApplication as Autodesk.AutoCAD.Interop.AcadApplication;
                            // Zooming to extents brings the whole drawing into view before the
                            // on-screen crossing selections that follow.
                            acDoc.ZoomExtents();

                            string lastSpace = null;
                            foreach (var item in frameBlock)
                            {
                                try
                                {
                                    // A cancel request ends the loop; items already written keep
                                    // their reported results, and later items get no result at
                                    // all.
                                    if (canceled()) break;
                                    // lastSpace starts as null, so the first item switches space
                                    // unless its Space is also null; later items switch only when
                                    // the space changes.
                                    bool spaceChanged = !string.Equals(lastSpace, item.FrameBlock.Space);
                                    lastSpace = item.FrameBlock.Space;
                                    if (spaceChanged) _database.SwitchToSpaceAndZoomAll(item.FrameBlock.Space);

                                    // OutPath carries no extension; ".dwg" is appended here, and
                                    // the same full path is reported on success.
                                    var outP = item.OutPath + ".dwg";

                                    Logger.Default.InfoFormat("开始拆分:", outP);

                                    // Selects visible entities in model space or paper space, but
                                    // not those on the "tormetro" layer.
                                    var typedValues = new[]{
                                            new TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Operator, "<and"),
                                            new TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Visibility, 0),
                                            new TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Operator, "<or"),
                                            new TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.ViewportVisibility, 0),
                                            new TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.ViewportVisibility, 1),
                                            new TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Operator, "or>"),
                                            new TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Operator, "<not"),
                                            new TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.LayerName, "tormetro"),
                                            new TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Operator, "not>"),
                                            new TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Operator, "and>")
                                    };
                                    var sf = new SelectionFilter(typedValues);

                                    // A crossing selection over the frame's WCS bounds also picks
                                    // entities that only touch or cross the frame edge; the loop
                                    // below removes those that lie almost entirely outside.
                                    var impliedSelection = DwgDatabase.SelectCrossingPolygonByWcsBounds(ed,
                                        item.FrameBlock.Bounds.LeftBottom,
                                        item.FrameBlock.Bounds.RightTop, sf);


                                    // Any status other than OK throws, and the per-item catch
                                    // reports that frame as failed; the loop then goes on with the
                                    // next item.
                                    if (impliedSelection.Status == PromptStatus.OK)
                                    {
                                        var ids = new List<ObjectId>();

                                        try
                                        {
                                            foreach (SelectedObject selectedDId in impliedSelection.Value)
                                            {
                                                // The id is added before the extent test, so an
                                                // entity whose extents cannot be read, or which is
                                                // not an Entity, stays in the output.
                                                ids.Add(selectedDId.ObjectId);
                                                // Objects are opened with openErased and
                                                // forceOpenOnLockedLayer set to true, so entities on
                                                // locked layers can still be measured.
                                                using (var entity = tr.GetObject(selectedDId.ObjectId, OpenMode.ForRead, true, true))
                                                {
                                                    try
                                                    {
                                                        var entityObj = entity as Entity;
                                                        if (entityObj == null) continue;
                                                        var extent = entityObj.TryGetExtent(tr);
                                                        if (extent == null) continue;
                                                        // An entity is dropped when it sticks out past one
                                                        // frame edge while lying no more than 1 drawing unit
                                                        // inside that edge. Example: left edge X = 100 and
                                                        // extents X 50..100.5 give Min < 100 and Max <= 101,
                                                        // so it is removed; extents 50..150 are kept.
                                                        if ((extent.Value.MinPoint.X < item.FrameBlock.Bounds.LeftBottom.X &&
                                                             extent.Value.MaxPoint.X <= item.FrameBlock.Bounds.LeftBottom.X + 1) ||
                                                            (extent.Value.MaxPoint.Y > item.FrameBlock.Bounds.RightTop.Y &&
                                                             extent.Value.MinPoint.Y >= item.FrameBlock.Bounds.RightTop.Y - 1) ||
                                                            (extent.Value.MaxPoint.X > item.FrameBlock.Bounds.RightTop.X &&
                                                             extent.Value.MinPoint.X >= item.FrameBlock.Bounds.RightTop.X - 1) ||
                                                            (extent.Value.MinPoint.Y < item.FrameBlock.Bounds.LeftBottom.Y &&
                                                             extent.Value.MaxPoint.Y <= item.FrameBlock.Bounds.LeftBottom.Y + 1))
                                                        {
                                                            Logger.Default.InfoFormat("移除重叠图形:{}", selectedDId.ObjectId.ToString());
                                                            ids.Remove(selectedDId.ObjectId);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Logger.Default.Warn("split dwg file filter object error", ex);
                                                    }
                                                }
                                            }
                                            // 通过pickfirst标识options
                                            ed.SetImpliedSelection(ids.ToArray());
                                        }
                                        catch (Exception ex)
                                        {
                                            // If filtering fails partway, the ids gathered so far
                                            // are still written, and the failure is only logged.
                                            Logger.Default.Warn("split dwg file filter objects error", ex);
                                        }

                                        // Under a non-identity UCS the write uses database Wblock
                                        // through WriteSplitDwgInWcs; otherwise it goes through
                                        // the COM document and its selection sets.
                                        var currentUcs = ed.CurrentUserCoordinateSystem;
                                        if (!currentUcs.IsEqualTo(Matrix3d.Identity))
                                        {
                                            WriteSplitDwgInWcs(db, new ObjectIdCollection(ids.ToArray()), Matrix3d.Identity, outP);
                                        }
                                        else try
                                        {
                                            // The COM Wblock writes the entities of a selection
                                            // set. ActiveSelectionSet is preferred, and pickfirst
                                            // is used only when it alone has the same count as the
                                            // filtered ids.
                                            var ss = acDoc.ActiveDocument.ActiveSelectionSet;
                                            // 如果选择集数量不一致，降级使用pickfirst选择集
                                            if (ss.Count != ids.Count && acDoc.ActiveDocument.PickfirstSelectionSet.Count == ids.Count)
                                            {
                                                ss = acDoc.ActiveDocument.PickfirstSelectionSet;
                                            }
                                            acDoc.ActiveDocument.Wblock(outP, ss);
                                        }
                                        catch (Exception exc2)
                                        {
                                            // An "AddItems" failure falls back to copying the
                                            // filtered selection into a new document. The active
                                            // document is restored in finally.
                                            if (exc2.Message != null && exc2.Message.Contains("AddItems"))
                                            {
                                                // 如果未命中选择，采用复制的方式创建新图
                                                Logger.Default.Info("降级采用复制的方式");

                                                // Each filtered id is opened for read to get its COM
                                                // object, so the whole set can be passed to
                                                // CopyObjects as a single array.
                                                var acADObjs = new Autodesk.AutoCAD.Interop.Common.AcadObject[ids.Count];
                                                int index = 0;
                                                foreach (ObjectId objectId in ids)
                                                {
                                                    acADObjs[index] = (Autodesk.AutoCAD.Interop.Common.AcadObject)objectId.Open(OpenMode.ForRead).AcadObject;
                                                    index++;
                                                }
                                                object obj = acADObjs;
                                                var sourceDocument = acDoc.ActiveDocument;
                                                // Documents.Add makes the new drawing the active
                                                // document, which is why ActiveDocument is read
                                                // right after it as the target.
                                                acDoc.Documents.Add();
                                                var newDocument = acDoc.ActiveDocument;
                                                try
                                                {
                                                    object newObjects = new object();
                                                    // CopyObjects copies the source entities into the
                                                    // new document's model space; newObjects receives
                                                    // the copies but is not used further.
                                                    sourceDocument.CopyObjects(obj, newDocument.ModelSpace, ref newObjects);

                                                    newDocument.SaveAs(outP);
                                                }
                                                finally
                                                {
                                                    // The source document becomes active again before
                                                    // the new one closes, so later items keep selecting
                                                    // in and writing from the original drawing.
                                                    acDoc.ActiveDocument = sourceDocument;
                                                    newDocument.Close();
                                                }
                                            }
                                            else
                                            {
                                                // Errors that are not "AddItems" failures go on to
                                                // the per-item catch, which reports the frame as
                                                // failed.
                                                throw exc2;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("选择拆分范围失败：" + impliedSelection.Status.ToString());
                                    }

                                    // Exceptions thrown by OnPrindEnd subscribers are logged and
                                    // uploaded only, so a handler failure does not mark a file
                                    // already written as failed or stop the loop.
                                    try
                                    {
                                        OnPrindEnd?.Invoke(this, new PrintResultArg(item.FrameBlock, outP));
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Default.Error(ex);
                                        new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The reporting itself is wrapped, so an exception from
                                    // writing the message or from a subscriber cannot escape the
                                    // loop.
                                    try
                                    {
                                        ACadHelper.WriteInfoMessage(ex.Message);
                                        Logger.Default.ErrorFormat("Fail to split,{0}", ex);
                                        OnPrindEnd?.Invoke(this, new PrintResultArg(item.FrameBlock, PrintResultArg.Status.Failed) { ErrorMsg = ex.Message });
                                    }
                                    catch (Exception ex2)
                                    {
                                        Logger.Default.Error(ex2);
                                        new Core.Analytics.ExceptionAnalyticsItem(ex2).UploadAsync();
                                    }
                                }
                                finally
                                {
                                    // The implied selection is cleared after every item,
                                    // successful or not, so the next frame's pickfirst check
                                    // starts from an empty set.
                                    ed.SetImpliedSelection(new ObjectId[0]);
                                    Logger.Default.InfoFormat("拆分完成");
                                }
                            }
                        }
                        finally
                        {
                            // The split transaction is committed even when the loop ends by break
                            // or exception, so it is never left open under the document lock.
                            tr.Commit();
                        }
                    }
                }

                OnBatchPrintEnd?.Invoke(this, EventArgs.Empty);
            }
            catch (YCTPrintException ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(ex.Block, PrintResultArg.Status.Failed) { ErrorMsg = ex.Message });
            }
            catch (Exception ex)
            {
                ACadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Failed) { ErrorMsg = ex.Message });
            }
        }

        /// <summary>
        /// Plots a list of frames. When opening is given, the batch must run against the document
        /// that opening refers to; PrintBatch checks this again and cancels with a message if the
        /// active document has changed.
        /// </summary>
        public void Print(List<PlotRequest> frameBlock, string deviceName, string styleSheet, Core.Entity.BatchDrawingOpen opening = null)
        {
            EnsureOutputAuthorized();
            if (opening != null)
            {
                var docs = AcadApp.DocumentManager;
                var activeDoc = docs.MdiActiveDocument;
                var appCur = docs.CurrentDocument;
                // Make the opened document current for the synchronous batch; restored in finally.
                if (docs.IsApplicationContext && appCur != null && !ReferenceEquals(appCur, activeDoc)
                    && activeDoc != null && ReferenceEquals(activeDoc, opening.Document)
                    && opening.Matches(activeDoc.Name))
                {
                    try
                    {
                        // The active document is made current for the duration of the synchronous
                        // batch so that document-scoped calls act on the drawing being plotted.
                        docs.CurrentDocument = activeDoc;
                        PrintBatch(frameBlock, deviceName, styleSheet, opening);
                    }
                    finally
                    {
                        // The previous current document is restored only if the batch left
                        // activeDoc current, so a switch made during the batch is not undone.
                        if (ReferenceEquals(docs.CurrentDocument, activeDoc))
                            docs.CurrentDocument = appCur;
                    }

                    return;
                }
            }
            PrintBatch(frameBlock, deviceName, styleSheet, opening);
        }

        /// <summary>
        /// Runs the batch with BACKGROUNDPLOT and PDFSHX overridden like the single-frame Print,
        /// converting every escaping exception into a command-line message, a log entry, analytics
        /// and a failed OnPrindEnd.
        /// </summary>
        private void PrintBatch(List<PlotRequest> frameBlock, string deviceName, string styleSheet, Core.Entity.BatchDrawingOpen opening)
        {
            var oldValue = GetUserBackgroundPlot();
            if (oldValue != null) SetBackgroundPlot(0);

            var pdfSHX = YCTSettings.Instance.DisableNotes ? GetPDFSHX() : null;
            if (pdfSHX != null) SetPDFSHX(0);

            try
            {
                var doc = AcadApp.DocumentManager.MdiActiveDocument;
                // With an opening, the MDI active document must still be the same object and name;
                // if not, InvalidOperationException is thrown and reported as a failed result with
                // a null frame, and nothing is plotted.
                if (opening != null
                    && (doc == null || !ReferenceEquals(doc, opening.Document)
                                    || !opening.Matches(doc.Name)))
                    throw new InvalidOperationException("活动文档已改变，已取消本文件输出");

                var editor = doc.Editor;
                using (doc.LockDocument())
                {
                    SetFrameNotPlottable();
                    InternalPrint(frameBlock, deviceName, styleSheet, false);
                }
                // Reached only when InternalPrint returns normally; failures of individual frames
                // were already reported inside ForeachPlot.
                OnBatchPrintEnd?.Invoke(this, new EventArgs());
            }
            catch (YCTPrintException ex)
            {
                ACadHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(ex.Block, PrintResultArg.Status.Failed) { ErrorMsg = GetPrintErrorMessage(ex) });
            }
            catch (Exception ex)
            {
                ACadHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Failed) { ErrorMsg = GetPrintErrorMessage(ex) });
            }
            finally
            {
                if (oldValue != null) SetBackgroundPlot(oldValue.Value);
                if (pdfSHX != null) SetPDFSHX(pdfSHX.Value);
            }
        }

        /// <summary>
        /// Shows an interactive preview of the requests. Unlike the output entry points, it does
        /// not check authorization or change BACKGROUNDPLOT and PDFSHX; it locks the document and
        /// passes preview = true to InternalPrint.
        /// </summary>
        public void Preview(List<PlotRequest> frameBlock, string deviceName, string styleSheet)
        {
            try
            {
                var doc = AcadApp.DocumentManager.MdiActiveDocument;
                var editor = doc.Editor;
                using (doc.LockDocument())
                {
                    SetFrameNotPlottable();
                    InternalPrint(frameBlock, deviceName, styleSheet, true);
                }
                OnBatchPrintEnd?.Invoke(this, new EventArgs());
            }
            catch (YCTPrintException ex)
            {
                ACadHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(ex.Block, PrintResultArg.Status.Failed) { ErrorMsg = GetPrintErrorMessage(ex) });
            }
            catch (Exception ex)
            {
                ACadHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Failed) { ErrorMsg = GetPrintErrorMessage(ex) });
            }
        }


        public string getDwgFileName()
        {
            // Returns the file path stored in the active document's database, reached through the
            // active document's editor.
            return Application.DocumentManager.MdiActiveDocument.Editor.Document.Database.Filename;
        }

        public string getDwgName()
        {
            // Returns the active document's Name, which ForeachPlot also passes to the plot engine
            // as the document name.
            return Application.DocumentManager.MdiActiveDocument.Name;
        }

        /// <summary>
        /// The "tormetro" layer is made non-plottable before every output so helper geometry never
        /// prints. Failures are logged only.
        /// </summary>
        private void SetFrameNotPlottable()
        {
            try
            {
                // Without an active document the working database is changed with no document
                // lock; with one, the document is locked for the layer edit and the lock is
                // released in the inner finally.
                var doc = AcadApp.DocumentManager.MdiActiveDocument;
                Database database = null;
                DocumentLock docLock = null;
                if (doc == null)
                {
                    database = HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    docLock = doc.LockDocument();
                    database = doc.Database;
                }
                try
                {
                    using (var tr = database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The layer table is opened for write with openErased and
                            // forceOpenOnLockedLayer; if no "tormetro" layer exists, nothing
                            // changes.
                            using (var layerTable = tr.GetObject(database.LayerTableId, OpenMode.ForWrite, true, true) as LayerTable)
                            {
                                if (layerTable.Has("tormetro"))
                                {
                                    using (var layer = tr.GetObject(layerTable["tormetro"], OpenMode.ForWrite, true, true) as LayerTableRecord)
                                    {
                                        layer.IsPlottable = false;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Committed in finally, so a partial layer change is still committed
                            // when an exception is thrown; the outer catch only logs that
                            // exception.
                            tr.Commit();
                        }
                    }
                }
                finally
                {
                    if (docLock != null) docLock.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// Sets BACKGROUNDPLOT and only logs and uploads failures, so callers can use it inside
        /// finally blocks without masking other exceptions.
        /// </summary>
        private void SetBackgroundPlot(short val)
        {
            try
            {
                AcadApp.SetSystemVariable("BACKGROUNDPLOT", val);
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// Returns the current BACKGROUNDPLOT value, or null when reading fails; callers treat null
        /// as "leave the variable alone".
        /// </summary>
        private short? GetUserBackgroundPlot()
        {
            try
            {
                return (short)AcadApp.GetSystemVariable("BACKGROUNDPLOT");
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                return null;
            }
        }

        /// <summary>
        /// Returns the current PDFSHX value, or null when reading fails, following the same null
        /// convention as GetUserBackgroundPlot.
        /// </summary>
        private short? GetPDFSHX()
        {
            try
            {
                return (short)AcadApp.GetSystemVariable("PDFSHX");
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                return null;
            }
        }

        /// <summary>
        /// Sets PDFSHX; failures are logged and uploaded only.
        /// </summary>
        private void SetPDFSHX(short val)
        {
            try
            {
                AcadApp.SetSystemVariable("PDFSHX", val);
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// Locks the active document and sends the requests to BatchPreview or BatchPlot. A null or
        /// empty list returns at once without raising any per-frame event.
        /// </summary>
        private void InternalPrint(List<PlotRequest> frameBlock, string deviceName, string styleSheet, bool preview)
        {
            if (frameBlock == null || frameBlock.Count < 1)
            {
                return;
            }
            var doc = AcadApp.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var database = doc.Database;
                if (preview)
                {
                    BatchPreview(frameBlock, doc, database, deviceName, styleSheet);
                    return;
                }
                BatchPlot(frameBlock, doc, deviceName, database, styleSheet);
            }
        }

        /// <summary>
        /// Resolves a frame's paper and orientation, then builds the FramePlotView that prepares
        /// the view or a temporary layout. The mediaNames dictionary caches results per batch,
        /// keyed by generated media name, so frames of the same size search the device's paper list
        /// only once.
        /// </summary>
        private FramePlotView CreateFramePlotView(Database database, FrameBlock frameBlock, string deviceName,
            Dictionary<string, KeyValuePair<string, DirectionMode>> mediaNames, bool postRotation = false,
            bool preview = false, PlotProgressDialog progress = null, bool originalDirection = false)
        {
            string extension = ComputeExt(deviceName);
            // Paper wrapping applies only when the frame is not forced to its original direction
            // and the output is DWF or PLT, or, in preview, a format that OutputPostRotation
            // supports, or SVG or EPS. Example: printing to ".pdf" gives false, printing to ".plt"
            // gives true.
            bool wrapPaper = !originalDirection && (IsDwfOrPlt(extension) ||
                preview && (OutputPostRotation.Supports(extension) || extension == ".svg" || extension == ".eps"));
            string mediaName;
            DirectionMode directionMode;
            int clockwiseDegrees;
            using (Transaction read = database.TransactionManager.StartTransaction())
            {
                LayoutManager manager = LayoutManager.Current;
                var layout = (Layout)read.GetObject(manager.GetLayoutId(manager.CurrentLayout), OpenMode.ForRead);
                // A scratch PlotSettings copied from the current layout lets the device and paper
                // be tried out without changing the layout itself.
                using (var settings = new PlotSettings(layout.ModelType))
                {
                    settings.CopyFrom(layout);
                    // The cache key has the form "YCT <MediaName> (W x H <mm resource>)" with two
                    // decimals; a 420 by 297 frame formats as "420.00 x 297.00". Raster devices
                    // use the name from PlotterConfigHelper instead.
                    string key = string.Format("YCT {0} ({1:F2} x {2:F2} {3})", frameBlock.Frame.MediaName,
                        frameBlock.Frame.MeasurementWithDirection.Width, frameBlock.Frame.MeasurementWithDirection.Height,
                        Tormetro.Core.Properties.Resources.mm);
                    bool raster = IsRasterDevice(deviceName);
                    bool plt = IsPltDevice(deviceName);
                    if (raster)
                        key = PlotterConfigHelper.GetRasterMediaName(frameBlock.Frame.MediaName, frameBlock.Frame.MeasurementWithDirection);

                    KeyValuePair<string, DirectionMode> media;
                    // The first frame with a given key runs GetMediaName and caches the result,
                    // even an empty name; later frames with the same key reuse it, so an unmatched
                    // size fails the same way for each of them without a second search.
                    if (!mediaNames.TryGetValue(key, out media))
                    {
                        mediaName = GetMediaName(frameBlock, settings, deviceName, out directionMode);
                        media = new KeyValuePair<string, DirectionMode>(mediaName, directionMode);
                        mediaNames[key] = media;
                    }
                    mediaName = media.Key;
                    directionMode = media.Value;
                    if (string.IsNullOrEmpty(mediaName))
                        throw new YCTPrintException(frameBlock, "无法找到合适的打印尺寸，可以修改图幅为标准尺寸或打印格式存在的尺寸");

                    // Applying the device and paper to the scratch settings makes PlotPaperSize
                    // report the chosen sheet, in millimetres where units can be set.
                    PlotSettingsValidator.Current.SetPlotConfigurationName(settings, deviceName, mediaName);
                    SetPlotPaperUnits(settings);
                    Point2d paperSize = settings.PlotPaperSize;
                    Rectangle region = ComputePlotRegion(frameBlock);
                    double rotation;
                    // When the frame's geometry has a usable XY rotation (aligned), the region
                    // becomes the sheet's own size at the origin, with width and height swapped
                    // for odd quarter turns. Example: rotation -pi/2 gives Round(-1) % 2 = -1 and
                    // Abs gives 1, so the sides swap; rotation pi gives 0 and keeps them.
                    bool aligned = frameBlock.Geometry.TryGetXYRotation(out rotation);
                    if (aligned)
                    {
                        bool quarterTurn = Math.Abs(Math.Round(rotation / (Math.PI / 2)) % 2) == 1;
                        region = new Rectangle
                        {
                            LeftBottom = new Point3D(0, 0, 0),
                            RightTop = new Point3D(quarterTurn ? frameBlock.Geometry.Height : frameBlock.Geometry.Width,
                                quarterTurn ? frameBlock.Geometry.Width : frameBlock.Geometry.Height, 0)
                        };
                    }
                    // Aligned frames are measured as if facing East, because FramePlotView handles
                    // their real direction; other frames use their own Rot.
                    PlotRotation plotRotation = GetPlotRotation(region, aligned ? Rotation.East : frameBlock.Rot, directionMode);
                    // For a 90 or 270 degree plot rotation the paper's X and Y are swapped before
                    // the policy call, so the policy sees the sheet sides as they will be oriented
                    // after plotting.
                    bool sideways = plotRotation == PlotRotation.Degrees090 || plotRotation == PlotRotation.Degrees270;
                    // The extra clockwise turn is 0 when the file is rotated afterwards
                    // (postRotation) or when the original direction is forced; otherwise
                    // PlotRotationPolicy derives it from the rotation settings, the frame's Rot
                    // and whether the frame's DisplayName is "A4".
                    clockwiseDegrees = postRotation || originalDirection ? 0
                        : PlotRotationPolicy.GetClockwiseDegrees(YCTSettings.Instance.PdfXuanzhuan,
                            YCTSettings.Instance.PdfXuanzhuanFangxiang, YCTSettings.Instance.PlotRotationAngle,
                            frameBlock.Rot, "A4".Equals(frameBlock.Frame.DisplayName),
                            sideways ? paperSize.Y : paperSize.X, sideways ? paperSize.X : paperSize.Y);

                    // Raster and PLT output of aligned frames needs a sheet whose orientation
                    // matches the turned page. Landscape starts from the region's shape, flips for
                    // a 90 or 270 degree turn and flips again for PLT. Example: a 420 x 297 region
                    // with a 90 degree turn on PLT ends up landscape.
                    if ((raster || plt) && aligned)
                    {
                        bool landscape = region.RightTop.X - region.LeftBottom.X > region.RightTop.Y - region.LeftBottom.Y;
                        if (clockwiseDegrees == 90 || clockwiseDegrees == 270)
                            landscape = !landscape;
                        if (plt)
                            landscape = !landscape;
                        // The frame's measured size is swapped when its own orientation disagrees
                        // with the landscape decision. Example: 297 x 420 with landscape true
                        // becomes 420 x 297.
                        Size size = frameBlock.Frame.MeasurementWithDirection;
                        if (size.Width > size.Height != landscape)
                            size = new Size(size.Height, size.Width);
                        string localName = raster
                            ? PlotterConfigHelper.GetRasterMediaName(frameBlock.Frame.MediaName, size)
                            : string.Format("YCT {0} ({1:F2} x {2:F2} {3})", frameBlock.Frame.MediaName, size.Width, size.Height,
                                Tormetro.Core.Properties.Resources.mm);
                        if (!mediaNames.TryGetValue(localName, out media))
                        {
                            // Raster devices look the paper up by its generated local name and PLT
                            // devices by exact size; when neither finds a sheet, the frame fails
                            // with YCTPrintException, and the result is cached under the local
                            // name.
                            string canonical = raster ? FindMediaByLocalName(settings, localName) : FindPltMedia(settings, size);
                            if (canonical == null)
                                throw new YCTPrintException(frameBlock, "打印格式没有转正后方向的同尺寸纸张，请重新生成打印格式或选择支持此尺寸的设备");
                            media = new KeyValuePair<string, DirectionMode>(canonical,
                                landscape ? DirectionMode.Horizontal : DirectionMode.Vertical);
                            mediaNames[localName] = media;
                        }
                        mediaName = media.Key;
                        directionMode = media.Value;
                    }
                }
            }

            // Cancellation is checked before FramePlotView, which may copy layouts and rotate
            // paper.
            if (progress != null && (progress.IsPlotCancelled || progress.IsSheetCancelled))
                throw new OperationCanceledException();

            try
            {
                // The last argument asks FramePlotView to treat restore failures as batch-stopping
                // for SVG and EPS output.
                return new FramePlotView(database, frameBlock, mediaName, directionMode, clockwiseDegrees, wrapPaper,
                    originalDirection, extension == ".svg" || extension == ".eps");
            }
            catch (LayoutRotationPreparationException error)
            {
                Logger.Default.Error("布局转向准备失败，已完整恢复，尝试一次原方向输出", error.InnerException);
                if (progress != null && (progress.IsPlotCancelled || progress.IsSheetCancelled))
                    throw new OperationCanceledException();
                // InvalidOperationException messages come from the layout checks (such as an
                // unsupported drawing-name part) and are shown as they are; other inner errors are
                // mapped with a generic text.
                string reason = error.InnerException is InvalidOperationException
                    ? error.InnerException.Message
                    : ExceptionHelper.GetOperationErrorMessage(error.InnerException, "无法准备布局转向");
                // A preview has no per-frame result to carry the reason, so the fallback is
                // announced on the command line and in an alert dialog.
                if (preview)
                {
                    string message = "当前预览为原方向，未完成请求的转向：" + reason;
                    ACadHelper.WriteInfoMessage(message);
                    AcadApp.ShowAlertDialog(message);
                }
                // A fresh cache keeps entries found for the rotated orientation from being reused
                // by the original-direction attempt.
                FramePlotView fallback = CreateFramePlotView(database, frameBlock, deviceName,
                    new Dictionary<string, KeyValuePair<string, DirectionMode>>(), postRotation, preview, progress, true);
                // The reason is stored on the view so ForeachPlot can attach it to the successful
                // result and warn the user.
                fallback.RotationFallbackReason = reason;
                return fallback;
            }
        }

        /// <summary>
        /// Names the plot engine stages in the order ForeachPlot and DoPlot enter them.
        /// </summary>
        enum PlotStep { None, BeginPlot, BeginDocument, BeginPage, BeginGenerateGraphics }

        sealed partial class StaticOlePlotImages : IDisposable
        {
            readonly Database database;
            readonly List<ObjectId> originals = new List<ObjectId>();
            readonly List<ObjectId> images = new List<ObjectId>();
            readonly List<ObjectId> definitions = new List<ObjectId>();
            ObjectId dictionaryId;
            bool createdDictionary, committed;
            string directory;

            /// <summary>
            /// Walks a block record depth-first, adding each visible static Ole2Frame once and
            /// following block references and on-screen viewports into model space. path holds the
            /// blocks on the current chain; a block already on it is skipped, which stops
            /// self-nesting references, while finally removes it so other branches can still visit
            /// the block.
            /// </summary>
            static void Collect(Transaction read, ObjectId space, List<ObjectId> path, List<ObjectId> ids)
            {
                if (space.IsErased || path.Contains(space)) return;
                path.Add(space);
                try
                {
                    var block = (BlockTableRecord)read.GetObject(space, OpenMode.ForRead);
                    // Externally referenced blocks are not walked; the return still runs the
                    // finally that pops the block from path.
                    if (block.IsFromExternalReference) return;
                    foreach (ObjectId id in block)
                    {
                        Entity entity = (Entity)read.GetObject(id, OpenMode.ForRead);
                        var layer = (LayerTableRecord)read.GetObject(entity.LayerId, OpenMode.ForRead);
                        // Invisible entities and entities on layers that are off or frozen are
                        // skipped, including block references and viewports, so nothing hidden is
                        // collected.
                        if (!entity.Visible || layer.IsOff || layer.IsFrozen) continue;
                        if (entity is Ole2Frame ole && ole.Type == Ole2Frame.ItemType.Static && !ids.Contains(id))
                            ids.Add(id);
                        if (entity is BlockReference blockReference)
                            Collect(read, blockReference.BlockTableRecord, path, ids);
                        // Viewport number 1 is the paper space view itself, so only real viewports
                        // that are switched on lead into model space.
                        if (entity is Viewport viewport && viewport.Number > 1 && viewport.On)
                        {
                            var table = (BlockTable)read.GetObject(entity.Database.BlockTableId, OpenMode.ForRead);
                            Collect(read, table[BlockTableRecord.ModelSpace], path, ids);
                        }
                    }
                }
                finally { path.Remove(space); }
            }
        }

        /// <summary>
        /// Signals that turning a layout failed in a way CreateFramePlotView can recover from by
        /// retrying in the original direction; the cause is kept as InnerException.
        /// </summary>
        sealed class LayoutRotationPreparationException : Exception
        {
            public LayoutRotationPreparationException(Exception error) : base("无法准备布局转向", error) { }
        }

        /// <summary>
        /// Signals that the temporary layout, wrapper, OLE images or view could not be put back;
        /// ForeachPlot stops the batch and marks the result DocumentStateUnsafe.
        /// </summary>
        sealed class LayoutRotationRestoreException : Exception
        {
            public LayoutRotationRestoreException(Exception error) : base("恢复布局失败，已停止本批打印；请检查图纸状态后重试", error) { }
        }

        sealed partial class FramePlotView : IDisposable
        {
            readonly Editor editor;
            /// <summary>
            /// The view saved before any change; it stays null when nothing was changed, and
            /// Dispose then does nothing.
            /// </summary>
            readonly ViewTableRecord original;
            readonly string originalLayout;
            string temporaryLayout;
            bool disposed;
            readonly bool stopOnRestoreFailure;
            StaticOlePlotImages oleImages;
            readonly bool aligned;
            ObjectId wrapperBlock = ObjectId.Null;
            /// <summary>
            /// Maps original paper-space points into the rotated temporary layout; it stays the
            /// identity in model space or when no layout was copied.
            /// </summary>
            Matrix3d paperToLocal = Matrix3d.Identity;
            public readonly string MediaName;
            public readonly DirectionMode DirectionMode;
            public bool IsLayout { get; private set; }
            public string RotationFallbackReason { get; set; }
            public bool Aligned { get { return aligned; } }

            /// <summary>
            /// ConfigValidator uses this to place aligned frame corners in the coordinates of the
            /// temporary layout before building the plot window.
            /// </summary>
            public Point3d ToPlotCoordinates(Point3D point) =>
                new Point3d(point.X, point.Y, point.Z).TransformBy(paperToLocal);

            public FramePlotView(Database database, FrameBlock frameBlock, string mediaName,
                DirectionMode directionMode, int clockwiseDegrees, bool wrapPaper, bool originalDirection, bool protectPostRotation)
            {
                MediaName = mediaName;
                DirectionMode = directionMode;
                double rotation;
                // Frames without a usable XY rotation keep the current view; the object then only
                // carries the media choice.
                if (!frameBlock.Geometry.TryGetXYRotation(out rotation)) return;
                aligned = true;
                // Generated coordinates may carry floating point error; keep only the residual
                // angle beyond the nearest quarter turn.
                rotation -= Math.Round(rotation / (Math.PI / 2)) * (Math.PI / 2);
                // Example: a frame at pi/2 plus 1e-10 keeps a residue of 1e-10; with
                // clockwiseDegrees = 90, pi/2 is added back, so the paper is turned a full
                // quarter.
                rotation += clockwiseDegrees * Math.PI / 180;
                LayoutManager manager = LayoutManager.Current;
                bool isModel;
                ObjectId layoutSpace;
                using (Transaction read = database.TransactionManager.StartTransaction())
                {
                    var layout = (Layout)read.GetObject(manager.GetLayoutId(manager.CurrentLayout), OpenMode.ForRead);
                    isModel = layout.ModelType;
                    layoutSpace = layout.BlockTableRecordId;
                }
                IsLayout = !isModel;
                // Restore failures stop the batch for wrapped or original-direction layout plots
                // and for SVG or EPS output; in other cases Dispose rethrows the error unchanged.
                stopOnRestoreFailure = (!isModel && (wrapPaper || originalDirection)) || protectPostRotation;
                bool modelTop = false;
                // On a layout a negligible rotation needs no temporary layout, so the constructor
                // returns; in model space it goes on and sets the view twist even for zero
                // rotation.
                if (!isModel && Math.Abs(rotation) <= 1e-8 && !modelTop) return;
                editor = AcadApp.DocumentManager.MdiActiveDocument.Editor;
                // The current view is saved before any change so Dispose can restore it; the catch
                // below relies on this having happened before the try.
                original = editor.GetCurrentView();
                try
                {
                    if (!isModel)
                    {
                        originalLayout = manager.CurrentLayout;
                        // OLE handling starts only when wrapping at a rotation that is not a whole
                        // turn. Example: IEEERemainder(2*pi, 2*pi) is 0, so no OLE handling; pi/2
                        // leaves pi/2, so it is created.
                        if (wrapPaper && Math.Abs(Math.IEEERemainder(rotation, Math.PI * 2)) > 1e-8)
                            oleImages = new StaticOlePlotImages(database, layoutSpace);
                        // A GUID in "N" format (32 hex digits, no hyphens) gives each temporary
                        // layout a name that cannot collide with existing layouts.
                        temporaryLayout = "YCT_PRINT_" + Guid.NewGuid().ToString("N");
                        // Rotate about the sheet corner that becomes origin.
                        Welnolia.Tormetro.Core.Geometry.Point3D corner = frameBlock.Geometry.Corners[0];
                        // The displacement is applied first, then the rotation. Example: corner
                        // (100, 50) and rotation pi/2 send point (100, 60) to (0, 10), then to
                        // (10, 0).
                        paperToLocal = Matrix3d.Rotation(-rotation, Vector3d.ZAxis, Point3d.Origin)
                            * Matrix3d.Displacement(Point3d.Origin - new Point3d(corner.X, corner.Y, corner.Z));
                        // All edits go to a copy of the layout, leaving the user's layout
                        // untouched; Dispose switches back and deletes the copy.
                        manager.CopyLayout(originalLayout, temporaryLayout);
                        manager.CurrentLayout = temporaryLayout;
                        // The wrapper block id is kept so DeleteWrapper can erase it when the view
                        // is disposed.
                        if (wrapPaper) wrapperBlock = WrapPaper(database, manager.GetLayoutId(temporaryLayout));
                        TransformPaper(database, manager.GetLayoutId(temporaryLayout), paperToLocal, -rotation);
                        // The copied layout's plot window must target the final rotated paper.
                        ((Autodesk.AutoCAD.Interop.AcadApplication)Application.AcadApplication).ZoomExtents();
                        editor.Regen();
                    }
                    else
                    {
                        // Model space is handled by viewing from +Z with the twist set to
                        // -rotation, so no geometry is changed and Dispose only restores the saved
                        // view.
                        using (ViewTableRecord view = editor.GetCurrentView())
                        {
                            view.ViewDirection = Vector3d.ZAxis;
                            view.ViewTwist = -rotation;
                            editor.SetCurrentView(view);
                        }
                    }
                }
                catch (Exception error)
                {
                    // Dispose runs first so a partly built temporary layout, wrapper or twisted
                    // view is undone before the error leaves the constructor.
                    Dispose();
                    // Only InvalidOperationException or AutoCAD runtime errors raised while
                    // wrapping a layout become preparation errors that can be retried; access
                    // violations, SEH, out-of-memory, cancellation, model space cases and
                    // unwrapped layouts rethrow the original exception.
                    if (!wrapPaper || isModel || error is AccessViolationException ||
                        error is System.Runtime.InteropServices.SEHException ||
                        error is OutOfMemoryException || error is OperationCanceledException ||
                        !(error is InvalidOperationException || error is Autodesk.AutoCAD.Runtime.Exception))
                    {
                        throw;
                    }
                    throw new LayoutRotationPreparationException(error);
                }
            }

            /// <summary>
            /// Copies one part of a drawing name into paper space transformed by matrix. Only
            /// DBText, MText, Line and Polyline are accepted; any other type throws
            /// InvalidOperationException, whose message becomes the fallback reason shown to the
            /// user.
            /// </summary>
            static ObjectId AppendDrawingNamePrimitive(DBObject part, bool visible, BlockTableRecord paper,
                Transaction transaction, Matrix3d matrix)
            {
                if (!(part is DBText) && !(part is MText) && !(part is Line) && !(part is Polyline))
                    throw new InvalidOperationException("图名包含未支持的图形，已取消本张打印：" + part.GetRXClass().Name);
                Entity clone = (Entity)part.Clone();
                try
                {
                    if (!visible) clone.Visible = false;
                    clone.TransformBy(matrix);
                    paper.AppendEntity(clone);
                    transaction.AddNewlyCreatedDBObject(clone, true);
                    return clone.ObjectId;
                }
                finally { if (clone.ObjectId.IsNull) clone.Dispose(); }
            }

            /// <summary>
            /// Erases the wrapper block in its own transaction and clears the id, so repeated calls
            /// do nothing; an already erased wrapper is only forgotten.
            /// </summary>
            void DeleteWrapper()
            {
                if (wrapperBlock.IsNull) return;
                Database database = AcadApp.DocumentManager.MdiActiveDocument.Database;
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    if (!wrapperBlock.IsErased)
                        transaction.GetObject(wrapperBlock, OpenMode.ForWrite).Erase();
                    transaction.Commit();
                    wrapperBlock = ObjectId.Null;
                }
            }

            /// <summary>
            /// Moves every paper-space entity of the layout by matrix and rotates non-overall
            /// viewports so their view content turns with the paper. The ids are copied into a list
            /// first, so entities appended during the loop (drawing-name copies, clip polylines)
            /// are not visited again.
            /// </summary>
            static void TransformPaper(Database database, ObjectId layoutId, Matrix3d matrix, double rotation)
            {
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    var layout = (Layout)transaction.GetObject(layoutId, OpenMode.ForRead);
                    var paper = (BlockTableRecord)transaction.GetObject(layout.BlockTableRecordId, OpenMode.ForWrite);
                    var clipped = new List<ObjectId>();
                    var ids = new List<ObjectId>();
                    foreach (ObjectId id in paper) ids.Add(id);
                    foreach (ObjectId id in ids)
                    {
                        Entity entity = (Entity)transaction.GetObject(id, OpenMode.ForRead);
                        var view = entity as Viewport;
                        // The overall viewport (number 1) is left alone; other viewports are
                        // collected for the second pass, which keeps their view content and clip
                        // in step with the moved paper.
                        if (view != null) { if (view.Number != 1) clipped.Add(id); continue; }
                        entity = (Entity)transaction.GetObject(id, OpenMode.ForWrite, false, true);
                        // Entities of class "TDbDrawingName" go through TransformDrawingName
                        // instead of TransformBy.
                        if (entity.GetRXClass().Name == "TDbDrawingName")
                        {
                            TransformDrawingName(entity, paper, transaction, matrix);
                            continue;
                        }
                        entity.TransformBy(matrix);
                    }
                    // For each viewport the scale, twist and lock state are saved before its clip
                    // boundary, centre and size are rewritten.
                    foreach (ObjectId id in clipped)
                    {
                        var view = (Viewport)transaction.GetObject(id, OpenMode.ForWrite, false, true);
                        Point3d center = view.CenterPoint;
                        Point2d viewCenter = view.ViewCenter;
                        double customScale = view.CustomScale, twist = view.TwistAngle; bool locked = view.Locked;
                        Entity path = null;
                        // An existing non-rectangular clip must be owned by this temporary layout;
                        // otherwise InvalidOperationException is thrown, which allows a retry in
                        // the original direction.
                        if (view.NonRectClipOn)
                        {
                            ObjectId pathId = view.NonRectClipEntityId;
                            if (!pathId.IsNull)
                            {
                                path = (Entity)transaction.GetObject(view.NonRectClipEntityId, OpenMode.ForRead);
                                if (path.OwnerId != paper.ObjectId) throw new InvalidOperationException("临时布局的视口裁剪边界不属于该布局");
                            }
                        }
                        // A rectangular viewport gets a closed four-vertex polyline clip built
                        // from its transformed corners on its own layer, so after rotation it
                        // still clips to the turned rectangle.
                        if (path == null)
                        {
                            var polyline = new Polyline(4);
                            double halfWidth = view.Width / 2, halfHeight = view.Height / 2;
                            Point3d[] corners =
                            {
                                new Point3d(center.X - halfWidth, center.Y - halfHeight, center.Z),
                                new Point3d(center.X + halfWidth, center.Y - halfHeight, center.Z),
                                new Point3d(center.X + halfWidth, center.Y + halfHeight, center.Z),
                                new Point3d(center.X - halfWidth, center.Y + halfHeight, center.Z)
                            };
                            for (int index = 0; index < corners.Length; ++index)
                            {
                                Point3d corner = corners[index].TransformBy(matrix);
                                polyline.AddVertexAt(index, new Point2d(corner.X, corner.Y), 0, 0, 0);
                            }
                            polyline.Closed = true;
                            polyline.LayerId = view.LayerId;
                            paper.AppendEntity(polyline);
                            transaction.AddNewlyCreatedDBObject(polyline, true);
                            view.NonRectClipEntityId = polyline.ObjectId;
                            view.NonRectClipOn = true;
                            path = polyline;
                        }
                        // The clip boundary is already in the new position, either moved in the
                        // first pass or created there. Width and height are twice the largest
                        // distance from the new centre to the boundary's extents. Example: centre
                        // X 0 and extents X -30..20 give width 60.
                        Extents3d extents = path.GeometricExtents;
                        Point3d transformed = center.TransformBy(matrix);
                        view.Locked = false;
                        view.CenterPoint = transformed;
                        view.Width = 2 * Math.Max(Math.Abs(extents.MinPoint.X - transformed.X), Math.Abs(extents.MaxPoint.X - transformed.X));
                        view.Height = 2 * Math.Max(Math.Abs(extents.MinPoint.Y - transformed.Y), Math.Abs(extents.MaxPoint.Y - transformed.Y));
                        // The saved scale is written back after the resize, keeping the viewport's
                        // scale after the new width and height are set.
                        view.CustomScale = customScale;
                        // The twist grows by rotation and the view centre is turned by the same
                        // angle. Example: rotation pi/2 moves view centre (1, 0) to (0, 1).
                        view.TwistAngle = twist + rotation;
                        double cos = Math.Cos(rotation), sin = Math.Sin(rotation);
                        view.ViewCenter = new Point2d(cos * viewCenter.X - sin * viewCenter.Y,
                            sin * viewCenter.X + cos * viewCenter.Y);
                        // The viewport was unlocked only for these edits; its original lock state
                        // is put back.
                        view.Locked = locked;
                    }
                    transaction.Commit();
                }
            }

            /// <summary>
            /// Undoes everything in a fixed order, each step in a finally so later steps still run
            /// when an earlier one throws: switch back to the original layout, delete the temporary
            /// layout if it exists, erase the wrapper, dispose the OLE images, restore the saved
            /// view. disposed makes a second call do nothing.
            /// </summary>
            public void Dispose()
            {
                if (original == null || disposed) return;
                disposed = true;
                try
                {
                    try
                    {
                        if (temporaryLayout != null)
                        {
                            LayoutManager manager = LayoutManager.Current;
                            try { manager.CurrentLayout = originalLayout; }
                            finally
                            {
                                bool present;
                                // The layout dictionary is checked first, so DeleteLayout is
                                // attempted only when the temporary copy was actually created.
                                using (Transaction read = AcadApp.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                                    present = ((DBDictionary)read.GetObject(AcadApp.DocumentManager.MdiActiveDocument.Database.LayoutDictionaryId, OpenMode.ForRead)).Contains(temporaryLayout);
                                if (present) manager.DeleteLayout(temporaryLayout);
                                temporaryLayout = null;
                                DeleteWrapper();
                            }
                        }
                    }
                    finally
                    {
                        try { if (oleImages != null) { oleImages.Dispose(); oleImages = null; } }
                        finally
                        {
                            try { editor.SetCurrentView(original); }
                            finally { original.Dispose(); }
                        }
                    }
                }
                catch (Exception error) { if (stopOnRestoreFailure) throw new LayoutRotationRestoreException(error); throw; }
            }
        }

        /// <summary>
        /// Compares the extension with ".dwf" and ".plt" ignoring case.
        /// </summary>
        private static bool IsDwfOrPlt(string extension)
        {
            return string.Equals(extension, ".dwf", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(extension, ".plt", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fills the page setup for one frame: device and paper, millimetre units, a window around
        /// the frame in display coordinates, centred scale-to-fit output, lineweight, style and
        /// transparency options, the plot rotation and the style sheet.
        /// </summary>
        private void ConfigValidator(PlotSettings acPlSet, Layout acLayout, string deviceName,
                                            string mediaName, string styleSheet, Rectangle plotRegion,
                                            FrameBlock frameBlock,DirectionMode directionMode, FramePlotView plotView)
        {
            bool alignedLayout = plotView.Aligned;
            PlotSettingsValidator acPlSetVdr = PlotSettingsValidator.Current;
            
            //  设置用于出图的打印机列表
            acPlSetVdr.SetPlotConfigurationName(acPlSet, deviceName, mediaName);
            // SetPlotConfigurationName can change the paper units, so millimetres are set again
            // after it.
            if (acPlSet.PlotPaperUnits!= PlotPaperUnit.Millimeters)
            {
                SetPlotPaperUnits(acPlSet);
                Logger.Default.InfoFormat("SetPlotConfigurationName SetPlotPaperUnits PlotSettings:{0}", acPlSet.PlotPaperUnits.ToString());
            }
            try
            {
                Logger.Default.InfoFormat(
                    "Plot media selected; Device:{0}; Media:{1}; PaperSize:{2}; PlotPaperUnits:{3}",
                    deviceName, mediaName, acPlSet.PlotPaperSize, acPlSet.PlotPaperUnits);
            }
            catch (System.Exception ex)
            {
                Logger.Default.DebugFormat("读取打印纸张诊断失败:{0}", ex);
            }
            using (var view = Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView())
            {
                var acExt = new Extents3d(
                    new Point3d(plotRegion.LeftBottom.X, plotRegion.LeftBottom.Y, 0),
                    new Point3d(plotRegion.RightTop.X, plotRegion.RightTop.Y, 0));
                // Builds the world-to-display transform of the current view: plane for the view
                // direction, moved to the target, turned by -ViewTwist, then inverted; the plot
                // window must be given in these display coordinates.
                var tform = Matrix3d.PlaneToWorld(view.ViewDirection);
                tform = Matrix3d.Displacement(view.Target - Point3d.Origin) * tform;
                tform = Matrix3d.Rotation(-view.ViewTwist,view.ViewDirection, view.Target) * tform;
                tform = tform.Inverse();
                // For aligned frames the window is the bounding box of all frame corners after
                // mapping through the temporary layout and the view; the region then becomes that
                // box's size at the origin, used only to choose the plot rotation.
                if (alignedLayout)
                {
                    Welnolia.Tormetro.Core.Geometry.Point3D[] c = frameBlock.Geometry.Corners;
                    Point3d s = plotView.ToPlotCoordinates(c[0]).TransformBy(tform);
                    acExt = new Extents3d(s, s);
                    for (int i = 1; i < c.Length; ++i)
                        acExt.AddPoint(plotView.ToPlotCoordinates(c[i]).TransformBy(tform));
                    plotRegion = new Rectangle { LeftBottom = new Welnolia.Tormetro.Core.Geometry.Point3D(0,0,0),
                        RightTop = new Welnolia.Tormetro.Core.Geometry.Point3D(acExt.MaxPoint.X - acExt.MinPoint.X,
                            acExt.MaxPoint.Y - acExt.MinPoint.Y, 0) };
                }
                else
                    acExt.TransformBy(tform);

                acPlSetVdr.SetPlotWindowArea(
                    acPlSet, new Extents2d(
                        acExt.MinPoint.X,
                        acExt.MinPoint.Y,
                        acExt.MaxPoint.X,
                        acExt.MaxPoint.Y));
            }

            // Window plot type with centring and scale-to-fit keeps the whole window on the chosen
            // sheet whatever the window's size.
            acPlSetVdr.SetPlotType(acPlSet, Autodesk.AutoCAD.DatabaseServices.PlotType.Window);
            acPlSetVdr.SetPlotCentered(acPlSet, true);

            acPlSetVdr.SetUseStandardScale(acPlSet, true);
            acPlSetVdr.SetStdScaleType(acPlSet, StdScaleType.ScaleToFit);

            acPlSet.ScaleLineweights = YCTSettings.Instance.ScaleLineweights;


            // RefreshLists can reset units as well, so millimetres are enforced again before the
            // remaining options are set.
            acPlSetVdr.RefreshLists(acPlSet);
            if (acPlSet.PlotPaperUnits != PlotPaperUnit.Millimeters)
            {
                SetPlotPaperUnits(acPlSet);
                Logger.Default.InfoFormat("RefreshLists SetPlotPaperUnits PlotSettings:{0}", acPlSet.PlotPaperUnits.ToString());
            }

            acPlSet.PrintLineweights = YCTSettings.Instance.PrintLineweights;
            acPlSet.PlotPlotStyles = true;

            acPlSet.DrawViewportsFirst = true;
            acPlSet.ShadePlot = PlotSettingsShadePlotType.AsDisplayed;
            acPlSet.ShadePlotResLevel = 
                ShadePlotResLevel.Maximum;
            acPlSet.PlotTransparency = YCTSettings.Instance.PlotTransparency;

            // Aligned PLT output uses 270 degrees and aligned raster output 0 degrees, because
            // their paper was already chosen for the turned page; all other cases use
            // GetPlotRotation with the frame's Rot, or East when aligned.
            acPlSetVdr.SetPlotRotation(acPlSet,
                alignedLayout && IsPltDevice(deviceName) ? PlotRotation.Degrees270
                : alignedLayout && IsRasterDevice(deviceName) ? PlotRotation.Degrees000
                : GetPlotRotation(plotRegion,alignedLayout ? Rotation.East : frameBlock.Rot,directionMode));

            // A style sheet that cannot be set is only logged, so the plot still runs with the
            // layout's current style sheet.
            SetCurrentStyleSheet(acPlSetVdr, acPlSet, styleSheet);

            // Zoom-to-paper-on-update is switched on last, after every other setting.
            acPlSetVdr.SetZoomToPaperOnUpdate(acPlSet, true);
        }

        /// <summary>
        /// Applies the style sheet by name; an exception is logged with the sheet name and not
        /// rethrown.
        /// </summary>
        private void SetCurrentStyleSheet(PlotSettingsValidator acPlSetVdr, PlotSettings acPlSet, string styleSheet)
        {
            try
            {
                acPlSetVdr.SetCurrentStyleSheet(acPlSet, styleSheet);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("打印样式设置失败：" + styleSheet, ex);
            }
        }


        /// <summary>
        /// Chooses a plot rotation from the region's shape and the paper's direction. A mismatch
        /// between them gives 90 degrees, or 270 for South; a match gives 0, or 180 for West.
        /// Example: a 420.4 x 297 region rounds to 420 x 297, which is landscape, so on Vertical
        /// paper South gives 270 and North gives 90.
        /// </summary>
        private PlotRotation GetPlotRotation(Rectangle plotRegion, Rotation rotation, DirectionMode directionMode)
        {
            // Any direction other than Vertical is treated as Horizontal.
            DirectionMode dir = directionMode == DirectionMode.Vertical ? DirectionMode.Vertical : DirectionMode.Horizontal;
            System.Drawing.Size size = new System.Drawing.Size(
                    (int)(Math.Abs(plotRegion.RightTop.X - plotRegion.LeftBottom.X) + 0.5),
                    (int)(Math.Abs(plotRegion.RightTop.Y - plotRegion.LeftBottom.Y) + 0.5));
            if (size.Width > size.Height)
            {
                if (dir == DirectionMode.Vertical)
                {
                    if (rotation == Rotation.South)
                        return PlotRotation.Degrees270;
                    else
                        return PlotRotation.Degrees090;
                }
                else
                {
                    if (rotation == Rotation.West)
                    {
                        return PlotRotation.Degrees180;
                    }
                    else
                    {
                        return PlotRotation.Degrees000;
                    }
                }
            }
            else if (size.Width < size.Height)
            {
                if (dir == DirectionMode.Horizontal)
                {
                    if (rotation == Rotation.South)
                        return PlotRotation.Degrees270;
                    else
                        return PlotRotation.Degrees090;
                }
                else
                {
                    if (rotation == Rotation.West)
                    {
                        return PlotRotation.Degrees180;
                    }
                    else
                    {
                        return PlotRotation.Degrees000;
                    }
                }
            }

            // A square region, after rounding to whole units, needs no rotation.
            return PlotRotation.Degrees000;
        }

        private PlotRotation GetPlotRotation(Rotation rotation)
        {
            // Maps East to 90, North to 180, West to 270 and South to 0 degrees; any other value
            // throws ArgumentOutOfRangeException.
            switch (rotation)
            {
                case Rotation.East:
                    return PlotRotation.Degrees090;
                case Rotation.North:
                    return PlotRotation.Degrees180;
                case Rotation.West:
                    return PlotRotation.Degrees270;
                case Rotation.South:
                    return PlotRotation.Degrees000;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Opens the current layout for write, forces millimetre units on it, and returns a new
        /// PlotSettings named "YCTPageSetup" copied from it, added to the plot settings dictionary
        /// and to acTrans. createNew stays false, so callers never dispose the returned object
        /// themselves.
        /// </summary>
        private PlotSettings ConfigPlotSetting(Database acCurDb, Transaction acTrans, out Layout acLayout,out bool createNew)
        {
            PlotSettings acPlSet = null;
            createNew = false;
            LayoutManager acLayoutMgr = LayoutManager.Current;
            acLayout = acTrans.GetObject(acLayoutMgr.GetLayoutId(acLayoutMgr.CurrentLayout),
                OpenMode.ForWrite) as Layout;
            if (acLayout.PlotPaperUnits != PlotPaperUnit.Millimeters)
            {
                SetPlotPaperUnits(acLayout);
                Logger.Default.InfoFormat("SetPlotPaperUnits Layout:{0}", acLayout.PlotPaperUnits.ToString());
            }
            acPlSet = new PlotSettings(acLayout.ModelType);
            acPlSet.CopyFrom(acLayout);
            acPlSet.PlotSettingsName = "YCTPageSetup";
            if (acPlSet.PlotPaperUnits != PlotPaperUnit.Millimeters)
            {
                SetPlotPaperUnits(acPlSet);
                Logger.Default.InfoFormat("SetPlotPaperUnits PlotSettings:{0}", acPlSet.PlotPaperUnits.ToString());
            }
            acPlSet.AddToPlotSettingsDictionary(acCurDb);
            acTrans.AddNewlyCreatedDBObject(acPlSet, true);

            return acPlSet;
        }

        /// <summary>
        /// Pixel units, used by raster devices, are left unchanged; for other units millimetres are
        /// requested and a failure is only logged.
        /// </summary>
        private void SetPlotPaperUnits(PlotSettings plotSet)
        {
            if (plotSet.PlotPaperUnits == PlotPaperUnit.Pixels)
                return;
            try
            {
                var paperUnit = PlotPaperUnit.Millimeters;
                PlotSettingsValidator.Current.SetPlotPaperUnits(plotSet, paperUnit);
            }
            catch (System.Exception e)
            {
                Logger.Default.Error("SetPlotPaperUnits", e);
            }
        }

        /// <summary>
        /// Paper selection is done entirely by SearchUserDefineMedia.
        /// </summary>
        private string GetMediaName(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName, out DirectionMode directionMode)
        {
            return SearchUserDefineMedia(frameBlock, acPlSet, deviceName, out directionMode);
        }

        static bool IsPltDevice(string deviceName)
        {
            // Compares the device file name without its extension to Devices.PLT, ignoring case,
            // so any folder or ".pc3" suffix in deviceName does not matter.
            return string.Equals(Path.GetFileNameWithoutExtension(deviceName), Devices.PLT, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Looks for a paper whose parsed size equals size within 1e-6 in the same orientation. A
        /// matching localized name beginning with "YCT " wins at once; otherwise the first matching
        /// canonical name is returned, or null when none matches.
        /// </summary>
        string FindPltMedia(PlotSettings settings, Size size)
        {
            string mismatch = null;
            PlotSettingsValidator validator = PlotSettingsValidator.Current;
            foreach (string canonical in validator.GetCanonicalMediaNameList(settings))
            {
                string localName = validator.GetLocaleMediaName(settings, canonical);
                SizeF mediaSize = GetMediaSize(localName);
                if (UtilityHelper.DoubleEqual(mediaSize.Width, size.Width, 1e-6) && UtilityHelper.DoubleEqual(mediaSize.Height, size.Height, 1e-6))
                {
                    if (localName.StartsWith("YCT ", StringComparison.Ordinal)) return canonical;
                    mismatch = mismatch ?? canonical;
                }
            }
            return mismatch;
        }

        static bool IsRasterDevice(string deviceName)
        {
            // A raster device is one whose file name without extension equals Devices.PNG,
            // Devices.PNG2 or Devices.JPG, ignoring case.
            string name = Path.GetFileNameWithoutExtension(deviceName);
            return string.Equals(name, Devices.PNG, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, Devices.PNG2, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, Devices.JPG, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A case-insensitive match of the localized name wins at once; otherwise the first paper
        /// that PlotterConfigHelper accepts as the same generated size is returned, or null.
        /// </summary>
        static string FindMediaByLocalName(PlotSettings settings, string localName)
        {
            PlotSettingsValidator validator = PlotSettingsValidator.Current;
            string exactCanonical = null;
            foreach (string canonical in validator.GetCanonicalMediaNameList(settings))
            {
                string localized = validator.GetLocaleMediaName(settings, canonical);
                if (string.Equals(localized, localName, StringComparison.OrdinalIgnoreCase)) return canonical;
                if (exactCanonical == null && PlotterConfigHelper.MatchesGeneratedMediaSize(localized, localName))
                    exactCanonical = canonical;
            }
            return exactCanonical;
        }

        /// <summary>
        /// Finds the device's canonical paper for a frame, trying in turn: the exact generated
        /// name, the size suffix, exact size, size in either orientation, "DisplayName (",
        /// "MediaName (", size minus padding in both orientations, then StandardMediaName inside a
        /// localized name and as a canonical name. The first hit decides the paper and its
        /// direction.
        /// </summary>
        private string SearchUserDefineMedia(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName, out DirectionMode directionMode)
        {
            Size frameSize = frameBlock.Frame.MeasurementWithDirection;
            string localMediaName = string.Format("YCT {0} ({1:F2} x {2:F2} {3})", frameBlock.Frame.MediaName,frameSize.Width,frameSize.Height, Tormetro.Core.Properties.Resources.mm);

            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}; Device:{1}", localMediaName, deviceName);
            // Raster devices skip the passes: the direction follows the frame's shape and the
            // paper is looked up by its generated raster name.
            if (IsRasterDevice(deviceName))
            {
                directionMode = frameSize.Width > frameSize.Height ? DirectionMode.Horizontal : DirectionMode.Vertical;
                PlotSettingsValidator.Current.SetPlotConfigurationName(acPlSet, deviceName, null);
                return FindMediaByLocalName(acPlSet,
                    PlotterConfigHelper.GetRasterMediaName(frameBlock.Frame.MediaName, frameSize));
            }

            // check plotter device and media
            PlotSettingsValidator acPlSetVdr = PlotSettingsValidator.Current;
            // Passing a null paper switches the device while keeping the paper, so the canonical
            // list below belongs to deviceName.
            acPlSetVdr.SetPlotConfigurationName(acPlSet, deviceName, null);
            if (acPlSet.PlotPaperUnits != PlotPaperUnit.Millimeters)
            {
                SetPlotPaperUnits(acPlSet);
                Logger.Default.InfoFormat("SearchUserDefineMedia SetPlotPaperUnits PlotSettings:{0}", acPlSet.PlotPaperUnits.ToString());
            }
            // Maps each canonical paper name to its localized display name; every later pass
            // iterates this map.
            Dictionary<string, string> mediaNames = new Dictionary<string, string>();
            foreach (string mn in acPlSetVdr.GetCanonicalMediaNameList(acPlSet))
            {
                string localName = acPlSetVdr.GetLocaleMediaName(acPlSet, mn);
                mediaNames[mn] = localName;
            }
            Logger.Default.InfoFormat("MediaNameList:{0}", mediaNames.Count);
            foreach (KeyValuePair<string,string> kv in mediaNames)
            {
                // Pass 1: an exact, case-insensitive match of the generated "YCT" name takes its
                // direction from the frame rather than from the paper.
                if (kv.Value.Equals(localMediaName, StringComparison.OrdinalIgnoreCase))
                {
                    directionMode = frameBlock.Frame.DirectionMode;
                    Logger.Default.InfoFormat("search media name: {0}", kv.Value);
                    return kv.Key;
                }
            }

            // Pass 2 matches any paper whose localized name contains " (W x H <mm resource>)", for
            // example " (420.00 x 297.00 ...)", whatever its prefix, again keeping the frame's
            // direction.
            localMediaName = string.Format(" ({0:F2} x {1:F2} {2})", frameSize.Width, frameSize.Height, Tormetro.Core.Properties.Resources.mm);
            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}", localMediaName);
            foreach (KeyValuePair<string, string> kv in mediaNames)
            {
                if(kv.Value.LastIndexOf(localMediaName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    directionMode = frameBlock.Frame.DirectionMode;
                    Logger.Default.InfoFormat("search media name: {0}", kv.Value);
                    return kv.Key;
                }
            }

            // Pass 3 parses each paper's size and requires both sides to equal the frame's within
            // 1e-6; the direction then follows the paper's shape.
            foreach (KeyValuePair<string, string> kv in mediaNames)
            {
                string localName = kv.Value;
                SizeF size = GetMediaSize(localName);
                if (size != SizeF.Empty && UtilityHelper.DoubleEqual(size.Width, frameSize.Width, 1e-6)
                    && UtilityHelper.DoubleEqual(size.Height, frameSize.Height, 1e-6))
                {
                    directionMode = (size.Width > size.Height) ? DirectionMode.Horizontal : DirectionMode.Vertical;
                    Logger.Default.InfoFormat("search media name: {0}", kv.Value);
                    return kv.Key;
                }
            }

            // Pass 4 accepts the same two sides in either orientation, comparing the shorter with
            // the shorter and the longer with the longer.
            foreach (KeyValuePair<string, string> kv in mediaNames)
            {
                string localName = kv.Value;
                SizeF size = GetMediaSize(localName);
                if (size != SizeF.Empty && UtilityHelper.DoubleEqual(Math.Min(size.Width,size.Height), Math.Min(frameSize.Width, frameSize.Height), 1e-6)
                    && UtilityHelper.DoubleEqual(Math.Max(size.Width,size.Height), Math.Max(frameSize.Width, frameSize.Height), 1e-6))
                {
                    directionMode = (size.Width > size.Height) ? DirectionMode.Horizontal : DirectionMode.Vertical;
                    Logger.Default.InfoFormat("search media name: {0}", kv.Value);
                    return kv.Key;
                }
            }

            // Pass 5 takes the first paper whose name contains the frame's DisplayName followed by
            // " (" and whose size can be parsed.
            localMediaName = string.Format("{0} (", frameBlock.Frame.DisplayName);
            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}", localMediaName);
            foreach (KeyValuePair<string, string> kv in mediaNames)
            {
                string localName = kv.Value;
                if (localName.IndexOf(localMediaName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    SizeF size = GetMediaSize(localName);
                    if (size != SizeF.Empty)
                    {
                        directionMode = size.Width > size.Height ? DirectionMode.Horizontal : DirectionMode.Vertical;
                        Logger.Default.InfoFormat("search media name: {0}", kv.Value);
                        return kv.Key;
                    }
                }
            }

            // Pass 6 repeats pass 5 with the frame's MediaName.
            localMediaName = string.Format("{0} (", frameBlock.Frame.MediaName);
            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}", localMediaName);
            foreach (KeyValuePair<string, string> kv in mediaNames)
            {
                string localName = kv.Value;
                if (localName.IndexOf(localMediaName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    SizeF size = GetMediaSize(localName);
                    if (size != SizeF.Empty)
                    {
                        directionMode = size.Width > size.Height ? DirectionMode.Horizontal : DirectionMode.Vertical;
                        Logger.Default.InfoFormat("search media name: {0}", kv.Value);
                        return kv.Key;
                    }
                }
            }

            // 查找图幅的打印纸张
            Logger.Default.InfoFormat("Begin SearchNoPadding:{0}", localMediaName);

            // Passes 7 and 8 subtract the print padding and allow 1 unit of tolerance. Example: a
            // 420 x 297 frame with 20 horizontal and 20 vertical padding looks for 400 x 277, so a
            // 400.5 x 277 paper matches.
            SizeF noPaddingSize = new SizeF(frameSize.Width - YCTSettings.Instance.PrintSettings.Padding.Horizontal,
                        frameSize.Height - YCTSettings.Instance.PrintSettings.Padding.Vertical);



            foreach(KeyValuePair<string, string> kv in mediaNames)
            {
                 string localName = kv.Value;
                SizeF size = GetMediaSize(localName);
                if (size != SizeF.Empty && UtilityHelper.DoubleEqual(size.Width, noPaddingSize.Width, 1) && UtilityHelper.DoubleEqual(size.Height, noPaddingSize.Height,1))
                {
                    directionMode = (size.Width > size.Height) ? DirectionMode.Horizontal : DirectionMode.Vertical;
                    Logger.Default.InfoFormat("search media name: {0}", kv.Value);
                    return kv.Key;
                }
            }

            foreach (KeyValuePair<string, string> kv in mediaNames)
            {
                string localName = kv.Value;
                SizeF size = GetMediaSize(localName);
                if (size != SizeF.Empty && UtilityHelper.DoubleEqual(Math.Min(size.Width, size.Height), Math.Min(noPaddingSize.Width, noPaddingSize.Height), 1)
                    && UtilityHelper.DoubleEqual(Math.Max(size.Width, size.Height), Math.Max(noPaddingSize.Width, noPaddingSize.Height), 1))
                {
                    directionMode = (size.Width > size.Height) ? DirectionMode.Horizontal : DirectionMode.Vertical;
                    Logger.Default.InfoFormat("search media name: {0}", kv.Value);
                    return kv.Key;
                }
            }

            Logger.Default.InfoFormat("Begin SearchStandardMediaName:{0}", localMediaName);

            // Pass 9 accepts a localized name that contains StandardMediaName, using
            // case-sensitive Contains.
            foreach (KeyValuePair<string, string> kv in mediaNames)
            {
                string localName = kv.Value;
                if (localName.Contains(frameBlock.Frame.StandardMediaName))
                {
                    SizeF size = GetMediaSize(localName);
                    if (size != SizeF.Empty)
                    {
                        directionMode = size.Width > size.Height ? DirectionMode.Horizontal : DirectionMode.Vertical;
                        Logger.Default.InfoFormat("search media name: {0}", kv.Value);
                        return kv.Key;
                    }
                }
            }

            // 查找标准纸张
            foreach (KeyValuePair<string, string> kv in mediaNames)
            {
                string localName = kv.Value;
                // Pass 10 compares the canonical name itself with StandardMediaName.
                if (kv.Key.Equals(frameBlock.Frame.StandardMediaName))
                {
                    SizeF size = GetMediaSize(localName);
                    if (size != SizeF.Empty)
                    {
                        directionMode = size.Width > size.Height ? DirectionMode.Horizontal : DirectionMode.Vertical;
                        Logger.Default.InfoFormat("search media name: {0}", kv.Value);
                        return kv.Key;
                    }
                }
            }

            // No match gives an empty name and the default direction; CreateFramePlotView turns
            // the empty name into a YCTPrintException for the frame.
            directionMode = default(DirectionMode);
            return string.Empty;
        }

        /// <summary>
        /// Reads the size from the text inside the last parentheses of a paper name, after removing
        /// millimetre, inch and pixel markers. Example: "X (420.00 x 297.00 mm)" gives 420 x 297.
        /// Text with no parentheses, or with fewer than four characters between them such as
        /// "(A4)", goes to PlotterConfigHelper.GetPaperSize.
        /// </summary>
        private SizeF GetMediaSize(string localMedia)
        {

            int i = localMedia.LastIndexOf('(');
            int j = localMedia.LastIndexOf(')');
            if (i < 0 || j < 0 || j - i < 5)
            {
                return PlotterConfigHelper.GetPaperSize(localMedia);
            }

            string sz = localMedia.Substring(i + 1, j - i - 1).Replace(Tormetro.Core.Properties.Resources.mm, "")
                .Replace("mm", "").Replace("MM", "")
                .Replace(Tormetro.Core.Properties.Resources.yingcun, "")
                .Replace("in", "").Replace("IN", "")
                .Replace(Tormetro.Core.Properties.Resources.xiangsu, "")
                .Replace("px", "").Replace("PX", "");
            var parts = sz.Split(new char[] { 'x', 'X' }, StringSplitOptions.RemoveEmptyEntries);
            // Anything other than exactly two parts separated by x or X returns SizeF.Empty, which
            // every search pass treats as no match.
            if (parts.Length != 2)
            {
                return SizeF.Empty;
            }
            float width = 0;
            float height = 0;
            if (float.TryParse(parts[0].Trim(), out width) && float.TryParse(parts[1], out height))
            {
                return new SizeF(width, height);
            }
            return SizeF.Empty;
        }

        /// <summary>
        /// Builds the frame's plot rectangle from its bounds and insertion position, using width
        /// and height swapped for North and South. Position is the lower-left corner for East,
        /// lower-right for North, upper-right for West and upper-left for South. Example: North,
        /// bounds 297 wide and 420 high, position (0, 0) gives (-297, 0) to (0, 420).
        /// </summary>
        private Rectangle ComputePlotRegion(FrameBlock frameBlock)
        {
            var symmetryRegion = frameBlock.FrameBounds;
            var width = 0.0;
            var height = 0.0;

            var position = frameBlock.Position;

            if (frameBlock.Rot == Rotation.East || frameBlock.Rot == Rotation.West)
            {
                width = Math.Abs(symmetryRegion.RightTop.X - symmetryRegion.LeftBottom.X);
                height = Math.Abs(symmetryRegion.RightTop.Y - symmetryRegion.LeftBottom.Y);
            }
            else
            {
                width = Math.Abs(symmetryRegion.RightTop.Y - symmetryRegion.LeftBottom.Y);
                height = Math.Abs(symmetryRegion.RightTop.X - symmetryRegion.LeftBottom.X);
            }

            switch (frameBlock.Rot)
            {
                case Rotation.East:
                    return new Rectangle
                    {
                        LeftBottom = position,
                        RightTop = new Point3D { X = position.X + width, Y = position.Y + height, Z = position.Z }
                    };
                case Rotation.North:
                    return new Rectangle
                    {
                        LeftBottom = new Point3D { X = position.X - height, Y = position.Y, Z = position.Z },
                        RightTop = new Point3D { X = position.X, Y = position.Y + width, Z = position.Z }
                    };
                case Rotation.West:
                    return new Rectangle
                    {
                        LeftBottom = new Point3D { X = position.X - width, Y = position.Y - height, Z = position.Z },
                        RightTop = position
                    };
                case Rotation.South:
                    return new Rectangle
                    {
                        LeftBottom = new Point3D { X = position.X, Y = position.Y - width, Z = position.Z },
                        RightTop = new Point3D { X = position.X + height, Y = position.Y, Z = position.Z }
                    };
            }

            return null;
        }


        /// <summary>
        /// Runs the whole batch under one progress dialog whose plot and sheet ranges are the
        /// request count, so ForeachPlot can move both bars to each frame's index.
        /// </summary>
        private void BatchPlot(List<PlotRequest> plotRequest, Document acDoc,
                                     string deviceName, Database acCurDb, string styleSheet)
        {


            int num = plotRequest.Count;
            using (PlotProgressDialog progress = new PlotProgressDialog(false, 1, true))
            {
                progress.set_PlotMsgString((PlotMessageIndex)9, Resources.Cancel);
                progress.set_PlotMsgString((PlotMessageIndex)8, Resources.Cancel);
                progress.PlotProgressPos = 0;
                progress.LowerPlotProgressRange = 0;
                progress.UpperPlotProgressRange = num;
                progress.OnBeginPlot();
               
                progress.IsVisible = true;
                progress.OnBeginSheet();
                progress.LowerSheetProgressRange = 0;
                progress.UpperSheetProgressRange = num;
                string extention = ComputeExt(deviceName);
                progress.set_PlotMsgString(PlotMessageIndex.DialogTitle, 
                    string.Format("{0}{1}", Core.App.AppHelper.ProductName, Resources.ploting));
                try
                {
                    // ForeachPlot reports each frame itself and returns normally after a cancel or
                    // a batch-stopping error.
                    ForeachPlot(plotRequest, progress, acDoc.Name, extention, false, acCurDb, deviceName, styleSheet);
                }
                finally
                {
                    // The dialog is closed out in finally and the bar set to the end, even when
                    // the loop throws.
                    progress.OnEndSheet();
                    progress.PlotProgressPos = num;
                    progress.OnEndPlot();
                }
            }
        }

        /// <summary>
        /// Picks the file extension from the lower-cased device name by substring, checked in the
        /// order dwf, pdf, plt, png, jpg, svg, eps; the first hit wins, and an unknown device gives
        /// an empty string, which is then appended to output paths as is.
        /// </summary>
        public string ComputeExt(string deviceName)
        {
            if (deviceName.ToLower().Contains("dwf"))
            {
                return ".dwf";
            }
            else if (deviceName.ToLower().Contains("pdf"))
            {
                return ".pdf";
            }
            else if (deviceName.ToLower().Contains("plt"))
            {
                return ".plt";
            }
            else if (deviceName.ToLower().Contains("png"))
            {
                return ".png";
            }
            else if (deviceName.ToLower().Contains("jpg"))
            {
                return ".jpg";
            }
            else if (deviceName.ToLower().Contains("svg"))
            {
                return ".svg";
            }
            else if (deviceName.ToLower().Contains("eps"))
            {
                return ".eps";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Previews one sheet at a time. Each pass builds a preview engine that allows Next or
        /// Previous where they exist, plots the current request into it, and moves the index by the
        /// status the user chose; Normal, Cancel and Plot end the session.
        /// </summary>
        private void BatchPreview(List<PlotRequest> plotRequest, Document acDoc, 
            Database acCurDb, string deviceName, string styleSheet)
        {

            if(plotRequest == null || plotRequest.Count < 1)
            {
                return;
            }
            int plotIndex = 0;
            bool justPreview = false;
            
                Dictionary<string, KeyValuePair<string, DirectionMode>> mediaNames =
                        new Dictionary<string, KeyValuePair<string, DirectionMode>>();
                string lastSpace = null;
                while (!justPreview)
            {
                // While another plot is in progress the loop sleeps 100 ms and checks again before
                // showing the next sheet.
                if (Autodesk.AutoCAD.PlottingServices.PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                {
                    Thread.Sleep(100);
                    continue;
                }

                // The space is switched when navigation reaches a sheet in a different space than
                // the previous one shown, going forward or back.
                bool spaceChanged = !string.Equals(lastSpace, plotRequest[plotIndex].FrameBlock.Space);
                lastSpace = plotRequest[plotIndex].FrameBlock.Space;
                if (spaceChanged) _database.SwitchToSpaceAndZoomAll(plotRequest[plotIndex].FrameBlock.Space);
                
                using (var preview = Autodesk.AutoCAD.PlottingServices.PlotFactory.CreatePreviewEngine(
                PreviewFlag(plotIndex, plotRequest.Count)))
                {
                    using (PlotProgressDialog progress = new PlotProgressDialog(false, 1, true))
                    {
                        progress.set_PlotMsgString((PlotMessageIndex)9, Resources.Cancel);
                        progress.set_PlotMsgString((PlotMessageIndex)8, Resources.Cancel);
                        progress.PlotProgressPos = 0;
                        progress.LowerPlotProgressRange = 0;
                        progress.UpperPlotProgressRange = plotRequest.Count;
                        progress.OnBeginPlot();
                        
                        progress.IsVisible = true;
                        progress.OnBeginSheet();
                        progress.LowerSheetProgressRange = 0;
                        progress.UpperSheetProgressRange = plotRequest.Count;
                        PreviewEndPlotStatus status = PreviewEndPlotStatus.Normal;
                        bool createNew = false;
                        bool specSource = true;
                        try
                        {
                            // The media cache lives for the whole preview session, so going back
                            // to a sheet reuses its paper choice; preview = true lets
                            // FramePlotView wrap paper for formats that are rotated afterwards.
                            using (FramePlotView plotView = CreateFramePlotView(acCurDb, plotRequest[plotIndex].FrameBlock,
                                deviceName, mediaNames, false, true, progress))
                            {
                                using (Transaction acTrans =
                                         acCurDb.TransactionManager.StartTransaction())
                                {
                                    Logger.Default.Debug("Config Plot Setting");
                                    PlotSettings acPlSet = ConfigPlotSetting(acCurDb, acTrans, out Layout acLayout, out createNew);
                                    // Plot styles are forced on for the preview; the earlier value
                                    // is put back only when it was false.
                                    specSource = acPlSet.ShowPlotStyles;
                                    acPlSet.ShowPlotStyles = true;
                                    try
                                    {
                                        var region = ComputePlotRegion(plotRequest[plotIndex].FrameBlock);
                                        string mediaName = plotView.MediaName;
                                        DirectionMode directionMode = plotView.DirectionMode;

                                        ConfigValidator(acPlSet,acLayout,deviceName,mediaName,styleSheet, region, plotRequest[plotIndex].FrameBlock, directionMode, plotView);

                                        plotRequest[plotIndex].Layout = acLayout;
                                        plotRequest[plotIndex].PlotSetting = acPlSet;

                                        try
                                        {
                                            preview.BeginPlot(progress, null);
                                            Logger.Default.Debug("Begin preview");
                                            // The preview runs with an empty output path and no
                                            // extension, so DoPlot skips its file-lock check; the
                                            // status returned is the user's choice in the preview
                                            // window.
                                            status = DoPlot(plotIndex, plotRequest[plotIndex], string.Empty, preview, progress, acDoc.Name, null, true);
                                            Logger.Default.Debug("End preview");
                                        }
                                        finally
                                        {
                                            preview.EndPlot(null);
                                        }
                                    }
                                    finally
                                    {
                                        if (!specSource)
                                        {
                                            acPlSet.ShowPlotStyles = specSource;
                                        }
                                    }
                                    // Committed only when the preview completed; an exception
                                    // leaves the transaction to be disposed without commit.
                                    acTrans.Commit();
                                }
                            }
                        }
                        finally
                        {
                            if (createNew)
                            {
                                (plotRequest[plotIndex].PlotSetting as PlotSettings).Dispose();
                            }

                            progress.OnEndSheet();
                            progress.PlotProgressPos = plotRequest.Count;
                            progress.OnEndPlot();
                        }
                        if (status == PreviewEndPlotStatus.Next)
                        {
                            ++plotIndex;
                            continue;
                        }
                        else if (status == PreviewEndPlotStatus.Previous)
                        {
                            --plotIndex;
                            continue;
                        }
                        else if (status == PreviewEndPlotStatus.Normal ||
                                status == PreviewEndPlotStatus.Cancel)
                        {
                            justPreview = true;
                            continue;
                        }
                        else if (status == PreviewEndPlotStatus.Plot)
                        {
                            justPreview = true;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Always allows Plot, adds PreviousSheet when the index is after the first sheet and
        /// NextSheet when it is before the last. Example: three sheets give Plot|NextSheet at index
        /// 0, all three flags at 1 and Plot|PreviousSheet at 2.
        /// </summary>
        private int PreviewFlag(int plotIndex, int totalNum)
        {
            PreviewEngineFlags flag = PreviewEngineFlags.Plot;
            if (plotIndex > 0)
            {
                flag |= PreviewEngineFlags.PreviousSheet;
            }
            if (plotIndex < totalNum - 1)
            {
                flag |= PreviewEngineFlags.NextSheet;
            }
            return (int)flag;
        }

        /// <summary>
        /// Plots each request in its own transaction and publish engine and raises one OnPrindEnd
        /// per request. A cancel, a busy plotter, a user break, an access violation or a restore
        /// failure sets stop and ends the loop after that frame's report; other failures are
        /// reported and the loop continues.
        /// </summary>
        private void ForeachPlot(List<PlotRequest> plotRequest , PlotProgressDialog acPlProgDlg,
                                       string docName, string extension, bool preview, Database acCurDb,
                                       string deviceName, string styleSheet)
        {
            int i = 0;
            Dictionary<string, KeyValuePair<string, DirectionMode>> mediaNames =
                    new Dictionary<string, KeyValuePair<string, DirectionMode>>();
            string lastSpace = null;
            foreach (PlotRequest request in plotRequest)
            {
                bool spaceChanged = !string.Equals(lastSpace, request.FrameBlock.Space);
                lastSpace = request.FrameBlock.Space;
                if (spaceChanged) _database.SwitchToSpaceAndZoomAll(request.FrameBlock.Space);
                bool stop = false;
                Core.Common.PendingPlotFile pending = null;
                // Formats that OutputPostRotation supports are rotated after plotting, so
                // CreateFramePlotView is asked for no clockwise turn and the file is turned on
                // commit.
                bool supports180 = OutputPostRotation.Supports(extension);
                PrintResultArg reportedResult = null;
                string fallbackReason = null;
                string outPath = request.OutPath;
                bool specSource = true;
                try
                {
                    using (FramePlotView plotView = CreateFramePlotView(acCurDb, request.FrameBlock,deviceName, mediaNames, supports180, false, acPlProgDlg))
                    {
                        using (Transaction acTrans =
                                 acCurDb.TransactionManager.StartTransaction())
                        {
                            Logger.Default.Debug("Config Plot Setting");

                            PlotSettings acPlSet = ConfigPlotSetting(acCurDb, acTrans, out Layout acLayout, out bool createNew);
                            specSource = acPlSet.ShowPlotStyles;
                            acPlSet.ShowPlotStyles = true;

                            try
                            {
                                var region = ComputePlotRegion(request.FrameBlock);
                                string mediaName = plotView.MediaName;
                                DirectionMode directionMode = plotView.DirectionMode;

                                ConfigValidator(acPlSet,acLayout,deviceName,mediaName,styleSheet, region, request.FrameBlock, directionMode, plotView);

                                request.Layout = acLayout;
                                request.PlotSetting = acPlSet;
                                // When another plot is in progress, stop is set before throwing,
                                // so the generic catch reports this frame as failed and the loop
                                // then ends.
                                if (Autodesk.AutoCAD.PlottingServices.PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                                {
                                    stop = true;
                                    throw new YCTPrintException(request.FrameBlock,"打印机忙，请关闭CAD后重试。");
                                }

                                if (acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled)
                                {
                                    throw new System.OperationCanceledException();
                                }
                                fallbackReason = plotView.RotationFallbackReason;
                                // Post-rotated output, and DWF or PLT from a layout, is plotted
                                // into a PendingPlotFile. dstPath is that file's path without the
                                // extension because DoPlot appends the extension again.
                                if (supports180 || plotView.IsLayout && IsDwfOrPlt(extension))
                                    pending = new Core.Common.PendingPlotFile(outPath + extension);
                                string dstPath = pending == null ? outPath : pending.Path.Substring(0, pending.Path.Length - extension.Length);
                                bool engineStarted = false;
                                // EndPlot is called only when BeginPlot succeeded, tracked by
                                // engineStarted, so a failed start does not raise a second engine
                                // error.
                                using (PlotEngine acPlEng = Autodesk.AutoCAD.PlottingServices.PlotFactory.CreatePublishEngine())
                                {
                                    try
                                    {
                                        Logger.Default.DebugFormat("Begin to plot. Position: {0}; Rotation:{1}; Outpath:{2} ", request.FrameBlock.Position, request.FrameBlock.Rot, outPath + extension);
                                        acPlEng.BeginPlot(acPlProgDlg, null);
                                        engineStarted = true;

                                        Logger.Default.Debug("Begin");
                                        DoPlot(i++, request, dstPath, acPlEng, acPlProgDlg, docName, extension, preview);
                                        // Cancellation pressed during the page is picked up here,
                                        // so the frame is reported as cancelled instead of
                                        // successful.
                                        stop = acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled;
                                        Logger.Default.Debug("End");
                                    }
                                    finally
                                    {
                                        if (engineStarted)
                                        {
                                            acPlEng.EndPlot(null);
                                            Logger.Default.InfoFormat(
                                                "EndPlot completed; Device:{0}; Output:{1}",
                                                deviceName, dstPath + extension);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                try
                                {
                                    // ShowPlotStyles is put back when it was false; createNew is
                                    // never true here, since ConfigPlotSetting leaves it false.
                                    if (!specSource) acPlSet.ShowPlotStyles = specSource;
                                }
                                finally { if (createNew) acPlSet.Dispose(); }
                            }

                            // Reached only when plotting succeeded; an exception skips the commit,
                            // and disposing the transaction discards the page setup changes.
                            acTrans.Commit();
                        }
                    }
                    // Checked again after FramePlotView has been disposed, so a cancel pressed
                    // while the layout was being restored is also reported.
                    stop = stop || acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled;
                    if (stop)
                    {
                        reportedResult = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Cancelled) { ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.cancel1 };
                    }
                    else
                    {
                        if (pending != null)
                        {
                            try
                            {
                                // The rotation settings, frame Rot and the "A4" display-name flag
                                // are applied to the pending file before it is committed.
                                if (supports180)
                                {
                                    OutputPostRotation.Apply(pending, YCTSettings.Instance.PdfXuanzhuan,
                                        YCTSettings.Instance.PdfXuanzhuanFangxiang, YCTSettings.Instance.PlotRotationAngle,
                                        request.FrameBlock.Rot, "A4".Equals(request.FrameBlock.Frame.DisplayName));
                                }
                                if (acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled)
                                {
                                    throw new System.OperationCanceledException();
                                }
                                pending.Commit();
                            }
                            catch (IOException exc)
                            {
                                try
                                {
                                    bool exists = System.IO.File.Exists(pending.Path);
                                    Logger.Default.InfoFormat(
                                        "打印临时文件状态；Exists:{0}；Length:{1}",
                                        exists,
                                        exists ? new System.IO.FileInfo(pending.Path).Length : -1L);
                                }
                                catch (System.Exception diagnosticError)
                                {
                                    Logger.Default.DebugFormat("读取打印文件诊断失败:{0}", diagnosticError);
                                }
                                Logger.Default.ErrorFormat(
                                    "提交打印文件失败；临时文件:{0}；目标文件:{1}；原始异常:{2}",
                                    pending.Path, outPath + extension, exc);
                                throw new YCTPrintException(request.FrameBlock,
                                    exc is Core.Plotter.PlotRotationFileException ? exc.Message
                                        : Core.Common.ExceptionHelper.GetOperationErrorMessage(exc, "保存打印文件失败"),
                                    exc);
                            }
                        }
                        // Success carries the final path and any fallback reason, which is also
                        // shown as a warning when the frame came out in its original direction.
                        reportedResult = new PrintResultArg(request.FrameBlock, outPath + extension)
                        { RotationFallbackReason = fallbackReason };
                        if (!string.IsNullOrEmpty(fallbackReason))
                        {
                            var message = "已按原方向输出，未完成请求的转向：" + fallbackReason;
                            Logger.Default.Warn(message);
                            ACadHelper.WriteInfoMessage(message);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    stop = true;
                    reportedResult = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Cancelled) { ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.cancel1 };
                }
                catch (Autodesk.AutoCAD.Runtime.Exception acEx)
                {
                    Logger.Default.Error("Fail to plot acEx: " + outPath, acEx);
                    // A sharing violation gets the file-name message, a user break or break hit is
                    // reported as cancelled and stops the batch, and any other AutoCAD error is
                    // reported as failed.
                    switch (acEx.ErrorStatus)
                    {
                        case Autodesk.AutoCAD.Runtime.ErrorStatus.FileSharingViolation:

                            reportedResult = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Failed)
                            {
                                ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.error_filename
                            };
                            break;
                        case Autodesk.AutoCAD.Runtime.ErrorStatus.UserBreak:
                        case Autodesk.AutoCAD.Runtime.ErrorStatus.BreakHit:
                            reportedResult = new PrintResultArg(request.FrameBlock,
                                PrintResultArg.Status.Cancelled)
                            {
                                ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.cancel1
                            };
                            stop = true;
                            break;
                        default:
                            reportedResult = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Failed)
                            {
                                ErrorMsg = GetPrintErrorMessage(acEx)
                            };
                            break;
                    }
                }
                catch (LayoutRotationRestoreException restoreException)
                {
                    stop = true;
                    Logger.Default.Error(restoreException.Message, restoreException);
                    ACadHelper.WriteInfoMessage(restoreException.Message);
                    reportedResult = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Failed)
                    { ErrorMsg = restoreException.Message, DocumentStateUnsafe = true };
                }
                catch (AccessViolationException ex2)
                {
                    stop = true;
                    ACadHelper.WriteInfoMessage(GetPrintErrorMessage(ex2));
                    Logger.Default.Error("Fail to plot: " + outPath, ex2);
                    new Core.Analytics.ExceptionAnalyticsItem(ex2).UploadAsync();
                    reportedResult = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Failed)
                    {
                        ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.print_error_tip1,
                        DocumentStateUnsafe = true
                    };
                }
                catch (Exception ex)
                {
                    ACadHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                    Logger.Default.Error("Fail to plot: " + outPath, ex);
                    new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                    reportedResult = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Failed) { ErrorMsg = GetPrintErrorMessage(ex) };
                }
                finally
                {
                    // The pending file is always disposed. A cleanup IOException turns a
                    // successful or missing result into a failure, while an earlier failure or
                    // cancel keeps its own message.
                    try { if (pending != null) pending.Dispose(); }
                    catch (IOException exc)
                    {
                        Logger.Default.Error("清理未完成打印文件失败", exc);
                        if (reportedResult == null || reportedResult.Result == PrintResultArg.Status.Successful)
                            reportedResult = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Failed)
                            {
                                ErrorMsg = Core.Common.ExceptionHelper.GetOperationErrorMessage(exc, "清理临时打印文件失败")
                            };
                    }
                }

                // Exactly one result per request is raised, and a set stop then ends the loop,
                // leaving later requests without a report.
                if (reportedResult != null) OnPrindEnd?.Invoke(this, reportedResult); if (stop) break;
            }
        }

        /// <summary>
        /// Runs one sheet through the engine: checks that an existing target file is not locked,
        /// validates plot info for the request's layout and override settings, then drives
        /// BeginDocument, BeginPage, graphics, EndPage and EndDocument. The returned status matters
        /// only to preview callers.
        /// </summary>
        Autodesk.AutoCAD.PlottingServices.PreviewEndPlotStatus DoPlot(int index, PlotRequest request, string outPath,
            PlotEngine acPlEng, PlotProgressDialog acPlProgDlg, string docName, string extention, bool preview)
        {
            // Only real file output with an extension is checked; an existing file that
            // UtilityHelper reports as in use fails the frame with IOException before the engine
            // starts.
            if(!preview && !string.IsNullOrEmpty(extention) && System.IO.File.Exists(outPath + extention))
            {
                if (UtilityHelper.IsOccupied(outPath + extention))
                {
                    throw new IOException("文件被占用");
                }
            }

            using (PreviewEndPlotInfo previewEndPlotInfo = new PreviewEndPlotInfo())
            {
                using (PlotInfo acPlInfo = new PlotInfo())
                {
                    Layout acLayout = request.Layout as Layout;
                    acPlInfo.Layout = acLayout.ObjectId;
                    Logger.Default.InfoFormat("Layout PlotPaperUnits:{0}", acLayout.PlotPaperUnits.ToString());
                    acPlInfo.OverrideSettings = request.PlotSetting as PlotSettings;
                    Logger.Default.InfoFormat("OverrideSettings PlotPaperUnits:{0}", acPlInfo.OverrideSettings.PlotPaperUnits.ToString());
                    // Both progress bars are set to the 1-based position of this frame in the
                    // batch.
                    acPlProgDlg.PlotProgressPos = index + 1;
                    acPlProgDlg.SheetProgressPos = index + 1;
                    using (PlotInfoValidator acPlInfoVdr = new PlotInfoValidator())
                    {
                        // MatchEnabled lets the validator choose a matching paper if the exact one
                        // in the settings is not accepted by the device.
                        acPlInfoVdr.MediaMatchingPolicy = MatchingPolicy.MatchEnabled;
                        acPlInfoVdr.Validate(acPlInfo);
                        Logger.Default.InfoFormat("Layout PlotPaperUnits:{0}", acLayout.PlotPaperUnits.ToString());
                        Logger.Default.InfoFormat("OverrideSettings PlotPaperUnits:{0}", acPlInfo.OverrideSettings.PlotPaperUnits.ToString());

                        acPlProgDlg.set_PlotMsgString(PlotMessageIndex.DialogTitle,
                            string.Format("{0}({1}/{2}) - {3}", Resources.ploting, index + 1, acPlProgDlg.UpperPlotProgressRange, request.FrameBlock.FileName));

                        using (PlotPageInfo plotPageInfo = new PlotPageInfo())
                        {
                            bool stopBegin = false;
                            // One copy is requested, written to file only when not previewing,
                            // with the full output path including its extension.
                            acPlEng.BeginDocument(acPlInfo, docName, null, 1, !preview, outPath + extention);
                            try
                            {
                                acPlEng.BeginPage(plotPageInfo, acPlInfo, true, previewEndPlotInfo);
                                try
                                {
                                    acPlEng.BeginGenerateGraphics(null);
                                    acPlEng.EndGenerateGraphics(null);
                                }
                                catch
                                {
                                    // stopBegin marks that a plotting error is already in flight,
                                    // which lets the finally blocks log secondary EndPage and
                                    // EndDocument errors instead of throwing them.
                                    stopBegin = true;
                                    throw;
                                }
                                finally
                                {
                                    try { acPlEng.EndPage(previewEndPlotInfo); }
                                    catch (Autodesk.AutoCAD.Runtime.Exception pageEx) when (stopBegin)
                                    {
                                        // Do not replace the actionable plotting failure with
                                        // a secondary normal-finalization error.
                                        Logger.Default.Error("EndPage failed while preserving the original plot exception", pageEx);
                                    }
                                }
                            }
                            catch
                            {
                                // An error from BeginPage or the inner block also sets stopBegin,
                                // so an EndDocument failure is then logged and the first exception
                                // is the one that leaves DoPlot.
                                stopBegin = true; throw;
                            }
                            finally
                            {
                                try { acPlEng.EndDocument(null); }
                                catch (Autodesk.AutoCAD.Runtime.Exception exc) when (stopBegin)
                                {
                                    // An EndDocument failure must not mask the original plot exception.
                                    Logger.Default.Error("EndDocument failed while preserving the original plot exception", exc);
                                }
                            }
                        }
                    }
                }
                // PreviewEndPlotInfo holds the user's choice after a preview; for file output the
                // status is returned but the caller ignores it.
                return previewEndPlotInfo.Status;
            }
        }
    }

}

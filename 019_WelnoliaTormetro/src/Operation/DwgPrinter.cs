/*
 * Outputs the frame blocks of the active drawing as plot files, page previews or separate DWG
 * files, reporting each frame through OnPrindEnd and each finished batch through OnBatchPrintEnd.
 * Plotting runs from Print or Preview through InternalPrint to BatchPlot/ForeachPlot or
 * BatchPreview. For each request, CreateFramePlotView picks the media and may twist the view or
 * build a rotated layout copy, ConfigPlotSetting and ConfigValidator fill a PlotSettings override,
 * and DoPlot drives the engine. Disposing the FramePlotView after each sheet undoes its layout,
 * view and OLE changes. A per-batch dictionary caches media names, _database switches space when
 * consecutive requests differ, and SplitDwg Wblocks the entities inside each frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using GrxCAD.PlottingServices;
using GrxCAD.Runtime;
using GrxCAD.Colors;
using GrxCAD.Internal;
using GrxCAD.ApplicationServices;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.License;
using Welnolia.Tormetro.Core.Plotter;
using Application = GrxCAD.ApplicationServices.Application;
using Exception = System.Exception;
using Rectangle = Welnolia.Tormetro.Core.Geometry.Rectangle;
using Polyline = GrxCAD.DatabaseServices.Polyline;

namespace Welnolia.Tormetro.Operation
{
    class DwgPrinter : IPrinter
    {
        /// <summary>
        /// Raised once per request: with the output path on success, with Warning on cancellation,
        /// or with Error and a message. The batch methods also raise it with a null frame block
        /// when an exception escapes the whole batch. Exceptions thrown by handlers are caught only
        /// in SplitDwg's per-request reporting.
        /// </summary>
        public event OnPrintEndEventHandler OnPrindEnd;
        /// <summary>
        /// Raised after a batch returns without an escaping exception, including when it stopped
        /// early on cancellation; the single-frame Print never raises it.
        /// </summary>
        public event EventHandler<EventArgs> OnBatchPrintEnd;
        /// <summary>
        /// Used only to switch to a frame's model or paper space and zoom to all before that frame
        /// is plotted, previewed or split.
        /// </summary>
        private IDatabase _database;

        /// <summary>
        /// Plots against a new DwgDatabase.
        /// </summary>
        public DwgPrinter()
        {
            _database = new DwgDatabase();
        }

        /// <summary>
        /// Lets the caller supply the object that switches spaces between frames.
        /// </summary>
        public DwgPrinter(IDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// YCTPrintException messages are already written for the user and pass through unchanged;
        /// any other exception goes through ExceptionHelper with a generic print-failure text as
        /// the fallback.
        /// </summary>
        private static string GetPrintErrorMessage(Exception exception)
        {
            var printException = exception as YCTPrintException;
            return printException == null
                ? ExceptionHelper.GetOperationErrorMessage(exception, "打印失败")
                : printException.Message;
        }

        /// <summary>
        /// Output is allowed when either a license is registered or a user is logged in. Every
        /// caller invokes this before its try block, so the UnauthorizedAccessException reaches the
        /// caller of Print or SplitDwg instead of being reported through OnPrindEnd.
        /// </summary>
        private static void EnsureOutputAuthorized()
        {
            if (!LicenseManager.Instance.Registered && !LoginHelper.Instance.IsLogin)
            {
                throw new UnauthorizedAccessException("请先登录易出图。");
            }
        }

        /// <summary>
        /// Plots one frame through the same path as a batch. Unlike the list overload it does not
        /// compare the active document against a BatchDrawingOpen and never raises OnBatchPrintEnd.
        /// Any failure reaching this method is reported as a single Error result for this frame.
        /// </summary>
        public void Print(FrameBlock frameBlock, string deviceName, string styleSheet, string outPath)
        {
            EnsureOutputAuthorized();
            //将打印设置临时设置背景打印关闭，等所有打印完成后再恢复
            var oldBackground = GetUserBackgroundPlot();
            if (oldBackground != null)
            {
                SetBackgroundPlot(0);
            }

            // The frame's space is made current first, then a request list of one is built and the
            // tormetro layer is made non-plottable before InternalPrint runs with preview off.
            try
            {
                //设置视图至指定空间
                _database.SwitchToSpaceAndZoomAll(frameBlock.Space);
                //初始化打印参数
                var plotReq = new List<PlotRequest>()
                {
                    new PlotRequest()
                    {
                        FrameBlock = frameBlock,
                        OutPath = outPath
                    }
                };
                //标记图框图层不可打印
                SetFrameNotPlottable();
                //单个打印同批量打印
                InternalPrint(plotReq, deviceName, styleSheet, false);

            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();

                // A failure whose message is exactly eNoFileName gets the dedicated file-name
                // error text; every other failure gets the text from GetPrintErrorMessage. The
                // console message above is written in both cases.
                if (ex.Message == "eNoFileName")
                {
                    OnPrindEnd?.Invoke(this, new PrintResultArg(frameBlock, PrintResultArg.Status.Error)
                    {
                        ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.error_filename
                    });
                }
                else
                {
                    OnPrindEnd?.Invoke(this, new PrintResultArg(frameBlock, PrintResultArg.Status.Error)
                    {
                        ErrorMsg = GetPrintErrorMessage(ex)
                    });
                }
            }
            finally
            {
                // Runs whether plotting succeeded or threw, so the user's BACKGROUNDPLOT value is
                // put back.
                if (oldBackground != null)
                {
                    SetBackgroundPlot(oldBackground.Value);
                }
            }
        }

        /// <summary>
        /// Used only when the UCS is not WCS. Wblock writes the entities in their stored
        /// coordinates, and applying the inverse of the source UCS matrix maps the split file so it
        /// matches what was seen in the UCS. A missing or empty file is treated as a failure.
        /// </summary>
        static void WriteSplitDwgInWcs(Database source, ObjectIdCollection ids, Matrix3d sourceUcs, string path)
        {
            // The new database is based at the WCS origin. Its model-space entities are
            // transformed in a transaction that commits before SaveAs, so the saved file holds the
            // transformed geometry.
            using (var split = source.Wblock(ids, Point3d.Origin))
            {
                using (var tr = split.TransactionManager.StartTransaction())
                {
                    BlockTable blockTable = (BlockTable)tr.GetObject(split.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord model = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                    foreach (ObjectId entityId in model)
                    {
                        ((Entity)tr.GetObject(entityId, OpenMode.ForWrite)).TransformBy(sourceUcs.Inverse());
                    }
                    tr.Commit();
                }
                // Saved in the newest DWG format; the file check that follows runs after the split
                // database has been disposed.
                split.SaveAs(path, DwgVersion.Newest);
            }
            if (!File.Exists(path) || new FileInfo(path).Length == 0)
            {
                throw new IOException("拆图写入未生成有效文件：" + path);
            }
        }

        /// <summary>
        /// Writes one DWG per request, from entities that cross the frame bounds on every layer
        /// except tormetro. canceled is checked before each request. A failure in one request is
        /// reported and the loop moves on to the next. The transaction is always committed.
        /// </summary>
        public void SplitDwg(List<PlotRequest> frameBlock, Welnolia.Tormetro.DotNetPart.Delegates.Func<bool> canceled)
        {
            EnsureOutputAuthorized();
            try
            {
                // Focus goes to the drawing view and the document is locked because the loop sets
                // and clears the implied selection and opens objects through the document's
                // transaction.
                GrxCAD.Internal.Utils.SetFocusToDwgView();
                var doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    var editor = doc.Editor;
                    var db = doc.Database;
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The COM application object is needed for ZoomExtents, for the
                            // document's selection sets and for the COM Wblock and copy fallback
                            // below.
                            var app = Application.AcadApplication as GrxCAD.Interop.GcadApplication;
                            app.ZoomExtents();
                            string currentSpace = null;
                            // Requests are handled one at a time. An exception inside a request is
                            // reported for that request and the loop moves on, while a cancel
                            // callback that returns true stops before the next request.
                            foreach (var request in frameBlock)
                            {
                                try
                                {
                                    if (canceled.Invoke())
                                    {
                                        break;
                                    }
                                    // The space is switched only when it differs from the previous
                                    // request's; currentSpace starts null, so the first request
                                    // with a non-null Space always switches.
                                    var switchSpace = !string.Equals(currentSpace, request.FrameBlock.Space);
                                    currentSpace = request.FrameBlock.Space;
                                    if (switchSpace)
                                    {
                                        _database.SwitchToSpaceAndZoomAll(request.FrameBlock.Space);
                                    }
                                    // OutPath carries no extension; each split file gets .dwg
                                    // appended.
                                    var path = request.OutPath + ".dwg";

                                    Logger.Default.InfoFormat("开始拆分:{0}", path);
                                    // The filter keeps visible entities (group 60 = 0) in either
                                    // model or paper space (group 67 = 0 or 1), and not on the
                                    // tormetro frame layer.
                                    var filter = new SelectionFilter(new List<TypedValue>() {
                                        new TypedValue(-4, "<and"),
                                        new TypedValue(60, 0),
                                        new TypedValue(-4, "<or"),
                                        new TypedValue(67, 0),
                                        new TypedValue(67, 1),
                                        new TypedValue(-4, "or>"),
                                        new TypedValue(-4, "<not"),
                                        new TypedValue(8, "tormetro"),
                                        new TypedValue(-4, "not>"),
                                        new TypedValue(-4, "and>"),
                                    }.ToArray());

                                    // The crossing window uses whole numbers: the lower-left
                                    // corner is truncated, and the upper-right corner has 0.5
                                    // added before truncation. Bounds of (100.7, 50.2)-(520.3,
                                    // 347.6) give the window (100, 50)-(520, 348).
                                    var crossingRange = DwgDatabase.SelectCrossingPolygonByWcsBounds(
                                        editor,
                                        new Point3D(
                                            (long)request.FrameBlock.Bounds.LeftBottom.X,
                                            (long)request.FrameBlock.Bounds.LeftBottom.Y,
                                            (long)request.FrameBlock.Bounds.LeftBottom.Z),
                                            new Point3D(
                                            (long)(request.FrameBlock.Bounds.RightTop.X + 0.5),
                                            (long)(request.FrameBlock.Bounds.RightTop.Y + 0.5),
                                            (long)(request.FrameBlock.Bounds.RightTop.Z + 0.5)),
                                        filter);
                                    // Any status other than OK throws, so a frame with nothing to
                                    // select is reported as a failed split for that request.
                                    if (crossingRange.Status == PromptStatus.OK)
                                    {
                                        // Each selected id is added first and removed only when
                                        // the extent test below puts it outside. Objects that are
                                        // not entities, have no extent or throw while being read
                                        // stay in the selection.
                                        var selection = new List<ObjectId>();
                                        try
                                        {
                                            foreach (var p in crossingRange.Value)
                                            {
                                                selection.Add(p.ObjectId);
                                                // Opened with openErased and forceOpenOnLockedLayer,
                                                // so objects on locked layers can still be read.
                                                using (var o = trans.GetObject(p.ObjectId, OpenMode.ForRead, true, true))
                                                {
                                                    try
                                                    {
                                                        var entity = o as Entity;
                                                        if (entity == null)
                                                        {
                                                            continue;
                                                        }
                                                        var extent = entity.TryGetExtent(trans);
                                                        if (extent == null)
                                                        {
                                                            continue;
                                                        }
                                                        // An entity is dropped when it lies beyond one frame
                                                        // edge and reaches at most 1 unit inside it. With
                                                        // the frame's left edge at X 0, an extent of
                                                        // -50..0.8 only touches the frame and is dropped,
                                                        // while -50..2 reaches more than 1 unit in and is
                                                        // kept.
                                                        if ((extent.Value.MinPoint.X < request.FrameBlock.Bounds.LeftBottom.X
                                                            && extent.Value.MaxPoint.X <= request.FrameBlock.Bounds.LeftBottom.X + 1)
                                                            || (extent.Value.MaxPoint.Y > request.FrameBlock.Bounds.RightTop.Y
                                                            && extent.Value.MinPoint.Y >= request.FrameBlock.Bounds.RightTop.Y - 1)
                                                            || (extent.Value.MaxPoint.X > request.FrameBlock.Bounds.RightTop.X
                                                            && extent.Value.MinPoint.X >= request.FrameBlock.Bounds.RightTop.X - 1)
                                                            || (extent.Value.MinPoint.Y < request.FrameBlock.Bounds.LeftBottom.Y
                                                            && extent.Value.MaxPoint.Y <= request.FrameBlock.Bounds.LeftBottom.Y + 1))
                                                        {
                                                            Logger.Default.InfoFormat("移除重叠图形:{0}", p.ObjectId.ToString());
                                                            selection.Remove(p.ObjectId);
                                                        }
                                                    }
                                                    catch (Exception objectError)
                                                    {
                                                        Logger.Default.Warn("split dwg file filter object error", objectError);
                                                    }
                                                }
                                            }
                                            // The filtered ids become the pickfirst selection,
                                            // which the COM path below compares against the active
                                            // selection set; the per-request finally clears it
                                            // again.
                                            editor.SetImpliedSelection(selection.ToArray());
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.Default.Warn("split dwg file filter objects error", e);
                                        }

                                        // A non-identity UCS takes the database Wblock path with
                                        // the inverse transform. An identity UCS takes the COM
                                        // Wblock path, which writes one of the document's
                                        // selection sets as it stands.
                                        Matrix3d sourceUcs = editor.CurrentUserCoordinateSystem;
                                        if (!sourceUcs.IsEqualTo(Matrix3d.Identity))
                                        {
                                            WriteSplitDwgInWcs(db, new ObjectIdCollection(selection.ToArray()), sourceUcs, path);
                                        }
                                        else
                                        {
                                            // gcad在wblock的时候会触发一次列表排序，这个操作需要客户端创建列表， 但是作者坚持认为有些情况，用户的选择是通过程序了，他是不知道排序的，所以程序就会在用户的列表锁定的情况下让排序失败并抛异常，导致我们超时。
                                            // 为了兼容他，加这么一层来避免出现无法创建列表的问题。

                                            try
                                            {
                                                var ss = app.ActiveDocument.ActiveSelectionSet;
                                                // The active selection set is used unless its count
                                                // differs from the filtered selection while the
                                                // pickfirst set's count matches. With 12 filtered
                                                // ids, an active set of 15 and a pickfirst set of
                                                // 12, the pickfirst set is written.
                                                if (ss.Count != selection.Count && app.ActiveDocument.PickfirstSelectionSet.Count == selection.Count)
                                                {
                                                    ss = app.ActiveDocument.PickfirstSelectionSet;
                                                }
                                                app.ActiveDocument.Wblock(path, ss);
                                            }
                                            catch (Exception e)
                                            {
                                                // A failure mentioning AddItems falls back to
                                                // copying the filtered selection into a new
                                                // document and saving it. The source document is
                                                // made active again, and the copy is closed, in
                                                // every case.
                                                if (e.Message != null && e.Message.Contains("AddItems"))
                                                {
                                                    Logger.Default.Info("降级采用复制的方式");
                                                    // Each filtered ObjectId is opened for read to get
                                                    // its COM object, because CopyObjects takes COM
                                                    // objects.
                                                    var objs = new GrxCAD.Interop.GcadObject[selection.Count];
                                                    var i = 0;
                                                    foreach (var p in selection)
                                                    {
                                                        objs[i] = (GrxCAD.Interop.GcadObject)p.Open(OpenMode.ForRead).AcadObject;
                                                        i++;
                                                    }
                                                    var copyobjs = objs;
                                                    var source = app.ActiveDocument;
                                                    // Adding a document makes it the active one, so the
                                                    // target is read from ActiveDocument right
                                                    // afterwards, and the source was captured before the
                                                    // call.
                                                    app.Documents.Add();
                                                    var target = app.ActiveDocument;
                                                    try
                                                    {
                                                        var ids = new object();
                                                        source.CopyObjects(copyobjs, target.ModelSpace, ref ids);
                                                        target.SaveAs(path);
                                                    }
                                                    finally
                                                    {
                                                        app.ActiveDocument = source;
                                                        target.Close();
                                                    }
                                                }
                                                else
                                                {
                                                    // Failures that do not mention AddItems go to the
                                                    // per-request catch and are reported as an Error for
                                                    // this frame.
                                                    throw e;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("选择拆分范围失败：" + crossingRange.Status.ToString());
                                    }
                                    try
                                    {
                                        // The success event has its own catch, so an exception
                                        // from a handler is logged and uploaded instead of turning
                                        // a written file into a failed request.
                                        OnPrindEnd?.Invoke(this, new PrintResultArg(request.FrameBlock, path));
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Default.Error(ex);
                                        new ExceptionAnalyticsItem(ex).UploadAsync();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Reporting a failed request is guarded too, so a failing
                                    // handler cannot end the loop for the remaining frames.
                                    try
                                    {
                                        GcadHelper.WriteInfoMessage(ex.Message);
                                        Logger.Default.ErrorFormat("Fail to split,{0}", ex);
                                        OnPrindEnd?.Invoke(this, new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Error));
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Default.Error(e);
                                        new ExceptionAnalyticsItem(e).UploadAsync();
                                    }
                                }
                                finally
                                {
                                    //清除选择集
                                    editor.SetImpliedSelection(new ObjectId[0]);
                                    // Runs for every request, including one that stopped on
                                    // cancellation, after the implied selection has been cleared.
                                    Logger.Default.InfoFormat("拆分完成");
                                }
                            }
                        }
                        finally
                        {
                            trans.Commit();
                        }
                    }
                }
                // Reached when the loop ends normally or stops on cancellation; the transaction
                // has been committed by then.
                OnBatchPrintEnd?.Invoke(this, EventArgs.Empty);
            }
            catch (YCTPrintException yctprintException)
            {
                // Only exceptions that escape the whole batch arrive here. A YCTPrintException
                // carries the frame it concerns; any other exception is reported with a null frame
                // block.
                GcadHelper.WriteInfoMessage(yctprintException.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", yctprintException);
                new ExceptionAnalyticsItem(yctprintException).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(yctprintException.Block, PrintResultArg.Status.Error)
                {
                    ErrorMsg = yctprintException.Message
                });
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Error)
                {
                    ErrorMsg = ex.Message
                });
            }

        }

        /// <summary>
        /// Plots a list of requests in the active document, turning BACKGROUNDPLOT off in the same
        /// way as the single-frame overload. An optional BatchDrawingOpen ties the batch to the
        /// document that was opened for it.
        /// </summary>
        public void Print(List<PlotRequest> frameBlock, string deviceName, string styleSheet, BatchDrawingOpen opening = null)
        {
            EnsureOutputAuthorized();
            var oldBackground = GetUserBackgroundPlot();
            if (oldBackground != null)
            {
                SetBackgroundPlot(0);
            }

            try
            {
                var originalDocument = Application.DocumentManager.MdiActiveDocument;
                // With an opening given, plotting is refused unless the active document is the
                // very same object and its name still matches. The InvalidOperationException is
                // reported by the general catch with a null frame block.
                if (opening != null
                    && (originalDocument == null
                        || !ReferenceEquals(originalDocument, opening.Document)
                        || !opening.Matches(originalDocument.Name)))
                {
                    throw new InvalidOperationException("活动文档已改变，已取消本文件输出");
                }
                var doc = originalDocument;//获取当前图纸
                var editor = doc.Editor;
                // This lock nests with the locks that SetFrameNotPlottable and InternalPrint take.
                using (doc.LockDocument())//锁定
                {
                    SetFrameNotPlottable();

                    //直接打印
                    InternalPrint(frameBlock, deviceName, styleSheet, false);
                }
                // Skipped when anything throws, so OnBatchPrintEnd only follows a batch that
                // returned normally.
                OnBatchPrintEnd?.Invoke(this, EventArgs.Empty);
            }
            catch (YCTPrintException yctprintException)
            {
                GcadHelper.WriteInfoMessage(GetPrintErrorMessage(yctprintException));
                Logger.Default.ErrorFormat("Fail to plot,{0}", yctprintException);
                new ExceptionAnalyticsItem(yctprintException).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(yctprintException.Block, PrintResultArg.Status.Error)
                {
                    ErrorMsg = GetPrintErrorMessage(yctprintException)
                });
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Error)
                {
                    ErrorMsg = GetPrintErrorMessage(ex)
                });
            }
            finally
            {
                if (oldBackground != null)
                {
                    // Restores the user's BACKGROUNDPLOT value on every exit.
                    SetBackgroundPlot(oldBackground.Value);
                }
            }
        }

        /// <summary>
        /// Previews the requests page by page with the preview engine. Unlike the Print overloads,
        /// it neither checks authorization nor changes BACKGROUNDPLOT. An exception ends the whole
        /// preview and is reported once.
        /// </summary>
        public void Preview(List<PlotRequest> frameBlock, string deviceName, string styleSheet)
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                var editor = doc.Editor;

                using (doc.LockDocument())
                {
                    SetFrameNotPlottable();

                    InternalPrint(frameBlock, deviceName, styleSheet, true);
                }

                OnBatchPrintEnd?.Invoke(this, EventArgs.Empty);
            }
            catch (YCTPrintException yctprintException)
            {
                GcadHelper.WriteInfoMessage(GetPrintErrorMessage(yctprintException));
                Logger.Default.ErrorFormat("Fail to plot,{0}", yctprintException);
                new ExceptionAnalyticsItem(yctprintException).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(yctprintException.Block, PrintResultArg.Status.Error)
                {
                    ErrorMsg = GetPrintErrorMessage(yctprintException)
                });
            }
            catch (Exception ex)
            {
                GcadHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Error)
                {
                    ErrorMsg = GetPrintErrorMessage(ex)
                });
            }
        }

        /// <summary>
        /// Returns the Filename stored in the active document's database, reached through its
        /// editor's document.
        /// </summary>
        public string getDwgFileName()
        {
            return Application.DocumentManager.MdiActiveDocument.Editor.Document.Database.Filename;
        }

        /// <summary>
        /// Returns the active document's Name, the same value BatchPlot passes to the engine as
        /// docName.
        /// </summary>
        public string getDwgName()
        {
            return Application.DocumentManager.MdiActiveDocument.Name;
        }

        //查找设置main图框不可打印
        private void SetFrameNotPlottable()
        {
            // Without an active document the working database is used and nothing is locked.
            // Errors are logged and uploaded but not rethrown, so plotting goes on even when the
            // layer could not be changed. Nothing in this class makes the layer plottable again.
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = null;
                DocumentLock docLk = null;

                if (doc == null)
                {
                    acCurDb = HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    docLk = doc.LockDocument();
                    acCurDb = doc.Database;
                }

                try
                {
                    using (var trans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (LayerTable oLayerTb =
                            trans.GetObject(acCurDb.LayerTableId,
                                OpenMode.ForWrite, true, true) as LayerTable)
                            {
                                // Only a layer named exactly tormetro is changed; a drawing
                                // without that layer is left as it is.
                                if (oLayerTb.Has("tormetro"))
                                {
                                    using (LayerTableRecord oLayerTbRd = trans.GetObject(oLayerTb["tormetro"], OpenMode.ForWrite, true, true) as LayerTableRecord)
                                    {
                                        oLayerTbRd.IsPlottable = false;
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
                finally
                {
                    if (docLk != null)
                    {
                        // The lock taken above is released even when the transaction throws.
                        docLk.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        //设置BACKGROUNDPLOT变量
        private void SetBackgroundPlot(short val)
        {
            // Failures are logged and uploaded only, so a failed write never stops plotting.
            try
            {
                Application.SetSystemVariable("BACKGROUNDPLOT", val);
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the variable cannot be read or cast to short,
        /// which tells both callers to leave it untouched.
        /// </summary>
        private short? GetUserBackgroundPlot()
        {
            try
            {
                return (short)Application.GetSystemVariable("BACKGROUNDPLOT");
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            return null;
        }

        /// <summary>
        /// A null or empty request list returns without plotting, and the batch callers still raise
        /// OnBatchPrintEnd afterwards.
        /// </summary>
        private void InternalPrint(List<PlotRequest> frameBlock, string deviceName, string styleSheet, bool preview)
        {
            if (null == frameBlock || frameBlock.Count < 1)
            {
                return;
            }
            var doc = Application.DocumentManager.MdiActiveDocument;

            using (doc.LockDocument())
            {
                var acCurDb = doc.Database;
                // Preview shows the requests one page at a time, while plotting writes each
                // request in turn.
                if (preview)
                {
                    //使用打印预览打印第一张图纸
                    BatchPreview(frameBlock, doc, acCurDb, deviceName, styleSheet);
                }
                else
                {
                    BatchPlot(frameBlock, doc, deviceName, acCurDb, styleSheet);
                }
            }
        }


        /// <summary>
        /// Resolves the media, direction and extra clockwise rotation for one frame from a copy of
        /// the current layout's settings, then builds the FramePlotView that prepares the drawing.
        /// When preparing a rotated layout fails in a recoverable way, it calls itself once more
        /// with originalDirection true. That second call cannot fail the same way, because
        /// FramePlotView raises LayoutRotationPreparationException only when wrapPaper is set, and
        /// originalDirection clears wrapPaper.
        /// </summary>
        private FramePlotView CreateFramePlotView(
            Database database,
            FrameBlock frameBlock,
            string deviceName,
            Dictionary<string, KeyValuePair<string, DirectionMode>> mediaNames,
            bool postRotation = false,
            bool preview = false,
            PlotProgressDialog progress = null,
            bool originalDirection = false)
        {
            var extension = ComputeExt(deviceName);
            // wrapPaper is set for DWF and PLT output. In preview it is also set for formats that
            // OutputPostRotation supports and for SVG and EPS. It is never set when the original
            // direction is forced.
            var wrapPaper = !originalDirection && (
                IsDwfOrPlt(extension)
                || (preview && (OutputPostRotation.Supports(extension) || extension == ".svg" || extension == ".eps")));
            string mediaName;
            DirectionMode directionMode;
            int plotRotationAngle;
            using (var trans = database.TransactionManager.StartTransaction())
            {
                var layoutMgr = LayoutManager.Current;
                var layout = (Layout)trans.GetObject(layoutMgr.GetLayoutId(layoutMgr.CurrentLayout), OpenMode.ForRead);
                // These settings serve only the media search and the paper size; they are
                // disposed, and the transaction ends without a commit.
                using (var acPlSet = new PlotSettings(layout.ModelType))
                {
                    acPlSet.CopyFrom(layout);
                    //寻找用户指定的纸张大小
                    var mediaName1 = string.Format("YCT {0} ({1:F2} x {2:F2} {3})", frameBlock.Frame.MediaName, frameBlock.Frame.MeasurementWithDirection.Width, frameBlock.Frame.MeasurementWithDirection.Height, Welnolia.Tormetro.Core.Properties.Resources.mm);
                    var rasterDevice = IsRasterDevice(deviceName);
                    if (rasterDevice)
                    {
                        mediaName1 = PlotterConfigHelper.GetRasterMediaName(frameBlock.Frame.MediaName, frameBlock.Frame.MeasurementWithDirection);
                    }
                    KeyValuePair<string, DirectionMode> selectedMedia;
                    // The search runs only on a cache miss, and its result is stored even when
                    // empty. Later frames with the same key therefore fail at once, without
                    // searching again.
                    if (!mediaNames.TryGetValue(mediaName1, out selectedMedia))
                    {
                        mediaName = GetMediaName(frameBlock, acPlSet, deviceName, out directionMode);
                        selectedMedia = new KeyValuePair<string, DirectionMode>(mediaName, directionMode);
                        mediaNames[mediaName1] = selectedMedia;
                    }
                    mediaName = selectedMedia.Key;
                    directionMode = selectedMedia.Value;
                    if (string.IsNullOrEmpty(mediaName))
                    {
                        throw new YCTPrintException(frameBlock, "无法找到合适的打印尺寸，可以修改图幅为标准尺寸或打印格式存在的尺寸");
                    }
                    //自定义纸张大小
                    var validator = PlotSettingsValidator.Current;
                    // The device and canonical media must be set together before the paper size
                    // below is read.
                    validator.SetPlotConfigurationName(acPlSet, deviceName, mediaName);//需要设置PlotConfiguration，否则mediaName无法生效

                    //设置单位为毫米
                    SetPlotPaperUnits(acPlSet);

                    //获取纸张实际大小
                    var paper = acPlSet.PlotPaperSize;
                    //计算打印范围
                    var plotRegion = ComputePlotRegion(frameBlock);
                    // For a frame whose geometry has an in-plane rotation, the region becomes an
                    // origin-based rectangle of the geometry's width and height, swapped when the
                    // angle rounds to an odd number of quarter turns. At 1.6 radians, 1.6 / (π/2)
                    // ≈ 1.02 rounds to 1, so a 420 x 297 frame gives a 297 x 420 region; at 0.3
                    // radians nothing is swapped.
                    var aligned = frameBlock.Geometry.TryGetXYRotation(out double alignmentRadians);
                    if (aligned)
                    {
                        var orientation = Math.Abs(Math.Round(alignmentRadians / (Math.PI / 2)) % 2d) == 1d;
                        plotRegion = new Rectangle
                        {
                            LeftBottom = new Point3D(0, 0, 0),
                            RightTop = new Point3D(
                                orientation ? frameBlock.Geometry.Height : frameBlock.Geometry.Width,
                                orientation ? frameBlock.Geometry.Width : frameBlock.Geometry.Height,
                                0)
                        };
                    }
                    //获取打印旋转的方式
                    var rot = GetPlotRotation(
                        plotRegion,
                        aligned ? Rotation.East : frameBlock.Rot,
                        directionMode);
                    // Portrait here means the plot turns a quarter turn, so the paper's width and
                    // height are swapped before the rotation policy compares them.
                    var portrait = rot == PlotRotation.Degrees090 || rot == PlotRotation.Degrees270;

                    // No extra rotation is asked for when the output file is rotated afterwards or
                    // the original direction is forced. Otherwise PlotRotationPolicy combines the
                    // user's rotation settings, the frame's rotation and whether the frame is A4.
                    // For aligned frames, FramePlotView adds this angle to the view or layout
                    // rotation.
                    plotRotationAngle = postRotation || originalDirection
                        ? 0
                        : PlotRotationPolicy.GetClockwiseDegrees(
                            YCTSettings.Instance.PdfXuanzhuan,
                            YCTSettings.Instance.PdfXuanzhuanFangxiang,
                            YCTSettings.Instance.PlotRotationAngle,
                            frameBlock.Rot,
                            "A4".Equals(frameBlock.Frame.DisplayName),
                            portrait ? paper.Y : paper.X,
                            portrait ? paper.X : paper.Y);
                    // Raster media have a fixed pixel orientation, so an aligned frame is matched
                    // to media in the orientation the output will have. A region wider than tall
                    // is landscape, and a 90 or 270 degree rotation flips that. The frame's
                    // measurement is then swapped to agree before its raster name is looked up.
                    if (rasterDevice && aligned)
                    {
                        var machineLandscape = plotRegion.RightTop.X - plotRegion.LeftBottom.X
                            > plotRegion.RightTop.Y - plotRegion.LeftBottom.Y;
                        if (plotRotationAngle == 90 || plotRotationAngle == 270)
                        {
                            machineLandscape = !machineLandscape;
                        }
                        var machineSize = frameBlock.Frame.MeasurementWithDirection;
                        if ((machineSize.Width > machineSize.Height) != machineLandscape)
                        {
                            machineSize = new Size(machineSize.Height, machineSize.Width);
                        }
                        var machineMediaName = PlotterConfigHelper.GetRasterMediaName(frameBlock.Frame.MediaName, machineSize);
                        if (!mediaNames.TryGetValue(machineMediaName, out selectedMedia))
                        {
                            // The raster media is looked up by its local name and cached under
                            // that name with its orientation; a missing one is fatal for this
                            // frame.
                            var machineMedia = FindRasterMedia(acPlSet, machineMediaName);
                            if (machineMedia == null)
                            {
                                throw new YCTPrintException(frameBlock, "无法找到转正后的栅格纸张，请重新生成打印格式");
                            }
                            selectedMedia = new KeyValuePair<string, DirectionMode>(
                                machineMedia,
                                machineLandscape ? DirectionMode.Landscape : DirectionMode.Portrait);
                            mediaNames[machineMediaName] = selectedMedia;
                        }
                        mediaName = selectedMedia.Key;
                        directionMode = selectedMedia.Value;
                    }
                }
            }

            // Checked after the media work and before the drawing is changed, so a cancel pressed
            // during the search leaves the document untouched.
            if (progress != null
                && (progress.IsPlotCancelled || progress.IsSheetCancelled))
            {
                throw new OperationCanceledException();
            }
            try
            {
                return new FramePlotView(
                    database,
                    frameBlock,
                    mediaName,
                    directionMode,
                    plotRotationAngle,
                    wrapPaper,
                    originalDirection,
                    extension == ".svg" || extension == ".eps");
            }
            catch (LayoutRotationPreparationException ex)
            {
                // FramePlotView's Dispose has already undone the failed preparation before this
                // exception was thrown.
                Logger.Default.Error(
                    "布局转向准备失败，已完整恢复，尝试一次原方向输出",
                    ex.InnerException);
                if (progress != null
                    && (progress.IsPlotCancelled || progress.IsSheetCancelled))
                {
                    throw new OperationCanceledException();
                }
                // An InvalidOperationException carries a message written for the user and is shown
                // as it is; other causes go through ExceptionHelper.
                var reason = ex.InnerException is System.InvalidOperationException
                    ? ex.InnerException.Message
                    : ExceptionHelper.GetOperationErrorMessage(ex.InnerException, "无法准备布局转向");
                // In preview, the user is told before the page appears that it shows the original
                // direction.
                if (preview)
                {
                    var message = "当前预览为原方向，未完成请求的转向：" + reason;
                    GcadHelper.WriteInfoMessage(message);
                    Application.ShowAlertDialog(message);
                }
                // A fresh media cache is used, so the media names chosen for the fallback stay out
                // of the batch cache.
                var fallback = CreateFramePlotView(
                    database,
                    frameBlock,
                    deviceName,
                    new Dictionary<string, KeyValuePair<string, DirectionMode>>(),
                    postRotation,
                    preview,
                    progress,
                    true);
                // ForeachPlot reads this reason, attaches it to the success result and writes it
                // to the console.
                fallback.RotationFallbackReason = reason;
                return fallback;
            }
        }

        /// <summary>
        /// Case-insensitive match on the two extensions that take the paper-wrapping path outside
        /// preview.
        /// </summary>
        private static bool IsDwfOrPlt(string extension)
        {
            return string.Equals(extension, ".dwf", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, ".plt", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fills the per-sheet PlotSettings override. It sets the device and media, millimetre
        /// units, a window plot of the frame in display coordinates, centred and scaled to fit,
        /// lineweight and plot-style options from YCTSettings, the plot rotation and the style
        /// sheet.
        /// </summary>
        private void ConfigValidator(PlotSettings acPlSet, Layout acLayout, string deviceName, string mediaName, string styleSheet, Rectangle plotRegion, FrameBlock frameBlock, DirectionMode directionMode, FramePlotView plotView)
        {
            var aligned = plotView.Aligned;
            var validator = PlotSettingsValidator.Current;
            validator.SetPlotConfigurationName(acPlSet, deviceName, mediaName);
            // Setting the configuration can change the paper units, so millimetres are checked
            // here and again after RefreshLists below.
            if (acPlSet.PlotPaperUnits != PlotPaperUnit.Millimeters)
            {
                SetPlotPaperUnits(acPlSet);
                Logger.Default.InfoFormat("SetPlotConfigurationName SetPlotPaperUnits PlotSettings:{0}", acPlSet.PlotPaperUnits.ToString());
            }
            // Reading PlotPaperSize for the log may throw, so only the logging is guarded and
            // plotting continues.
            try
            {
                Logger.Default.InfoFormat("Plot media selected; Device:{0}; Media:{1}; PaperSize:{2}; PlotPaperUnits:{3}",
                    deviceName, mediaName, acPlSet.PlotPaperSize, acPlSet.PlotPaperUnits);
            }
            catch (Exception ex)
            {
                Logger.Default.DebugFormat("读取打印纸张诊断失败:{0}", ex);
            }
            using (var view = Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView())
            {
                // Starts as the plot region in WCS at Z 0. The matrix below turns it into the
                // current view's display coordinates, which are the coordinates the plot window is
                // set in.
                var extents = new Extents3d(
                    new Point3d(plotRegion.LeftBottom.X, plotRegion.LeftBottom.Y, 0),
                    new Point3d(plotRegion.RightTop.X, plotRegion.RightTop.Y, 0));
                //世界坐标到当前视图显示坐标的变换
                var worldToDisplay = Matrix3d.PlaneToWorld(view.ViewDirection);
                worldToDisplay = Matrix3d.Displacement(view.Target - Point3d.Origin) * worldToDisplay;
                worldToDisplay = Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target) * worldToDisplay;
                worldToDisplay = worldToDisplay.Inverse();
                // For an aligned frame, the frame's corners are mapped by ToPlotCoordinates
                // (identity in model space) and then into display coordinates, and the window is
                // their bounding box. The region is replaced by a rectangle of that box's size, so
                // the rotation below is chosen for the upright frame.
                if (aligned)
                {
                    var corners = frameBlock.Geometry.Corners;
                    var first = plotView.ToPlotCoordinates(corners[0]).TransformBy(worldToDisplay);
                    extents = new Extents3d(first, first);
                    for (var index = 1; index < corners.Length; index++)
                    {
                        extents.AddPoint(plotView.ToPlotCoordinates(corners[index]).TransformBy(worldToDisplay));
                    }
                    plotRegion = new Rectangle
                    {
                        LeftBottom = new Point3D(0, 0, 0),
                        RightTop = new Point3D(
                            extents.MaxPoint.X - extents.MinPoint.X,
                            extents.MaxPoint.Y - extents.MinPoint.Y,
                            0)
                    };
                }
                else
                {
                    // A frame without in-plane rotation uses its computed region directly.
                    extents.TransformBy(worldToDisplay);
                }
                validator.SetPlotWindowArea(acPlSet, new Extents2d(
                    extents.MinPoint.X,
                    extents.MinPoint.Y,
                    extents.MaxPoint.X,
                    extents.MaxPoint.Y));
            }
            validator.SetPlotType(acPlSet, PlotType.Window);
            validator.SetPlotCentered(acPlSet, true);
            validator.SetUseStandardScale(acPlSet, true);
            validator.SetStdScaleType(acPlSet, StdScaleType.ScaleToFit);
            acPlSet.ScaleLineweights = YCTSettings.Instance.ScaleLineweights;
            validator.RefreshLists(acPlSet);
            if (acPlSet.PlotPaperUnits != PlotPaperUnit.Millimeters)
            {
                SetPlotPaperUnits(acPlSet);
                Logger.Default.InfoFormat("RefreshLists SetPlotPaperUnits PlotSettings:{0}", acPlSet.PlotPaperUnits.ToString());
            }
            acPlSet.PrintLineweights = YCTSettings.Instance.PrintLineweights;
            acPlSet.PlotPlotStyles = true;
            acPlSet.DrawViewportsFirst = true;
            acPlSet.ShadePlot = PlotSettingsShadePlotType.AsDisplayed;
            acPlSet.ShadePlotResLevel = ShadePlotResLevel.Maximum;
            // For an aligned frame on a raster device, the media already has the output
            // orientation, so no plot rotation is set. Otherwise GetPlotRotation compares the
            // region's shape with the media direction.
            validator.SetPlotRotation(acPlSet, aligned && IsRasterDevice(deviceName)
                ? PlotRotation.Degrees000
                : GetPlotRotation(plotRegion, aligned ? Rotation.East : frameBlock.Rot, directionMode));
            SetCurrentStyleSheet(validator, acPlSet, styleSheet);
            validator.SetZoomToPaperOnUpdate(acPlSet, true);
        }

        private void SetCurrentStyleSheet(PlotSettingsValidator acPlSetVdr, PlotSettings acPlSet, string styleSheet)
        {
            // A style sheet that cannot be set is logged, and the sheet is plotted without it.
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
        /// Chooses a quarter turn when the region's shape disagrees with the media direction and no
        /// turn when they agree. South gives 270 instead of 90, and West gives 180 instead of 0.
        /// Sizes are rounded to whole units first. A 420 x 297 region on Portrait media facing East
        /// gives Degrees090; on Landscape media it gives Degrees000.
        /// </summary>
        private PlotRotation GetPlotRotation(Rectangle plotRegion, Rotation rotation, DirectionMode directionMode)
        {
            // Any direction other than Portrait counts as Landscape, including the default left by
            // a failed media search.
            var mode = directionMode == DirectionMode.Portrait ? DirectionMode.Portrait : DirectionMode.Landscape;
            var size = new Size(
                (int)(Math.Abs(plotRegion.RightTop.X - plotRegion.LeftBottom.X) + 0.5),
                (int)(Math.Abs(plotRegion.RightTop.Y - plotRegion.LeftBottom.Y) + 0.5));
            if (size.Width > size.Height)
            {
                if (mode == DirectionMode.Portrait)
                {
                    return rotation == Rotation.South ? PlotRotation.Degrees270 : PlotRotation.Degrees090;
                }
                return rotation == Rotation.West ? PlotRotation.Degrees180 : PlotRotation.Degrees000;
            }
            if (size.Width < size.Height)
            {
                if (mode == DirectionMode.Landscape)
                {
                    return rotation == Rotation.South ? PlotRotation.Degrees270 : PlotRotation.Degrees090;
                }
                return rotation == Rotation.West ? PlotRotation.Degrees180 : PlotRotation.Degrees000;
            }
            // A square region is never rotated.
            return PlotRotation.Degrees000;
        }

        private PlotRotation GetPlotRotation(Rotation rotation)
        {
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
        /// Opens the current layout for write and may change its own paper units to millimetres.
        /// The returned PlotSettings is a copy named YCTPageSetup. It is added to the database's
        /// plot settings dictionary and to the caller's transaction, and it is plotted through
        /// PlotInfo.OverrideSettings rather than applied to the layout.
        /// </summary>
        private PlotSettings ConfigPlotSetting(Database acCurDb, Transaction acTrans, out Layout acLayout, out bool createNew)
        {
            createNew = false;
            var layoutMgr = LayoutManager.Current;
            acLayout = acTrans.GetObject(layoutMgr.GetLayoutId(layoutMgr.CurrentLayout), OpenMode.ForWrite) as Layout;
            if (acLayout.PlotPaperUnits != PlotPaperUnit.Millimeters)
            {
                SetPlotPaperUnits(acLayout);
                Logger.Default.InfoFormat("SetPlotPaperUnits Layout:{0}", acLayout.PlotPaperUnits.ToString());
            }
            var acPlSet = new PlotSettings(acLayout.ModelType);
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

        private void SetPlotPaperUnits(PlotSettings plotSet)
        {
            //像素单位的纸张保持原样
            if (plotSet.PlotPaperUnits == PlotPaperUnit.Pixels)
            {
                return;
            }
            // Failures are logged, and the settings keep their previous units.
            try
            {
                PlotSettingsValidator.Current.SetPlotPaperUnits(plotSet, PlotPaperUnit.Millimeters);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("SetPlotPaperUnits", ex);
            }
        }

        /// <summary>
        /// Delegates to SearchUserDefineMedia; CreateFramePlotView caches the result per batch.
        /// </summary>
        private string GetMediaName(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName, out DirectionMode directionMode)
        {
            return SearchUserDefineMedia(frameBlock, acPlSet, deviceName, out directionMode);
        }

        /// <summary>
        /// Compares the device file name without its extension, ignoring case, to the two raster
        /// device names in Devices.
        /// </summary>
        private static bool IsRasterDevice(string deviceName)
        {
            var name = Path.GetFileNameWithoutExtension(deviceName);
            return string.Equals(name, Devices.GPNG, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, Devices.GJPG, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the canonical name of the first media whose localized name equals localName,
        /// ignoring case, or null when no listed media matches. The settings must already carry the
        /// raster device configuration.
        /// </summary>
        private static string FindRasterMedia(PlotSettings settings, string localName)
        {
            var validator = PlotSettingsValidator.Current;
            foreach (string canonicalName in validator.GetCanonicalMediaNameList(settings))
            {
                if (string.Equals(validator.GetLocaleMediaName(settings, canonicalName), localName, StringComparison.OrdinalIgnoreCase))
                {
                    return canonicalName;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries a fixed series of matches against the device's media list and returns the
        /// canonical name of the first hit, with the direction of that media's own size. Every step
        /// goes through TryMatchMedia, so a candidate whose localized name has no readable size is
        /// skipped even when its name matches. An empty string means nothing fit.
        /// </summary>
        private string SearchUserDefineMedia(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName, out DirectionMode directionMode)
        {
            var size = frameBlock.Frame.MeasurementWithDirection;
            var pattern = string.Format("YCT {0} ({1:F2} x {2:F2} {3})", frameBlock.Frame.MediaName, size.Width, size.Height, Welnolia.Tormetro.Core.Properties.Resources.mm);
            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}; Device:{1}", pattern, deviceName);
            // A raster device is searched only by its raster name, with the direction taken from
            // the frame rather than the media; none of the later fallbacks apply to it.
            if (IsRasterDevice(deviceName))
            {
                directionMode = size.Width > size.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                PlotSettingsValidator.Current.SetPlotConfigurationName(acPlSet, deviceName, null);
                return FindRasterMedia(acPlSet, PlotterConfigHelper.GetRasterMediaName(frameBlock.Frame.MediaName, size));
            }
            var validator = PlotSettingsValidator.Current;
            // An empty media name loads the device's media list so it can be enumerated.
            validator.SetPlotConfigurationName(acPlSet, deviceName, "");
            if (acPlSet.PlotPaperUnits != PlotPaperUnit.Millimeters)
            {
                SetPlotPaperUnits(acPlSet);
                Logger.Default.InfoFormat("SearchUserDefineMedia SetPlotPaperUnits PlotSettings:{0}", acPlSet.PlotPaperUnits.ToString());
            }
            //规范名称 -> 本地化名称
            var medias = new Dictionary<string, string>();
            // The keys are the canonical names the validator expects; the values are the localized
            // names that the matches below read.
            foreach (string canonicalName in validator.GetCanonicalMediaNameList(acPlSet))
            {
                medias[canonicalName] = validator.GetLocaleMediaName(acPlSet, canonicalName);
            }
            Logger.Default.InfoFormat("MediaNameList:{0}", medias.Count);

            string found;
            //名称完全一致
            if (TryMatchMedia(medias, media => media.Value.Equals(pattern, StringComparison.OrdinalIgnoreCase), mediaSize => true, out found, out directionMode))
            {
                return found;
            }

            //尺寸描述一致
            pattern = string.Format(" ({0:F2} x {1:F2} {2})", size.Width, size.Height, Welnolia.Tormetro.Core.Properties.Resources.mm);
            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}", pattern);
            // The second try matches only the size part, such as " (420.00 x 297.00 " plus the
            // unit and bracket, anywhere in the localized name.
            if (TryMatchMedia(medias, media => media.Value.LastIndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0, mediaSize => true, out found, out directionMode))
            {
                return found;
            }

            //实际尺寸一致
            if (TryMatchMedia(medias, media => true,
                mediaSize => UtilityHelper.DoubleEqual(mediaSize.Width, size.Width, 1e-06)
                    && UtilityHelper.DoubleEqual(mediaSize.Height, size.Height, 1e-06),
                out found, out directionMode))
            {
                return found;
            }
            // The try above compares parsed sizes within 1e-06 in the frame's own orientation.
            // This one ignores orientation, so 297 x 420 media can serve a 420 x 297 frame.
            if (TryMatchMedia(medias, media => true,
                mediaSize => UtilityHelper.DoubleEqual(Math.Min(mediaSize.Width, mediaSize.Height), Math.Min(size.Width, size.Height), 1e-06)
                    && UtilityHelper.DoubleEqual(Math.Max(mediaSize.Width, mediaSize.Height), Math.Max(size.Width, size.Height), 1e-06),
                out found, out directionMode))
            {
                return found;
            }

            //按图幅名称查找
            pattern = string.Format("{0} (", frameBlock.Frame.DisplayName);
            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}", pattern);
            // The name-based tries look for the frame's display name followed by " (", and then
            // for its media name followed by " (".
            if (TryMatchMedia(medias, media => media.Value.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0, mediaSize => true, out found, out directionMode))
            {
                return found;
            }

            pattern = string.Format("{0} (", frameBlock.Frame.MediaName);
            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}", pattern);
            if (TryMatchMedia(medias, media => media.Value.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0, mediaSize => true, out found, out directionMode))
            {
                return found;
            }

            //去掉页边距后的尺寸
            Logger.Default.InfoFormat("Begin SearchNoPadding:{0}", pattern);
            var padding = YCTSettings.Instance.PrintSettings.Padding;
            // Sizes less the configured print padding are compared within 1 unit. A 420 x 297
            // frame with horizontal and vertical padding of 10 gives 410 x 287, which media of
            // 410.5 x 287 matches.
            var noPadding = new SizeF(size.Width - padding.Horizontal, size.Height - padding.Vertical);
            if (TryMatchMedia(medias, media => true,
                mediaSize => UtilityHelper.DoubleEqual(mediaSize.Width, noPadding.Width, 1d)
                    && UtilityHelper.DoubleEqual(mediaSize.Height, noPadding.Height, 1d),
                out found, out directionMode))
            {
                Logger.Default.InfoFormat("search media name: {0}", medias[found]);
                return found;
            }
            if (TryMatchMedia(medias, media => true,
                mediaSize => UtilityHelper.DoubleEqual(Math.Min(mediaSize.Width, mediaSize.Height), Math.Min(noPadding.Width, noPadding.Height), 1d)
                    && UtilityHelper.DoubleEqual(Math.Max(mediaSize.Width, mediaSize.Height), Math.Max(noPadding.Width, noPadding.Height), 1d),
                out found, out directionMode))
            {
                Logger.Default.InfoFormat("search media name: {0}", medias[found]);
                return found;
            }

            //标准纸张名称
            Logger.Default.InfoFormat("Begin SearchStandardMediaName:{0}", pattern);
            // The last tries use the standard media name, first inside the localized name and then
            // as the exact canonical name.
            if (TryMatchMedia(medias, media => media.Value.Contains(frameBlock.Frame.StandardMediaName), mediaSize => true, out found, out directionMode))
            {
                return found;
            }
            if (TryMatchMedia(medias, media => media.Key.Equals(frameBlock.Frame.StandardMediaName), mediaSize => true, out found, out directionMode))
            {
                return found;
            }

            // With no match, an empty name and the default direction are returned, and
            // CreateFramePlotView turns them into a YCTPrintException.
            directionMode = default(DirectionMode);
            return string.Empty;
        }

        /// <summary>
        /// Returns the first entry that passes the name test, has a size GetMediaSize can read, and
        /// passes the size test. Media wider than tall is Landscape; taller or square media is
        /// Portrait.
        /// </summary>
        private bool TryMatchMedia(
            Dictionary<string, string> medias,
            Func<KeyValuePair<string, string>, bool> nameMatch,
            Func<SizeF, bool> sizeMatch,
            out string canonicalName,
            out DirectionMode directionMode)
        {
            foreach (var media in medias)
            {
                if (!nameMatch(media))
                {
                    continue;
                }
                var mediaSize = GetMediaSize(media.Value);
                if (mediaSize != SizeF.Empty && sizeMatch(mediaSize))
                {
                    directionMode = mediaSize.Width > mediaSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                    canonicalName = media.Key;
                    return true;
                }
            }
            directionMode = default(DirectionMode);
            canonicalName = null;
            return false;
        }

        /// <summary>
        /// Reads the size from the last bracketed part of a localized media name, dropping unit
        /// texts and splitting on x. "ISO A3 (420.00 x 297.00 MM)" yields 420 x 297. Names without
        /// such brackets, or with fewer than four characters between them, are sized by
        /// PlotterConfigHelper.GetPaperSize. Any other unreadable name gives SizeF.Empty, which
        /// TryMatchMedia skips.
        /// </summary>
        private SizeF GetMediaSize(string localMedia)
        {
            var start = localMedia.LastIndexOf('(');
            var end = localMedia.LastIndexOf(')');
            if (start < 0 || end < 0 || end - start < 5)
            {
                return PlotterConfigHelper.GetPaperSize(localMedia);
            }
            var parts = localMedia.Substring(start + 1, end - start - 1)
                .Replace(Welnolia.Tormetro.Core.Properties.Resources.mm, "").Replace("mm", "").Replace("MM", "")
                .Replace(Welnolia.Tormetro.Core.Properties.Resources.yingcun, "").Replace("in", "").Replace("IN", "")
                .Replace(Welnolia.Tormetro.Core.Properties.Resources.xiangsu, "").Replace("px", "").Replace("PX", "")
                .Split(new[] { 'x', 'X' }, StringSplitOptions.RemoveEmptyEntries);
            // Exactly two numbers must remain; "420 x 297 x 1" or a single number gives Empty.
            if (parts.Length != 2)
            {
                return SizeF.Empty;
            }
            float width;
            float height;
            if (float.TryParse(parts[0].Trim(), out width) && float.TryParse(parts[1], out height))
            {
                return new SizeF(width, height);
            }
            return SizeF.Empty;
        }

        /// <summary>
        /// Builds the WCS rectangle to plot from the frame's bounds and insertion position. The
        /// rectangle always has the bounds' size; the rotation only decides which corner Position
        /// is: lower-left for East, lower-right for North, upper-right for West and upper-left for
        /// South. With 420 x 297 bounds and Position (100, 200), East gives (100, 200)-(520, 497)
        /// and West gives (-320, -97)-(100, 200). Any other rotation gives null.
        /// </summary>
        private Rectangle ComputePlotRegion(FrameBlock frameBlock)
        {
            var bounds = frameBlock.FrameBounds;
            double width;
            double height;
            var position = frameBlock.Position;
            if (frameBlock.Rot == Rotation.East || frameBlock.Rot == Rotation.West)
            {
                width = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
                height = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
            }
            else
            {
                width = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
                height = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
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
                default:
                    return null;
            }
        }

        /// <summary>
        /// Thrown by FramePlotView when preparing a rotated layout failed in a way that has been
        /// fully undone. CreateFramePlotView catches it and retries once in the original direction.
        /// </summary>
        private sealed class LayoutRotationPreparationException : Exception
        {
            public LayoutRotationPreparationException(Exception error)
                : base("无法准备布局转向", error)
            {
            }
        }

        /// <summary>
        /// Thrown from FramePlotView.Dispose when undoing a change failed while
        /// stopOnRestoreFailure is set. ForeachPlot then stops the batch and marks the result with
        /// DocumentStateUnsafe.
        /// </summary>
        private sealed class LayoutRotationRestoreException : Exception
        {
            public LayoutRotationRestoreException(Exception error)
                : base("恢复布局失败，已停止本批打印；请检查图纸状态后重试", error)
            {
            }
        }

        /// <summary>
        /// Puts the drawing into a state where an in-plane rotated frame plots as an upright
        /// rectangle, and undoes that on Dispose. In model space it twists the current view. In a
        /// paper layout it copies the layout, may gather the paper objects into one block, and
        /// rotates the copy's contents about the frame's first corner. A frame without in-plane
        /// rotation leaves the drawing untouched.
        /// </summary>
        private sealed class FramePlotView : IDisposable
        {
            private readonly Editor editor;
            /// <summary>
            /// The view saved before any change; null means nothing was changed, and Dispose then
            /// does nothing.
            /// </summary>
            private readonly ViewTableRecord original;
            private readonly string originalLayout;
            /// <summary>
            /// The name of the layout copy while it may exist; it is set to null once the copy has
            /// been removed.
            /// </summary>
            private string temporaryLayout;
            private bool disposed;
            /// <summary>
            /// Set for paper layouts with wrapped paper or a forced original direction, and for SVG
            /// or EPS output; in these cases a failed restore must stop the batch.
            /// </summary>
            private readonly bool stopOnRestoreFailure;
            private StaticOlePlotImages oleImages;
            private readonly bool aligned;

            /// <summary>
            /// True only for an aligned frame in a paper layout; ForeachPlot uses it to send DWF
            /// and PLT output through a pending file.
            /// </summary>
            public bool IsLayout { get; private set; }

            public string RotationFallbackReason { get; set; }

            public bool Aligned => aligned;

            /// <summary>
            /// Maps a WCS point into the rotated layout copy. paperToLocal stays identity in model
            /// space, where the view is twisted instead.
            /// </summary>
            public Point3d ToPlotCoordinates(Point3D point)
            {
                return new Point3d(point.X, point.Y, point.Z).TransformBy(paperToLocal);
            }

            public readonly string MediaName;
            public readonly DirectionMode DirectionMode;
            /// <summary>
            /// The block table record that WrapPaper created to hold the layout's paper objects; it
            /// is Null when nothing was wrapped.
            /// </summary>
            private ObjectId wrapperBlock = ObjectId.Null;
            private Matrix3d paperToLocal = Matrix3d.Identity;

            public FramePlotView(
                Database database,
                FrameBlock frameBlock,
                string mediaName,
                DirectionMode directionMode,
                int clockwiseDegrees,
                bool wrapPaper,
                bool originalDirection,
                bool protectPostRotation)
            {
                MediaName = mediaName;
                DirectionMode = directionMode;
                // For a frame without in-plane rotation, only the media fields are set.
                if (!frameBlock.Geometry.TryGetXYRotation(out double alignmentRadians))
                {
                    return;
                }
                aligned = true;
                // Only the part of the angle beyond the nearest quarter turn is kept, because
                // whole quarter turns go to the plot rotation, and then the requested clockwise
                // degrees are added. 1.6 radians becomes about 0.029; with 90 degrees requested it
                // becomes about 1.600.
                alignmentRadians -= Math.Round(alignmentRadians / (Math.PI / 2d)) * (Math.PI / 2d);
                alignmentRadians += clockwiseDegrees * Math.PI / 180d;
                bool modelSpace;
                ObjectId layoutBlock;
                var manager = LayoutManager.Current;
                // Only the layout type and its block are read here, and the transaction ends
                // without a commit.
                using (var trans = database.TransactionManager.StartTransaction())
                {
                    var layout = (Layout)trans.GetObject(
                        manager.GetLayoutId(manager.CurrentLayout),
                        OpenMode.ForRead);
                    modelSpace = layout.ModelType;
                    layoutBlock = layout.BlockTableRecordId;
                }
                IsLayout = !modelSpace;
                stopOnRestoreFailure = (!modelSpace && (wrapPaper || originalDirection))
                    || protectPostRotation;
                // A paper layout with nothing left to rotate is left as it is. Model space always
                // gets a plan view with the computed twist, even at a zero angle.
                if (modelSpace || Math.Abs(alignmentRadians) > 1e-8)
                {
                    editor = Application.DocumentManager.MdiActiveDocument.Editor;
                    original = editor.GetCurrentView();
                    try
                    {
                        // OLE frames are swapped for raster images only when the angle is not a
                        // whole turn; in model space only those overlapping the frame are swapped.
                        if (Math.Abs(Math.IEEERemainder(alignmentRadians, 2 * Math.PI)) > 1e-8)
                        {
                            oleImages = new StaticOlePlotImages(database, layoutBlock, modelSpace ? frameBlock.Geometry : null);
                        }
                        if (!modelSpace)
                        {
                            originalLayout = manager.CurrentLayout;
                            temporaryLayout = "YCT_PRINT_" + Guid.NewGuid().ToString("N");
                            // The matrix moves the frame's first corner to the origin and then
                            // turns by the negative angle, so the frame becomes axis-aligned in
                            // the copy. ConfigValidator maps the corners with the same matrix.
                            var paperOrigin = frameBlock.Geometry.Corners[0];
                            paperToLocal = Matrix3d.Rotation(
                                -alignmentRadians,
                                Vector3d.ZAxis,
                                Point3d.Origin)
                                * Matrix3d.Displacement(
                                    Point3d.Origin - new Point3d(
                                        paperOrigin.X,
                                        paperOrigin.Y,
                                        paperOrigin.Z));
                            // The copy becomes current before it is changed, so the original
                            // layout itself is not modified; Dispose switches back and deletes the
                            // copy.
                            manager.CopyLayout(originalLayout, temporaryLayout);
                            manager.CurrentLayout = temporaryLayout;
                            if (wrapPaper)
                            {
                                wrapperBlock = WrapPaper(
                                    database,
                                    manager.GetLayoutId(temporaryLayout));
                            }
                            TransformPaper(
                                database,
                                manager.GetLayoutId(temporaryLayout),
                                paperToLocal,
                                -alignmentRadians);
                            editor.Regen();
                            return;
                        }

                        // In model space the current view looks straight down Z with the negative
                        // twist, so the frame appears upright in the display coordinates that the
                        // plot window uses.
                        using (var center = editor.GetCurrentView())
                        {
                            center.ViewDirection = Vector3d.ZAxis;
                            center.ViewTwist = -alignmentRadians;
                            editor.SetCurrentView(center);
                        }
                        if (oleImages != null && oleImages.HasImages)
                        {
                            editor.Regen();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Undoes whatever was already done. If Dispose itself throws, that
                        // exception propagates instead of this one.
                        Dispose();
                        // Only wrapped paper layouts that fail with an InvalidOperationException
                        // or a CAD runtime exception become a LayoutRotationPreparationException
                        // for one retry. Access violations, SEH, out-of-memory and cancellation
                        // exceptions are excluded, and every other failure fails the sheet.
                        if (wrapPaper && !modelSpace
                            && !(ex is AccessViolationException || ex is SEHException
                                || ex is OutOfMemoryException || ex is OperationCanceledException)
                            && (ex is System.InvalidOperationException || ex is GrxCAD.Runtime.Exception))
                        {
                            throw new LayoutRotationPreparationException(ex);
                        }
                        throw;
                    }
                }
            }

            /// <summary>
            /// Instead of TransformBy, a drawing-name entity is replaced by transformed copies of
            /// its primitives. The entity is exploded, and any text part of the two listed RX
            /// classes is exploded once more. Each primitive is appended through
            /// AppendDrawingNamePrimitive, the new ids are moved below the original in draw order
            /// so they take its place, and the original is erased.
            /// </summary>
            private static void TransformDrawingName(Entity entity, BlockTableRecord paper, Transaction transaction, Matrix3d matrix)
            {
                using (var parts = new DBObjectCollection())
                {
                    try
                    {
                        var ids = new List<ObjectId>();
                        entity.Explode(parts);
                        // An explode that yields nothing fails the sheet rather than dropping the
                        // drawing name from the output.
                        if (parts.Count == 0)
                        {
                            throw new InvalidOperationException("无法取得图名的完整图形，已取消本张打印");
                        }
                        foreach (DBObject dbObject in parts)
                        {
                            var partEntity = dbObject as Entity;
                            if (partEntity != null
                                && (partEntity.GetRXClass().Name == "TDbText" || partEntity.GetRXClass().Name == "IcDbText"))
                            {
                                using (var textParts = new DBObjectCollection())
                                {
                                    try
                                    {
                                        partEntity.Explode(textParts);
                                        if (textParts.Count == 0)
                                        {
                                            throw new InvalidOperationException("无法取得图名文字，已取消本张打印");
                                        }
                                        foreach (DBObject textPart in textParts)
                                        {
                                            ids.Add(AppendDrawingNamePrimitive(textPart, entity.Visible, paper, transaction, matrix));
                                        }
                                    }
                                    finally
                                    {
                                        // Exploded parts are not database objects, so they are
                                        // disposed here; the appended clones belong to the
                                        // database.
                                        foreach (DBObject textPart in textParts)
                                        {
                                            textPart.Dispose();
                                        }
                                    }
                                }
                                continue;
                            }
                            ids.Add(AppendDrawingNamePrimitive(dbObject, entity.Visible, paper, transaction, matrix));
                        }
                        using (var idCollection = new ObjectIdCollection(ids.ToArray()))
                        {
                            ((DrawOrderTable)transaction.GetObject(
                                paper.DrawOrderTableId,
                                OpenMode.ForWrite)).MoveBelow(
                                idCollection,
                                entity.ObjectId);
                        }
                        entity.Erase();
                    }
                    finally
                    {
                        // The first-level parts are disposed the same way, including when a later
                        // step threw.
                        foreach (DBObject part in parts)
                        {
                            part.Dispose();
                        }
                    }
                }
            }

            /// <summary>
            /// Appends a clone of one primitive to the paper block with the given transform, hidden
            /// when the original drawing name was hidden, and returns the clone's id.
            /// </summary>
            private static ObjectId AppendDrawingNamePrimitive(
                DBObject part,
                bool visible,
                BlockTableRecord paper,
                Transaction transaction,
                Matrix3d matrix)
            {
                //图名只能由可打印的基本图形组成
                if (!(part is DBText || part is MText || part is Line || part is Polyline))
                {
                    throw new InvalidOperationException(
                        "图名包含未支持的图形，已取消本张打印：" + ((RXObject)part).GetRXClass().Name);
                }
                var item = (Entity)part.Clone();
                try
                {
                    if (!visible)
                    {
                        item.Visible = false;
                    }
                    item.TransformBy(matrix);
                    paper.AppendEntity(item);
                    transaction.AddNewlyCreatedDBObject(item, true);
                    return item.ObjectId;
                }
                finally
                {
                    // A clone that never got an id, for example because TransformBy threw, is not
                    // owned by the database and is disposed here.
                    if (item.ObjectId.IsNull)
                    {
                        item.Dispose();
                    }
                }
            }

            /// <summary>
            /// Moves every paper-space object of the layout except viewports and clip boundaries
            /// into a new block, and puts one reference to that block where the first of those
            /// objects was drawn. A read-only pass first checks the layout and throws
            /// InvalidOperationException when the wrapped result could look different; only then
            /// does a second transaction make the change. Returns the new block record, or Null
            /// when there was nothing to move.
            /// </summary>
            private static ObjectId WrapPaper(Database database, ObjectId layoutId)
            {
                var paperObjects = new List<ObjectId>();
                var visibleViewports = new List<ObjectId>();
                var clipBoundaries = new List<ObjectId>();
                var visibleClipBoundaries = new List<ObjectId>();
                var drawOrder = new List<ObjectId>();
                ObjectId block;
                using (var trans = database.TransactionManager.StartTransaction())
                {
                    var layout = (Layout)trans.GetObject(layoutId, OpenMode.ForRead);
                    var paper = (BlockTableRecord)trans.GetObject(layout.BlockTableRecordId, OpenMode.ForRead);
                    block = paper.ObjectId;
                    foreach (ObjectId id in paper)
                    {
                        var viewport = trans.GetObject(id, OpenMode.ForRead) as Viewport;
                        if (viewport == null)
                        {
                            continue;
                        }
                        // Every viewport stays out of the wrapper, including the paper viewport
                        // numbered 1; only the others are checked below.
                        visibleViewports.Add(id);
                        if (viewport.Number == 1)
                        {
                            continue;
                        }
                        var direction = viewport.ViewDirection;
                        // Only plan views are accepted: no perspective, and a view direction
                        // pointing up +Z with no X or Y part.
                        if (viewport.PerspectiveOn || direction.Z <= 0
                            || Math.Abs(direction.X) > 1e-8 || Math.Abs(direction.Y) > 1e-8)
                        {
                            throw new InvalidOperationException("布局包含透视或非平面视口，无法保持原有可见范围");
                        }
                        var clipId = viewport.NonRectClipEntityId;
                        if (!clipId.IsNull)
                        {
                            var clip = (Entity)trans.GetObject(viewport.NonRectClipEntityId, OpenMode.ForRead);
                            // A clip boundary must be an entity of this layout's own block and not
                            // a viewport, since it stays on the layout outside the wrapper.
                            if (clip.OwnerId != block || clip is Viewport)
                            {
                                throw new InvalidOperationException("视口裁剪边界不属于当前临时布局");
                            }
                            if (!clipBoundaries.Contains(clip.ObjectId))
                            {
                                clipBoundaries.Add(clip.ObjectId);
                            }
                            var clipLayer = (LayerTableRecord)trans.GetObject(
                                clip.LayerId,
                                OpenMode.ForRead);
                            // A clip boundary counts as printed when it is visible and its layer
                            // is plottable, on and thawed.
                            if (clip.Visible && clipLayer.IsPlottable
                                && !clipLayer.IsOff && !clipLayer.IsFrozen)
                            {
                                visibleClipBoundaries.Add(clip.ObjectId);
                            }
                        }
                    }
                    // The draw order must contain every entity of the block and have the same
                    // count, so that rebuilding it cannot lose objects.
                    using (var ids = ((DrawOrderTable)trans.GetObject(paper.DrawOrderTableId, OpenMode.ForRead)).GetFullDrawOrder(0))
                    {
                        foreach (ObjectId ID in ids)
                        {
                            drawOrder.Add(ID);
                        }
                    }
                    var count = 0;
                    foreach (ObjectId ID in paper)
                    {
                        count++;
                        if (!drawOrder.Contains(ID))
                        {
                            throw new InvalidOperationException("无法取得布局的完整绘制顺序");
                        }
                    }
                    if (count != drawOrder.Count)
                    {
                        throw new InvalidOperationException("布局绘制顺序与实体数量不一致");
                    }
                    foreach (var id in drawOrder)
                    {
                        if (!visibleViewports.Contains(id) && !clipBoundaries.Contains(id))
                        {
                            paperObjects.Add(id);
                        }
                    }
                    if (paperObjects.Count == 0)
                    {
                        return ObjectId.Null;
                    }
                    // A printed clip boundary drawn between the first and last paper object would
                    // change its stacking once those objects become a single reference. The order
                    // [A, clip, B] fails; [clip, A, B] passes.
                    var startIndex = drawOrder.IndexOf(paperObjects[0]);
                    var endIndex = drawOrder.IndexOf(paperObjects[paperObjects.Count - 1]);
                    for (var index = startIndex; index <= endIndex; index++)
                    {
                        if (visibleClipBoundaries.Contains(drawOrder[index]))
                        {
                            throw new InvalidOperationException("可打印视口边框与纸空间图面交错，无法保持原有遮挡顺序");
                        }
                    }
                    //打印时外层块图层优先使用它自己的特性；0图层不可见时，本次外层块自身会丢失图层属性。
                    var layer0 = (LayerTableRecord)trans.GetObject(database.LayerZero, OpenMode.ForRead);
                    if (layer0.IsOff || layer0.IsFrozen || !layer0.IsPlottable)
                    {
                        throw new InvalidOperationException("0图层不可见或不可打印，无法保持外层块的属性继承");
                    }
                }
                using (var trans = database.TransactionManager.StartTransaction())
                {
                    var blockTable = (BlockTable)trans.GetObject(database.BlockTableId, OpenMode.ForWrite);
                    var paper = (BlockTableRecord)trans.GetObject(block, OpenMode.ForWrite);
                    // The GUID in the name keeps the carrier block unique in the block table.
                    var carrier = new BlockTableRecord
                    {
                        Name = "YCT_PRINT_CONTENT_" + Guid.NewGuid().ToString("N")
                    };
                    blockTable.Add(carrier);
                    trans.AddNewlyCreatedDBObject(carrier, true);
                    foreach (var id in paperObjects)
                    {
                        // Each object is opened for write, with locked layers forced, before
                        // AssumeOwnershipOf moves it. Ownership is checked for each object
                        // afterwards, and the carrier's draw order is set in the original order.
                        trans.GetObject(id, OpenMode.ForWrite, false, true);
                    }
                    using (var idCollection = new ObjectIdCollection(paperObjects.ToArray()))
                    {
                        carrier.AssumeOwnershipOf(idCollection);
                        foreach (var id in paperObjects)
                        {
                            if (trans.GetObject(id, OpenMode.ForRead).OwnerId != carrier.ObjectId)
                            {
                                throw new InvalidOperationException("纸空间实体未完整迁入临时外层块");
                            }
                        }
                        ((DrawOrderTable)trans.GetObject(carrier.DrawOrderTableId, OpenMode.ForWrite)).SetRelativeDrawOrder(idCollection);
                    }
                    // The reference sits at the origin with no scale or rotation, so the moved
                    // objects keep their positions. Colour 7, the continuous linetype, the default
                    // lineweight and an opaque transparency of alpha 255 are set explicitly.
                    var wrapper = new BlockReference(Point3d.Origin, carrier.ObjectId)
                    {
                        LayerId = database.LayerZero,
                        ColorIndex = 7,
                        LinetypeId = database.ContinuousLinetype,
                        LineWeight = LineWeight.ByLineWeightDefault,
                        Transparency = new Transparency(255)
                    };
                    // When PlotStyleMode is false, the reference gets the named plot style Normal.
                    if (!database.PlotStyleMode)
                    {
                        wrapper.PlotStyleName = "Normal";
                    }
                    paper.AppendEntity(wrapper);
                    trans.AddNewlyCreatedDBObject(wrapper, true);

                    //外层块放在原纸空间图形中第一个对象的位置，其他对象保持原有顺序
                    var rebuiltOrder = new List<ObjectId>();
                    var inserted = false;
                    // With the order [vp1, A, vp2, B], where A and B were moved into the wrapper
                    // W, the rebuilt order is [vp1, W, vp2].
                    foreach (var id in drawOrder)
                    {
                        if (!paperObjects.Contains(id))
                        {
                            rebuiltOrder.Add(id);
                            continue;
                        }
                        if (!inserted)
                        {
                            rebuiltOrder.Add(wrapper.ObjectId);
                            inserted = true;
                        }
                    }
                    using (var idCollection = new ObjectIdCollection(rebuiltOrder.ToArray()))
                    {
                        ((DrawOrderTable)trans.GetObject(paper.DrawOrderTableId, OpenMode.ForWrite)).SetRelativeDrawOrder(idCollection);
                    }
                    trans.Commit();
                    // The caller keeps the carrier record's id, and DeleteWrapper erases it after
                    // the layout copy has been deleted.
                    return carrier.ObjectId;
                }
            }

            /// <summary>
            /// Erases the carrier block record if it is not already erased, then clears the id, so
            /// a second call does nothing.
            /// </summary>
            private void DeleteWrapper()
            {
                if (wrapperBlock.IsNull)
                {
                    return;
                }
                using (var trans = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    if (!wrapperBlock.IsErased)
                    {
                        trans.GetObject(wrapperBlock, OpenMode.ForWrite).Erase();
                    }
                    trans.Commit();
                    wrapperBlock = ObjectId.Null;
                }
            }

            /// <summary>
            /// Applies the matrix to every entity of the layout's block except viewports, then
            /// rebuilds each floating viewport so it sits in the rotated sheet with its view turned
            /// by the same angle. Drawing-name entities are replaced through TransformDrawingName.
            /// </summary>
            private static void TransformPaper(Database database, ObjectId layoutId, Matrix3d matrix, double rotation)
            {
                using (var trans = database.TransactionManager.StartTransaction())
                {
                    var layout = (Layout)trans.GetObject(layoutId, OpenMode.ForRead);
                    var paper = (BlockTableRecord)trans.GetObject(layout.BlockTableRecordId, OpenMode.ForWrite);
                    var viewports = new List<ObjectId>();
                    var ids = new List<ObjectId>();
                    // The ids are copied first because the loop appends new entities to the same
                    // block.
                    foreach (ObjectId id in paper)
                    {
                        ids.Add(id);
                    }
                    foreach (var id in ids)
                    {
                        var entity = (Entity)trans.GetObject(id, OpenMode.ForRead);
                        if (entity is Viewport viewport)
                        {
                            //图纸空间视口自身不参与变换，其他视口在后面单独处理
                            if (viewport.Number != 1)
                            {
                                viewports.Add(id);
                            }
                            continue;
                        }
                        // Reopened for write with locked layers forced, so locked paper objects
                        // are rotated as well.
                        entity = (Entity)trans.GetObject(id, OpenMode.ForWrite, false, true);
                        if (((RXObject)entity).GetRXClass().Name == "TDbDrawingName" || ((RXObject)entity).GetRXClass().Name == "IcDbSymbDrawingName")
                        {
                            TransformDrawingName(entity, paper, trans, matrix);
                            continue;
                        }
                        entity.TransformBy(matrix);
                    }
                    foreach (var id in viewports)
                    {
                        //视口的形状由许多属性共同表达，不能只移动几何对象；先保存属性，再按裁剪边界恢复
                        var viewport = (Viewport)trans.GetObject(id, OpenMode.ForWrite, false, true);
                        var center = viewport.CenterPoint;
                        var viewCenter = viewport.ViewCenter;
                        var scale = viewport.CustomScale;
                        var twist = viewport.TwistAngle;
                        var locked = viewport.Locked;
                        Entity clip = null;
                        // A clip boundary is a paper entity, so the first loop has already
                        // transformed it; it must belong to this layout.
                        if (viewport.NonRectClipOn)
                        {
                            var clipId = viewport.NonRectClipEntityId;
                            if (!clipId.IsNull)
                            {
                                clip = (Entity)trans.GetObject(viewport.NonRectClipEntityId, OpenMode.ForRead);
                                if (((DBObject)clip).OwnerId != paper.ObjectId)
                                {
                                    throw new InvalidOperationException("临时布局的视口裁剪边界不属于该布局");
                                }
                            }
                        }
                        // The viewport box itself stays axis-aligned, so a rectangular viewport
                        // gets a new closed polyline clip built from its transformed outline.
                        if (clip == null)
                        {
                            var converted = new Polyline(4);
                            var halfWidth = viewport.Width / 2;
                            var halfHeight = viewport.Height / 2;
                            var corners = new[]
                            {
                                new Point3d(center.X - halfWidth, center.Y - halfHeight, center.Z),
                                new Point3d(center.X + halfWidth, center.Y - halfHeight, center.Z),
                                new Point3d(center.X + halfWidth, center.Y + halfHeight, center.Z),
                                new Point3d(center.X - halfWidth, center.Y + halfHeight, center.Z)
                            };
                            for (var index = 0; index < corners.Length; index++)
                            {
                                var corner = corners[index].TransformBy(matrix);
                                converted.AddVertexAt(index, new Point2d(corner.X, corner.Y), 0, 0, 0);
                            }
                            converted.Closed = true;
                            converted.LayerId = viewport.LayerId;
                            paper.AppendEntity(converted);
                            trans.AddNewlyCreatedDBObject(converted, true);
                            viewport.NonRectClipEntityId = converted.ObjectId;
                            viewport.NonRectClipOn = true;
                            clip = converted;
                        }
                        // The new box is centred on the moved centre and made large enough to
                        // enclose the clip. A 100 x 60 viewport turned 30 degrees has clip
                        // half-extents of 50·cos30 + 30·sin30 ≈ 58.3 and 50·sin30 + 30·cos30 ≈
                        // 51.0, so it becomes about 116.6 x 102.0.
                        var extents = clip.GeometricExtents;
                        var target = center.TransformBy(matrix);
                        // The viewport is unlocked for the edit, and its lock state is restored at
                        // the end; the scale is set back after the size change.
                        viewport.Locked = false;
                        viewport.CenterPoint = target;
                        viewport.Width = 2 * Math.Max(
                            Math.Abs(extents.MinPoint.X - target.X),
                            Math.Abs(extents.MaxPoint.X - target.X));
                        viewport.Height = 2 * Math.Max(
                            Math.Abs(extents.MinPoint.Y - target.Y),
                            Math.Abs(extents.MaxPoint.Y - target.Y));
                        viewport.CustomScale = scale;
                        // The view twist grows by the same angle, and ViewCenter is rotated with
                        // it, so the model content turns together with the paper. At 90 degrees, a
                        // view centre of (10, 0) becomes (0, 10).
                        viewport.TwistAngle = twist + rotation;
                        var cos = Math.Cos(rotation);
                        var sin = Math.Sin(rotation);
                        viewport.ViewCenter = new Point2d(
                            cos * viewCenter.X - sin * viewCenter.Y,
                            sin * viewCenter.X + cos * viewCenter.Y);
                        viewport.Locked = locked;
                    }
                    trans.Commit();
                }
            }

            /// <summary>
            /// Undoes the constructor's changes in reverse. It switches back to the original
            /// layout, deletes the copy if it is still in the layout dictionary, erases the wrapper
            /// block, restores the OLE frames and restores the saved view. Each step sits in a
            /// finally, so later steps still run when an earlier one throws. disposed is set first,
            /// so a second call never repeats a half-finished restore. With stopOnRestoreFailure
            /// set, a failure becomes a LayoutRotationRestoreException.
            /// </summary>
            public void Dispose()
            {
                if (original == null || disposed)
                {
                    return;
                }
                disposed = true;
                try
                {
                    try
                    {
                        if (temporaryLayout != null)
                        {
                            var manager = LayoutManager.Current;
                            try
                            {
                                manager.CurrentLayout = originalLayout;
                            }
                            finally
                            {
                                bool layoutExists;
                                // The name is set before CopyLayout runs, so the dictionary is
                                // checked to call DeleteLayout only for a copy that actually
                                // exists.
                                using (var trans = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                                {
                                    layoutExists = ((DBDictionary)trans.GetObject(
                                        Application.DocumentManager.MdiActiveDocument.Database.LayoutDictionaryId,
                                        OpenMode.ForRead)).Contains(temporaryLayout);
                                }
                                if (layoutExists)
                                {
                                    manager.DeleteLayout(temporaryLayout);
                                }
                                temporaryLayout = null;
                                DeleteWrapper();
                            }
                        }
                    }
                    finally
                    {
                        try
                        {
                            if (oleImages != null)
                            {
                                oleImages.Dispose();
                                oleImages = null;
                            }
                        }
                        finally
                        {
                            try
                            {
                                editor.SetCurrentView(original);
                            }
                            finally
                            {
                                original.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (stopOnRestoreFailure)
                    {
                        throw new LayoutRotationRestoreException(ex);
                    }
                    throw;
                }
            }

            /// <summary>
            /// Temporarily replaces each visible static OLE frame in a space with a raster image of
            /// it. Each frame is written to a temporary DXF and rendered to PNG by OlePlotCache.
            /// The PNG is shown through a RasterImage on the frame's rectangle and draw-order slot
            /// while the OLE frame is hidden. Dispose reverses this and deletes the temporary
            /// folder.
            /// </summary>
            private sealed class StaticOlePlotImages : IDisposable
            {
                private readonly Database database;
                /// <summary>
                /// The image dictionary used for the definitions; createdDictionary records whether
                /// it was created here, so Dispose removes only what was added.
                /// </summary>
                private ObjectId dictionaryId;
                private bool createdDictionary;
                /// <summary>
                /// Set only after the replacing transaction commits, and Dispose touches the
                /// database only when it is set.
                /// </summary>
                private bool committed;
                private string directory;
                /// <summary>
                /// Parallel lists: entry i of each list belongs to the same OLE frame.
                /// </summary>
                private readonly List<ObjectId> originals = new List<ObjectId>();
                private readonly List<ObjectId> images = new List<ObjectId>();
                private readonly List<ObjectId> definitions = new List<ObjectId>();

                public bool HasImages => committed;

                public StaticOlePlotImages(Database database, ObjectId space, FrameGeometry frame)
                {
                    this.database = database;
                    try
                    {
                        var ids = new List<ObjectId>();
                        using (var read = database.TransactionManager.StartTransaction())
                        {
                            Collect(read, space, Matrix3d.Identity, frame, new HashSet<ObjectId>(), ids);
                        }
                        // With no OLE frames found, no folder is made and there is nothing to
                        // undo.
                        if (ids.Count == 0)
                        {
                            return;
                        }
                        directory = Path.Combine(Path.GetTempPath(), "YCT_OLE_PLOT_" + Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(directory);
                        var paths = new List<string>();
                        foreach (var id in ids)
                        {
                            // Files are numbered by position, such as 0.png with 0.png.dxf beside
                            // it, inside a folder unique to this instance.
                            var png = Path.Combine(directory, paths.Count + ".png");
                            var dxf = png + ".dxf";
                            try
                            {
                                using (var cache = database.Wblock(new ObjectIdCollection(new[] { id }), Point3d.Origin))
                                {
                                    // Each OLE frame is Wblocked on its own and written as DXF
                                    // with 16 decimal places.
                                    cache.DxfOut(dxf, 16, DwgVersion.Current);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Default.ErrorFormat("导出OLE显示缓存失败；对象:{0}；临时DXF:{1}；原始异常:{2}", id.Handle, dxf, ex);
                                // An export failure becomes a YCTPrintException without a frame
                                // block, with the original exception kept as the inner exception.
                                throw new YCTPrintException(null, ExceptionHelper.GetOperationErrorMessage(ex, "准备图纸转正内容失败，CAD未能导出临时DXF，请检查DXF保存权限或授权"), ex);
                            }
                            try
                            {
                                OlePlotCache.RenderSingleDxf(dxf, png);
                            }
                            catch (InvalidDataException ex)
                            {
                                Logger.Default.ErrorFormat("读取OLE显示缓存失败；对象:{0}；临时DXF:{1}；原始异常:{2}", id.Handle, dxf, ex);
                                // A render failure becomes an InvalidOperationException, which
                                // FramePlotView treats as retryable when it is wrapping a paper
                                // layout.
                                throw new InvalidOperationException("准备图纸转正内容失败：" + ex.Message, ex);
                            }
                            // The DXF is removed once rendered. The PNG stays until Dispose,
                            // because the image definition points at it.
                            File.Delete(dxf);
                            paths.Add(png);
                        }
                        using (var trans = database.TransactionManager.StartTransaction())
                        {
                            dictionaryId = RasterImageDef.GetImageDictionary(database);
                            createdDictionary = dictionaryId.IsNull;
                            if (createdDictionary)
                            {
                                dictionaryId = RasterImageDef.CreateImageDictionary(database);
                            }
                            var dictionary = (DBDictionary)trans.GetObject(dictionaryId, OpenMode.ForWrite);
                            for (var index = 0; index < ids.Count; index++)
                            {
                                var ole = (Ole2Frame)trans.GetObject(ids[index], OpenMode.ForWrite, false, true);
                                var container = (BlockTableRecord)trans.GetObject(ole.OwnerId, OpenMode.ForWrite);
                                var definition = new RasterImageDef { SourceFileName = paths[index] };
                                definition.Load();
                                // Each definition gets a GUID key, so the entries never collide in
                                // the dictionary.
                                dictionary.SetAt("YCT_OLE_PLOT_" + Guid.NewGuid().ToString("N"), definition);
                                trans.AddNewlyCreatedDBObject(definition, true);
                                var image = new RasterImage();
                                image.SetDatabaseDefaults(database);
                                image.SetPropertiesFrom(ole);
                                image.ImageDefId = definition.ObjectId;
                                // The image takes the OLE frame's rectangle: its origin at the
                                // lower-left corner, U along the lower edge and V up the left
                                // edge.
                                var bounds = ole.Position3d;
                                image.Orientation = new CoordinateSystem3d(
                                    bounds.LowerLeft,
                                    bounds.LowerRight - bounds.LowerLeft,
                                    bounds.UpperLeft - bounds.LowerLeft);
                                container.AppendEntity(image);
                                trans.AddNewlyCreatedDBObject(image, true);
                                // After association, the image swaps draw order with the OLE
                                // frame, which is then hidden, so the image is drawn exactly where
                                // the frame was.
                                image.AssociateRasterDef(definition);
                                ((DrawOrderTable)trans.GetObject(container.DrawOrderTableId, OpenMode.ForWrite))
                                    .SwapOrder(ole.ObjectId, image.ObjectId);
                                ole.Visible = false;
                                originals.Add(ole.ObjectId);
                                images.Add(image.ObjectId);
                                definitions.Add(definition.ObjectId);
                            }
                            trans.Commit();
                        }
                        committed = true;
                    }
                    catch
                    {
                        // On any failure the partial work is cleaned up. The transaction was not
                        // committed, so only the temporary folder is left to delete. A cleanup
                        // error is logged so that the original exception is the one rethrown.
                        try
                        {
                            Dispose();
                        }
                        catch (Exception ex)
                        {
                            Logger.Default.Error("准备转正失败后的恢复清理也失败", ex);
                        }
                        throw;
                    }
                }

                /// <summary>
                /// Depth-first search for static OLE frames under a block record. It follows block
                /// references with their accumulated transform, and follows floating viewports that
                /// are on into model space. path holds the records on the current chain, so a block
                /// that contains itself is not entered again, while a block used in two places is
                /// searched each time; ids.Contains keeps each frame once.
                /// </summary>
                private static void Collect(
                    Transaction read,
                    ObjectId space,
                    Matrix3d toWorld,
                    FrameGeometry frame,
                    HashSet<ObjectId> path,
                    List<ObjectId> ids)
                {
                    // Erased records and external references are skipped.
                    if (space.IsErased)
                    {
                        return;
                    }
                    if (!path.Add(space))
                    {
                        return;
                    }
                    try
                    {
                        var table = (BlockTableRecord)read.GetObject(space, OpenMode.ForRead);
                        if (table.IsFromExternalReference)
                        {
                            return;
                        }
                        foreach (ObjectId id in table)
                        {
                            var entity = (Entity)read.GetObject(id, OpenMode.ForRead);
                            var layer = (LayerTableRecord)read.GetObject(entity.LayerId, OpenMode.ForRead);
                            // An invisible entity, or one on an off or frozen layer, is skipped
                            // together with anything nested inside it.
                            if (!entity.Visible || layer.IsOff || layer.IsFrozen)
                            {
                                continue;
                            }
                            // With a frame, only OLE frames whose world rectangle overlaps it are
                            // kept. Model space reached through a viewport is searched with no
                            // frame, so every visible static OLE frame found there is kept.
                            if (entity is Ole2Frame ole && ole.Type == Ole2Frame.ItemType.Static && !ids.Contains(id))
                            {
                                if (frame == null)
                                {
                                    ids.Add(id);
                                }
                                else
                                {
                                    var extent = ole.Position3d;
                                    var bounds = new FrameGeometry(
                                        GeometryConverter.ToYCTPoint(extent.LowerLeft.TransformBy(toWorld)),
                                        GeometryConverter.ToYCTPoint(extent.LowerRight.TransformBy(toWorld)),
                                        GeometryConverter.ToYCTPoint(extent.UpperLeft.TransformBy(toWorld)));
                                    if (frame.Overlaps(bounds))
                                    {
                                        ids.Add(id);
                                    }
                                }
                            }
                            if (entity is BlockReference reference)
                            {
                                Collect(read, reference.BlockTableRecord, toWorld * reference.BlockTransform, frame, path, ids);
                            }
                            if (entity is Viewport viewport && viewport.Number > 1 && viewport.On)
                            {
                                var model = (BlockTable)read.GetObject(entity.Database.BlockTableId, OpenMode.ForRead);
                                Collect(read, model[BlockTableRecord.ModelSpace], Matrix3d.Identity, null, path, ids);
                            }
                        }
                    }
                    finally
                    {
                        // Leaving the record removes it from the current chain.
                        path.Remove(space);
                    }
                }

                /// <summary>
                /// Restores in reverse order: the draw order is swapped back, the OLE frame is
                /// shown, the image is erased, its definition is unloaded and erased, and the image
                /// dictionary is dropped if it was created here. The temporary folder is deleted
                /// even when the database restore throws.
                /// </summary>
                public void Dispose()
                {
                    try
                    {
                        if (committed)
                        {
                            using (var trans = database.TransactionManager.StartTransaction())
                            {
                                for (var index = originals.Count - 1; index >= 0; index--)
                                {
                                    var ole = (Ole2Frame)trans.GetObject(originals[index], OpenMode.ForWrite, false, true);
                                    var container = (BlockTableRecord)trans.GetObject(ole.OwnerId, OpenMode.ForRead);
                                    ((DrawOrderTable)trans.GetObject(container.DrawOrderTableId, OpenMode.ForWrite))
                                        .SwapOrder(originals[index], images[index]);
                                    ole.Visible = true;
                                    trans.GetObject(images[index], OpenMode.ForWrite, false, true).Erase();
                                    var definition = (RasterImageDef)trans.GetObject(definitions[index], OpenMode.ForWrite);
                                    definition.Unload(true);
                                    definition.Erase();
                                }
                                if (createdDictionary)
                                {
                                    ((DBDictionary)trans.GetObject(database.NamedObjectsDictionaryId, OpenMode.ForWrite))
                                        .Remove("ACAD_IMAGE_DICT");
                                    trans.GetObject(dictionaryId, OpenMode.ForWrite).Erase();
                                }
                                trans.Commit();
                            }
                            committed = false;
                        }
                    }
                    finally
                    {
                        if (directory != null && Directory.Exists(directory))
                        {
                            Directory.Delete(directory, true);
                        }
                        directory = null;
                    }
                }
            }
        }

        /// <summary>
        /// Shows one progress dialog for the whole batch, with both the plot and sheet ranges set
        /// to the request count, and hands the requests to ForeachPlot. The dialog is ended and set
        /// to full in a finally, including when a request stops the batch or an exception escapes.
        /// </summary>
        private void BatchPlot(List<PlotRequest> plotRequest, Document acDoc, string deviceName, Database acCurDb, string styleSheet)
        {
            var total = plotRequest.Count;
            using (var acPlProgDlg = new PlotProgressDialog(false, 1, true))
            {
                //设置进度条
                acPlProgDlg.set_PlotMsgString(PlotMessageIndex.CancelJobButtonMessage, Welnolia.Tormetro.Views.Properties.Resources.Cancel);
                acPlProgDlg.set_PlotMsgString(PlotMessageIndex.CancelSheetButtonMessage, Welnolia.Tormetro.Views.Properties.Resources.Cancel);
                acPlProgDlg.PlotProgressPos = 0;
                acPlProgDlg.LowerPlotProgressRange = 0;
                acPlProgDlg.UpperPlotProgressRange = total;
                acPlProgDlg.OnBeginPlot();
                acPlProgDlg.IsVisible = true;
                acPlProgDlg.OnBeginSheet();
                acPlProgDlg.LowerSheetProgressRange = 0;
                acPlProgDlg.UpperSheetProgressRange = total;
                var extension = ComputeExt(deviceName);
                acPlProgDlg.set_PlotMsgString(PlotMessageIndex.StatusMsgString, string.Format("{0}{1}", Welnolia.Tormetro.Core.App.AppHelper.ProductName, Welnolia.Tormetro.Views.Properties.Resources.ploting));
                try
                {
                    ForeachPlot(plotRequest, acPlProgDlg, acDoc.Name, extension, false, acCurDb, deviceName, styleSheet);
                }
                finally
                {
                    acPlProgDlg.OnEndSheet();
                    acPlProgDlg.PlotProgressPos = total;
                    acPlProgDlg.OnEndPlot();
                }
            }
        }

        /// <summary>
        /// Maps a device name to an output extension by the first of dwf, pdf, plt, png, jpg, svg
        /// and eps it contains, ignoring case. "office-pdf.pc3" gives .pdf; a name containing both
        /// dwf and pdf gives .dwf; a name with no match gives an empty string.
        /// </summary>
        public string ComputeExt(string deviceName)
        {
            if (deviceName.ToLower().Contains("dwf"))
            {
                return ".dwf";
            }
            if (deviceName.ToLower().Contains("pdf"))
            {
                return ".pdf";
            }
            if (deviceName.ToLower().Contains("plt"))
            {
                return ".plt";
            }
            if (deviceName.ToLower().Contains("png"))
            {
                return ".png";
            }
            if (deviceName.ToLower().Contains("jpg"))
            {
                return ".jpg";
            }
            if (deviceName.ToLower().Contains("svg"))
            {
                return ".svg";
            }
            if (deviceName.ToLower().Contains("eps"))
            {
                return ".eps";
            }
            return string.Empty;
        }

        /// <summary>
        /// Shows one request at a time in the preview window and moves by the button the user
        /// pressed. Next and Previous change the index, while Normal, Cancel and Plot end the loop
        /// without plotting anything. Media names and the current space are kept across pages.
        /// </summary>
        private void BatchPreview(List<PlotRequest> plotRequest, Document acDoc, Database acCurDb, string deviceName, string styleSheet)
        {
            int currentIndex = 0;
            bool bPreviewEnded = false;
            var mediaNames = new Dictionary<string, KeyValuePair<string, DirectionMode>>();
            string currentSpace = null;
            while (!bPreviewEnded)
            {
                // While another plot is in progress, the loop waits in 100 ms steps before showing
                // the next page.
                if (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    var switchSpace = !string.Equals(currentSpace, plotRequest[currentIndex].FrameBlock.Space);
                    currentSpace = plotRequest[currentIndex].FrameBlock.Space;
                    if (switchSpace)
                    {
                        _database.SwitchToSpaceAndZoomAll(plotRequest[currentIndex].FrameBlock.Space);
                    }
                    // The flags offer Previous and Next only where such a page exists, which keeps
                    // currentIndex in range.
                    using (PlotEngine acPlEng = PlotFactory.CreatePreviewEngine(PreviewFlag(currentIndex, plotRequest.Count)))
                    {
                        using (var acPlProgDlg = new PlotProgressDialog(false, 1, true))
                        {
                            //设置进度条
                            acPlProgDlg.set_PlotMsgString(PlotMessageIndex.CancelJobButtonMessage, Welnolia.Tormetro.Views.Properties.Resources.Cancel);
                            acPlProgDlg.set_PlotMsgString(PlotMessageIndex.CancelSheetButtonMessage, Welnolia.Tormetro.Views.Properties.Resources.Cancel);
                            acPlProgDlg.PlotProgressPos = 0;
                            acPlProgDlg.LowerPlotProgressRange = 0;
                            acPlProgDlg.UpperPlotProgressRange = plotRequest.Count;
                            acPlProgDlg.OnBeginPlot();
                            // Unlike in BatchPlot, the dialog is hidden, but its cancel flags are
                            // still checked by CreateFramePlotView.
                            acPlProgDlg.IsVisible = false;
                            acPlProgDlg.OnBeginSheet();
                            acPlProgDlg.LowerSheetProgressRange = 0;
                            acPlProgDlg.UpperSheetProgressRange = plotRequest.Count;
                            PreviewEndPlotStatus status = PreviewEndPlotStatus.Normal;

                            bool createNew = false;
                            var oSPSetEnabled = true;
                            try
                            {
                                // postRotation is false and preview is true. The rotation angle is
                                // computed here instead of being applied to a file afterwards, and
                                // formats that OutputPostRotation supports get wrapPaper set.
                                using (var paperLayout = CreateFramePlotView(acCurDb, plotRequest[currentIndex].FrameBlock, deviceName, mediaNames, false, true, acPlProgDlg, false))
                                {
                                    using (var acTrans = acCurDb.TransactionManager.StartTransaction())
                                    {
                                        Logger.Default.Debug("Config Plot Setting");
                                        Layout layout;
                                        var acPlSetTemp = ConfigPlotSetting(acCurDb, acTrans, out layout, out createNew);

                                        oSPSetEnabled = acPlSetTemp.ShowPlotStyles;
                                        acPlSetTemp.ShowPlotStyles = true;
                                        try
                                        {
                                            var plotRegion = ComputePlotRegion(plotRequest[currentIndex].FrameBlock);

                                            var mediaName = paperLayout.MediaName;
                                            var directionMode = paperLayout.DirectionMode;
                                            // The configured layout and settings are stored on the
                                            // request because DoPlot reads them from there.
                                            ConfigValidator(acPlSetTemp, layout, deviceName, mediaName, styleSheet, plotRegion, plotRequest[currentIndex].FrameBlock, directionMode, paperLayout);
                                            plotRequest[currentIndex].Layout = layout;
                                            plotRequest[currentIndex].PlotSetting = acPlSetTemp;
                                            try
                                            {
                                                acPlEng.BeginPlot(acPlProgDlg, null);
                                                // DoPlot returns the button chosen on the preview
                                                // page. An exception leaves status at Normal but
                                                // propagates out of the loop to Preview's catch.
                                                status = DoPlot(currentIndex, plotRequest[currentIndex], string.Empty, acPlEng, null, acDoc.Name, null, true);
                                            }
                                            finally
                                            {
                                                acPlEng.EndPlot(null);
                                            }
                                        }
                                        finally
                                        {
                                            if (!oSPSetEnabled)
                                            {
                                                acPlSetTemp.ShowPlotStyles = oSPSetEnabled;
                                            }
                                        }



                                        acTrans.Commit();
                                    }
                                }
                            }
                            finally
                            {
                                if (createNew)
                                {
                                    (plotRequest[currentIndex].PlotSetting as PlotSettings).Dispose();
                                }

                                acPlProgDlg.OnEndSheet();
                                acPlProgDlg.PlotProgressPos = plotRequest.Count;
                                acPlProgDlg.OnEndPlot();
                            }
                            if (status == PreviewEndPlotStatus.Next)
                            {
                                ++currentIndex;
                            }
                            else if (status == PreviewEndPlotStatus.Previous)
                            {
                                --currentIndex;
                            }
                            else if (status == PreviewEndPlotStatus.Normal || status == PreviewEndPlotStatus.Cancel)
                            {
                                bPreviewEnded = true;
                            }
                            else if (status == PreviewEndPlotStatus.Plot)
                            {
                                bPreviewEnded = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always allows plotting and adds Previous and Next where they lead to a page. With three
        /// requests, index 0 gives Plot and Next, index 1 gives all three, and index 2 gives Plot
        /// and Previous.
        /// </summary>
        private int PreviewFlag(int plotIndex, int totalNum)
        {
            PreviewEngineFlags previewEngineFlag = PreviewEngineFlags.Plot;
            if (plotIndex > 0)
            {
                previewEngineFlag |= PreviewEngineFlags.PreviousSheet;
            }
            if (plotIndex < (totalNum - 1))
            {
                previewEngineFlag |= PreviewEngineFlags.NextSheet;
            }
            return (int)previewEngineFlag;
        }


        #region 生成的临时布局，背景打印自动开启，不会释放临时视口的块内引用，导致第一次打印失败
        /// <summary>
        /// Plots each request in its own publish-engine run and reports each outcome through
        /// OnPrindEnd before moving to the next. Cancellation, a busy plotter, output-service
        /// failures, a failed layout restore and access violations stop the batch after being
        /// reported; other failures are reported and the loop moves on.
        /// </summary>
        private void ForeachPlot(List<PlotRequest> plotRequest, PlotProgressDialog acPlProgDlg, string docName, string extension, bool preview, Database acCurDb, string deviceName, string styleSheet)
        {
            int curIndex = 0;
            // Shared by every request, so frames with the same media key search the device's media
            // list only once.
            var mediaNames = new Dictionary<string, KeyValuePair<string, DirectionMode>>();
            string currentSpace = null;
            foreach (var request in plotRequest)
            {
                var switchSpace = !string.Equals(currentSpace, request.FrameBlock.Space);
                currentSpace = request.FrameBlock.Space;
                if (switchSpace)
                {
                    _database.SwitchToSpaceAndZoomAll(request.FrameBlock.Space);
                }
                var isCancel = false;
                PendingPlotFile pendingPlot = null;
                // For formats OutputPostRotation supports, no rotation is requested from the view;
                // the rotation is applied to the written file afterwards instead.
                var wrapPaper = OutputPostRotation.Supports(extension);
                PrintResultArg result = null;
                string rotationFallback = null;
                var createNew = false;
                var oSPSetEnabled = true;
                var outpath = request.OutPath;
                try
                {
                    // The view is disposed after the transaction below ends, so the drawing is
                    // restored after each sheet whether or not plotting succeeded.
                    using (var paperLayout = CreateFramePlotView(acCurDb, request.FrameBlock, deviceName, mediaNames, wrapPaper, progress: acPlProgDlg))
                    {
                        using (var acTrans = acCurDb.TransactionManager.StartTransaction())
                        {
                            Logger.Default.Debug("Config Plot Setting");
                            Layout layout;
                            var acPlSetTemp = ConfigPlotSetting(acCurDb, acTrans, out layout, out createNew);

                            oSPSetEnabled = acPlSetTemp.ShowPlotStyles;
                            // Plot styles are shown while the sheet is configured and plotted.
                            acPlSetTemp.ShowPlotStyles = true;
                            try
                            {
                                var plotRegion = ComputePlotRegion(request.FrameBlock);

                                var mediaName = paperLayout.MediaName;
                                var directionMode = paperLayout.DirectionMode;
                                ConfigValidator(acPlSetTemp, layout, deviceName, mediaName, styleSheet, plotRegion, request.FrameBlock, directionMode, paperLayout);
                                request.Layout = layout;
                                request.PlotSetting = acPlSetTemp;
                                // A plot that is already running is treated as a stop. isCancel is
                                // set before the throw, so the generic catch reports an Error and
                                // the loop then breaks.
                                if (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                                {
                                    //不支持队列打印
                                    isCancel = true;
                                    throw new YCTPrintException(request.FrameBlock, "打印机忙，请关闭CAD后重试。");
                                }
                                if (acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled)
                                {
                                    throw new OperationCanceledException();
                                }
                                rotationFallback = paperLayout.RotationFallbackReason;
                                // Post-rotated output, and DWF or PLT from an aligned paper
                                // layout, are first written to a pending file and committed to the
                                // target path only at the end.
                                if (wrapPaper || (paperLayout.IsLayout && IsDwfOrPlt(extension)))
                                {
                                    pendingPlot = new PendingPlotFile(outpath + extension);
                                }
                                // DoPlot appends the extension again, so it is cut from the
                                // pending path here; without a pending file, the engine writes
                                // straight to OutPath plus the extension.
                                var final = pendingPlot == null ? outpath : pendingPlot.Path.Substring(0, pendingPlot.Path.Length - extension.Length);
                                var beginPlotSucceeded = false;
                                using (PlotEngine acPlEng = PlotFactory.CreatePublishEngine())
                                {
                                    try
                                    {
                                        Logger.Default.DebugFormat("Begin to plot. Position: {0}; Rotation:{1}; Outpath:{2} ",
                                            request.FrameBlock.Position,
                                            request.FrameBlock.Rot, outpath + extension);

                                        acPlEng.BeginPlot(acPlProgDlg, null);
                                        beginPlotSucceeded = true;
                                        Logger.Default.Debug("Begin");
                                        DoPlot(curIndex++, request, final, acPlEng, acPlProgDlg, docName, extension, preview);
                                        isCancel = acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled;
                                        Logger.Default.Debug("End");
                                    }
                                    finally
                                    {
                                        // EndPlot is called only after BeginPlot has succeeded, so
                                        // it is never paired with a plot that never started.
                                        if (beginPlotSucceeded)
                                        {
                                            acPlEng.EndPlot(null);//关闭
                                            Logger.Default.InfoFormat("EndPlot completed; Device:{0}; Output:{1}", deviceName, final + extension);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                try
                                {
                                    if (!oSPSetEnabled)
                                    {
                                        acPlSetTemp.ShowPlotStyles = oSPSetEnabled;
                                    }
                                }
                                finally
                                {
                                    if (createNew)
                                    {
                                        //释放临时布局图纸设置文件
                                        acPlSetTemp.Dispose();
                                    }
                                }
                            }

                            // The transaction commits after plotting; an exception before this
                            // point leaves it uncommitted.
                            acTrans.Commit();
                        }
                    }
                    // A cancellation seen after the transaction also turns the result into a
                    // Warning and stops the batch.
                    isCancel = isCancel || acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled;
                    if (isCancel)
                    {
                        result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Warning)
                        {
                            ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.cancel1
                        };
                    }
                    else
                    {
                        if (pendingPlot != null)
                        {
                            try
                            {
                                // Only post-rotated formats are rotated here; DWF and PLT pending
                                // files are committed as written.
                                if (wrapPaper)
                                {
                                    OutputPostRotation.Apply(
                                        pendingPlot,
                                        YCTSettings.Instance.PdfXuanzhuan,
                                        YCTSettings.Instance.PdfXuanzhuanFangxiang,
                                        YCTSettings.Instance.PlotRotationAngle,
                                        request.FrameBlock.Rot,
                                        "A4".Equals(request.FrameBlock.Frame.DisplayName));
                                }
                                if (acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled)
                                {
                                    //转正和提交之间留取消口以不打开正式目标文件
                                    throw new OperationCanceledException();
                                }
                                pendingPlot.Commit();
                            }
                            catch (IOException ex)
                            {
                                // An IOException is logged together with the pending file's state
                                // and turned into a YCTPrintException; a PlotRotationFileException
                                // keeps its own message.
                                try
                                {
                                    var exists = File.Exists(pendingPlot.Path);
                                    Logger.Default.InfoFormat("打印临时文件状态；Exists:{0}；Length:{1}",
                                        exists, exists ? new FileInfo(pendingPlot.Path).Length : -1);
                                }
                                catch (Exception diagnosticEx)
                                {
                                    Logger.Default.DebugFormat("读取打印文件诊断失败:{0}", diagnosticEx);
                                }
                                Logger.Default.ErrorFormat("提交打印文件失败；临时文件:{0}；目标文件:{1}；原始异常:{2}", pendingPlot.Path, outpath + extension, ex);
                                throw new YCTPrintException(
                                    request.FrameBlock,
                                    ex is PlotRotationFileException ? ex.Message : ExceptionHelper.GetOperationErrorMessage(ex, "保存打印文件失败"),
                                    ex);
                            }
                        }
                        // The reported path is the final target, not the pending file.
                        result = new PrintResultArg(request.FrameBlock, outpath + extension)
                        {
                            RotationFallbackReason = rotationFallback
                        };
                        if (!string.IsNullOrEmpty(rotationFallback))
                        {
                            var message = "已按原方向输出，未完成请求的转向：" + rotationFallback;
                            Logger.Default.Warn(message);
                            GcadHelper.WriteInfoMessage(message);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // A cancel anywhere in the request gives a Warning with the cancel text and
                    // stops the batch.
                    isCancel = true;
                    result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Warning)
                    {
                        ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.cancel1
                    };
                }
                catch (GrxCAD.Runtime.Exception ex)
                {
                    Logger.Default.Error("Fail to plot acEx: " + outpath, ex);
                    // A sharing violation is reported as a file-name error, and the batch goes on.
                    // Output-service failures and duplicate data count as a cancel and stop it.
                    // Any other CAD error is reported, and the batch goes on.
                    switch (ex.ErrorStatus)
                    {
                        case ErrorStatus.FileSharingViolation:
                            result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Error)
                            {
                                ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.error_filename
                            };
                            break;
                        case ErrorStatus.OutputServicesFailure:
                        case ErrorStatus.InvalidDuplicateData:
                            result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Warning)
                            {
                                ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.cancel1
                            };
                            isCancel = true;
                            break;
                        default:
                            result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Error)
                            {
                                ErrorMsg = GetPrintErrorMessage(ex)
                            };
                            break;
                    }
                }
                catch (LayoutRotationRestoreException ex)
                {
                    // A failed restore stops the batch, and DocumentStateUnsafe tells the handler
                    // that the drawing may not be back in its earlier state.
                    isCancel = true;
                    Logger.Default.Error(ex.Message, ex);
                    GcadHelper.WriteInfoMessage(ex.Message);
                    result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Error)
                    {
                        ErrorMsg = ex.Message,
                        DocumentStateUnsafe = true
                    };
                }
                catch (AccessViolationException avEx)
                {
                    // An access violation stops the batch, is uploaded, and marks the result with
                    // DocumentStateUnsafe.
                    isCancel = true;
                    GcadHelper.WriteInfoMessage(GetPrintErrorMessage(avEx));
                    Logger.Default.Error("Fail to plot: " + outpath, avEx);
                    new ExceptionAnalyticsItem(avEx).UploadAsync();
                    result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Error)
                    {
                        ErrorMsg = Welnolia.Tormetro.Views.Properties.Resources.print_error_tip1,
                        DocumentStateUnsafe = true
                    };
                }
                catch (Exception ex)
                {
                    GcadHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                    Logger.Default.Error("Fail to plot: " + outpath, ex);
                    new ExceptionAnalyticsItem(ex).UploadAsync();
                    result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Error)
                    {
                        ErrorMsg = GetPrintErrorMessage(ex)
                    };
                }
                finally
                {
                    // The pending file is disposed in every case. If that throws an IOException, a
                    // success or a missing result becomes an Error, while an existing Error or
                    // Warning is kept.
                    try
                    {
                        if (pendingPlot != null)
                        {
                            pendingPlot.Dispose();
                        }
                    }
                    catch (IOException ex)
                    {
                        Logger.Default.Error("清理未完成打印文件失败", ex);
                        if (result == null || result.Result == PrintResultArg.Status.Success)
                        {
                            result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Error)
                            {
                                ErrorMsg = ExceptionHelper.GetOperationErrorMessage(ex, "清理临时打印文件失败")
                            };
                        }
                    }
                }
                if (result != null)
                {
                    OnPrindEnd?.Invoke(this, result);
                }
                if (isCancel)
                {
                    break;
                }
            }
        }
        #endregion
        /// <summary>
        /// Runs one document and one sheet through the engine. In preview, the status returned by
        /// the preview page is passed back; otherwise the result is Normal. The outPath sent to the
        /// engine is the path plus the extension.
        /// </summary>
        private PreviewEndPlotStatus DoPlot(int index, PlotRequest request, string outPath, PlotEngine acPlEng, PlotProgressDialog acPlProgDlg, string docName, string extention, bool preview)
        {
            // Before a real plot, an existing target file that is in use fails the sheet with an
            // IOException, which ForeachPlot reports as an Error.
            if (!preview && !string.IsNullOrEmpty(extention)
              && File.Exists(outPath + extention)
              && UtilityHelper.IsOccupied(outPath + extention))
            {
                throw new System.IO.IOException("文件被占用");
            }
            PreviewEndPlotStatus status = PreviewEndPlotStatus.Normal;
            using (PlotInfo plotInfo = new PlotInfo())
            {
                // Layout and PlotSetting are stored on the request as object-typed members and
                // cast back here; the settings act only as an override for this plot.
                plotInfo.Layout = (request.Layout as Layout).ObjectId;
                plotInfo.OverrideSettings = request.PlotSetting as PlotSettings;
                if (acPlProgDlg != null)
                {
                    acPlProgDlg.PlotProgressPos = index + 1;
                    acPlProgDlg.SheetProgressPos = 0;
                }
                using (PlotInfoValidator acPlInfoVdr = new PlotInfoValidator())
                {
                    // MatchEnabled lets the validator match the media. Validate runs before the
                    // engine starts, so invalid settings fail before any document is begun.
                    acPlInfoVdr.MediaMatchingPolicy = MatchingPolicy.MatchEnabled;
                    acPlInfoVdr.Validate(plotInfo);

                    if (acPlProgDlg != null)
                    {
                        acPlProgDlg.set_PlotMsgString(PlotMessageIndex.StatusMsgString, string.Format("{0}({1}/{2}) - {3}", Welnolia.Tormetro.Views.Properties.Resources.ploting, index + 1, acPlProgDlg.UpperPlotProgressRange, request.FrameBlock.FileName));
                    }

                    using (PlotPageInfo acPlPageInfo = new PlotPageInfo())
                    {
                        try
                        {
                            // One copy is requested; it is written to a file only when not
                            // previewing, at outPath plus the extension.
                            acPlEng.BeginDocument(plotInfo, docName, null, 1, !preview, outPath + extention);
                            try
                            {
                                // The nested finally blocks pair every End call with its Begin, so
                                // the engine is closed in order even when generating graphics
                                // throws.
                                acPlEng.BeginPage(acPlPageInfo, plotInfo, true, null);
                                try
                                {
                                    acPlEng.BeginGenerateGraphics(null);

                                }
                                finally
                                {
                                    acPlEng.EndGenerateGraphics(null);
                                }
                            }
                            finally
                            {
                                if (preview)
                                {
                                    using (PreviewEndPlotInfo previewEndInfo = new PreviewEndPlotInfo())
                                    {
                                        // In preview, EndPage reports which preview button was
                                        // pressed.
                                        acPlEng.EndPage(previewEndInfo);
                                        status = previewEndInfo.Status;
                                    }
                                }
                                else
                                {
                                    acPlEng.EndPage(null);
                                }
                            }
                        }
                        finally
                        {
                            acPlEng.EndDocument(null);
                        }
                    }
                }
                if (acPlProgDlg != null)
                {
                    acPlProgDlg.PlotProgressPos = index + 1;
                    acPlProgDlg.SheetProgressPos = 0;
                }
            }
            return status;
        }

        #region 恢复尝试代码
        enum PlotStep
        {
            None = 0,
            BeginPlot = 1,
            BeginDocument = 2,
            BeginPage = 3,
            BeginGenerateGraphics = 4,
        }
        #endregion
    }
}

/*
 * Plots drawing frames found in the active CAD document to a plot device, previews them, or splits
 * them into separate DWG files, and reports each frame's outcome through OnPrindEnd. Print and
 * Preview hide the frame layer from plotting. InternalPrint then locks the document and hands the
 * request list to BatchPlot (publish engine, via ForeachPlot) or to BatchPreview (preview engine,
 * one sheet at a time). For every frame, CreateFramePlotView picks a paper size through a
 * per-batch cache and SearchUserDefineMedia and works out any extra turn. It builds a
 * FramePlotView, which may twist the model view, or copy and rotate a layout and swap static OLE
 * frames for raster images, until it is disposed. ConfigPlotSetting and ConfigValidator then build
 * the page setup that DoPlot drives through the engine's begin/end sequence. SplitDwg takes a
 * separate path: it selects the entities inside each frame's bounds and writes them to a new DWG
 * file through the .NET or COM API.
 */
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.Colors;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.PlottingServices;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Plotter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Exception = System.Exception;
using Point2d = EvnoTec.ZaldeLix.Geometry.Point2d;
using Thread = System.Threading.Thread;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Holds no plotting state between calls apart from the injected database and the two events.
    /// Each public entry point builds its own media cache, progress dialog and plot settings, so
    /// calls do not share results.
    /// </summary>
    internal class DwgPrinter : IPrinter
    {
        /// <summary>
        /// These are compared with the host runtime exception's ErrorStatus in ForeachPlot. The
        /// first gives the file-name error message. The other two are treated as cancellation,
        /// which also ends the rest of the batch.
        /// </summary>
        private const int NoFileNameStatus = 365;
        private const int UserCanceledStatus = 515;
        private const int PlotCanceledStatus = 516;

        /// <summary>
        /// Used only for SwitchToSpaceAndZoomAll, which runs whenever the next frame lies in a
        /// different space from the one before it.
        /// </summary>
        private IDatabase _database;


        /// <summary>
        /// Raised once per processed frame with a success, fail or cancelled result. A batch-level
        /// failure raises it with a null frame and only an error message.
        /// </summary>
        public event OnPrintEndEventHandler OnPrindEnd;
        /// <summary>
        /// Raised only when a batch call (plot, preview or split) finishes without its outer catch
        /// handling an error. The single-frame Print overload does not raise it.
        /// </summary>
        public event EventHandler<EventArgs> OnBatchPrintEnd;

        public DwgPrinter()
        {
            // Without an injected database, space switching goes through a new DwgDatabase.
            this._database = new DwgDatabase();
        }

        public DwgPrinter(IDatabase database)
        {
            this._database = database;
        }

        /// <summary>
        /// Messages of YCTPrintException are shown to the user unchanged, because they are already
        /// written for display. Any other exception is turned into text by ExceptionHelper, with
        /// the generic print-failure text as the fallback.
        /// </summary>
        private static string GetPrintErrorMessage(Exception exception)
        {
            if (exception is YCTPrintException printException)
            {
                return printException.Message;
            }

            return ExceptionHelper.GetOperationErrorMessage(exception, "打印失败");
        }

        /// <summary>
        /// Output is allowed when the licence is registered or when the user is logged in. The
        /// exception is thrown before the callers' try blocks, so it reaches the caller instead of
        /// being reported through OnPrindEnd. Preview does not call this check.
        /// </summary>
        private static void EnsureOutputAuthorized()
        {
            if (!Core.License.LicenseManager.Instance.Registered && !Core.Login.LoginHelper.Instance.IsLogin)
            {
                throw new UnauthorizedAccessException("请先登录易出图。");
            }
        }

        /// <summary>
        /// Plots one frame to outPath through the same ForeachPlot path as a batch of one. The
        /// frame's success or per-frame failure arrives through OnPrindEnd from ForeachPlot. The
        /// catch below sees only errors thrown outside that per-frame handling, for example while
        /// switching space or locking the document.
        /// </summary>
        public void Print(FrameBlock frameBlock, string deviceName, string styleSheet, string outPath)
        {
            EnsureOutputAuthorized();
            //保存用户设置的后台打印变量(注：为防止打印的时候提示是否继续打印)
            short bkgCMD = 0;
            // GetUserBackgroundPlot returns false when the variable could not be read. In that
            // case the variable is neither set to 0 nor restored, so the user's setting is left as
            // it was.
            bool getBackGround = GetUserBackgroundPlot(out bkgCMD);
            if (getBackGround)
            {
                SetBackgroundPlot(0);
            }
            try
            {
                // The frame's space is activated and zoomed before the frame layer is hidden.
                // ForeachPlot also switches on its first request, because its own space tracking
                // starts empty.
                this._database.SwitchToSpaceAndZoomAll(frameBlock.Space);
                List<PlotRequest> plotRequestList = new List<PlotRequest>()
                {
                    new PlotRequest(){FrameBlock = frameBlock,OutPath = outPath}
                };
                SetFrameNotPlottable();
                this.InternalPrint(plotRequestList, deviceName, styleSheet);
            }
            catch (Exception ex)
            {
                CyvovelHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                // A host error whose message is exactly "eNoFileName" gets the localized file-name
                // message. Every other error is reported with GetPrintErrorMessage, so the user
                // sees one consistent text per failure.
                if (ex.Message == "eNoFileName")
                {
                    this.OnPrindEnd?.Invoke(this,
                       new PrintResultArg(frameBlock, PrintResultArg.Status.Fail)
                       {
                           ErrorMsg = Views.Properties.Resources.error_filename
                       });
                }
                else
                {
                    this.OnPrindEnd?.Invoke(this, new PrintResultArg(frameBlock, PrintResultArg.Status.Fail)
                    { ErrorMsg = GetPrintErrorMessage(ex) });
                }
            }
            finally
            {
                // Runs after both success and failure, so BACKGROUNDPLOT returns to the value read
                // before plotting whenever that read succeeded.
                if (getBackGround)
                {
                    SetBackgroundPlot(bkgCMD);
                }
            }
        }

        /// <summary>
        /// The copied entities are transformed by the given matrix, so the saved file holds them at
        /// their world position. The file is then checked to be non-empty.
        /// </summary>
        private static void WriteSplitDwgInWcs(
            Database source, ObjectIdCollection ids, Matrix3d sourceUcs,
            string path)
        {
            // Wblock copies only the given ids into a new in-memory database, using the world
            // origin as base point, so coordinates are not shifted by the copy itself.
            using (var database = source.Wblock(ids, Point3d.Origin))
            {
                using (var transaction = database.TransactionManager.StartTransaction())
                {
                    var blockTable = (BlockTable)transaction.GetObject(
                        database.BlockTableId, OpenMode.ForRead);
                    var block = (BlockTableRecord)transaction.GetObject(
                        blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                    // Every entity in the new model space is opened for write and transformed. The
                    // transaction must be committed before SaveAs, or the transforms would be
                    // rolled back and the file would hold the untransformed copies.
                    foreach (ObjectId id in block)
                    {
                        ((Entity)transaction.GetObject(id, OpenMode.ForWrite))
                            .TransformBy(sourceUcs);
                    }
                    transaction.Commit();
                }
                // The file is saved in the DWG format named by DwgVersion.AC1027. The using block
                // disposes the new database after saving, so the source drawing is untouched.
                database.SaveAs(path, DwgVersion.AC1027);
            }
            // SaveAs can return without leaving usable output, so the file is checked afterwards.
            // A missing or zero-length file becomes an IOException, which SplitDwg's per-frame
            // catch reports as a failed frame.
            if (!File.Exists(path) || new FileInfo(path).Length == 0)
            {
                throw new IOException("拆图写入未生成有效文件：" + path);
            }
        }

        /// <summary>
        /// Writes one DWG per request, at OutPath plus ".dwg", holding the entities selected inside
        /// that frame. One document lock and one transaction cover the whole batch. A failure in
        /// one frame is reported as Fail for that frame, and the loop moves on to the next one. The
        /// canceled callback is checked before each frame, and a break still leads to
        /// OnBatchPrintEnd.
        /// </summary>
        public void SplitDwg(List<PlotRequest> frameBlock, System.Func<bool> canceled)
        {
            EnsureOutputAuthorized();
            try
            {
                //获取激活的dwg文档
                EvnoTec.ZaldeLix.Internal.Utils.SetFocusToDwgView();
                // The split always works on the MDI active document, after focus has been moved to
                // its drawing view.
                var ducument = EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                using (DocumentLock documentLock = ducument.LockDocument())
                {
                    Editor editor = ducument.Editor;

                    Database database = ducument.Database;
                    using (Transaction trans = database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            var app = EvnoTec.ZaldeLix.ApplicationServices.Application.CyvovelApplication as
                                ZWCAD.CyvovelApplication;

                            // Polygon selection in the host works against what the view shows, so
                            // the whole drawing is zoomed into view before any frame is selected.
                            // Space switches below also zoom all.
                            app.ZoomExtents();

                            string currentSpaceName = null;
                            foreach (var frame in frameBlock)
                            {
                                try
                                {
                                    if (canceled.Invoke())
                                    {
                                        break;
                                    }
                                    // currentSpaceName starts as null, so the first frame with a
                                    // non-null space always switches. For spaces Model, Model,
                                    // Layout1 the switch runs twice: on the first and on the third
                                    // frame.
                                    bool spaceChanged = !string.Equals(
                                        currentSpaceName, frame.FrameBlock.Space);
                                    currentSpaceName = frame.FrameBlock.Space;
                                    if (spaceChanged)
                                    {
                                        this._database.SwitchToSpaceAndZoomAll(frame.FrameBlock.Space);
                                    }
                                    // OutPath carries no extension. The same string is also used
                                    // as the success result's path, so the event reports the exact
                                    // file written.
                                    string filepath = frame.OutPath + ".dwg";
                                    Logger.Default.InfoFormat("开始拆分:", filepath);

                                    // The filter selects visible entities in model space (67=0) or
                                    // paper space (67=1), and skips the frame layer "tormetro".
                                    var filter = new SelectionFilter(new TypedValue[]
                                    {
                                        new TypedValue(-4, "<and"),

                                        new TypedValue((int)DxfCode.Visibility, 0),
                                        new TypedValue(-4, "<or"),

                                        new TypedValue(67, 0),
                                        new TypedValue(67, 1),

                                        new TypedValue(-4, "or>"),

                                        new TypedValue(-4, "<not"),
                                        new TypedValue((int)DxfCode.LayerName, "tormetro"),
                                        new TypedValue(-4, "not>"),
                                        new TypedValue(-4, "and>")
                                    }.ToArray());

                                    // The frame bounds are cast to long for the selection polygon.
                                    // The lower-left corner is truncated and the upper-right
                                    // corner is rounded first. For example, bounds (10.7, 20.2) to
                                    // (429.6, 316.4) give (10, 20) to (430, 316), so with positive
                                    // coordinates the polygon never falls short of the frame.
                                    PromptSelectionResult promptSelectionResult =
                                        DwgDatabase.SelectCrossingPolygonByWcsBounds(editor,
                                            new Point3D(
                                                (long)frame.FrameBlock.Bounds.LeftBottom.X,
                                                (long)frame.FrameBlock.Bounds.LeftBottom.Y,
                                                (long)frame.FrameBlock.Bounds.LeftBottom.Z
                                                ),
                                            new Point3D(
                                                (long)(frame.FrameBlock.Bounds.RightTop.X + 0.5),
                                                (long)(frame.FrameBlock.Bounds.RightTop.Y + 0.5),
                                                (long)(frame.FrameBlock.Bounds.RightTop.Z + 0.5)),
                                            filter);
                                    // Any status other than OK, including no match, is thrown
                                    // below and reported as a failed frame. A frame with nothing
                                    // selectable therefore produces no file.
                                    if (promptSelectionResult.Status == PromptStatus.OK)
                                    {
                                        // Every selected id is added first and removed later only
                                        // if it lies outside the frame. Non-entities, entities
                                        // without extents and entities whose check throws
                                        // therefore stay in the output.
                                        List<ObjectId> objectIds = new List<ObjectId>();
                                        try
                                        {
                                            foreach (var selectedObject in promptSelectionResult.Value)
                                            {

                                                objectIds.Add(selectedObject.ObjectId);
                                                // The object is opened with the erased and
                                                // locked-layer flags set to true, so it can be read
                                                // even when it sits on a locked layer.
                                                using (DBObject dbObject =
                                                    trans.GetObject(selectedObject.ObjectId, OpenMode.ForRead, true, true))
                                                {
                                                    try
                                                    {
                                                        if (dbObject is not Entity entity)
                                                        {
                                                            continue;
                                                        }
                                                        var extentsNullable = entity.TryGetExtent(trans);
                                                        if (!extentsNullable.HasValue)
                                                        {
                                                            continue;
                                                        }
                                                        var clipExtents = extentsNullable.Value;
                                                        //清除位于框外、仅压在边框上的图形
                                                        if ((clipExtents.MinPoint.X < frame.FrameBlock.Bounds.LeftBottom.X
                                                                && clipExtents.MaxPoint.X <= frame.FrameBlock.Bounds.LeftBottom.X + 1) ||
                                                            (clipExtents.MaxPoint.Y > frame.FrameBlock.Bounds.RightTop.Y &&
                                                             clipExtents.MinPoint.Y >= frame.FrameBlock.Bounds.RightTop.Y - 1) ||
                                                            (clipExtents.MaxPoint.X > frame.FrameBlock.Bounds.RightTop.X &&
                                                             clipExtents.MinPoint.X >= frame.FrameBlock.Bounds.RightTop.X - 1) ||
                                                            (clipExtents.MinPoint.Y < frame.FrameBlock.Bounds.LeftBottom.Y
                                                             && clipExtents.MaxPoint.Y <= frame.FrameBlock.Bounds.LeftBottom.Y + 1)
                                                        )
                                                        {
                                                            Logger.Default.InfoFormat("移除重叠图形:{0}", selectedObject.ObjectId.ToString());
                                                            objectIds.Remove(selectedObject.ObjectId);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A single entity whose extents cannot be read is
                                                        // logged and kept in the selection, so one bad
                                                        // object does not fail the whole frame.
                                                        Logger.Default.Warn("split dwg file filter object error", ex);
                                                    }
                                                }
                                            }
                                            // Making objectIds the implied (pickfirst) selection
                                            // is what later lets the COM PickfirstSelectionSet be
                                            // compared with it by count.
                                            editor.SetImpliedSelection(objectIds.ToArray());
                                        }
                                        catch (Exception exception1)
                                        {
                                            // If filtering fails as a whole, the split still
                                            // continues with whatever ids were collected, and the
                                            // implied selection may still hold the earlier state.
                                            Logger.Default.Warn("split dwg file filter objects error", exception1);
                                        }

                                        Matrix3d sourceUcs = editor.CurrentUserCoordinateSystem;
                                        // With a non-identity UCS, entities are written through
                                        // the .NET Wblock and kept in world coordinates. The COM
                                        // paths below are used only when the UCS is the world
                                        // system.
                                        if (!sourceUcs.IsEqualTo(Matrix3d.Identity))
                                        {
                                            WriteSplitDwgInWcs(database, new ObjectIdCollection(objectIds.ToArray()), Matrix3d.Identity, filepath);
                                        }
                                        else
                                        {
                                            //图框的位置就是真实的位置则使用当前选中的进行图形拆分
                                            //但是如果在图里重复的选择的话copyobjects就会报错，不知道具体原因
                                            try
                                            {
                                                // The COM path needs a selection set object rather
                                                // than ids. The active set is the default choice.
                                                // The pickfirst set replaces it only when its count
                                                // equals the filtered list and the active set's
                                                // count does not. When neither count matches, the
                                                // active set is still used.
                                                var selectionSet = app.ActiveDocument.ActiveSelectionSet;
                                                //再判断这两个选择集的数量，数量一致说明两个选择集内容一致
                                                if (selectionSet.Count != objectIds.Count)
                                                {
                                                    //这里不一致，说明 pk模式的选择集可以完成拆分，使用pk模式的
                                                    if (app.ActiveDocument.PickfirstSelectionSet.Count == objectIds.Count)
                                                    {
                                                        selectionSet = app.ActiveDocument.PickfirstSelectionSet;
                                                    }

                                                }
                                                // Writes the chosen selection set straight to
                                                // filepath through the COM document.
                                                app.ActiveDocument.Wblock(filepath, selectionSet);
                                            }
                                            catch (Exception exception)
                                            {

                                                // Only errors whose message contains "AddItems" take
                                                // the copy route. Any other COM error is rethrown to
                                                // the per-frame catch and reported as a failure.
                                                if (exception.Message != null &&
                                                    exception.Message.Contains("AddItems"))
                                                {
                                                    Logger.Default.Info("降级采用复制的方式");
                                                    // Each filtered id is opened for read to get its COM
                                                    // object, so CopyObjects receives the same entities
                                                    // that the .NET filtering kept.
                                                    var arrayItems = new ZWCAD.CyvovelObject[objectIds.Count];
                                                    var i = 0;
                                                    foreach (var selectedObjectId in objectIds)
                                                    {
                                                        arrayItems[i] = (ZWCAD.CyvovelObject)selectedObjectId
                                                            .Open(OpenMode.ForRead).AcadObject;
                                                        i++;
                                                    }
                                                    object items = arrayItems;

                                                    //创建新的文档 使用copyobjects的方式进行拆分
                                                    var doc = app.ActiveDocument;
                                                    // Documents.Add makes the new drawing active. The
                                                    // source document is remembered beforehand so it can
                                                    // be made active again.
                                                    app.Documents.Add();
                                                    var newDoc = app.ActiveDocument;
                                                    try
                                                    {
                                                        object v = new Object();
                                                        // CopyObjects copies the items into the new
                                                        // document's model space. Saving that document
                                                        // produces the split file in place of Wblock.
                                                        doc.CopyObjects(items, newDoc.ModelSpace, ref v);
                                                        newDoc.SaveAs(filepath);

                                                    }
                                                    finally
                                                    {
                                                        // The source document is reactivated before the new
                                                        // one is closed, even when the copy or save fails,
                                                        // so the next frames select from the original
                                                        // drawing.
                                                        app.ActiveDocument = doc;
                                                        newDoc.Close();
                                                    }

                                                }
                                                else
                                                {
                                                    throw exception;
                                                }
                                            }
                                        }

                                    }
                                    else
                                    {
                                        throw new Exception("选择拆分范围失败：" + promptSelectionResult.Status.ToString());
                                    }

                                    // The success event is raised in its own try, so an exception
                                    // from a handler is logged and uploaded instead of turning a
                                    // written file into a failed frame.
                                    try
                                    {
                                        this.OnPrindEnd?.Invoke(this, new PrintResultArg(frame.FrameBlock, filepath));
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Default.Error(e);
                                        new ExceptionAnalyticsItem(e).UploadAsync();
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // Failure reporting has its own try, so an exception thrown by
                                    // an event handler cannot end the loop over the remaining
                                    // frames.
                                    try
                                    {
                                        CyvovelHelper.WriteInfoMessage(exception.Message);
                                        Logger.Default.ErrorFormat("Fail to split,{0}", exception);
                                        this.OnPrindEnd?.Invoke(this,
                                            new PrintResultArg(frame.FrameBlock, PrintResultArg.Status.Fail));
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Default.Error(e);
                                        new ExceptionAnalyticsItem(e).UploadAsync();
                                    }
                                }
                                finally
                                {
                                    // The pickfirst set is cleared after every frame, whatever the
                                    // outcome, so the next frame's count comparison starts from an
                                    // empty implied selection.
                                    editor.SetImpliedSelection(Array.Empty<ObjectId>());
                                    Logger.Default.InfoFormat("拆分完成");
                                }

                            }
                        }
                        finally
                        {
                            // The transaction is committed whether or not the loop threw. Objects
                            // read through it for filtering are therefore closed normally before
                            // the document lock is released.
                            trans.Commit();
                        }
                    }
                }

                // The batch-end event is raised after the document lock has been released, so its
                // handlers can lock or change the document.
                this.OnBatchPrintEnd?.Invoke(this, new EventArgs());
            }
            catch (YCTPrintException exception)
            {
                CyvovelHelper.WriteInfoMessage(exception.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", exception);
                new ExceptionAnalyticsItem(exception).UploadAsync();
                this.OnPrindEnd?.Invoke(this,
                    new PrintResultArg(exception.Block, PrintResultArg.Status.Fail) { ErrorMsg = exception.Message });
            }
            catch (Exception ex)
            {
                CyvovelHelper.WriteInfoMessage(ex.Message);
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                this.OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Fail) { ErrorMsg = ex.Message });
            }
        }

        /// <summary>
        /// Plots all requests with one progress dialog. When an opening context is given, the
        /// active document must still be the very document it refers to, with a matching name.
        /// Otherwise the batch is refused with an InvalidOperationException, which is reported as a
        /// null-frame failure. BACKGROUNDPLOT is handled as in the single-frame overload.
        /// </summary>
        public void Print(List<PlotRequest> frameBlock, string deviceName, string styleSheet,
            Core.Entity.BatchDrawingOpen opening = null)
        {
            EnsureOutputAuthorized();
            //保存用户设置的后台打印变量(注：为防止打印的时候提示是否继续打印)
            short bkgCMD = 0;
            bool getBackGround = GetUserBackgroundPlot(out bkgCMD);
            if (getBackGround)
            {
                SetBackgroundPlot(0);
            }
            try
            {
                Document acDoc = EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                // acDoc == null is tested only when opening is given. Without an opening context,
                // a missing active document fails at acDoc.Editor and ends up in the generic catch
                // below.
                if (opening != null &&
                    (acDoc == null || acDoc != opening.Document || !opening.Matches(acDoc.Name)))
                {
                    throw new InvalidOperationException("活动文档已改变，已取消本文件输出");
                }
                Editor ed = acDoc.Editor;
                // This lock is held across SetFrameNotPlottable and the whole batch. InternalPrint
                // and SetFrameNotPlottable take their own nested locks inside it.
                using (DocumentLock documentLock = acDoc.LockDocument())
                {
                    SetFrameNotPlottable();
                    this.InternalPrint(frameBlock, deviceName, styleSheet);
                }

                this.OnBatchPrintEnd?.Invoke(this, new EventArgs());
            }
            catch (YCTPrintException exception)
            {
                CyvovelHelper.WriteInfoMessage(GetPrintErrorMessage(exception));
                Logger.Default.ErrorFormat("Fail to plot,{0}", exception);
                new ExceptionAnalyticsItem(exception).UploadAsync();
                this.OnPrindEnd?.Invoke(this, new PrintResultArg(exception.Block, PrintResultArg.Status.Fail) { ErrorMsg = GetPrintErrorMessage(exception) });
            }
            catch (Exception ex)
            {
                CyvovelHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                this.OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Fail) { ErrorMsg = GetPrintErrorMessage(ex) });
            }
            finally
            {
                if (getBackGround)
                {
                    SetBackgroundPlot(bkgCMD);
                }
            }

        }
        /// <summary>
        /// Shows the requests in the preview engine, one sheet at a time. Unlike Print, it does not
        /// check authorization or change BACKGROUNDPLOT. Errors follow the same two-branch
        /// reporting as Print.
        /// </summary>
        public void Preview(List<PlotRequest> frameBlock, string deviceName, string styleSheet)
        {
            try
            {
                Document acDoc = EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Editor ed = acDoc.Editor;
                using (DocumentLock documentLock = acDoc.LockDocument())
                {
                    SetFrameNotPlottable();
                    this.InternalPrint(frameBlock, deviceName, styleSheet, true);
                }

                this.OnBatchPrintEnd?.Invoke(this, new EventArgs());
            }
            catch (YCTPrintException exception)
            {
                CyvovelHelper.WriteInfoMessage(GetPrintErrorMessage(exception));
                Logger.Default.ErrorFormat("Fail to plot,{0}", exception);
                new ExceptionAnalyticsItem(exception).UploadAsync();
                this.OnPrindEnd?.Invoke(this, new PrintResultArg(exception.Block, PrintResultArg.Status.Fail) { ErrorMsg = GetPrintErrorMessage(exception) });
            }
            catch (Exception ex)
            {
                CyvovelHelper.WriteInfoMessage(GetPrintErrorMessage(ex));
                Logger.Default.ErrorFormat("Fail to plot,{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                this.OnPrindEnd?.Invoke(this, new PrintResultArg(null, PrintResultArg.Status.Fail) { ErrorMsg = GetPrintErrorMessage(ex) });
            }

        }

        /// <summary>
        /// Returns the active database's file name, reached through the editor's document.
        /// </summary>
        public string getDwgFileName()
        {
            return EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.Document.Database.Filename;
        }

        /// <summary>
        /// Returns the active document's Name, which is what the batch plot passes to the engine as
        /// the document name.
        /// </summary>
        public string getDwgName()
        {
            return EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Name;
        }

        /// <summary>
        /// 设置图框为不可打印
        /// </summary>
        private void SetFrameNotPlottable()
        {
            // The frame layer "tormetro" is set not to plot before every output, so frame outlines
            // on it never appear. Failures here are logged and do not stop plotting.
            try
            {
                // Without an active document the working database is used, and no lock is taken
                // because there is no document to lock.
                Document acDoc = EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Database oldDb = null;
                DocumentLock docLock = null;
                if (acDoc == null)
                {
                    oldDb = HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    docLock = acDoc.LockDocument();
                    oldDb = acDoc.Database;
                }
                try
                {
                    // The transaction is committed in the finally, so the layer change is kept
                    // even if later lookups throw. Nothing in this class makes the layer plottable
                    // again afterwards, so the flag stays in the drawing.
                    using (Transaction trans = oldDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The layer table is opened for write with the erased and locked flags
                            // set, so the lookup works even when "tormetro" is on a locked layer
                            // state.
                            using (LayerTable table = trans.GetObject(oldDb.LayerTableId, OpenMode.ForWrite, true, true) as LayerTable)
                            {
                                //找到图框的图层，并将图层设置为不可打印
                                if (table.Has("tormetro"))
                                {
                                    using (LayerTableRecord layer = trans.GetObject(table["tormetro"], OpenMode.ForWrite, true, true) as LayerTableRecord)
                                    {
                                        layer.IsPlottable = false;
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
                    // The lock is released only when this method took it, that is, when an active
                    // document existed.
                    if (docLock != null)
                    {
                        docLock.Dispose();
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Default.Error(exception);
                new ExceptionAnalyticsItem(exception).UploadAsync();
            }
        }
        /// <summary>
        /// 设置后台打印变量
        /// (注：为防止打印的时候提示是否继续打印)
        /// </summary>
        private void SetBackgroundPlot(short val)
        {
            try
            {

                // A failure to set the variable is logged and uploaded but not thrown, so plotting
                // goes on with the current background setting.
                EvnoTec.ZaldeLix.ApplicationServices.Application.SetSystemVariable("BACKGROUNDPLOT", val);

            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// Returns true only when the variable was read and unboxed as a short. Any failure,
        /// including a value boxed as another type, leaves val at 0, returns false and is logged.
        /// </summary>
        private bool GetUserBackgroundPlot(out short val)
        {
            val = 0;
            try
            {
                var value = EvnoTec.ZaldeLix.ApplicationServices.Application.GetSystemVariable("BACKGROUNDPLOT");
                val = (short)value;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            return false;
        }



        /// <summary>
        /// A null or empty request list returns at once without raising any event. The caller still
        /// raises OnBatchPrintEnd afterwards.
        /// </summary>
        private void InternalPrint(List<PlotRequest> frameBlock, string deviceName, string styleSheet, bool preview = false)
        {
            if (frameBlock == null || frameBlock.Count < 1)
            {
                return;
            }
            Document acDoc = EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock documentLock = acDoc.LockDocument())
            {
                Database acCurDb = acDoc.Database;

                // Preview and plot both run under the same document lock. The only difference is
                // which batch routine receives the requests.
                if (preview)
                {
                    this.BatchPreview(frameBlock, acDoc, acCurDb, deviceName, styleSheet);
                    return;
                }
                this.BatchPlot(frameBlock, acDoc, deviceName, acCurDb, styleSheet);
            }
        }

        /// <summary>
        /// Works out, for one frame, the paper name, paper direction and extra clockwise turn, then
        /// builds the FramePlotView that holds the document changes needed for that turn.
        /// mediaNames is shared by every frame of one batch. It maps a frame's size key to the
        /// chosen canonical paper and direction, so a repeated size is searched only once.
        /// originalDirection asks for no turn at all and is used for the one retry below.
        /// </summary>
        private FramePlotView CreateFramePlotView(Database database, FrameBlock frameBlock, string deviceName,
            Dictionary<string, KeyValuePair<string, DirectionMode>> mediaNames, bool postRotation = false,
            bool preview = false, PlotProgressDialog progress = null, bool originalDirection = false)
        {
            string extension = ComputeExt(deviceName);
            // wrapPaper is only ever true when a turn is allowed. Examples: a .dwf or .plt output
            // is always wrapped; a preview of .svg or .eps, or of any format OutputPostRotation
            // supports, is wrapped; a plain plot to .pdf that is not a preview is not wrapped.
            bool wrapPaper = !originalDirection && (IsDwfOrPlt(extension) ||
                preview && (OutputPostRotation.Supports(extension) || extension == ".svg" || extension == ".eps"));
            string mediaName;
            DirectionMode directionMode;
            int clockwiseDegrees;
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                LayoutManager manager = LayoutManager.Current;
                Layout layout = (Layout)transaction.GetObject(manager.GetLayoutId(manager.CurrentLayout), OpenMode.ForRead);
                // The page settings are a temporary copy of the current layout's settings,
                // disposed at the end of this block. Media searching here therefore changes
                // nothing in the drawing.
                using (PlotSettings settings = new PlotSettings(layout.ModelType))
                {
                    settings.CopyFrom(layout);
                    // For a frame with media name A3 and size 420 x 297, the key reads "YCT A3
                    // (420.00 x 297.00 <mm text>)". Raster devices replace this with the helper's
                    // raster media name, because they use their own paper list.
                    string mediaKey = string.Format("YCT {0} ({1:F2} x {2:F2} {3})",
                        frameBlock.Frame.MediaName,
                        frameBlock.Frame.MeasurementWithDirection.Width,
                        frameBlock.Frame.MeasurementWithDirection.Height,
                        Core.Properties.Resources.mm);
                    bool rasterDevice = IsRasterDevice(deviceName);
                    if (rasterDevice)
                    {
                        mediaKey = PlotterConfigHelper.GetRasterMediaName(frameBlock.Frame.MediaName,
                            frameBlock.Frame.MeasurementWithDirection);
                    }
                    KeyValuePair<string, DirectionMode> media;
                    // A cache miss runs the full search, and its result is stored even when the
                    // name is empty. Later frames with the same key then fail at once with the
                    // same message.
                    if (!mediaNames.TryGetValue(mediaKey, out media))
                    {
                        mediaName = GetMediaName(frameBlock, settings, deviceName, out directionMode);
                        media = new KeyValuePair<string, DirectionMode>(mediaName, directionMode);
                        mediaNames[mediaKey] = media;
                    }
                    mediaName = media.Key;
                    directionMode = media.Value;
                    // An empty name means no pass of SearchUserDefineMedia matched, so the frame
                    // cannot be plotted and is reported with a YCTPrintException that names it.
                    if (string.IsNullOrEmpty(mediaName))
                    {
                        throw new YCTPrintException(frameBlock, "无法找到合适的打印尺寸，可以修改图幅为标准尺寸或打印格式存在的尺寸");
                    }
                    PlotSettingsValidator.Current.SetPlotConfigurationName(settings, deviceName, mediaName);
                    SetPlotPaperUnits(settings);
                    // Read after the device, paper and millimetre units are set, so the size
                    // matches the paper that will actually be used.
                    Point2d paperSize = settings.PlotPaperSize;
                    Rectangle plotRegion = ComputePlotRegion(frameBlock);
                    double angle;
                    // When the frame geometry reports a rotation in the XY plane, plotting uses
                    // the geometry's own width and height at the origin instead of the
                    // world-aligned frame bounds.
                    bool aligned = frameBlock.Geometry.TryGetXYRotation(out angle);
                    if (aligned)
                    {
                        // quarterTurn is true when the angle is closest to an odd multiple of 90
                        // degrees. For example, 1.58 rad rounds to 1, -1.57 rad rounds to -1 and
                        // gives 1 after Math.Abs, and 3.1 rad rounds to 2. In the first two cases
                        // a 420 x 297 frame becomes a 297 x 420 region.
                        bool quarterTurn = Math.Abs(Math.Round(angle / (Math.PI / 2)) % 2) == 1;
                        plotRegion = new Rectangle
                        {
                            LeftBottom = new Point3D(0, 0, 0),
                            RightTop = new Point3D(
                                quarterTurn ? frameBlock.Geometry.Height : frameBlock.Geometry.Width,
                                quarterTurn ? frameBlock.Geometry.Width : frameBlock.Geometry.Height,
                                0)
                        };
                    }
                    // An aligned frame has already had its quarter turns folded into the region's
                    // shape, so Rotation0 is passed for it instead of the frame's own rotation.
                    PlotRotation plotRotation = GetPlotRotation(plotRegion,
                        aligned ? Rotation.Rotation0 : frameBlock.Rot, directionMode);
                    // When the paper is turned a quarter, its width and height are swapped before
                    // they go to the policy, so the policy sees the paper as it lies under the
                    // plot.
                    bool paperTurned = plotRotation == PlotRotation.Degrees090 || plotRotation == PlotRotation.Degrees270;
                    // No extra turn is asked for when the output is rotated after plotting
                    // (postRotation) or when this is the original-direction retry. In every other
                    // case the policy decides from the user's rotation settings, the frame
                    // rotation and whether it is an A4 frame.
                    clockwiseDegrees = postRotation || originalDirection
                        ? 0
                        : PlotRotationPolicy.GetClockwiseDegrees(
                            YCTSettings.Instance.PdfXuanzhuan,
                            YCTSettings.Instance.PdfXuanzhuanFangxiang,
                            YCTSettings.Instance.PlotRotationAngle,
                            frameBlock.Rot,
                            "A4".Equals(frameBlock.Frame.DisplayName),
                            paperTurned ? paperSize.Y : paperSize.X,
                            paperTurned ? paperSize.X : paperSize.Y);
                    // Raster paper has a fixed orientation, so for an aligned frame the paper is
                    // chosen again to match the final on-screen shape. An extra 90 or 270 degree
                    // turn flips it. For example, a 420 x 297 region with a 90 degree turn needs
                    // portrait paper, so the size is looked up as 297 x 420.
                    if (rasterDevice && aligned)
                    {
                        bool landscape = plotRegion.RightTop.X - plotRegion.LeftBottom.X >
                                         plotRegion.RightTop.Y - plotRegion.LeftBottom.Y;
                        if (clockwiseDegrees == 90 || clockwiseDegrees == 270)
                        {
                            landscape = !landscape;
                        }
                        System.Drawing.Size size = frameBlock.Frame.MeasurementWithDirection;
                        if (size.Width > size.Height != landscape)
                        {
                            size = new System.Drawing.Size(size.Height, size.Width);
                        }
                        string rasterMediaName = PlotterConfigHelper.GetRasterMediaName(frameBlock.Frame.MediaName, size);
                        // The re-chosen raster paper is cached under its own raster name and
                        // marked Landscape or Portrait from the computed shape, not from the
                        // parsed paper size.
                        if (!mediaNames.TryGetValue(rasterMediaName, out media))
                        {
                            string canonicalName = FindRasterMedia(settings, rasterMediaName);
                            if (canonicalName == null)
                            {
                                throw new YCTPrintException(frameBlock, "无法找到转正后的栅格纸张，请重新生成打印格式");
                            }
                            media = new KeyValuePair<string, DirectionMode>(canonicalName,
                                landscape ? DirectionMode.Landscape : DirectionMode.Portrait);
                            mediaNames[rasterMediaName] = media;
                        }
                        mediaName = media.Key;
                        directionMode = media.Value;
                    }
                }
            }
            // A cancel pressed during media search is honoured before any document change is made.
            // The exception reaches ForeachPlot or BatchPreview as a cancellation.
            if (progress != null && (progress.IsPlotCancelled || progress.IsSheetCancelled))
            {
                throw new OperationCanceledException();
            }
            // FramePlotView may change views, layouts or OLE frames in its constructor. If it
            // cannot build the turned layout, it undoes its own changes before throwing
            // LayoutRotationPreparationException.
            try
            {
                return new FramePlotView(database, frameBlock, mediaName, directionMode, clockwiseDegrees,
                    wrapPaper, originalDirection, extension == ".svg" || extension == ".eps");
            }
            catch (LayoutRotationPreparationException exception)
            {
                Logger.Default.Error("布局转向准备失败，已完整恢复，尝试一次原方向输出", exception.InnerException);
                if (progress != null && (progress.IsPlotCancelled || progress.IsSheetCancelled))
                {
                    throw new OperationCanceledException();
                }
                // An InvalidOperationException's message is shown as it stands, since the layout
                // checks throw it with user-facing text. Other causes get a generic message
                // through ExceptionHelper.
                string reason = exception.InnerException is InvalidOperationException
                    ? exception.InnerException.Message
                    : ExceptionHelper.GetOperationErrorMessage(exception.InnerException, "无法准备布局转向");
                if (preview)
                {
                    string message = "当前预览为原方向，未完成请求的转向：" + reason;
                    CyvovelHelper.WriteInfoMessage(message);
                    EvnoTec.ZaldeLix.ApplicationServices.Application.ShowAlertDialog(message);
                }
                // The retry passes originalDirection = true. That makes wrapPaper false and the
                // turn 0, and FramePlotView throws LayoutRotationPreparationException only when
                // wrapPaper is set, so the recursion goes at most one level deep. A fresh cache
                // keeps the retry's media lookups out of the batch's shared cache.
                FramePlotView plotView = CreateFramePlotView(database, frameBlock, deviceName,
                    new Dictionary<string, KeyValuePair<string, DirectionMode>>(),
                    postRotation, preview, progress, true);
                // ForeachPlot copies this reason into the success result and logs a warning, so
                // the user learns that the output kept its original direction.
                plotView.RotationFallbackReason = reason;
                return plotView;
            }
        }

        private static bool IsDwfOrPlt(string extension)
        {
            // Compared without regard to case, so ".DWF" and ".dwf" both count.
            return string.Equals(extension, ".dwf", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(extension, ".plt", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fills acPlSet for a window plot of one frame: device and paper, millimetre units, a
        /// window in display coordinates, centred scale-to-fit, line weight and style options,
        /// rotation and style sheet. For aligned frames the window is taken from the frame corners
        /// as they appear after FramePlotView's changes, not from plotRegion.
        /// </summary>
        private void ConfigValidator(PlotSettings acPlSet, Layout acLayout, string deviceName, string mediaName,
            string styleSheet, Rectangle plotRegion, FrameBlock frameBlock, DirectionMode directionMode,
            FramePlotView plotView)
        {
            bool aligned = plotView.Aligned;
            PlotSettingsValidator validator = PlotSettingsValidator.Current;
            validator.SetPlotConfigurationName(acPlSet, deviceName, mediaName);
            // Choosing a device can reset the paper units, so millimetres are applied again
            // whenever the new configuration did not keep them.
            if (acPlSet.PlotPaperUnits != PlotPaperUnit.Millimeters)
            {
                SetPlotPaperUnits(acPlSet);
                Logger.Default.InfoFormat("SetPlotConfigurationName SetPlotPaperUnits PlotSettings:{0}", acPlSet.PlotPaperUnits.ToString());
            }
            try
            {
                Logger.Default.InfoFormat("Plot media selected; Device:{0}; Media:{1}; PaperSize:{2}; PlotPaperUnits:{3}",
                    deviceName, mediaName, acPlSet.PlotPaperSize, acPlSet.PlotPaperUnits);
            }
            catch (Exception exception)
            {
                Logger.Default.DebugFormat("读取打印纸张诊断失败:{0}", exception);
            }
            using (ViewTableRecord view = EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView())
            {
                Extents3d extents = new Extents3d(
                    new Point3d(plotRegion.LeftBottom.X, plotRegion.LeftBottom.Y, 0),
                    new Point3d(plotRegion.RightTop.X, plotRegion.RightTop.Y, 0));
                // This builds the world-to-display matrix of the current view: the view plane from
                // its direction, moved to the target, turned by the negative twist, and then
                // inverted. Plot windows are given in display coordinates, so region corners must
                // pass through it.
                Matrix3d worldToView = Matrix3d.PlaneToWorld(view.ViewDirection);
                worldToView = Matrix3d.Displacement(view.Target - Point3d.Origin) * worldToView;
                worldToView = Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target) * worldToView;
                worldToView = worldToView.Inverse();
                if (aligned)
                {
                    // Each frame corner is first mapped by ToPlotCoordinates (identity unless a
                    // layout was moved) and then into display coordinates. The window grows to
                    // hold all corners, so a slightly tilted frame is fully covered.
                    Point3D[] corners = frameBlock.Geometry.Corners;
                    Point3d first = plotView.ToPlotCoordinates(corners[0]).TransformBy(worldToView);
                    extents = new Extents3d(first, first);
                    for (int index = 1; index < corners.Length; index++)
                    {
                        extents.AddPoint(plotView.ToPlotCoordinates(corners[index]).TransformBy(worldToView));
                    }
                    // The region is replaced by the window's size at the origin, so the rotation
                    // choice below is made from the frame's shape as it appears on screen.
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
                    // An unaligned frame's box is transformed as a whole. Without a twist or a
                    // non-plan direction, this is just a shift by the view target.
                    extents.TransformBy(worldToView);
                }
                validator.SetPlotWindowArea(acPlSet, new Extents2d(
                    extents.MinPoint.X, extents.MinPoint.Y, extents.MaxPoint.X, extents.MaxPoint.Y));
            }
            validator.SetPlotType(acPlSet, PlotType.Window);
            validator.SetPlotCentered(acPlSet, true);
            validator.SetUseStandardScale(acPlSet, true);
            validator.SetStdScaleType(acPlSet, StdScaleType.ScaleToFit);
            acPlSet.ScaleLineweights = YCTSettings.Instance.ScaleLineweights;
            // RefreshLists can reset the units again, which is why millimetres are checked a
            // second time after it.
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
            // An aligned frame on a raster device gets no plot rotation, because its raster paper
            // was already chosen in the final orientation in CreateFramePlotView. Every other case
            // fits the region to the paper direction.
            validator.SetPlotRotation(acPlSet, aligned && IsRasterDevice(deviceName)
                ? PlotRotation.Degrees000
                : GetPlotRotation(plotRegion, aligned ? Rotation.Rotation0 : frameBlock.Rot, directionMode));
            SetCurrentStyleSheet(validator, acPlSet, styleSheet);
            validator.SetZoomToPaperOnUpdate(acPlSet, true);
        }

        private void SetCurrentStyleSheet(PlotSettingsValidator acPlSetVdr, PlotSettings acPlSet, string styleSheet)
        {
            try
            {
                // A style sheet the device cannot use is only logged, so the plot proceeds with
                // whatever style the settings already had.
                acPlSetVdr.SetCurrentStyleSheet(acPlSet, styleSheet);
            }
            catch (Exception exception)
            {
                Logger.Default.Error("打印样式设置失败：" + styleSheet, exception);
            }
        }

        /// <summary>
        /// This picks the plot rotation that fits the region's shape to the media direction. For
        /// example, a 420x297 region on Vertical media gives 90°, or 270° when the frame rotation
        /// is Rotation270. A square region always gives 0°.
        /// </summary>
        private PlotRotation GetPlotRotation(Rectangle plotRegion, Rotation rotation, DirectionMode directionMode)
        {
            // Any direction other than Portrait, including None, is handled as Landscape.
            DirectionMode mode = directionMode == DirectionMode.Portrait ? DirectionMode.Portrait : DirectionMode.Landscape;
            // The region size is rounded to whole units before comparing. For example, 420.4 x
            // 420.3 becomes 420 x 420, counts as square and gets 0 degrees, even if the frame is
            // tilted.
            System.Drawing.Size size = new System.Drawing.Size(
                (int)(Math.Abs(plotRegion.RightTop.X - plotRegion.LeftBottom.X) + 0.5),
                (int)(Math.Abs(plotRegion.RightTop.Y - plotRegion.LeftBottom.Y) + 0.5));
            if (size.Width > size.Height)
            {
                if (mode == DirectionMode.Portrait)
                {
                    // Only Rotation270 and Rotation180 change the result. Rotation90 gets the same
                    // answer as Rotation0.
                    return rotation == Rotation.Rotation270 ? PlotRotation.Degrees270 : PlotRotation.Degrees090;
                }
                return rotation == Rotation.Rotation180 ? PlotRotation.Degrees180 : PlotRotation.Degrees000;
            }
            if (size.Width < size.Height)
            {
                if (mode == DirectionMode.Landscape)
                {
                    return rotation == Rotation.Rotation270 ? PlotRotation.Degrees270 : PlotRotation.Degrees090;
                }
                return rotation == Rotation.Rotation180 ? PlotRotation.Degrees180 : PlotRotation.Degrees000;
            }
            return PlotRotation.Degrees000;
        }

        /// <summary>
        /// Maps each frame rotation to the next quarter turn, with Rotation270 wrapping to 0
        /// degrees. Any other enum value throws ArgumentOutOfRangeException.
        /// </summary>
        private PlotRotation GetPlotRotation(Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotation0:
                    return PlotRotation.Degrees090;
                case Rotation.Rotation90:
                    return PlotRotation.Degrees180;
                case Rotation.Rotation180:
                    return PlotRotation.Degrees270;
                case Rotation.Rotation270:
                    return PlotRotation.Degrees000;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Builds the page setup that one plot overrides with. It opens the current layout for
        /// write and forces the layout's own paper units to millimetres, a change that stays with
        /// the layout. It copies the layout into new settings named "YCTPageSetup", puts them in
        /// the drawing's plot-settings dictionary and registers them with the caller's transaction,
        /// so they live as long as that transaction commits.
        /// </summary>
        private PlotSettings ConfigPlotSetting(Database acCurDb, Transaction acTrans, out Layout acLayout, out bool createNew)
        {
            PlotSettings acPlSet = null;
            createNew = false;
            LayoutManager manager = LayoutManager.Current;
            acLayout = acTrans.GetObject(manager.GetLayoutId(manager.CurrentLayout), OpenMode.ForWrite) as Layout;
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

        private void SetPlotPaperUnits(PlotSettings plotSet)
        {
            // Pixel units are left alone, since raster devices measure their paper in pixels. All
            // other units are forced to millimetres, and a failure is only logged.
            if (plotSet.PlotPaperUnits == PlotPaperUnit.Pixels)
            {
                return;
            }
            try
            {
                PlotSettingsValidator.Current.SetPlotPaperUnits(plotSet, PlotPaperUnit.Millimeters);
            }
            catch (Exception exception)
            {
                Logger.Default.Error("SetPlotPaperUnits", exception);
            }
        }

        private string GetMediaName(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName, out DirectionMode directionMode)
        {
            return SearchUserDefineMedia(frameBlock, acPlSet, deviceName, out directionMode);
        }

        private static bool IsRasterDevice(string deviceName)
        {
            // Only the file name without its extension is compared, without regard to case, so a
            // full path to a device configuration matches the same way as the bare name.
            string name = Path.GetFileNameWithoutExtension(deviceName);
            return string.Equals(name, Devices.ZPNG, StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(name, Devices.ZJPG, StringComparison.OrdinalIgnoreCase);
        }

        private static string FindRasterMedia(PlotSettings settings, string localName)
        {
            PlotSettingsValidator validator = PlotSettingsValidator.Current;
            // Scans the device's canonical paper names and returns the first one whose localized
            // name equals localName, ignoring case. It returns null when none matches.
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
        /// Finds a canonical paper name on deviceName for the frame by trying a fixed series of
        /// passes. It stops at the first paper that matches and has a readable size, and sets
        /// directionMode from that paper's parsed size (wider than tall is Landscape, otherwise
        /// Portrait). When every pass fails, it returns an empty string with DirectionMode.None,
        /// which the caller turns into an error.
        /// </summary>
        private string SearchUserDefineMedia(FrameBlock frameBlock, PlotSettings acPlSet, string deviceName, out DirectionMode directionMode)
        {
            System.Drawing.Size frameSize = frameBlock.Frame.MeasurementWithDirection;
            string searchName = string.Format("YCT {0} ({1:F2} x {2:F2} {3})",
                frameBlock.Frame.MediaName, frameSize.Width, frameSize.Height, Core.Properties.Resources.mm);
            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}; Device:{1}", searchName, deviceName);
            // Raster devices skip the passes below. Direction comes from the frame size itself,
            // and the paper must match the helper's raster media name exactly.
            if (IsRasterDevice(deviceName))
            {
                directionMode = frameSize.Width > frameSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                PlotSettingsValidator.Current.SetPlotConfigurationName(acPlSet, deviceName, null);
                return FindRasterMedia(acPlSet, PlotterConfigHelper.GetRasterMediaName(frameBlock.Frame.MediaName, frameSize));
            }
            PlotSettingsValidator validator = PlotSettingsValidator.Current;
            // The device list is refreshed only when it has not been loaded, so the configuration
            // call below can find deviceName.
            if (validator.GetPlotDeviceList() == null)
            {
                validator.RefreshLists(acPlSet);
            }
            validator.SetPlotConfigurationName(acPlSet, deviceName, null);
            if (acPlSet.PlotPaperUnits != PlotPaperUnit.Millimeters)
            {
                SetPlotPaperUnits(acPlSet);
                Logger.Default.InfoFormat("SearchUserDefineMedia SetPlotPaperUnits PlotSettings:{0}", acPlSet.PlotPaperUnits.ToString());
            }
            // Maps every canonical name to its localized name once, so the passes below compare
            // against the text the user sees without asking the validator again.
            var mediaNames = new Dictionary<string, string>();
            foreach (string canonicalName in validator.GetCanonicalMediaNameList(acPlSet))
            {
                mediaNames[canonicalName] = validator.GetLocaleMediaName(acPlSet, canonicalName);
            }
            Logger.Default.InfoFormat("MediaNameList:{0}", mediaNames.Count);

            // Pass 1 looks for the exact localized name built from the frame's media name and
            // size, ignoring case.
            foreach (var media in mediaNames)
            {
                if (media.Value.Equals(searchName, StringComparison.OrdinalIgnoreCase))
                {
                    System.Drawing.SizeF mediaSize = GetMediaSize(media.Value);
                    if (mediaSize != System.Drawing.SizeF.Empty)
                    {
                        directionMode = mediaSize.Width > mediaSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                        return media.Key;
                    }
                }
            }

            // Pass 2 matches any paper whose name contains the size part alone. For a 420 x 297
            // frame that is " (420.00 x 297.00 <mm text>)", whatever the prefix.
            searchName = string.Format(" ({0:F2} x {1:F2} {2})", frameSize.Width, frameSize.Height, Core.Properties.Resources.mm);
            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}", searchName);
            foreach (var media in mediaNames)
            {
                if (media.Value.LastIndexOf(searchName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    System.Drawing.SizeF mediaSize = GetMediaSize(media.Value);
                    if (mediaSize != System.Drawing.SizeF.Empty)
                    {
                        directionMode = mediaSize.Width > mediaSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                        return media.Key;
                    }
                }
            }

            // Pass 3 matches the parsed paper size to the frame size in the same orientation,
            // within 1e-6.
            foreach (var media in mediaNames)
            {
                System.Drawing.SizeF mediaSize = GetMediaSize(media.Value);
                if (mediaSize != System.Drawing.SizeF.Empty &&
                    UtilityHelper.DoubleEqual(mediaSize.Width, frameSize.Width, 1e-6) &&
                    UtilityHelper.DoubleEqual(mediaSize.Height, frameSize.Height, 1e-6))
                {
                    directionMode = mediaSize.Width > mediaSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                    return media.Key;
                }
            }

            // Pass 4 repeats pass 3 but compares the short and long sides, so 297 x 420 paper
            // matches a 420 x 297 frame. The direction then comes from the paper, not from the
            // frame.
            foreach (var media in mediaNames)
            {
                System.Drawing.SizeF mediaSize = GetMediaSize(media.Value);
                if (mediaSize != System.Drawing.SizeF.Empty &&
                    UtilityHelper.DoubleEqual(Math.Min(mediaSize.Width, mediaSize.Height), Math.Min(frameSize.Width, frameSize.Height), 1e-6) &&
                    UtilityHelper.DoubleEqual(Math.Max(mediaSize.Width, mediaSize.Height), Math.Max(frameSize.Width, frameSize.Height), 1e-6))
                {
                    directionMode = mediaSize.Width > mediaSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                    return media.Key;
                }
            }

            // Pass 5 looks for the frame's display name followed by " (" anywhere in the paper
            // name.
            searchName = string.Format("{0} (", frameBlock.Frame.DisplayName);
            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}", searchName);
            foreach (var media in mediaNames)
            {
                if (media.Value.IndexOf(searchName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    System.Drawing.SizeF mediaSize = GetMediaSize(media.Value);
                    if (mediaSize != System.Drawing.SizeF.Empty)
                    {
                        directionMode = mediaSize.Width > mediaSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                        return media.Key;
                    }
                }
            }

            // Pass 6 does the same with the frame's media name.
            searchName = string.Format("{0} (", frameBlock.Frame.MediaName);
            Logger.Default.InfoFormat("Begin SearchUserDefineMedia:{0}", searchName);
            foreach (var media in mediaNames)
            {
                if (media.Value.IndexOf(searchName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    System.Drawing.SizeF mediaSize = GetMediaSize(media.Value);
                    if (mediaSize != System.Drawing.SizeF.Empty)
                    {
                        directionMode = mediaSize.Width > mediaSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                        return media.Key;
                    }
                }
            }

            Logger.Default.InfoFormat("Begin SearchNoPadding:{0}", searchName);
            // Passes 7 and 8 take the print padding off the frame size and allow 1 unit of
            // difference. For example, a 430 x 307 frame with 10 units of horizontal and vertical
            // padding matches 420 x 297 paper, or 297 x 420 paper in pass 8.
            System.Drawing.SizeF noPadding = new System.Drawing.SizeF(
                frameSize.Width - YCTSettings.Instance.PrintSettings.Padding.Horizontal,
                frameSize.Height - YCTSettings.Instance.PrintSettings.Padding.Vertical);
            foreach (var media in mediaNames)
            {
                System.Drawing.SizeF mediaSize = GetMediaSize(media.Value);
                if (mediaSize != System.Drawing.SizeF.Empty &&
                    UtilityHelper.DoubleEqual(mediaSize.Width, noPadding.Width, 1) &&
                    UtilityHelper.DoubleEqual(mediaSize.Height, noPadding.Height, 1))
                {
                    directionMode = mediaSize.Width > mediaSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                    Logger.Default.InfoFormat("search media name: {0}", media.Value);
                    return media.Key;
                }
            }

            foreach (var media in mediaNames)
            {
                System.Drawing.SizeF mediaSize = GetMediaSize(media.Value);
                if (mediaSize != System.Drawing.SizeF.Empty &&
                    UtilityHelper.DoubleEqual(Math.Min(mediaSize.Width, mediaSize.Height), Math.Min(noPadding.Width, noPadding.Height), 1) &&
                    UtilityHelper.DoubleEqual(Math.Max(mediaSize.Width, mediaSize.Height), Math.Max(noPadding.Width, noPadding.Height), 1))
                {
                    directionMode = mediaSize.Width > mediaSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                    Logger.Default.InfoFormat("search media name: {0}", media.Value);
                    return media.Key;
                }
            }

            Logger.Default.InfoFormat("Begin SearchStandardMediaName:{0}", searchName);
            // Pass 9 takes a paper whose localized name contains the frame's standard media name.
            // Pass 10 then requires that name to equal the canonical name exactly.
            foreach (var media in mediaNames)
            {
                if (media.Value.Contains(frameBlock.Frame.StandardMediaName))
                {
                    System.Drawing.SizeF mediaSize = GetMediaSize(media.Value);
                    if (mediaSize != System.Drawing.SizeF.Empty)
                    {
                        directionMode = mediaSize.Width > mediaSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                        return media.Key;
                    }
                }
            }

            foreach (var media in mediaNames)
            {
                if (media.Key.Equals(frameBlock.Frame.StandardMediaName))
                {
                    System.Drawing.SizeF mediaSize = GetMediaSize(media.Value);
                    if (mediaSize != System.Drawing.SizeF.Empty)
                    {
                        directionMode = mediaSize.Width > mediaSize.Height ? DirectionMode.Landscape : DirectionMode.Portrait;
                        return media.Key;
                    }
                }
            }

            directionMode = DirectionMode.None;
            return string.Empty;
        }

        private System.Drawing.SizeF GetMediaSize(string localMedia)
        {
            // The size is read from the last parenthesised part of the name. If there is none, or
            // it holds fewer than four characters, the size comes from
            // PlotterConfigHelper.GetPaperSize instead.
            int open = localMedia.LastIndexOf('(');
            int close = localMedia.LastIndexOf(')');
            if (open < 0 || close < 0 || close - open < 5)
            {
                return PlotterConfigHelper.GetPaperSize(localMedia);
            }
            // The unit texts are removed before splitting on 'x' or 'X'. For example, "ISO A3
            // (420.00 x 297.00 MM)" leaves "420.00 x 297.00 ", which splits into 420 and 297.
            // Anything that does not give exactly two numbers returns SizeF.Empty, which every
            // search pass skips.
            string[] parts = localMedia.Substring(open + 1, close - open - 1)
                .Replace(Core.Properties.Resources.mm, "")
                .Replace("mm", "")
                .Replace("MM", "")
                .Replace(Core.Properties.Resources.yingcun, "")
                .Replace("in", "")
                .Replace("IN", "")
                .Replace(Core.Properties.Resources.xiangsu, "")
                .Replace("px", "")
                .Replace("PX", "")
                .Split(new[] { 'x', 'X' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                return System.Drawing.SizeF.Empty;
            }
            float width = 0;
            float height = 0;
            if (float.TryParse(parts[0].Trim(), out width) && float.TryParse(parts[1], out height))
            {
                return new System.Drawing.SizeF(width, height);
            }
            return System.Drawing.SizeF.Empty;
        }

        private Rectangle ComputePlotRegion(FrameBlock frameBlock)
        {
            // For quarter-turned frames, width and height are swapped from the world bounds, so
            // that width always runs along the frame's own X axis.
            Rectangle bounds = frameBlock.FrameBounds;
            double width = 0;
            double height = 0;
            Point3D position = frameBlock.Position;
            if (frameBlock.Rot == Rotation.Rotation0 || frameBlock.Rot == Rotation.Rotation180)
            {
                width = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
                height = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
            }
            else
            {
                width = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
                height = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
            }
            // Position is the corner the region is built from, and the rotation decides which
            // corner that is. For example, Position (100, 0), Rotation90 and world bounds 297 wide
            // by 420 tall give width 420 and height 297, and a region from (-197, 0) to (100,
            // 420). An unknown rotation returns null.
            switch (frameBlock.Rot)
            {
                case Rotation.Rotation0:
                    return new Rectangle
                    {
                        LeftBottom = position,
                        RightTop = new Point3D { X = position.X + width, Y = position.Y + height, Z = position.Z }
                    };
                case Rotation.Rotation90:
                    return new Rectangle
                    {
                        LeftBottom = new Point3D { X = position.X - height, Y = position.Y, Z = position.Z },
                        RightTop = new Point3D { X = position.X, Y = position.Y + width, Z = position.Z }
                    };
                case Rotation.Rotation180:
                    return new Rectangle
                    {
                        LeftBottom = new Point3D { X = position.X - width, Y = position.Y - height, Z = position.Z },
                        RightTop = position
                    };
                case Rotation.Rotation270:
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
        /// Plots the whole batch under one visible progress dialog whose ranges equal the request
        /// count. ForeachPlot drives a separate publish engine for each frame. The finally closes
        /// the dialog even when the loop throws.
        /// </summary>
        private void BatchPlot(List<PlotRequest> plotRequest, Document acDoc, string deviceName, Database acCurDb, string styleSheet)
        {
            int count = plotRequest.Count;
            using (PlotProgressDialog acPlProgDlg = new PlotProgressDialog(false, 1, true))
            {
                acPlProgDlg.set_PlotMsgString(PlotMessageIndex.MessageCancelingCurrent, Views.Properties.Resources.Cancel);
                acPlProgDlg.set_PlotMsgString(PlotMessageIndex.MessageCanceling, Views.Properties.Resources.Cancel);
                acPlProgDlg.PlotProgressPos = 0;
                acPlProgDlg.LowerPlotProgressRange = 0;
                acPlProgDlg.UpperPlotProgressRange = count;
                acPlProgDlg.OnBeginPlot();
                acPlProgDlg.IsVisible = true;
                acPlProgDlg.OnBeginSheet();
                acPlProgDlg.LowerSheetProgressRange = 0;
                acPlProgDlg.UpperSheetProgressRange = count;
                string extension = ComputeExt(deviceName);
                acPlProgDlg.set_PlotMsgString(PlotMessageIndex.DialogTitle,
                    string.Format("{0}{1}", Core.App.AppHelper.ProductName, Views.Properties.Resources.ploting));
                try
                {
                    ForeachPlot(plotRequest, acPlProgDlg, acDoc.Name, extension, false, acCurDb, deviceName, styleSheet);
                }
                finally
                {
                    acPlProgDlg.OnEndSheet();
                    acPlProgDlg.PlotProgressPos = count;
                    acPlProgDlg.OnEndPlot();
                }
            }
        }

        public string ComputeExt(string deviceName)
        {
            // The first substring found wins, without regard to case. For example, "DWG To
            // PDF.pc3" gives ".pdf", and a name containing both "dwf" and "pdf" gives ".dwf". A
            // device with none of these names gives an empty extension.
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
        /// Shows the preview one frame at a time. Each pass builds a new preview engine whose flags
        /// offer Next only when a later sheet exists and Previous only when an earlier one exists.
        /// The status that comes back moves the index or ends the loop. Media choices are cached
        /// across passes in mediaNames. An exception from any pass leaves the loop and goes to
        /// Preview's catch.
        /// </summary>
        private void BatchPreview(List<PlotRequest> plotRequest, Document acDoc, Database acCurDb, string deviceName, string styleSheet)
        {
            int index = 0;
            bool done = false;
            var mediaNames = new Dictionary<string, KeyValuePair<string, DirectionMode>>();
            string currentSpaceName = null;
            while (!done)
            {
                // The preview engine cannot start while another plot is running, so the loop waits
                // in 100 ms steps until the host reports no plot in progress.
                if (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                {
                    Thread.Sleep(100);
                    continue;
                }
                bool spaceChanged = !string.Equals(currentSpaceName, plotRequest[index].FrameBlock.Space);
                currentSpaceName = plotRequest[index].FrameBlock.Space;
                if (spaceChanged)
                {
                    this._database.SwitchToSpaceAndZoomAll(plotRequest[index].FrameBlock.Space);
                }
                using (PlotEngine acPlEng = PlotFactory.CreatePreviewEngine(PreviewFlag(index, plotRequest.Count)))
                {
                    using (PlotProgressDialog acPlProgDlg = new PlotProgressDialog(false, 1, true))
                    {
                        acPlProgDlg.set_PlotMsgString(PlotMessageIndex.MessageCancelingCurrent, Views.Properties.Resources.Cancel);
                        acPlProgDlg.set_PlotMsgString(PlotMessageIndex.MessageCanceling, Views.Properties.Resources.Cancel);
                        acPlProgDlg.PlotProgressPos = 0;
                        acPlProgDlg.LowerPlotProgressRange = 0;
                        acPlProgDlg.UpperPlotProgressRange = plotRequest.Count;
                        acPlProgDlg.OnBeginPlot();
                        // The dialog stays hidden because the preview window is the user's
                        // interface here. It is still begun and ended around each sheet as the
                        // engine expects.
                        acPlProgDlg.IsVisible = false;
                        acPlProgDlg.OnBeginSheet();
                        acPlProgDlg.LowerSheetProgressRange = 0;
                        acPlProgDlg.UpperSheetProgressRange = plotRequest.Count;
                        PreviewEndPlotStatus status = PreviewEndPlotStatus.Normal;
                        bool createNew = false;
                        bool showPlotStyles = true;
                        try
                        {
                            using (FramePlotView plotView = CreateFramePlotView(acCurDb, plotRequest[index].FrameBlock,
                                deviceName, mediaNames, false, true, acPlProgDlg, false))
                            {
                                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                                {
                                    Logger.Default.Debug("Config Plot Setting");
                                    Layout acLayout;
                                    PlotSettings acPlSet = ConfigPlotSetting(acCurDb, acTrans, out acLayout, out createNew);
                                    showPlotStyles = acPlSet.ShowPlotStyles;
                                    // Plot styles are forced on for the preview, and later
                                    // restored only if they had been off.
                                    acPlSet.ShowPlotStyles = true;
                                    try
                                    {
                                        Rectangle plotRegion = ComputePlotRegion(plotRequest[index].FrameBlock);
                                        ConfigValidator(acPlSet, acLayout, deviceName, plotView.MediaName, styleSheet,
                                            plotRegion, plotRequest[index].FrameBlock, plotView.DirectionMode, plotView);
                                        plotRequest[index].Layout = acLayout;
                                        plotRequest[index].PlotSetting = acPlSet;
                                        try
                                        {
                                            acPlEng.BeginPlot(acPlProgDlg, null);
                                            // An empty output path is passed and preview is true,
                                            // so DoPlot checks no file and the engine writes none.
                                            // The returned status carries the user's choice in the
                                            // preview window.
                                            status = DoPlot(index, plotRequest[index], string.Empty, acPlEng, null, acDoc.Name, null, true);
                                        }
                                        finally
                                        {
                                            acPlEng.EndPlot(null);
                                        }
                                    }
                                    finally
                                    {
                                        if (!showPlotStyles)
                                        {
                                            acPlSet.ShowPlotStyles = showPlotStyles;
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
                                (plotRequest[index].PlotSetting as PlotSettings).Dispose();
                            }
                            acPlProgDlg.OnEndSheet();
                            acPlProgDlg.PlotProgressPos = plotRequest.Count;
                            acPlProgDlg.OnEndPlot();
                        }
                        // A status that matches none of the branches below leaves index and done
                        // unchanged, so the same sheet is shown again. Choosing Plot ends the
                        // preview without plotting anything here.
                        if (status == PreviewEndPlotStatus.Next)
                        {
                            index++;
                        }
                        else if (status == PreviewEndPlotStatus.Previous)
                        {
                            index--;
                        }
                        else if (status == PreviewEndPlotStatus.Normal || status == PreviewEndPlotStatus.Cancel)
                        {
                            done = true;
                        }
                        else if (status == PreviewEndPlotStatus.Plot)
                        {
                            done = true;
                        }
                    }
                }
            }
        }

        private int PreviewFlag(int plotIndex, int totalNum)
        {
            // For three sheets, index 0 gives Plot|NextSheet, index 1 gives all three flags, and
            // index 2 gives Plot|PreviousSheet. A single sheet gets Plot alone.
            PreviewEngineFlags flags = PreviewEngineFlags.Plot;
            if (plotIndex > 0)
            {
                flags |= PreviewEngineFlags.PreviousSheet;
            }
            if (plotIndex < totalNum - 1)
            {
                flags |= PreviewEngineFlags.NextSheet;
            }
            return (int)flags;
        }

        /// <summary>
        /// Plots the requests in order and raises OnPrindEnd exactly once per processed request. A
        /// per-frame failure is reported and the loop goes on. A cancel, a busy plotter, a layout
        /// that could not be restored, or an access violation sets stop, which ends the batch after
        /// that frame is reported. Errors outside the per-frame try, such as a failed space switch,
        /// leave the loop unreported here.
        /// </summary>
        private void ForeachPlot(List<PlotRequest> plotRequest, PlotProgressDialog acPlProgDlg, string docName,
            string extension, bool preview, Database acCurDb, string deviceName, string styleSheet)
        {
            int index = 0;
            var mediaNames = new Dictionary<string, KeyValuePair<string, DirectionMode>>();
            string currentSpaceName = null;
            foreach (PlotRequest request in plotRequest)
            {
                bool spaceChanged = !string.Equals(currentSpaceName, request.FrameBlock.Space);
                currentSpaceName = request.FrameBlock.Space;
                if (spaceChanged)
                {
                    this._database.SwitchToSpaceAndZoomAll(request.FrameBlock.Space);
                }
                bool stop = false;
                PendingPlotFile pendingFile = null;
                // Formats that OutputPostRotation supports are plotted unturned and rotated
                // afterwards, which is why CreateFramePlotView is asked for no extra turn when
                // this is true.
                bool postRotation = OutputPostRotation.Supports(extension);
                PrintResultArg result = null;
                string fallbackReason = null;
                string outPath = request.OutPath;
                bool showPlotStyles = true;
                try
                {
                    using (FramePlotView plotView = CreateFramePlotView(acCurDb, request.FrameBlock, deviceName,
                        mediaNames, postRotation, false, acPlProgDlg, false))
                    {
                        using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                        {
                            Logger.Default.Debug("Config Plot Setting");
                            Layout acLayout;
                            bool createNew;
                            PlotSettings acPlSet = ConfigPlotSetting(acCurDb, acTrans, out acLayout, out createNew);
                            showPlotStyles = acPlSet.ShowPlotStyles;
                            acPlSet.ShowPlotStyles = true;
                            try
                            {
                                Rectangle plotRegion = ComputePlotRegion(request.FrameBlock);
                                ConfigValidator(acPlSet, acLayout, deviceName, plotView.MediaName, styleSheet,
                                    plotRegion, request.FrameBlock, plotView.DirectionMode, plotView);
                                request.Layout = acLayout;
                                request.PlotSetting = acPlSet;
                                // Another plot in progress is checked only after the view and
                                // settings are prepared. stop is set before throwing so that the
                                // generic catch reports this frame as failed and the rest of the
                                // batch is skipped.
                                if (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                                {
                                    stop = true;
                                    throw new YCTPrintException(request.FrameBlock, "打印机忙，请关闭CAD后重试。");
                                }
                                if (acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled)
                                {
                                    throw new OperationCanceledException();
                                }
                                fallbackReason = plotView.RotationFallbackReason;
                                // Output that is rotated afterwards, and .dwf/.plt output from a
                                // layout, go to a pending file first. The target is only written
                                // when Commit runs after the plot and any post-rotation succeed.
                                if (postRotation || plotView.IsLayout && IsDwfOrPlt(extension))
                                {
                                    pendingFile = new PendingPlotFile(outPath + extension);
                                }
                                // DoPlot appends the extension, so the pending path is passed
                                // without it. For example, pending path "P.pdf" with extension
                                // ".pdf" plots to "P" + ".pdf".
                                string plotPath = pendingFile == null
                                    ? outPath
                                    : pendingFile.Path.Substring(0, pendingFile.Path.Length - extension.Length);
                                // EndPlot is called only if BeginPlot returned, because ending an
                                // engine that never began would throw over the original error.
                                bool plotBegun = false;
                                using (PlotEngine acPlEng = PlotFactory.CreatePublishEngine())
                                {
                                    try
                                    {
                                        Logger.Default.DebugFormat("Begin to plot. Position: {0}; Rotation:{1}; Outpath:{2} ",
                                            request.FrameBlock.Position, request.FrameBlock.Rot, outPath + extension);
                                        acPlEng.BeginPlot(acPlProgDlg, null);
                                        plotBegun = true;
                                        Logger.Default.Debug("Begin");
                                        // index is increased only for frames that reach the
                                        // engine, and it drives the progress position and the
                                        // "(n/total)" title.
                                        DoPlot(index++, request, plotPath, acPlEng, acPlProgDlg, docName, extension, preview);
                                        // A cancel during the plot is only recorded here. The
                                        // settings cleanup and the FramePlotView disposal still
                                        // run before the frame is reported as cancelled.
                                        stop = acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled;
                                        Logger.Default.Debug("End");
                                    }
                                    finally
                                    {
                                        if (plotBegun)
                                        {
                                            acPlEng.EndPlot(null);
                                            Logger.Default.InfoFormat("EndPlot completed; Device:{0}; Output:{1}", deviceName, plotPath + extension);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                try
                                {
                                    if (!showPlotStyles)
                                    {
                                        acPlSet.ShowPlotStyles = showPlotStyles;
                                    }
                                }
                                finally
                                {
                                    if (createNew)
                                    {
                                        acPlSet.Dispose();
                                    }
                                }
                            }
                            // The commit keeps the new page setup in the drawing's dictionary. The
                            // using block around it then disposes the FramePlotView, which
                            // restores the layout and view before the result is built.
                            acTrans.Commit();
                        }
                    }
                    // Cancel flags are read again after the view was restored, so a cancel pressed
                    // during restoration still reports this frame as cancelled.
                    stop = stop || acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled;
                    if (stop)
                    {
                        result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Cancelled)
                        { ErrorMsg = Views.Properties.Resources.cancel1 };
                    }
                    else
                    {
                        if (pendingFile != null)
                        {
                            try
                            {
                                if (postRotation)
                                {
                                    // The finished pending file is turned to match the user's
                                    // rotation settings, the frame rotation and whether the frame
                                    // is A4, before it is committed.
                                    OutputPostRotation.Apply(pendingFile,
                                        YCTSettings.Instance.PdfXuanzhuan,
                                        YCTSettings.Instance.PdfXuanzhuanFangxiang,
                                        YCTSettings.Instance.PlotRotationAngle,
                                        request.FrameBlock.Rot,
                                        "A4".Equals(request.FrameBlock.Frame.DisplayName));
                                }
                                // A cancel pressed during post-rotation drops the pending file:
                                // Commit is skipped and the finally disposes it.
                                if (acPlProgDlg.IsPlotCancelled || acPlProgDlg.IsSheetCancelled)
                                {
                                    throw new OperationCanceledException();
                                }
                                pendingFile.Commit();
                            }
                            catch (IOException exception)
                            {
                                try
                                {
                                    bool exists = File.Exists(pendingFile.Path);
                                    Logger.Default.InfoFormat("打印临时文件状态；Exists:{0}；Length:{1}",
                                        exists, exists ? new FileInfo(pendingFile.Path).Length : -1L);
                                }
                                catch (Exception diagnosticException)
                                {
                                    Logger.Default.DebugFormat("读取打印文件诊断失败:{0}", diagnosticException);
                                }
                                Logger.Default.ErrorFormat("提交打印文件失败；临时文件:{0}；目标文件:{1}；原始异常:{2}",
                                    pendingFile.Path, outPath + extension, exception);
                                throw new YCTPrintException(request.FrameBlock,
                                    exception is PlotRotationFileException
                                        ? exception.Message
                                        : ExceptionHelper.GetOperationErrorMessage(exception, "保存打印文件失败"),
                                    exception);
                            }
                        }
                        result = new PrintResultArg(request.FrameBlock, outPath + extension)
                        { RotationFallbackReason = fallbackReason };
                        // A non-empty reason means CreateFramePlotView fell back to the original
                        // direction. The frame still counts as a success, but the user is told the
                        // requested turn was not made.
                        if (!string.IsNullOrEmpty(fallbackReason))
                        {
                            string message = "已按原方向输出，未完成请求的转向：" + fallbackReason;
                            Logger.Default.Warn(message);
                            CyvovelHelper.WriteInfoMessage(message);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    stop = true;
                    result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Cancelled)
                    { ErrorMsg = Views.Properties.Resources.cancel1 };
                }
                catch (EvnoTec.ZaldeLix.Runtime.Exception exception)
                {
                    Logger.Default.Error("Fail to plot acEx: " + outPath, exception);
                    // Only the three named statuses are treated specially. Every other host error
                    // reports this frame as failed and lets the batch continue.
                    switch ((int)exception.ErrorStatus)
                    {
                        case NoFileNameStatus:
                            result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Fail)
                            { ErrorMsg = Views.Properties.Resources.error_filename };
                            break;
                        case UserCanceledStatus:
                        case PlotCanceledStatus:
                            result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Cancelled)
                            { ErrorMsg = Views.Properties.Resources.cancel1 };
                            stop = true;
                            break;
                        default:
                            result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Fail)
                            { ErrorMsg = GetPrintErrorMessage(exception) };
                            break;
                    }
                }
                catch (LayoutRotationRestoreException exception)
                {
                    // The document could not be put back after a turned layout, so the batch stops
                    // and the result marks the document state as unsafe.
                    stop = true;
                    Logger.Default.Error(exception.Message, exception);
                    CyvovelHelper.WriteInfoMessage(exception.Message);
                    result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Fail)
                    { ErrorMsg = exception.Message, DocumentStateUnsafe = true };
                }
                catch (AccessViolationException exception)
                {
                    // An access violation from the engine also stops the batch and marks the
                    // document unsafe, since the host may be in an undefined state.
                    stop = true;
                    CyvovelHelper.WriteInfoMessage(GetPrintErrorMessage(exception));
                    Logger.Default.Error("Fail to plot: " + outPath, exception);
                    new ExceptionAnalyticsItem(exception).UploadAsync();
                    result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Fail)
                    { ErrorMsg = Views.Properties.Resources.print_error_tip1, DocumentStateUnsafe = true };
                }
                catch (Exception exception)
                {
                    CyvovelHelper.WriteInfoMessage(GetPrintErrorMessage(exception));
                    Logger.Default.Error("Fail to plot: " + outPath, exception);
                    new ExceptionAnalyticsItem(exception).UploadAsync();
                    result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Fail)
                    { ErrorMsg = GetPrintErrorMessage(exception) };
                }
                finally
                {
                    // The pending file is disposed whatever happened to the frame. If disposal
                    // fails, a success or missing result becomes a failure, while an existing fail
                    // or cancel result is kept.
                    try
                    {
                        if (pendingFile != null)
                        {
                            pendingFile.Dispose();
                        }
                    }
                    catch (IOException exception)
                    {
                        Logger.Default.Error("清理未完成打印文件失败", exception);
                        if (result == null || result.Result == PrintResultArg.Status.Success)
                        {
                            result = new PrintResultArg(request.FrameBlock, PrintResultArg.Status.Fail)
                            { ErrorMsg = ExceptionHelper.GetOperationErrorMessage(exception, "清理临时打印文件失败") };
                        }
                    }
                }
                if (result != null)
                {
                    this.OnPrindEnd?.Invoke(this, result);
                }
                if (stop)
                {
                    return;
                }
            }
        }

        private PreviewEndPlotStatus DoPlot(int index, PlotRequest request, string outPath, PlotEngine acPlEng,
            PlotProgressDialog acPlProgDlg, string docName, string extention, bool preview)
        {
            // When plotting to a file, an existing target that is still held open fails the frame
            // before the engine starts. The path checked is the one the engine will write, which
            // is the pending file's path when one is used.
            if (!preview && !string.IsNullOrEmpty(extention) && File.Exists(outPath + extention) &&
                UtilityHelper.IsOccupied(outPath + extention))
            {
                throw new IOException("文件被占用");
            }
            using (PreviewEndPlotInfo endPlotInfo = new PreviewEndPlotInfo())
            {
                using (PlotInfo acPlInfo = new PlotInfo())
                {
                    // The layout id and the override settings come from the request, where
                    // ForeachPlot or BatchPreview stored them just before calling this.
                    acPlInfo.Layout = (request.Layout as Layout).ObjectId;
                    acPlInfo.OverrideSettings = request.PlotSetting as PlotSettings;
                    if (acPlProgDlg != null)
                    {
                        acPlProgDlg.PlotProgressPos = index + 1;
                        acPlProgDlg.SheetProgressPos = 0;
                    }
                    using (PlotInfoValidator acPlInfoVdr = new PlotInfoValidator())
                    {
                        // With matching enabled, the validator may replace the paper by a close
                        // match instead of rejecting settings whose paper the device does not list
                        // exactly.
                        acPlInfoVdr.MediaMatchingPolicy = MatchingPolicy.MatchEnabled;
                        acPlInfoVdr.Validate(acPlInfo);
                        if (acPlProgDlg != null)
                        {
                            acPlProgDlg.set_PlotMsgString(PlotMessageIndex.DialogTitle,
                                string.Format("{0}({1}/{2}) - {3}", Views.Properties.Resources.ploting, index + 1,
                                    acPlProgDlg.UpperPlotProgressRange, request.FrameBlock.FileName));
                        }
                        using (PlotPageInfo acPlPageInfo = new PlotPageInfo())
                        {
                            // One copy is sent. Writing to a file is on only when not previewing,
                            // and the file name is the output path plus extension; in a preview
                            // both are empty.
                            acPlEng.BeginDocument(acPlInfo, docName, null, 1, !preview, outPath + extention);
                            // Each End call sits in a finally around its Begin, so the engine is
                            // left balanced when generating graphics or beginning the page throws.
                            // EndDocument is skipped only if BeginDocument itself failed.
                            try
                            {
                                try
                                {
                                    acPlEng.BeginPage(acPlPageInfo, acPlInfo, true, null);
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
                                    acPlEng.EndPage(endPlotInfo);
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
                // Read after EndPage has filled it. For a preview it holds the user's choice; a
                // plot ignores it.
                return endPlotInfo.Status;
            }
        }

        /// <summary>
        /// Names the stages of the engine sequence that DoPlot runs, from nothing begun to graphics
        /// generation.
        /// </summary>
        private enum PlotStep
        {
            None,
            BeginPlot,
            BeginDocument,
            BeginPage,
            BeginGenerateGraphics
        }

        /// <summary>
        /// Swaps every static OLE frame that a turned view would draw for a raster image of the
        /// same content, placed on the same corners, for as long as the object lives. Each OLE
        /// frame is written to a temporary DXF and rendered to a PNG. A RasterImage is then put at
        /// the OLE frame's corners, takes its draw-order slot, and the OLE frame is hidden. Dispose
        /// reverses every change and deletes the temporary folder. The three id lists run in
        /// parallel, one entry per replaced frame.
        /// </summary>
        private sealed class StaticOlePlotImages : IDisposable
        {
            private readonly Database database;
            private ObjectId dictionaryId;
            private bool createdDictionary;
            private readonly List<ObjectId> originals = new List<ObjectId>();
            private readonly List<ObjectId> images = new List<ObjectId>();
            private readonly List<ObjectId> definitions = new List<ObjectId>();
            private bool committed;
            private string directory;

            /// <summary>
            /// True only after every image has been placed and committed, so a partial or failed
            /// setup never counts as having images.
            /// </summary>
            public bool HasImages => committed;

            public StaticOlePlotImages(Database database, ObjectId space, Core.Geometry.FrameGeometry frame)
            {
                this.database = database;
                try
                {
                    var objects = new List<ObjectId>();
                    using (var read = database.TransactionManager.StartTransaction())
                    {
                        // The read transaction is never committed. It is only used for reading and
                        // is discarded when the block ends.
                        Collect(read, space, Matrix3d.Identity, frame,
                            new HashSet<ObjectId>(), objects);
                    }
                    // With no visible static OLE frame in scope, nothing is changed and no
                    // temporary folder is created.
                    if (objects.Count == 0)
                    {
                        return;
                    }

                    // A unique folder name keeps concurrent or repeated runs from overwriting each
                    // other's images.
                    directory = Path.Combine(Path.GetTempPath(),
                        "YCT_OLE_PLOT_" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(directory);
                    var paths = new List<string>();
                    foreach (var id in objects)
                    {
                        // Files are numbered in collection order, for example "0.png" with
                        // "0.png.dxf" beside it, so paths[index] matches objects[index].
                        var path = Path.Combine(directory, paths.Count + ".png");
                        var dxf = path + ".dxf";
                        try
                        {
                            using (var db = database.Wblock(new ObjectIdCollection(new[] { id }),
                                Point3d.Origin))
                            {
                                // Each OLE frame is written alone into a DXF with 16 decimal
                                // places, which is what the renderer reads. Its failure is
                                // reported with a null frame, because this class does not know
                                // which frame requested it.
                                db.DxfOut(dxf, 16, DwgVersion.AC1027, false);
                            }
                        }
                        catch (Exception exception)
                        {
                            Logger.Default.ErrorFormat(
                                "导出OLE显示缓存失败；对象:{0}；临时DXF:{1}；原始异常:{2}",
                                id.Handle,
                                dxf,
                                exception);
                            throw new YCTPrintException(null,
                                ExceptionHelper.GetOperationErrorMessage(
                                    exception,
                                    "准备图纸转正内容失败，CAD未能导出临时DXF，请检查DXF保存权限或授权"),
                                exception);
                        }
                        try
                        {
                            OlePlotCache.RenderSingleDxf(dxf, path);
                        }
                        catch (InvalidDataException exception)
                        {
                            Logger.Default.ErrorFormat(
                                "读取OLE显示缓存失败；对象:{0}；临时DXF:{1}；原始异常:{2}",
                                id.Handle,
                                dxf,
                                exception);
                            throw new YCTPrintException(null, "准备图纸转正内容失败：" + exception.Message, exception);
                        }
                        // The DXF is deleted once the PNG exists. Only the PNG is kept until
                        // Dispose removes the folder.
                        File.Delete(dxf);
                        paths.Add(path);
                    }

                    using (var transaction = database.TransactionManager.StartTransaction())
                    {
                        dictionaryId = RasterImageDef.GetImageDictionary(database);
                        // An image dictionary created here is remembered, so Dispose removes it
                        // again and the drawing's dictionaries end up as before.
                        createdDictionary = dictionaryId.IsNull;
                        if (createdDictionary)
                        {
                            dictionaryId = RasterImageDef.CreateImageDictionary(database);
                        }
                        var dictionary = (DBDictionary)transaction.GetObject(dictionaryId, OpenMode.ForWrite);
                        for (var index = 0; index < objects.Count; index++)
                        {
                            var ole = (Ole2Frame)transaction.GetObject(objects[index], OpenMode.ForWrite, false, true);
                            var block = (BlockTableRecord)transaction.GetObject(ole.OwnerId, OpenMode.ForWrite);
                            // Each image gets its own definition, loaded at once and filed under a
                            // unique key, so it can be unloaded and erased on its own later.
                            var definition = new RasterImageDef { SourceFileName = paths[index] };
                            definition.Load();
                            dictionary.SetAt("YCT_OLE_PLOT_" + Guid.NewGuid().ToString("N"), definition);
                            transaction.AddNewlyCreatedDBObject(definition, true);

                            var image = new RasterImage();
                            image.SetDatabaseDefaults(database);
                            image.SetPropertiesFrom(ole);
                            image.ImageDefId = definition.ObjectId;
                            var position = ole.Position3d;
                            // The image's origin is the OLE frame's lower-left corner, and its
                            // edges run to the lower-right and upper-left corners, so the image
                            // covers the same area even inside rotated block references.
                            image.Orientation = new CoordinateSystem3d(
                                position.LowerLeft,
                                position.LowerRight - position.LowerLeft,
                                position.UpperLeft - position.LowerLeft);
                            block.AppendEntity(image);
                            transaction.AddNewlyCreatedDBObject(image, true);
                            image.AssociateRasterDef(definition);
                            ((DrawOrderTable)transaction.GetObject(block.DrawOrderTableId, OpenMode.ForWrite))
                                .SwapOrder(ole.ObjectId, image.ObjectId);
                            ole.Visible = false;
                            originals.Add(ole.ObjectId);
                            images.Add(image.ObjectId);
                            definitions.Add(definition.ObjectId);
                        }
                        transaction.Commit();
                    }
                    committed = true;
                }
                catch
                {
                    // Any failure during setup runs Dispose before rethrowing. Since nothing is
                    // committed at that point, Dispose only deletes the temporary folder, and an
                    // error from that cleanup is logged so the original error still reaches the
                    // caller.
                    try
                    {
                        Dispose();
                    }
                    catch (Exception restoreException)
                    {
                        Logger.Default.Error("准备转正失败后的恢复清理也失败", restoreException);
                    }
                    throw;
                }
            }

            /// <summary>
            /// Walks a block and every block it references, collecting visible static OLE frames.
            /// When a frame is given, only OLE frames overlapping it are kept. toWorld carries the
            /// combined transform of the block references passed through, so OLE corners can be
            /// compared with the frame in world coordinates.
            /// </summary>
            private static void Collect(
                Transaction read, ObjectId space, Matrix3d toWorld, Core.Geometry.FrameGeometry frame,
                HashSet<ObjectId> path, List<ObjectId> ids)
            {
                if (space.IsErased)
                {
                    return;
                }
                // path holds only the blocks on the current recursion chain, and each is removed
                // on exit. A block that contains itself is therefore cut off, while the same block
                // reached through another reference is visited again.
                if (!path.Add(space))
                {
                    return;
                }
                try
                {
                    var block = (BlockTableRecord)read.GetObject(space, OpenMode.ForRead);
                    // Externally referenced blocks are not searched, since their OLE frames belong
                    // to another drawing.
                    if (block.IsFromExternalReference)
                    {
                        return;
                    }
                    foreach (ObjectId id in block)
                    {
                        var entity = (Entity)read.GetObject(id, OpenMode.ForRead);
                        var layer = (LayerTableRecord)read.GetObject(entity.LayerId, OpenMode.ForRead);
                        // Hidden entities and entities on off or frozen layers are skipped before
                        // the block-reference check, so the contents of a hidden reference are not
                        // searched either.
                        if (!entity.Visible || layer.IsOff || layer.IsFrozen)
                        {
                            continue;
                        }
                        // ids.Contains keeps an OLE frame reached through two references from
                        // being replaced twice.
                        if (entity is Ole2Frame ole && ole.Type == Ole2Frame.ItemType.Static
                            && !ids.Contains(id))
                        {
                            if (frame == null)
                            {
                                ids.Add(id);
                            }
                            else
                            {
                                // The OLE frame's lower-left, lower-right and upper-left corners
                                // are taken to world coordinates, and it is kept only if that area
                                // overlaps the frame geometry.
                                var extents = ole.Position3d;
                                var world = new Core.Geometry.FrameGeometry(
                                    GeometryConverter.ToYCTPoint(extents.LowerLeft.TransformBy(toWorld)),
                                    GeometryConverter.ToYCTPoint(extents.LowerRight.TransformBy(toWorld)),
                                    GeometryConverter.ToYCTPoint(extents.UpperLeft.TransformBy(toWorld)));
                                if (frame.Overlaps(world))
                                {
                                    ids.Add(id);
                                }
                            }
                        }
                        if (entity is BlockReference reference)
                        {
                            Collect(read, reference.BlockTableRecord,
                                toWorld * reference.BlockTransform, frame, path, ids);
                        }
                        // A layout viewport numbered above 1 that is on can show any part of model
                        // space, so the whole model space is searched with no frame filter.
                        if (entity is Viewport viewport && viewport.Number > 1 && viewport.On)
                        {
                            var blocks = (BlockTable)read.GetObject(entity.Database.BlockTableId, OpenMode.ForRead);
                            Collect(read, blocks[BlockTableRecord.ModelSpace], Matrix3d.Identity,
                                null, path, ids);
                        }
                    }
                }
                finally
                {
                    path.Remove(space);
                }
            }

            /// <summary>
            /// Put the drawing back in reverse order of setup: the draw order is swapped back, the
            /// OLE frame shown again, and the image and its definition unloaded and erased. An
            /// image dictionary created by setup is also removed. The temporary folder is deleted
            /// in the finally even when restoring throws, and committed and directory are cleared,
            /// so a second call does nothing.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    if (committed)
                    {
                        using (var transaction = database.TransactionManager.StartTransaction())
                        {
                            for (var index = originals.Count - 1; index >= 0; index--)
                            {
                                var ole = (Ole2Frame)transaction.GetObject(originals[index], OpenMode.ForWrite, false, true);
                                var block = (BlockTableRecord)transaction.GetObject(ole.OwnerId, OpenMode.ForRead);
                                ((DrawOrderTable)transaction.GetObject(block.DrawOrderTableId, OpenMode.ForWrite))
                                    .SwapOrder(originals[index], images[index]);
                                ole.Visible = true;
                                transaction.GetObject(images[index], OpenMode.ForWrite, false, true).Erase();
                                var definition = (RasterImageDef)transaction.GetObject(
                                    definitions[index], OpenMode.ForWrite);
                                definition.Unload(true);
                                definition.Erase();
                            }
                            if (createdDictionary)
                            {
                                ((DBDictionary)transaction.GetObject(
                                    database.NamedObjectsDictionaryId, OpenMode.ForWrite))
                                    .Remove("ACAD_IMAGE_DICT");
                                transaction.GetObject(dictionaryId, OpenMode.ForWrite).Erase();
                            }
                            transaction.Commit();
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

        /// <summary>
        /// Thrown by FramePlotView only while preparing a wrapped layout that failed with an
        /// InvalidOperationException or a host runtime exception, after its own changes were
        /// undone. CreateFramePlotView catches it and retries once in the original direction.
        /// </summary>
        private sealed class LayoutRotationPreparationException : Exception
        {
            public LayoutRotationPreparationException(Exception error)
                : base("无法准备布局转向", error)
            {
            }
        }

        /// <summary>
        /// Wraps a failure to put the document back after a turned plot, when the view was created
        /// with stopOnRestoreFailure. ForeachPlot stops the batch on it and marks the document
        /// state as unsafe.
        /// </summary>
        private sealed class LayoutRotationRestoreException : Exception
        {
            public LayoutRotationRestoreException(Exception error)
                : base("恢复布局失败，已停止本批打印；请检查图纸状态后重试", error)
            {
            }
        }

        /// <summary>
        /// Holds the temporary document changes that make a tilted frame print upright. In model
        /// space the view is twisted. In a layout, a copy of the layout is made current, its paper
        /// entities are optionally wrapped into one block, and then all its paper and viewports are
        /// turned. Static OLE frames are swapped for images when there is any turn. Dispose undoes
        /// these in reverse and does nothing for frames that needed no change.
        /// </summary>
        private sealed class FramePlotView : IDisposable
        {
            /// <summary>
            /// Maps a world point of the frame to where it lies after the layout was moved and
            /// turned. For model space, and for layouts left unchanged, paperToLocal is the
            /// identity matrix.
            /// </summary>
            public EvnoTec.ZaldeLix.Geometry.Point3d ToPlotCoordinates(Core.Geometry.Point3D point)
            {
                return new EvnoTec.ZaldeLix.Geometry.Point3d(point.X, point.Y, point.Z)
                    .TransformBy(paperToLocal);
            }
            private readonly Editor editor;
            /// <summary>
            /// The view saved before any change. It stays null when nothing was changed, which is
            /// how Dispose knows it has nothing to undo.
            /// </summary>
            private readonly ViewTableRecord original;
            private readonly string originalLayout;
            private string temporaryLayout;
            private ObjectId wrapperBlock = ObjectId.Null;
            private Matrix3d paperToLocal = Matrix3d.Identity;
            private bool disposed;
            /// <summary>
            /// When set, a failure in Dispose is raised as LayoutRotationRestoreException, which
            /// stops the batch. Otherwise the raw error is rethrown.
            /// </summary>
            private readonly bool stopOnRestoreFailure;
            private StaticOlePlotImages oleImages;
            private readonly bool aligned;
            public readonly string MediaName;
            public readonly DirectionMode DirectionMode;
            public bool IsLayout { get; private set; }
            public string RotationFallbackReason { get; set; }
            public bool Aligned
            {
                get { return aligned; }
            }

            public FramePlotView(
                Database database, FrameBlock frameBlock, string mediaName, DirectionMode directionMode,
                int clockwiseDegrees, bool wrapPaper, bool originalDirection, bool protectPostRotation)
            {
                this.MediaName = mediaName;
                this.DirectionMode = directionMode;
                // Frames without an XY rotation keep the view as it is. aligned stays false, and
                // Dispose does nothing.
                if (!frameBlock.Geometry.TryGetXYRotation(out var asserted))
                {
                    return;
                }
                aligned = true;
                // Whole quarter turns are removed, because paper rotation already handles them,
                // and the extra turn is added. For example, 1.60 rad leaves 0.0292 rad, and with
                // 90 degrees requested it becomes about 1.60 rad.
                asserted -= Math.Round(asserted / (Math.PI / 2)) * (Math.PI / 2);
                asserted += clockwiseDegrees * Math.PI / 180;
                bool isModel;
                ObjectId space;
                var manager = LayoutManager.Current;
                using (var transaction = database.TransactionManager.StartTransaction())
                {
                    var layout = (Layout)transaction.GetObject(
                        manager.GetLayoutId(manager.CurrentLayout), OpenMode.ForRead);
                    isModel = layout.ModelType;
                    space = layout.BlockTableRecordId;
                }
                IsLayout = !isModel;
                // Restoration failure must stop the batch for a layout that was wrapped or plotted
                // in its original direction, or for output protected for post-rotation.
                stopOnRestoreFailure = ((!isModel && (wrapPaper || originalDirection)) ||
                                        protectPostRotation);
                // A layout whose remaining angle is zero is not touched. Model space always gets a
                // plan view with its twist set, even when the angle is zero.
                if (isModel || Math.Abs(asserted) > 1e-8)
                {
                    editor = EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
                    original = editor.GetCurrentView();
                    try
                    {
                        // Images replace OLE frames only when the angle is non-zero after taking
                        // out full turns. A frame needing no turn at all keeps its OLE frames.
                        var current = Math.IEEERemainder(asserted, 2 * Math.PI);
                        if (Math.Abs(current) > 1e-8)
                        {
                            // In model space, only OLE frames overlapping this frame are replaced.
                            // In a layout, every visible static OLE frame is, since any of them
                            // moves with the paper.
                            oleImages = new StaticOlePlotImages(database, space, isModel ? frameBlock.Geometry : null);
                        }
                        if (!isModel)
                        {
                            originalLayout = manager.CurrentLayout;
                            temporaryLayout = "YCT_PRINT_" + Guid.NewGuid().ToString("N");
                            var point = frameBlock.Geometry.Corners[0];
                            // 图形旋转到正方向，图纸旋转相反角度回到正方向
                            paperToLocal =
                                Matrix3d.Rotation(-asserted, Vector3d.ZAxis, Point3d.Origin)
                                * Matrix3d.Displacement(
                                    Point3d.Origin - new Point3d(point.X, point.Y, point.Z));
                            // All changes go into a copy made current under a unique name, so the
                            // user's layout stays unchanged and Dispose can simply switch back and
                            // delete the copy.
                            manager.CopyLayout(originalLayout, temporaryLayout);
                            manager.CurrentLayout = temporaryLayout;
                            if (wrapPaper)
                            {
                                // Wrapping leaves only one block reference, the viewports and
                                // their clip boundaries in the copied layout, so TransformPaper
                                // turns the paper entities as one reference.
                                wrapperBlock = WrapPaper(
                                    database, manager.GetLayoutId(temporaryLayout));
                            }
                            TransformPaper(database, manager.GetLayoutId(temporaryLayout),
                                paperToLocal, -asserted);
                            // A regen shows the turned paper and viewports before the window is
                            // computed from the current view.
                            editor.Regen();
                        }
                        else
                        {
                            // 模型空间图纸内容不移动，只有图纸转向
                            using (var view = editor.GetCurrentView())
                            {
                                view.ViewDirection = Vector3d.ZAxis;
                                // Only the view twist changes and no entity moves. A negative
                                // twist makes the tilted frame look upright in the window that
                                // ConfigValidator computes.
                                view.ViewTwist = -asserted;
                                editor.SetCurrentView(view);
                            }
                            if (oleImages != null && oleImages.HasImages)
                            {
                                editor.Regen();
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Dispose runs before the exception leaves, so a half-prepared layout,
                        // view or set of images is undone. It works because original was saved
                        // before any change was made.
                        Dispose();
                        // Only a wrapped layout failing in a checked or host operation becomes a
                        // preparation error that can be retried. Everything else, such as an
                        // access violation or a cancel, is rethrown unchanged.
                        if (wrapPaper && !isModel &&
                            !(exception is AccessViolationException) &&
                            !(exception is System.Runtime.InteropServices.SEHException) &&
                            !(exception is OutOfMemoryException) &&
                            !(exception is OperationCanceledException) &&
                            (exception is InvalidOperationException || exception is EvnoTec.ZaldeLix.Runtime.Exception))
                        {
                            throw new LayoutRotationPreparationException(exception);
                        }
                        throw;
                    }
                }
            }

            /// <summary>
            /// Handles paper entities of RX class "TDbDrawingName" by exploding them into simple
            /// parts instead of transforming the entity itself. Text parts of class "TDbText" are
            /// exploded once more. Every primitive is cloned, transformed and added to the paper.
            /// The clones are moved directly below the original in draw order before it is erased.
            /// An empty explode throws, so the frame is cancelled instead of printing without its
            /// name.
            /// </summary>
            private static void TransformDrawingName(Entity entity, BlockTableRecord paper,
                Transaction transaction, Matrix3d matrix)
            {
                using (var parts = new DBObjectCollection())
                {
                    try
                    {
                        var ids = new List<ObjectId>();
                        entity.Explode(parts);
                        if (parts.Count == 0)
                        {
                            throw new InvalidOperationException(
                                "无法取得图名的完整图形，已取消本张打印");
                        }
                        foreach (DBObject part in parts)
                        {
                            if (part is Entity textEntity &&
                                textEntity.GetRXClass().Name == "TDbText")
                            {
                                using (var text = new DBObjectCollection())
                                {
                                    try
                                    {
                                        textEntity.Explode(text);
                                        if (text.Count == 0)
                                        {
                                            throw new InvalidOperationException(
                                                "无法取得图名文字，已取消本张打印");
                                        }
                                        foreach (DBObject component in text)
                                        {
                                            ids.Add(AppendDrawingNamePrimitive(
                                                component, entity.Visible, paper,
                                                transaction, matrix));
                                        }
                                    }
                                    finally
                                    {
                                        foreach (DBObject component in text)
                                        {
                                            component.Dispose();
                                        }
                                    }
                                }
                                continue;
                            }
                            ids.Add(AppendDrawingNamePrimitive(
                                part, entity.Visible, paper, transaction, matrix));
                        }
                        using (var newIds = new ObjectIdCollection(ids.ToArray()))
                        {
                            ((DrawOrderTable)transaction.GetObject(
                                paper.DrawOrderTableId, OpenMode.ForWrite))
                                .MoveBelow(newIds, entity.ObjectId);
                        }
                        entity.Erase();
                    }
                    finally
                    {
                        // The exploded parts are not in the database and are disposed here. Only
                        // their clones were added.
                        foreach (DBObject part in parts)
                        {
                            part.Dispose();
                        }
                    }
                }
            }

            private static ObjectId AppendDrawingNamePrimitive(
                DBObject part, bool visible, BlockTableRecord paper, Transaction transaction, Matrix3d matrix)
            {
                // Only these four primitive types are allowed. Any other part throws an
                // InvalidOperationException with its class name, so nothing unsupported is turned
                // silently.
                if (!(part is DBText) && !(part is MText) && !(part is Line) && !(part is Polyline))
                {
                    throw new InvalidOperationException(
                        "图名包含未支持的图形，已取消本张打印：" + part.GetRXClass().Name);
                }
                var copy = (Entity)part.Clone();
                try
                {
                    // A hidden drawing name stays hidden after being rebuilt, because each copy
                    // takes the original's visibility.
                    if (!visible)
                    {
                        copy.Visible = false;
                    }
                    copy.TransformBy(matrix);
                    paper.AppendEntity(copy);
                    transaction.AddNewlyCreatedDBObject(copy, true);
                    return copy.ObjectId;
                }
                finally
                {
                    // A copy that never got into the database has a null id and is disposed here.
                    // Once it is added, the database owns it.
                    if (copy.ObjectId.IsNull)
                    {
                        copy.Dispose();
                    }
                }
            }

            /// <summary>
            /// Moves the layout copy's ordinary paper entities into a new block and puts one
            /// reference to that block in their place in draw order. Viewports and their clip
            /// boundaries stay on the paper. The first pass only checks the layout and throws
            /// InvalidOperationException when wrapping cannot keep what is visible and what covers
            /// what. It returns ObjectId.Null when there is nothing to wrap.
            /// </summary>
            private static ObjectId WrapPaper(Database database, ObjectId layoutId)
            {
                var viewportsToUnlock = new List<ObjectId>();
                var viewports = new List<ObjectId>();
                var nonTemporaryViewports = new List<ObjectId>();
                var originalClips = new List<ObjectId>();
                var order = new List<ObjectId>();
                ObjectId sourceSpace;
                using (var transaction = database.TransactionManager.StartTransaction())
                {
                    var layout = (Layout)transaction.GetObject(layoutId, OpenMode.ForRead);
                    var space = (BlockTableRecord)transaction.GetObject(
                        layout.BlockTableRecordId, OpenMode.ForRead);
                    sourceSpace = space.ObjectId;
                    foreach (ObjectId id in space)
                    {
                        if (!(transaction.GetObject(id, OpenMode.ForRead) is Viewport viewport))
                        {
                            continue;
                        }
                        viewports.Add(id);
                        // The overall paper viewport, number 1, is kept but not checked.
                        if (viewport.Number == 1)
                        {
                            continue;
                        }
                        var vector = viewport.ViewDirection;
                        // Only plan views looking down +Z without perspective are accepted, since
                        // turning the paper can only keep the visible area of such viewports.
                        if (viewport.PerspectiveOn || vector.Z <= 0 ||
                            Math.Abs(vector.X) > 1e-8 || Math.Abs(vector.Y) > 1e-8)
                        {
                            throw new InvalidOperationException(
                                "布局包含透视或非平面视口，无法保持原有可见范围");
                        }
                        var clipId = viewport.NonRectClipEntityId;
                        if (!clipId.IsNull)
                        {
                            var clip = (Entity)transaction.GetObject(
                                viewport.NonRectClipEntityId, OpenMode.ForRead);
                            // A clip boundary must belong to this layout's space and must not be a
                            // viewport itself.
                            if (clip.OwnerId != sourceSpace || clip is Viewport)
                            {
                                throw new InvalidOperationException(
                                    "视口裁剪边界不属于当前临时布局");
                            }
                            if (!originalClips.Contains(clip.ObjectId))
                            {
                                originalClips.Add(clip.ObjectId);
                            }
                            var clipLayer = (LayerTableRecord)transaction.GetObject(clip.LayerId, OpenMode.ForRead);
                            // Clip boundaries that actually print are recorded, because they must
                            // not lie between wrapped entities in draw order.
                            if (clip.Visible && clipLayer.IsPlottable && !clipLayer.IsOff && !clipLayer.IsFrozen)
                            {
                                // 记录会被打印出来的视口裁剪边界
                                nonTemporaryViewports.Add(clip.ObjectId);
                            }
                        }
                    }
                    using (var fullOrder = ((DrawOrderTable)transaction.GetObject(
                        space.DrawOrderTableId, OpenMode.ForRead)).GetFullDrawOrder(0))
                    {
                        foreach (ObjectId id in fullOrder)
                        {
                            order.Add(id);
                        }
                    }
                    // Every entity in the space must appear in the full draw order and the counts
                    // must agree. Otherwise the rebuilt order could lose or duplicate an entity.
                    var fullCount = 0;
                    foreach (ObjectId id in space)
                    {
                        fullCount++;
                        if (!order.Contains(id))
                        {
                            throw new InvalidOperationException("无法取得布局的完整绘制顺序");
                        }
                    }
                    if (fullCount != order.Count)
                    {
                        throw new InvalidOperationException("布局绘制顺序与实体数量不一致");
                    }
                    // Despite its name, this list collects every entity that is neither a viewport
                    // nor a clip boundary, in draw order.
                    foreach (var id in order)
                    {
                        if (!viewports.Contains(id) && !originalClips.Contains(id))
                        {
                            viewportsToUnlock.Add(id);
                        }
                    }
                    if (viewportsToUnlock.Count == 0)
                    {
                        return ObjectId.Null;
                    }
                    // All wrapped entities are drawn in the single slot of the reference. A
                    // printed clip boundary between the first and last of them would change what
                    // covers what, so it is refused. For example, in the order [V1, a, clip, b], a
                    // printed clip throws, while an unprinted one ends up as [V1, R, clip].
                    var first = order.IndexOf(viewportsToUnlock[0]);
                    var last = order.IndexOf(viewportsToUnlock[viewportsToUnlock.Count - 1]);
                    for (var index = first; index <= last; index++)
                    {
                        if (nonTemporaryViewports.Contains(order[index]))
                        {
                            throw new InvalidOperationException(
                                "可打印视口边框与纸空间图面交错，无法保持原有遮挡顺序");
                        }
                    }
                    var zeroLayer = (LayerTableRecord)transaction.GetObject(
                        database.LayerZero, OpenMode.ForRead);
                    // The wrapper reference goes on layer 0, so that layer must be on, thawed and
                    // plottable; otherwise the check throws instead of wrapping.
                    if (zeroLayer.IsOff || zeroLayer.IsFrozen || !zeroLayer.IsPlottable)
                    {
                        throw new InvalidOperationException(
                            "0图层不可见或不可打印，无法保持外层块的属性继承");
                    }
                }
                using (var transaction = database.TransactionManager.StartTransaction())
                {
                    var table = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForWrite);
                    var definition = (BlockTableRecord)transaction.GetObject(sourceSpace, OpenMode.ForWrite);
                    var wrapper = new BlockTableRecord { Name = "YCT_PRINT_CONTENT_" + Guid.NewGuid().ToString("N") };
                    table.Add(wrapper);
                    transaction.AddNewlyCreatedDBObject(wrapper, true);
                    foreach (var id in viewportsToUnlock)
                    {
                        // Opening each entity for write with the locked-layer flag set lets
                        // entities on locked layers change owner too.
                        transaction.GetObject(id, OpenMode.ForWrite, false, true);
                    }
                    using (var moved = new ObjectIdCollection(viewportsToUnlock.ToArray()))
                    {
                        wrapper.AssumeOwnershipOf(moved);
                        foreach (var id in viewportsToUnlock)
                        {
                            // Each moved entity's owner is checked, so a partial move fails the
                            // preparation instead of leaving entities in the wrong block.
                            if (transaction.GetObject(id, OpenMode.ForRead).OwnerId != wrapper.ObjectId)
                            {
                                throw new InvalidOperationException(
                                    "纸空间实体未完整迁入临时外层块");
                            }
                        }
                        ((DrawOrderTable)transaction.GetObject(
                            wrapper.DrawOrderTableId, OpenMode.ForWrite)).SetRelativeDrawOrder(moved);
                    }
                    // Inserted at the origin with no scale or turn, so the wrapped entities stay
                    // where they were. Neutral properties (colour 7, continuous linetype, default
                    // lineweight, opaque) keep anything inside it that uses ByBlock from changing.
                    var reference = new BlockReference(Point3d.Origin, wrapper.ObjectId)
                    {
                        LayerId = database.LayerZero,
                        ColorIndex = 7,
                        LinetypeId = database.ContinuousLinetype,
                        LineWeight = LineWeight.ByLineWeightDefault,
                        Transparency = new Transparency(255)
                    };
                    // Named plot styles are in use when PlotStyleMode is false, so the reference
                    // gets the "Normal" style.
                    if (!database.PlotStyleMode)
                    {
                        reference.PlotStyleName = "Normal";
                    }
                    definition.AppendEntity(reference);
                    transaction.AddNewlyCreatedDBObject(reference, true);
                    var movedSet = new HashSet<ObjectId>(viewportsToUnlock);
                    var finalOrder = new List<ObjectId>();
                    var inserted = false;
                    // The reference takes the slot of the first moved entity. Every other entity
                    // keeps its relative order.
                    foreach (var id in order)
                    {
                        if (!movedSet.Contains(id))
                        {
                            finalOrder.Add(id);
                        }
                        else if (!inserted)
                        {
                            finalOrder.Add(reference.ObjectId);
                            inserted = true;
                        }
                    }
                    using (var ids = new ObjectIdCollection(finalOrder.ToArray()))
                    {
                        ((DrawOrderTable)transaction.GetObject(definition.DrawOrderTableId, OpenMode.ForWrite))
                            .SetRelativeDrawOrder(ids);
                    }
                    transaction.Commit();
                    return wrapper.ObjectId;
                }
            }

            /// <summary>
            /// Erases the wrapper block once the temporary layout holding its reference has been
            /// deleted, then clears the id so a second call does nothing.
            /// </summary>
            private void DeleteWrapper()
            {
                if (wrapperBlock.IsNull)
                {
                    return;
                }
                using (var transaction = EvnoTec.ZaldeLix.ApplicationServices.Application
                    .DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    if (!wrapperBlock.IsErased)
                    {
                        transaction.GetObject(wrapperBlock, OpenMode.ForWrite).Erase();
                    }
                    transaction.Commit();
                    wrapperBlock = ObjectId.Null;
                }
            }

            /// <summary>
            /// Turns every paper entity of a layout by matrix, including clip boundaries and the
            /// wrapper reference. It then rebuilds each viewport numbered above 1 so that it shows
            /// the same model area, turned by rotation, inside a clip boundary that outlines its
            /// former frame. The overall viewport is left alone. Entity ids are gathered in a first
            /// transaction so the space is not walked while it changes.
            /// </summary>
            private static void TransformPaper(Database database, ObjectId layoutId,
                Matrix3d matrix, double rotation)
            {
                var moved = new List<ObjectId>();
                var viewports = new List<ObjectId>();
                using (var transaction = database.TransactionManager.StartTransaction())
                {
                    var layout = (Layout)transaction.GetObject(layoutId, OpenMode.ForRead);
                    foreach (ObjectId id in (BlockTableRecord)transaction.GetObject(
                        layout.BlockTableRecordId, OpenMode.ForRead))
                    {
                        if (!(transaction.GetObject(id, OpenMode.ForRead) is Viewport viewport))
                        {
                            moved.Add(id);
                        }
                        else if (viewport.Number != 1)
                        {
                            viewports.Add(id);
                        }
                    }
                }
                using (var transaction = database.TransactionManager.StartTransaction())
                {
                    var layout = (Layout)transaction.GetObject(layoutId, OpenMode.ForRead);
                    var space = (BlockTableRecord)transaction.GetObject(
                        layout.BlockTableRecordId, OpenMode.ForWrite);
                    foreach (ObjectId id in moved)
                    {
                        var entity = (Entity)transaction.GetObject(id, OpenMode.ForWrite, false, true);
                        if (entity.GetRXClass().Name == "TDbDrawingName")
                        {
                            TransformDrawingName(entity, space, transaction, matrix);
                        }
                        else
                        {
                            entity.TransformBy(matrix);
                        }
                    }
                    foreach (ObjectId id in viewports)
                    {
                        var viewport = (Viewport)transaction.GetObject(id, OpenMode.ForWrite, false, true);
                        var center = viewport.CenterPoint;
                        var target = viewport.ViewCenter;
                        var userScale = viewport.CustomScale;
                        var twist = viewport.TwistAngle;
                        var locked = viewport.Locked;
                        Entity clip;
                        // An existing clip boundary is already in moved and has been turned with
                        // the paper, so it is reused, but only if it belongs to this space.
                        if (viewport.NonRectClipOn && !viewport.NonRectClipEntityId.IsNull)
                        {
                            clip = (Entity)transaction.GetObject(viewport.NonRectClipEntityId, OpenMode.ForRead);
                            if (clip.OwnerId != space.ObjectId)
                            {
                                throw new InvalidOperationException(
                                    "临时布局的视口裁剪边界不属于该布局");
                            }
                        }
                        else
                        {
                            // 以视口原有范围创建裁剪边界
                            var original = new Polyline(4);
                            var halfWidth = viewport.Width / 2;
                            var halfHeight = viewport.Height / 2;
                            Point3d[] corners =
                            {
                                new Point3d(center.X - halfWidth, center.Y - halfHeight, center.Z),
                                new Point3d(center.X + halfWidth, center.Y - halfHeight, center.Z),
                                new Point3d(center.X + halfWidth, center.Y + halfHeight, center.Z),
                                new Point3d(center.X - halfWidth, center.Y + halfHeight, center.Z)
                            };
                            for (var index = 0; index < corners.Length; index++)
                            {
                                var transformed = corners[index].TransformBy(matrix);
                                original.AddVertexAt(index, new Point2d(transformed.X, transformed.Y), 0, 0, 0);
                            }
                            original.Closed = true;
                            // 保留视口所在图层
                            original.LayerId = viewport.LayerId;
                            space.AppendEntity(original);
                            transaction.AddNewlyCreatedDBObject(original, true);
                            viewport.NonRectClipEntityId = original.ObjectId;
                            viewport.NonRectClipOn = true;
                            clip = original;
                        }
                        // The viewport stays an axis-aligned box around the new centre, big enough
                        // to hold the whole turned clip. For example, a 200 x 100 viewport turned
                        // 0.1 rad needs about 208.98 x 119.46.
                        var bounds = clip.GeometricExtents;
                        var newCenter = center.TransformBy(matrix);
                        // The viewport is unlocked while its size and view change, and then set
                        // back to its saved lock state.
                        viewport.Locked = false;
                        viewport.CenterPoint = newCenter;
                        viewport.Width = 2 * Math.Max(
                            Math.Abs(bounds.MinPoint.X - newCenter.X),
                            Math.Abs(bounds.MaxPoint.X - newCenter.X));
                        viewport.Height = 2 * Math.Max(
                            Math.Abs(bounds.MinPoint.Y - newCenter.Y),
                            Math.Abs(bounds.MaxPoint.Y - newCenter.Y));
                        // Resizing the viewport can change its scale, so the saved scale is set
                        // again to keep the model drawn at the same size.
                        viewport.CustomScale = userScale;
                        // 保留视口自身转向，再整体旋转
                        viewport.TwistAngle = twist + rotation;
                        var cos = Math.Cos(rotation);
                        var sin = Math.Sin(rotation);
                        // The view centre is turned by the same angle as the twist, so the model
                        // area shown stays matched to the turned paper.
                        viewport.ViewCenter = new Point2d(
                            cos * target.X - sin * target.Y,
                            sin * target.X + cos * target.Y);
                        viewport.Locked = locked;
                    }
                    transaction.Commit();
                }
            }

            public void Dispose()
            {
                // Returns at once when nothing was changed or when Dispose already ran. disposed
                // is set before any step, so a failing Dispose is not tried twice.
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
                                // The original layout must be current again before the copy can be
                                // deleted.
                                manager.CurrentLayout = originalLayout;
                            }
                            finally
                            {
                                bool hasTemporaryLayout;
                                using (var transaction = EvnoTec.ZaldeLix.ApplicationServices.Application
                                    .DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                                {
                                    // The copy is deleted only if it still exists. A copy that was
                                    // never made, or one already removed, does not make
                                    // restoration fail.
                                    hasTemporaryLayout = ((DBDictionary)transaction.GetObject(
                                        EvnoTec.ZaldeLix.ApplicationServices.Application.DocumentManager
                                            .MdiActiveDocument.Database.LayoutDictionaryId,
                                        OpenMode.ForRead)).Contains(temporaryLayout);
                                }
                                if (hasTemporaryLayout)
                                {
                                    manager.DeleteLayout(temporaryLayout);
                                }
                                temporaryLayout = null;
                                // The wrapper block is erased only after the layout holding its
                                // reference is gone.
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
                                // OLE frames are put back after the layout is restored, and in
                                // model space before the view is reset.
                                oleImages.Dispose();
                                oleImages = null;
                            }
                        }
                        finally
                        {
                            try
                            {
                                // The saved view is set again even if earlier steps threw, and
                                // then disposed in every case.
                                editor.SetCurrentView(original);
                            }
                            finally
                            {
                                original.Dispose();
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A restore failure that must stop the batch is wrapped for ForeachPlot. Any
                    // other failure is rethrown unchanged.
                    if (stopOnRestoreFailure)
                    {
                        throw new LayoutRotationRestoreException(exception);
                    }
                    throw;
                }
            }
        }

    }


}

/*
 * Implements the AutoCAD side of DwgDatabase: it moves the view onto an object, stores and reads
 * text values in a block reference's extension dictionary, tests text positions against a window,
 * and collects frame blocks from drawing spaces. Every method that opens objects does so in the
 * active document, under its document lock, inside a transaction that is committed in a finally
 * block. Ids given as long values are turned into Handle objects and resolved against the database
 * before use. Frame extraction starts in InternalExtractFrameBlocks, which picks the source of
 * candidates. Per-space overloads switch space and test each candidate with IsFrameBlock before
 * building a FrameBlock, reporting progress and honouring AsyncContext.NeedStop.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// 跳转到指定的对象。
        /// </summary>
        /// <param name="id"></param>
        public void FocusOnObject(long id)
        {
            // Only the active document is used. The method returns without changing the view when
            // the id does not resolve to a live entity or the entity has no extent.
            Document ac = Application.DocumentManager.MdiActiveDocument;


            using (ac.LockDocument())
            {
                Database db = ac.Database;

                // The long id is the numeric value of the object's handle, which stays stable
                // across sessions, unlike an ObjectId.
                Handle handle = new Handle(id);

                // Passing false means a handle that is not in the database is not created. The
                // null and erased checks below then make the method a no-op.
                ObjectId obj = db.GetObjectId(false, handle, 0);
                if (obj != ObjectId.Null && !obj.IsErased)
                {
                    using (Transaction trans = ac.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (Entity entity = trans.GetObject(obj, OpenMode.ForRead) as Entity)
                            {
                                if (entity != null)
                                {
                                    using (ViewTableRecord view = ac.Editor.GetCurrentView())
                                    {
                                        // Some entities have no computable extent, so the result
                                        // is nullable.
                                        var extent = entity.TryGetExtent(trans);

                                        if (!extent.HasValue)
                                        {
                                            return;
                                        }

                                        Point3d max = extent.Value.MaxPoint;
                                        Point3d min = extent.Value.MinPoint;

                                        // The view centre is measured relative to the view target,
                                        // so the box midpoint is shifted by Target. For example,
                                        // extents (0,0)-(100,50) with the target at the origin
                                        // give centre (50,25), width 100 and height 50.
                                        view.CenterPoint = new Point2d((min.X + max.X) / 2.0 - view.Target.X, (min.Y + max.Y) / 2.0 - view.Target.Y);
                                        view.Width = max.X - min.X;
                                        view.Height = max.Y - min.Y;
                                        // The edited view record only takes effect once it is
                                        // written back to the editor.
                                        ac.Editor.SetCurrentView(view);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Nothing is modified here. The commit in finally runs on every path,
                            // including the early return when the extent is missing.
                            trans.Commit();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 将边框的扩展信息保存到图件中。
        /// </summary>
        /// <param name="frameObjID"></param>
        /// <param name="dataKey"></param>
        /// <param name="dataVal"></param>
        public void SetFrameExData(long frameObjID, string dataKey, string dataVal)
        {
            // Writes one text value under dataKey into the extension dictionary of the block
            // reference with handle frameObjID. GetFrameExData reads the value back.
            Document document = Application.DocumentManager.MdiActiveDocument;

            using (document.LockDocument())
            {
                Database database = document.Database;

                Handle handle = new Handle(frameObjID);

                ObjectId objectId = database.GetObjectId(false, handle, 0);

                // An unresolvable handle is reported as an ArgumentException instead of failing
                // later inside the transaction.
                if (objectId.IsNull)
                {
                    throw new ArgumentException("Invalid frame object id.");
                }

                using (document.LockDocument())
                {
                    using (Transaction transaction = document.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Any object that is not a BlockReference makes the cast yield null,
                            // which is rejected below.
                            using (BlockReference blkRef = transaction.GetObject(objectId, OpenMode.ForRead) as BlockReference)
                            {
                                if (blkRef == null)
                                {
                                    throw new ArgumentException("The object is not BlockReference.");
                                }

                                // The block reference is opened for read and upgraded to write
                                // only when the extension dictionary has to be created.
                                if (blkRef.ExtensionDictionary.IsNull)
                                {
                                    blkRef.UpgradeOpen();
                                    blkRef.CreateExtensionDictionary();
                                }

                                // The dictionary is opened for write whether it was just created
                                // or already existed, because a new entry is added to it.
                                using (DBDictionary dict = transaction.GetObject(blkRef.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary)
                                {
                                    // Each key holds its own Xrecord with a single Text-coded
                                    // value. For example, setting key "Sheet" to "A-01" stores one
                                    // TypedValue (Text, "A-01") under "Sheet".
                                    Xrecord record = new Xrecord();
                                    ResultBuffer resultBuffer = new ResultBuffer();
                                    resultBuffer.Add(new TypedValue((int)DxfCode.Text, dataVal));

                                    record.Data = resultBuffer;
                                    // Assigning through the indexer adds the record to the
                                    // dictionary under dataKey, and the dictionary becomes its
                                    // owner.
                                    dict[dataKey] = record;

                                    // Registering the new record with the transaction makes its
                                    // commit write the record to the database.
                                    transaction.AddNewlyCreatedDBObject(record, true);
                                }
                            }
                        }
                        finally
                        {
                            // The commit sits in finally, so it also runs when an
                            // ArgumentException is thrown above. The exception then propagates
                            // after the commit.
                            transaction.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取指定边框的扩展自定义数据。
        /// </summary>
        /// <param name="frameObjID"></param>
        /// <param name="dataKey"></param>
        /// <returns></returns>
        public string GetFrameExData(long frameObjID, string dataKey)
        {
            // Reads the value written by SetFrameExData. An empty string comes back when there is
            // no extension dictionary, no entry for the key, an entry that is not an Xrecord, or
            // an Xrecord without a Text-coded value.
            Document document = Application.DocumentManager.MdiActiveDocument;

            using (document.LockDocument())
            {
                Database database = document.Database;

                Handle handle = new Handle(frameObjID);

                ObjectId objectId = database.GetObjectId(false, handle, 0);

                // A handle that does not resolve is an error here, unlike a missing key, which
                // only yields an empty string.
                if (objectId.IsNull)
                {
                    throw new ArgumentException("Invalid frame object id.");
                }

                using (Transaction transaction = document.TransactionManager.StartTransaction())
                {
                    try
                    {
                        using (BlockReference blkRef = transaction.GetObject(objectId, OpenMode.ForRead) as BlockReference)
                        {
                            if (blkRef == null)
                            {
                                throw new ArgumentException("The object is not BlockReference.");
                            }

                            ObjectId extenDict = blkRef.ExtensionDictionary;

                            // A block reference that never had data set has no extension
                            // dictionary at all.
                            if (extenDict.IsNull)
                            {
                                return string.Empty;
                            }

                            using (DBDictionary dict = transaction.GetObject(blkRef.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
                            {
                                if (!dict.Contains(dataKey))
                                {
                                    return string.Empty;
                                }

                                // The dictionary indexer returns object, so the entry is cast to
                                // ObjectId before it can be opened.
                                ObjectId id = (ObjectId)dict[dataKey];

                                if (id.IsNull)
                                {
                                    return string.Empty;
                                }

                                using (Xrecord record = transaction.GetObject(id, OpenMode.ForRead) as Xrecord)
                                {
                                    if (record == null)
                                    {
                                        return string.Empty;
                                    }

                                    // Only the first Text-coded value is returned, and values with
                                    // other type codes are skipped. SetFrameExData writes exactly
                                    // one such value per key.
                                    foreach (TypedValue typedValue in record.Data)
                                    {
                                        if (typedValue.TypeCode == (int)DxfCode.Text)
                                        {
                                            return (string)typedValue.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Returns inside the try still pass through this commit, which ends the
                        // read-only transaction.
                        transaction.Commit();
                    }
                }
            }

            // Reached only when the Xrecord held no Text-coded value.
            return string.Empty;
        }

        /// <summary>
        /// 将文本数据转换为指定的实体对象。
        /// </summary>
        /// <param name="extents"></param>
        /// <param name="position"></param>
        /// <param name="textStr"></param>
        /// <param name="leftBottom"></param>
        /// <param name="rightTop"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool TryGetTextData(
            Extents3d? extents,
            Point3d position,
            string textStr,
            Point3D leftBottom,
            Point3D rightTop,

            out TextData result)
        {
            // With extents the whole bounding box must fall inside the window, and its size
            // becomes the text size. Without extents only the insertion point is tested, and
            // Height and Width keep their defaults.
            if (extents.HasValue && extents.HasValue)
            {
                // The window corners are converted from the module's Point3D to AutoCAD's Point3d
                // before the test, and 1 is passed as the last argument.
                if (InWindow(extents.Value, GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop), 1))
                {
                    // Absolute differences keep the size positive for any corner order. For
                    // example, extents (10,5)-(40,8) give width 30 and height 3.
                    var height = Math.Abs(extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                    var width = Math.Abs(extents.Value.MaxPoint.X - extents.Value.MinPoint.X);

                    result = new TextData()
                    {
                        Text = textStr,
                        Position = GeometryConverter.ToYCTPoint(position),
                        Height = height,
                        Width = width
                    };

                    return true;
                }
            }
            else
            {
                if (InWindow(position, GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop), 1))
                {
                    result = new TextData()
                    {
                        Text = textStr,
                        Position = GeometryConverter.ToYCTPoint(position)
                    };

                    return true;
                }
            }

            // The out value is null whenever the text lies outside the window.
            result = null;
            return false;
        }

        /// <summary>
        /// 从指定空间或选择集中提取图框块。
        /// </summary>
        /// <param name="spaceNames"></param>
        /// <param name="frameCollection"></param>
        /// <param name="idDics"></param>
        /// <param name="context"></param>
        /// <param name="frameReadProgress"></param>
        /// <returns></returns>
        private IEnumerable<FrameBlock> InternalExtractFrameBlocks(List<string> spaceNames, FrameCollection frameCollection, Dictionary<string, List<long>> idDics, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            // The whole drawing is read only when the analyzer-all flag is set and no object ids
            // come from either the field or the caller.
            if (_analyzerAll && _analyzerObjectIds == null && idDics == null)
            {
                return InternalExtractAllFrameBlocks(spaceNames, frameCollection, context, frameReadProgress);
            }

            // Ids held in _analyzerObjectIds take priority over idDics. Each entry's key is used
            // as a space name and its value as the ids to test in that space.
            if (_analyzerObjectIds != null)
            {
                List<FrameBlock> frameBlocks = new List<FrameBlock>();
                foreach (var item in _analyzerObjectIds)
                {
                    // Each space is passed as a one-element list so the selection overload
                    // switches to it before testing its ids.
                    frameBlocks.AddRange(InternalExtractSelectionsFrameBlocks(new List<string>() { item.Key }, frameCollection, item.Value, context, frameReadProgress));
                }

                return frameBlocks;
            }

            // idDics maps a space name to handle values. These are resolved here while the
            // document is locked, and the lock is released before extraction starts.
            if (idDics != null)
            {
                List<FrameBlock> frameBlocks = new List<FrameBlock>();

                foreach (var item in idDics)
                {
                    ObjectId[] ids;

                    Document document = Application.DocumentManager.MdiActiveDocument;

                    using (document.LockDocument())
                    {
                        Database database = document.Database;

                        // Handles that do not resolve, or that point to erased objects, become
                        // ObjectId.Null and are filtered out. For example, three handles with one
                        // erased object leave two ids.
                        ids = item.Value
                            .Select(id =>
                            {
                                Handle handle = new Handle(id);
                                ObjectId obj = database.GetObjectId(false, handle, 0);
                                if (obj == ObjectId.Null || obj.IsErased)
                                {
                                    return ObjectId.Null;
                                }
                                return obj;
                            })
                            .Where(id => id != ObjectId.Null)
                            .ToArray();

                        // A space with no live objects left is skipped, keeping frames found for
                        // the other spaces.
                        if (ids.Length == 0)
                        {
                            continue;
                        }
                    }

                    // Runs after the lock from the resolution step is released. The selection
                    // overload takes its own lock for the extraction.
                    frameBlocks.AddRange(InternalExtractSelectionsFrameBlocks(new List<string>() { item.Key }, frameCollection, ids, context, frameReadProgress));
                }

                return frameBlocks;
            }

            // Reached when the analyzer-all flag is off and no id source is given, so all frames
            // in the named spaces are read.
            return InternalExtractAllFrameBlocks(spaceNames, frameCollection, context, frameReadProgress);
        }

        private IEnumerable<FrameBlock> InternalExtractAllFrameBlocks(List<string> spaceNames, FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            // Reports progress per space before reading it. index is 1-based, so with three spaces
            // the reports carry 1, 2 and 3 out of 3.
            List<FrameBlock> result = new List<FrameBlock>();
            int index = 0;

            foreach (var spaceName in spaceNames)
            {
                index++;
                frameReadProgress?.Invoke(new FrameReadProgressEventArgs(spaceName, spaceNames.Count, index));
                // The results of every space are concatenated in the order of spaceNames.
                result.AddRange(InternalExtractAllFrameBlocks(spaceName, frameCollection, context, frameReadProgress));
            }

            return result;
        }

        private IEnumerable<FrameBlock> InternalExtractAllFrameBlocks(string spaceName, FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            // A fresh GUID tags every log line of this call, so interleaved runs can be told apart
            // in the log.
            string callerID = Guid.NewGuid().ToString();
            Logger.Default.Debug("Begin to extract all frame blocks." + callerID);

            // A null or empty name keeps the current space. Any other name calls
            // SwitchToSpaceAndZoomAll, and the owner check below only accepts objects of the space
            // that is current.
            if (!string.IsNullOrEmpty(spaceName))
            {
                SwitchToSpaceAndZoomAll(spaceName);
            }

            List<FrameBlock> result = new List<FrameBlock>();

            Document document = Application.DocumentManager.MdiActiveDocument;
            int index = 0;
            int countOK = 0;

            int countAll = 0;

            using (document.LockDocument())
            {
                Database database = document.Database;

                Editor editor = document.Editor;

                // The filter keeps only visible block inserts, on the layer named tormetro when the
                // fixed-layer setting is on, or on any layer otherwise.
                SelectionFilter selectionFilter = new SelectionFilter(new TypedValue[]
                {
                    new TypedValue((int)DxfCode.Start, "INSERT"),
                    new TypedValue((int)DxfCode.LayerName, YCTSettings.Instance.FixedFrameLayer ? "tormetro" : "*"),
                    new TypedValue((int)DxfCode.Visible, 0)
                });

                PromptSelectionResult selectionResult;

                // SelectAll works on the host's working database, which may differ from the active
                // document's database.
                Database workingDatabase = HostApplicationServices.WorkingDatabase;

                // Databases are compared by their unmanaged pointers, so two wrappers around the
                // same database count as equal.
                bool needChange = workingDatabase == null || workingDatabase.UnmanagedObject != database.UnmanagedObject;

                try
                {
                    if (needChange)
                    {
                        // The working database is switched only for the selection call and
                        // restored in finally, even if SelectAll throws.
                        HostApplicationServices.WorkingDatabase = database;
                    }

                    selectionResult = editor.SelectAll(selectionFilter);
                }
                finally
                {
                    if (needChange)
                    {
                        HostApplicationServices.WorkingDatabase = workingDatabase;
                    }
                }

                // A status other than OK, such as when nothing matches the filter, leaves the
                // result empty. Only the final progress report is then sent, with all counts at
                // zero.
                if (selectionResult.Status == PromptStatus.OK)
                {


                    using (Transaction transaction = database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The first report shows the total with zero read and zero matched,
                            // before any object is opened.
                            countAll = selectionResult.Value.Count;
                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(countAll, index, countOK));
                            foreach (var obj in selectionResult.Value)
                            {
                                // Cancellation is checked before and after each object, so a stop
                                // request ends the scan after at most one more object.
                                if (context.NeedStop)
                                {
                                    break;
                                }

                                Logger.Default.DebugFormat("begin read frame blocks " + callerID);

                                // index counts every selected object, including those skipped
                                // below, while countOK counts only the frame blocks built.
                                index++;

                                try
                                {
                                    using (DBObject dbObj = transaction.GetObject(obj.ObjectId, OpenMode.ForRead))
                                    {
                                        if (dbObj is BlockReference)
                                        {
                                            BlockReference blkRef = dbObj as BlockReference;

                                            // Rechecks what the filter cannot guarantee. The
                                            // reference must be owned by the current space, be
                                            // visible and not erased, and sit on the tormetro
                                            // layer when the fixed-layer setting is on, compared
                                            // without regard to case.
                                            if (blkRef.OwnerId != database.CurrentSpaceId ||
                                                !blkRef.Visible ||
                                                blkRef.IsErased ||
                                                YCTSettings.Instance.FixedFrameLayer && !"tormetro".Equals(blkRef.Layer, StringComparison.OrdinalIgnoreCase))
                                            {
                                                // A skipped object also skips the progress report
                                                // and the cancellation check at the end of this
                                                // iteration.
                                                continue;
                                            }

                                            // IsFrameBlock decides whether the reference matches a
                                            // frame in frameCollection. On success it supplies the
                                            // frame, scale, position, rotation and bounds used to
                                            // build the FrameBlock.
                                            if (IsFrameBlock(blkRef, frameCollection, transaction, out var frame, out var scale, out var position, out var rotation, out var bounds))
                                            {

                                                FrameBlock frameBlock = GenerateFrameBlockInternal(blkRef, position, bounds, frame, scale, rotation, bounds, transaction);

                                                result.Add(frameBlock);
                                                countOK++;

                                                Logger.Default.DebugFormat("Frame blocks. Name:{0} ; Number:{1} " + callerID, frameBlock.Name, frameBlock.Number);

                                                // Lets the Windows message loop run after each frame
                                                // found, so the host UI keeps responding during a
                                                // long scan.
                                                System.Windows.Forms.Application.DoEvents();
                                            }
                                        }
                                    }
                                }
                                catch (Autodesk.AutoCAD.Runtime.Exception autocadEx) when ((int)autocadEx.ErrorStatus == 331)
                                {
                                    // An AutoCAD error with status 331 ends the whole extraction
                                    // as a FrameDocumentMismatchException. The finally block still
                                    // commits the transaction, and the lock is released as it
                                    // propagates.
                                    throw new FrameDocumentMismatchException(autocadEx);
                                }
                                catch (System.Exception ex)
                                {
                                    // Any other failure on one object is logged and uploaded
                                    // without waiting, and the scan moves on to the next object.
                                    Logger.Default.Error("InternalExtractFrameBlocks" + callerID, ex);
                                    new ExceptionAnalyticsItem(ex, "InternalExtractFrameBlocks").UploadAsync();
                                }
                                Logger.Default.DebugFormat("end read frame blocks " + callerID);

                                if (context.NeedStop)
                                {
                                    break;
                                }

                                // Progress is reported after each object that was not skipped,
                                // carrying the total, the objects read so far and the frames
                                // found.
                                frameReadProgress?.Invoke(new FrameReadProgressEventArgs(countAll, index, countOK));
                                // Besides the call after each frame found, messages are also
                                // pumped every tenth object. For example, at index 10, 20 and 30.
                                if (index % 10 == 0)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }
                        }
                        finally
                        {
                            transaction.Commit();
                        }
                    }
                }
            }

            // After a stop, the partial result is returned without the final progress report or
            // end log line.
            if (context.NeedStop)
            {
                return result;
            }

            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(countAll, index, countOK));
            Logger.Default.Debug("End to extract all frame blocks." + callerID);

            return result;
        }

        private IEnumerable<FrameBlock> InternalExtractSelectionsFrameBlocks(List<string> spaceNames, FrameCollection frameCollection, ObjectId[] objectIds, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            // Mirrors the all-objects overload but tests the same objectIds in each listed space,
            // reporting per-space progress with a 1-based index.
            List<FrameBlock> result = new List<FrameBlock>();
            int index = 0;

            foreach (var spaceName in spaceNames)
            {
                index++;
                frameReadProgress?.Invoke(new FrameReadProgressEventArgs(spaceName, spaceNames.Count, index));
                result.AddRange(InternalExtractSelectionsFrameBlocks(spaceName, frameCollection, objectIds, context, frameReadProgress));
            }

            return result;
        }

        private IEnumerable<FrameBlock> InternalExtractSelectionsFrameBlocks(string spaceName, FrameCollection frameCollection, ObjectId[] objectIds, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            // Tests the given ids instead of a selection. There is no owner-space check, so ids
            // from any space are accepted after the optional space switch.
            string callerID = Guid.NewGuid().ToString();

            Logger.Default.Debug("Begin to extract selections frame blocks." + callerID);

            if (!string.IsNullOrEmpty(spaceName))
            {
                SwitchToSpaceAndZoomAll(spaceName);
            }

            List<FrameBlock> result = new List<FrameBlock>();

            Document document = Application.DocumentManager.MdiActiveDocument;

            using (document.LockDocument())
            {
                Database database = document.Database;
                Editor editor = document.Editor;

                int index = 0;
                int countOK = 0;

                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // The total is the number of ids passed in, including those that turn out
                        // not to be frame blocks.
                        int countAll = objectIds.Length;
                        frameReadProgress?.Invoke(new FrameReadProgressEventArgs(countAll, index, countOK));
                        foreach (var item in objectIds)
                        {
                            if (context.NeedStop)
                            {
                                break;
                            }

                            Logger.Default.DebugFormat("begin read frame blocks " + callerID);
                            index++;
                            try
                            {
                                // Every id is opened for read. Objects that are not block
                                // references are passed over without counting as found.
                                using (DBObject dbObj = transaction.GetObject(item, OpenMode.ForRead))
                                {
                                    if (dbObj is BlockReference)
                                    {
                                        BlockReference blkRef = dbObj as BlockReference;
                                        // The same visibility, erased and fixed-layer rules as the
                                        // all-objects scan apply. A skipped reference also
                                        // bypasses the progress report for this iteration.
                                        if (!blkRef.Visible || blkRef.IsErased || YCTSettings.Instance.FixedFrameLayer && !"tormetro".Equals(blkRef.Layer, StringComparison.OrdinalIgnoreCase))
                                        {
                                            continue;
                                        }
                                        if (blkRef != null && IsFrameBlock(blkRef, frameCollection, transaction, out var frame, out var scale, out var position, out var rotation, out var bounds))
                                        {
                                            System.Windows.Forms.Application.DoEvents();

                                            // Built in the same way as in the all-objects scan,
                                            // from the values IsFrameBlock returned.
                                            FrameBlock frameBlock = GenerateFrameBlockInternal(blkRef, position, bounds, frame, scale, rotation, bounds, transaction);

                                            result.Add(frameBlock);
                                            countOK++;

                                            Logger.Default.DebugFormat("Frame blocks. Name:{0} ; Number:{1} " + callerID, frameBlock.Name, frameBlock.Number);
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                Logger.Default.Error("InternalExtractFrameBlocks" + callerID, ex);
                                new ExceptionAnalyticsItem(ex, "InternalExtractFrameBlocks").UploadAsync();
                            }
                            Logger.Default.DebugFormat("end read frame blocks " + callerID);

                            // A stop request ends the loop, and the partial result is returned
                            // below.
                            if (context.NeedStop)
                            {
                                break;
                            }

                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(countAll, index, countOK));

                            if (index % 10 == 0)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }
                    }
                    finally
                    {
                        transaction.Commit();
                    }
                }
            }

            // Unlike the all-objects scan, the end log line is written even after a stop, and no
            // final progress report is sent.
            Logger.Default.Debug("End to extract selections frame blocks." + callerID);
            return result;
        }

        public IEnumerable<BlockReference> FindAllBlockReference()
        {
            // Collects the visible, non-erased block references of the model-space layout of the
            // active document.
            List<BlockReference> list = new List<BlockReference>();

            Document DocumentManager = Application.DocumentManager.MdiActiveDocument;

            using (DocumentManager.LockDocument())
            {
                Database database = DocumentManager.Database;
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        DBObject obj = transaction.GetObject(database.LayoutDictionaryId, OpenMode.ForRead);

                        // The layout dictionary lists every layout, and each entry's value is the
                        // id of a Layout object.
                        DBDictionary entries = transaction.GetObject(database.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;

                        foreach (var item in entries)
                        {
                            Layout layout = transaction.GetObject(item.Value, OpenMode.ForRead) as Layout;

                            // Only the layout flagged as model space is walked, so references in
                            // paper-space layouts are not returned.
                            if (layout.ModelType)
                            {
                                BlockTableRecord recordSpace = transaction.GetObject(layout.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;

                                // Every entity of the model-space block table record is opened.
                                // The as-cast drops anything that is not a block reference.
                                foreach (ObjectId objectId in recordSpace)
                                {
                                    BlockReference blkRef = transaction.GetObject(objectId, OpenMode.ForRead) as BlockReference;

                                    if (blkRef != null && blkRef.Visible && !blkRef.IsErased)
                                    {
                                        // The references are returned after the transaction has
                                        // ended, so callers read them inside a transaction of
                                        // their own, which keeps them open.
                                        list.Add(blkRef);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The commit ends the transaction in which the returned references were
                        // opened.
                        transaction.Commit();
                    }
                }
            }

            // Holds the references in model-space order, and is empty when there are none.
            return list;
        }
    }
}

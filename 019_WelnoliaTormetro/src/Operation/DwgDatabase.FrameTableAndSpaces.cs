/*
 * Part of DwgDatabase that works against the active GstarCAD drawing. It builds a four-column
 * catalog table of frame blocks in model space at a point the user picks, and lists visible layer
 * names and block attribute tags. It also moves the highlight between block references given as
 * numeric handles, and zooms to a frame before opening a region-selection dialog. The rest reports
 * view bounds and whether model space, layout paper or a layout viewport is active. Most methods
 * lock the active document, open a transaction and commit it in a finally block, then log errors
 * and return an empty, partial or default result instead of throwing. Methods that may run off the
 * CAD thread route their work through GcadHelper.Invoke whenever GcadHelper.NeedInvoke is true.
 */
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.DotNetPart;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Views.Window;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Properties;
using System.Collections.Generic;
using System.Linq;
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using GrxCAD.Interop;
using GrxCAD.Runtime;
using System.Windows.Forms;
using Application = GrxCAD.ApplicationServices.Application;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// 实现 IDatabase 接口，提供 GstarCAD 特定的数据库操作。
    /// </summary>
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// 插入图框目录表。
        /// </summary>
        /// <param name="frameBlocks">图框块列表。</param>
        /// <param name="catalogSetting">目录设置。</param>
        public void InsertFrameTable(FrameBlock[] frameBlocks, CatalogSetting catalogSetting)
        {
            try
            {
                // A null or empty frame list returns before the document is locked or the user is
                // prompted.
                if (frameBlocks == null || frameBlocks.Length < 1)
                {
                    return;
                }

                int scale = catalogSetting.Scale;
                // Each size setting at or below 0.01 becomes 0, which later means "not configured,
                // use a fallback". For example RowHeight 0.005 gives 0 and the margin path is
                // used, while RowHeight 8 gives 8.0. The margins stay decimal because they are
                // compared against the table style further down.
                double rowHeight = catalogSetting.RowHeight > decimal.Parse("0.01") ? (double)catalogSetting.RowHeight : 0;
                double noWidth = catalogSetting.NoWidth > decimal.Parse("0.01") ? (double)catalogSetting.NoWidth : 0;
                double numberWidth = catalogSetting.NumberWidth > decimal.Parse("0.01") ? (double)catalogSetting.NumberWidth : 0;
                double nameWidth = catalogSetting.NameWidth > decimal.Parse("0.01") ? (double)catalogSetting.NameWidth : 0;
                double frameWidth = catalogSetting.FrameWidth > decimal.Parse("0.01") ? (double)catalogSetting.FrameWidth : 0;
                double textHeight = catalogSetting.TextHeight > decimal.Parse("0.01") ? (double)catalogSetting.TextHeight : 0;
                decimal vMargin = catalogSetting.VMargin;
                decimal hMargin = catalogSetting.HMargin;

                // The active document is used without a null check, unlike GetLayers; with no
                // document open, the resulting exception lands in the outer catch.
                GrxCAD.ApplicationServices.Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                using (DocumentLock docLock = doc.LockDocument())
                {
                    Database db = doc.Database;
                    Editor editor = doc.Editor;
                    // Scale multiplies every length written to the table, and a scale of 0 is
                    // reported as having no catalog. The message is written and the method returns
                    // while still holding the lock but before prompting.
                    if (scale == 0)
                    {
                        editor.WriteMessage("没有目录");
                        return;
                    }

                    // Only an OK status goes on to create anything; cancelling the point prompt
                    // leaves the drawing untouched.
                    PromptPointResult pPtRes = editor.GetPoint("\n请选择目录表格插入位置：");
                    if (pPtRes.Status == PromptStatus.OK)
                    {
                        using (Transaction transaction = doc.TransactionManager.StartTransaction())
                        {
                            // The database's current table style supplies the fallbacks. Its
                            // per-row text heights are used when TextHeight was 0, and its cell
                            // margins when a configured margin is below 0.01. For example
                            // TextHeight 0 with a data-row style height of 2.5 gives
                            // dataTextHeight 2.5, later scaled.
                            TableStyle tableStyle = transaction.GetObject(db.Tablestyle, OpenMode.ForRead) as TableStyle;
                            double titleTextHeight = textHeight <= 0 ? tableStyle.TextHeight(RowType.TitleRow) : textHeight;
                            double headerTextHeight = textHeight <= 0 ? tableStyle.TextHeight(RowType.HeaderRow) : textHeight;
                            double dataTextHeight = textHeight <= 0 ? tableStyle.TextHeight(RowType.DataRow) : textHeight;
                            double vCellMargin = vMargin < decimal.Parse("0.01") ? tableStyle.VerticalCellMargin : (double)vMargin;
                            double hCellMargin = hMargin < decimal.Parse("0.01") ? tableStyle.HorizontalCellMargin : (double)hMargin;

                            Table table = new Table();
                            table.Position = pPtRes.Value;
                            table.TableStyle = db.Tablestyle;

                            // With an explicit row height, every row gets rowHeight * scale, for
                            // example 8 * 100 = 800. Otherwise only the vertical cell margin is
                            // set, so the height comes from the text plus margins.
                            if (rowHeight > 0)
                            {
                                table.SetRowHeight(rowHeight * scale);
                            }
                            else
                            {
                                table.VerticalCellMargin = vCellMargin * scale;
                            }

                            // Row 0 is the title, row 1 the header and each frame block gets one
                            // row from row 2 on, so three frames give five rows.
                            table.NumRows = frameBlocks.Length + 2;
                            table.NumColumns = 4;

                            if (noWidth > 0 || numberWidth >= 0 || nameWidth >= 0 || frameWidth >= 0)
                            {
                                // Each column uses its configured width, or else a fixed multiple
                                // of the data text height, then times the scale. For example
                                // nameWidth 0, dataTextHeight 2.5 and scale 100 give 32 * 2.5 *
                                // 100 = 8000 for the name column.
                                double ScalableCellWidthNumber = 5;
                                double ScalableCellWidthIndex = 12;
                                double ScalableCellWidthName = 32;
                                double ScalableCellWidthFrame = 12;
                                table.SetColumnWidth(0, (noWidth > 0 ? noWidth : ScalableCellWidthNumber * dataTextHeight) * scale);
                                table.SetColumnWidth(1, (numberWidth > 0 ? numberWidth : ScalableCellWidthIndex * dataTextHeight) * scale);
                                table.SetColumnWidth(2, (nameWidth > 0 ? nameWidth : ScalableCellWidthName * dataTextHeight) * scale);
                                table.SetColumnWidth(3, (frameWidth > 0 ? frameWidth : ScalableCellWidthFrame * dataTextHeight) * scale);
                            }
                            else
                            {
                                table.HorizontalCellMargin = hCellMargin * scale;
                            }

                            // The title is written into cell (0,0) with the title-row text style
                            // and height, scaled margins, and an alignment mapped from
                            // TitleLocation by GetCellAlignmentFromLocaltion.
                            table.CreateContent(0, 0, 0);
                            table.SetTextString(0, 0, Welnolia.Tormetro.Views.Properties.Resources.mulu);
                            table.SetTextStyle(0, 0, tableStyle.TextStyle(RowType.TitleRow));
                            table.SetTextHeight(0, 0, titleTextHeight * scale);
                            table.SetMargin(0, 0, CellMargins.Top | CellMargins.Bottom, vCellMargin * scale);
                            table.SetMargin(0, 0, CellMargins.Left | CellMargins.Right, hCellMargin * scale);
                            table.SetAlignment(0, 0, GetCellAlignmentFromLocaltion(catalogSetting.TitleLocation, tableStyle, RowType.TitleRow));
                            // The explicit row height is applied again to row 0 by index, next to
                            // the table-wide call made earlier.
                            if (rowHeight > 0)
                            {
                                table.SetRowHeight(0, rowHeight * scale);
                            }

                            // Content is created in each of the four header cells before their
                            // text and formatting are set.
                            table.CreateContent(1, 0, 0);
                            table.CreateContent(1, 1, 1);
                            table.CreateContent(1, 2, 2);
                            table.CreateContent(1, 3, 3);
                            if (rowHeight > 0)
                            {
                                table.SetRowHeight(1, rowHeight * scale);
                            }

                            // The header cells, in column order index, number, name and frame
                            // size, share the header-row text style and height, the HeaderLocation
                            // alignment and the same scaled margins.
                            table.SetTextString(1, 0, Resources.COL_INDEX);
                            table.SetTextStyle(1, 0, tableStyle.TextStyle(RowType.HeaderRow));
                            table.SetTextHeight(1, 0, headerTextHeight * scale);
                            table.SetAlignment(1, 0, GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow));
                            table.SetMargin(1, 0, CellMargins.Top | CellMargins.Bottom, vCellMargin * scale);
                            table.SetMargin(1, 0, CellMargins.Left | CellMargins.Right, hCellMargin * scale);

                            table.SetTextString(1, 1, Resources.COL_NUMBER);
                            table.SetTextStyle(1, 1, tableStyle.TextStyle(RowType.HeaderRow));
                            table.SetTextHeight(1, 1, headerTextHeight * scale);
                            table.SetAlignment(1, 1, GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow));
                            table.SetMargin(1, 1, CellMargins.Top | CellMargins.Bottom, vCellMargin * scale);
                            table.SetMargin(1, 1, CellMargins.Left | CellMargins.Right, hCellMargin * scale);

                            table.SetTextString(1, 2, Resources.COL_NAME);
                            table.SetTextStyle(1, 2, tableStyle.TextStyle(RowType.HeaderRow));
                            table.SetTextHeight(1, 2, headerTextHeight * scale);
                            table.SetAlignment(1, 2, GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow));
                            table.SetMargin(1, 2, CellMargins.Top | CellMargins.Bottom, vCellMargin * scale);
                            table.SetMargin(1, 2, CellMargins.Left | CellMargins.Right, hCellMargin * scale);

                            table.SetTextString(1, 3, Resources.COL_FRAMESIZE);
                            table.SetTextStyle(1, 3, tableStyle.TextStyle(RowType.HeaderRow));
                            table.SetTextHeight(1, 3, headerTextHeight * scale);
                            table.SetAlignment(1, 3, GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow));
                            table.SetMargin(1, 3, CellMargins.Top | CellMargins.Bottom, vCellMargin * scale);
                            table.SetMargin(1, 3, CellMargins.Left | CellMargins.Right, hCellMargin * scale);

                            // Data rows start at row 2, and the first column shows row - 1, so the
                            // first frame is numbered 1 (row 2 shows "1"). Null Number, Name or
                            // SizeName values are written as empty strings.
                            int row = 0;
                            for (int i = 0; i < frameBlocks.Length; i++)
                            {
                                row = i + 2;
                                table.CreateContent(row, 0, 0);
                                table.CreateContent(row, 1, 1);
                                table.CreateContent(row, 2, 2);
                                table.CreateContent(row, 3, 3);
                                if (rowHeight > 0)
                                {
                                    table.SetRowHeight(row, rowHeight * scale);
                                }

                                table.SetTextString(row, 0, (row - 1).ToString());
                                table.SetTextStyle(row, 0, tableStyle.TextStyle(RowType.DataRow));
                                table.SetTextHeight(row, 0, dataTextHeight * scale);
                                table.SetAlignment(row, 0, GetCellAlignmentFromLocaltion(catalogSetting.NoLocation, tableStyle, RowType.DataRow));
                                table.SetMargin(row, 0, CellMargins.Top | CellMargins.Bottom, vCellMargin * scale);
                                table.SetMargin(row, 0, CellMargins.Left | CellMargins.Right, hCellMargin * scale);

                                table.SetTextString(row, 1, frameBlocks[i].Number == null ? string.Empty : frameBlocks[i].Number);
                                table.SetTextStyle(row, 1, tableStyle.TextStyle(RowType.DataRow));
                                table.SetTextHeight(row, 1, dataTextHeight * scale);
                                table.SetAlignment(row, 1, GetCellAlignmentFromLocaltion(catalogSetting.NumberLocation, tableStyle, RowType.DataRow));
                                table.SetMargin(row, 1, CellMargins.Top | CellMargins.Bottom, vCellMargin * scale);
                                table.SetMargin(row, 1, CellMargins.Left | CellMargins.Right, hCellMargin * scale);

                                table.SetTextString(row, 2, frameBlocks[i].Name == null ? string.Empty : frameBlocks[i].Name);
                                table.SetTextStyle(row, 2, tableStyle.TextStyle(RowType.DataRow));
                                table.SetTextHeight(row, 2, dataTextHeight * scale);
                                table.SetAlignment(row, 2, GetCellAlignmentFromLocaltion(catalogSetting.NameLocation, tableStyle, RowType.DataRow));
                                table.SetMargin(row, 2, CellMargins.Top | CellMargins.Bottom, vCellMargin * scale);
                                table.SetMargin(row, 2, CellMargins.Left | CellMargins.Right, hCellMargin * scale);

                                table.SetTextString(row, 3, frameBlocks[i].SizeName == null ? string.Empty : frameBlocks[i].SizeName);
                                table.SetTextStyle(row, 3, tableStyle.TextStyle(RowType.DataRow));
                                table.SetTextHeight(row, 3, dataTextHeight * scale);
                                table.SetAlignment(row, 3, GetCellAlignmentFromLocaltion(catalogSetting.FrameLocation, tableStyle, RowType.DataRow));
                                table.SetMargin(row, 3, CellMargins.Top | CellMargins.Bottom, vCellMargin * scale);
                                table.SetMargin(row, 3, CellMargins.Left | CellMargins.Right, hCellMargin * scale);
                            }

                            // The layout is generated after all contents, heights and widths are
                            // set, and before the table is added to the database.
                            table.GenerateLayout();
                            // Commit sits in a finally block, so it runs even if appending fails;
                            // the exception then goes on to the outer catch.
                            try
                            {
                                // The table is always appended to model space, whatever space is
                                // current, and is then registered with the transaction as a newly
                                // created object.
                                BlockTable acBlkTbl = (BlockTable)transaction.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                                BlockTableRecord acBlkTblRec = (BlockTableRecord)transaction.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                                acBlkTblRec.AppendEntity(table);
                                transaction.AddNewlyCreatedDBObject(table, true);
                            }
                            finally
                            {
                                transaction.Commit();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The error is logged and sent as an analytics item, and the caller gets no
                // indication that the insert failed.
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// 获取图层列表。
        /// </summary>
        /// <returns>图层名称数组。</returns>
        public string[] GetLayers()
        {
            // Names gathered before an exception are still returned, so an error can yield a
            // partial, sorted list.
            List<string> layers = new List<string>();

            try
            {
                GrxCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
                // With no active document the working database is read without a lock. Otherwise
                // the document lock is held until the outer finally.
                Database db = null;
                DocumentLock? lockHandle = null;

                // 如果没有活动文档，使用工作数据库
                if (doc == null)
                {
                    db = HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    // 使用文档锁确保线程安全
                    lockHandle = doc.LockDocument();
                    db = doc.Database;
                }

                try
                {
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (LayerTable layerTable = transaction.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable)
                            {
                                foreach (ObjectId layerId in layerTable)
                                {
                                    using (LayerTableRecord layerRecord = transaction.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord)
                                    {
                                        // Hidden layers are skipped, and Contains keeps each name
                                        // once.
                                        if (!layerRecord.IsHidden && !layers.Contains(layerRecord.Name))
                                        {
                                            layers.Add(layerRecord.Name);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Commit runs in finally, so the transaction also ends committed after
                            // an error during enumeration.
                            transaction.Commit();
                        }
                    }
                }
                finally
                {
                    // The lock is released only after the transaction's using block has disposed
                    // it; with no active document lockHandle is null and nothing is released.
                    lockHandle?.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }

            // Names are ordered with the default string comparer before being returned as an
            // array.
            return layers.OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// 获取属性标签列表。
        /// </summary>
        /// <returns>属性标签名称数组。</returns>
        public string[] GetAttTags()
        {
            // As in GetLayers, tags collected before an exception are still returned.
            List<string> tags = new List<string>();

            try
            {
                GrxCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = null;
                DocumentLock? lockHandle = null;

                // 如果没有活动文档，使用工作数据库
                if (doc == null)
                {
                    // With no active document the working database is read without a lock;
                    // otherwise the active document is locked until the finally below.
                    db = HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    // 使用文档锁确保线程安全
                    lockHandle = doc.LockDocument();
                    db = doc.Database;
                }

                try
                {
                    using (Transaction transaction = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable)
                            {
                                // Only entities directly in model space are scanned. Each visible
                                // BlockReference adds its tags through the
                                // GetAttTags(BlockReference, Transaction) overload, while other
                                // entities and invisible references add nothing.
                                foreach (ObjectId objId in (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                                {
                                    using (BlockReference bkr = transaction.GetObject(objId, OpenMode.ForRead) as BlockReference)
                                    {
                                        if (bkr != null && bkr.Visible)
                                        {
                                            tags.AddRange(GetAttTags(bkr, transaction));
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The transaction is committed in finally even though it only reads.
                            transaction.Commit();
                        }
                    }
                }
                finally
                {
                    // The lock is released after the transaction is disposed; with no active
                    // document there is no lock to release.
                    lockHandle?.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }

            // Tags repeated across blocks are merged by Distinct before sorting.
            return tags.Distinct().OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// 获取标准比例（1:1 to 1:1000）。
        /// </summary>
        /// <returns>标准比例集合。</returns>
        public IEnumerable<int> GetStandardScaleLevel1()
        {
            // ToList returns a new list, so callers can change the result without touching
            // SmartFrame.LEVEL1_SCALE.
            return SmartFrame.LEVEL1_SCALE.ToList();
        }

        /// <summary>
        /// 获取扩展比例
        /// </summary>
        /// <returns>扩展比例集合。</returns>
        public IEnumerable<int> GetStandardScaleLevel2()
        {
            // As in the level-1 method, a new list is built from SmartFrame.LEVEL2_SCALE.
            return SmartFrame.LEVEL2_SCALE.ToList();
        }

        /// <summary>
        /// 切换高亮对象。
        /// </summary>
        /// <param name="oldObjectId">旧对象ID。</param>
        /// <param name="newObjectId">新对象ID。</param>
        public void SwitchHighlight(long oldObjectId, long newObjectId)
        {
            // Passing the same handle twice is a no-op, so a repeated selection does not flicker.
            if (oldObjectId == newObjectId) return;
            try
            {
                GrxCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
                using (DocumentLock docLock = doc.LockDocument())
                {
                    Database db = doc.Database;
                    Editor editor = doc.Editor;
                    ObjectId oldObjId = ObjectId.Null;
                    ObjectId newObjId = ObjectId.Null;
                    // A value of 0 means "no object". Any other value is turned into a Handle and
                    // looked up, and a null or erased result is treated the same as 0.
                    if (oldObjectId != 0)
                    {
                        Handle oldObjHandle = new Handle(oldObjectId);
                        oldObjId = db.GetObjectId(false, oldObjHandle, 0);
                        if (oldObjId == ObjectId.Null || oldObjId.IsErased)
                        {
                            oldObjId = ObjectId.Null;
                        }
                    }
                    if (newObjectId != 0)
                    {
                        Handle newObjHandle = new Handle(newObjectId);
                        newObjId = db.GetObjectId(false, newObjHandle, 0);
                        if (newObjId == ObjectId.Null || newObjId.IsErased)
                        {
                            newObjId = ObjectId.Null;
                        }
                    }
                    // If neither handle resolves to a live object, the method returns without
                    // opening a transaction.
                    if (newObjId == ObjectId.Null && oldObjId == ObjectId.Null) return;
                    bool needUpdate = false;
                    using (Transaction trans = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The old object is unhighlighted before the new one is highlighted.
                            // Only BlockReference entities are touched, and other entity types
                            // neither change nor trigger a repaint.
                            if (oldObjId != ObjectId.Null)
                            {
                                using (Entity old = trans.GetObject(oldObjId, OpenMode.ForRead) as Entity)
                                {
                                    BlockReference br = old as BlockReference;
                                    if (br != null)
                                    {
                                        br.Unhighlight();
                                        needUpdate = true;
                                    }
                                }
                            }
                            if (newObjId != ObjectId.Null)
                            {
                                using (Entity newObj = trans.GetObject(newObjId, OpenMode.ForRead) as Entity)
                                {
                                    BlockReference br = newObj as BlockReference;
                                    if (br != null)
                                    {
                                        br.Highlight();
                                        needUpdate = true;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            trans.Commit();
                        }
                    }
                    // The application and editor screens are refreshed only when at least one
                    // highlight actually changed.
                    if (needUpdate)
                    {
                        Application.UpdateScreen();
                        editor.UpdateScreen();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors here are only logged, not uploaded as analytics.
                Logger.Default.Error("Highlight error", ex);
            }
        }

        /// <summary>
        /// 设置图框名称。
        /// </summary>
        /// <param name="objectId">对象ID。</param>
        public void SetFrameName(long objectId)
        {
            // A handle of 0 means there is no frame to name.
            if (objectId == 0)
            {
                return;
            }
            try
            {
                // These values are filled inside the transaction and used after the lock is
                // released, so the dialog opens without holding the document lock.
                Frame frame = null;
                Rectangle viewBounds = null;
                Rotation frameRotation = Rotation.Rotation0;
                FrameGeometry frameGeo = null;
                bool extracted = false;
                GrxCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
                using (DocumentLock docLock = doc.LockDocument())
                {
                    Editor ed = doc.Editor;
                    Database db = doc.Database;
                    Handle objHandle = new Handle(objectId);
                    ObjectId objId = db.GetObjectId(false, objHandle, 0);
                    // A stale or erased handle returns quietly before any transaction starts.
                    if (objId == ObjectId.Null || objId.IsErased)
                    {
                        return;
                    }
                    using (Transaction trans = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (Entity frameEntity = trans.GetObject(objId, OpenMode.ForRead) as Entity)
                            {
                                if (frameEntity != null)
                                {
                                    using (ViewTableRecord view = doc.Editor.GetCurrentView())
                                    {
                                        // If the entity has no extents, the method returns; the
                                        // finally still commits and no dialog is shown.
                                        Extents3d? ext = frameEntity.TryGetExtent(trans);
                                        if (ext == null || !ext.HasValue)
                                        {
                                            return;
                                        }
                                        Point3d max = ext.Value.MaxPoint;
                                        Point3d min = ext.Value.MinPoint;
                                        // The view is zoomed to the frame's extents. The center is
                                        // made relative to the view target, so extents
                                        // (0,0)-(420,297) with target (0,0) give center
                                        // (210,148.5), width 420 and height 297.
                                        view.CenterPoint = new Point2d((min.X + max.X) / 2.0 - view.Target.X, (min.Y + max.Y) / 2.0 - view.Target.Y);
                                        view.Width = max.X - min.X;
                                        view.Height = max.Y - min.Y;
                                        doc.Editor.SetCurrentView(view);
                                    }
                                    // The dialog inputs come from ExtractFrame. Frame geometry is
                                    // looked up only on success, using the entity cast to
                                    // BlockReference, which is null for other entity types.
                                    if (ExtractFrame(frameEntity, trans, out frame, out viewBounds, out frameRotation))
                                    {
				                        var blockRefe1 = frameEntity as GrxCAD.DatabaseServices.BlockReference;
				                        frameGeo = GetMarkedFrameGeometry(blockRefe1, FrameCollection.Instance, trans);
                                        extracted = true;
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
                if (extracted)
                {
                    // The region form gets a new DwgDatabase and Jigger plus the extracted values,
                    // and is shown modally with the CAD main window as its owner.
                    Form frm = new SelectRegionForm(new DwgDatabase(), new Jigger(), frame, FrameCollection.Instance, viewBounds, frameRotation, frameGeo);
                    frm.ShowInTaskbar = true;
                    frm.StartPosition = FormStartPosition.CenterParent;
                    frm.ShowDialog(new WinWrap(Application.MainWindow.Handle));
                }
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("SetFrameName error", ex);
            }
        }

        /// <summary>
        /// 获取当前视图边界。
        /// </summary>
        /// <returns>当前视图的边界矩形，为空则获取失败。</returns>
        public Rectangle GetCurrentViewBounds()
        {
            Rectangle viewBounds = null;
            // When the caller is off the CAD thread, the work is marshalled through
            // GcadHelper.Invoke, and the lambda writes its result into the captured local.
            if (GcadHelper.NeedInvoke)
            {
                GcadHelper.Invoke(() => viewBounds = GetCurrentViewBoundsInternal());
            }
            else
            {
                viewBounds = GetCurrentViewBoundsInternal();
            }

            return viewBounds;
        }

        /// <summary>
        /// Returns null when no document is active. Otherwise it builds a rectangle at z = 0 from
        /// the view center plus or minus half its size, so center (100,50), width 40 and height 20
        /// give (80,40)-(120,60).
        /// </summary>
        private Rectangle GetCurrentViewBoundsInternal()
        {
            GrxCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return null;

            using (ViewTableRecord view = doc.Editor.GetCurrentView())
            {
                Point2d center = view.CenterPoint;
                double viewWidth = view.Width;
                double viewHeight = view.Height;
                return new Rectangle()
                {
                    LeftBottom = new Point3D(center.X - viewWidth / 2, center.Y - viewHeight / 2, 0),
                    RightTop = new Point3D(center.X + viewWidth / 2, center.Y + viewHeight / 2, 0)
                };
            }
        }

        /// <summary>
        /// 获取 CAD 应用程序主窗口句柄。
        /// </summary>
        /// <returns>主窗口句柄。</returns>
        public nint GetApplicationMainWindowHandle()
        {
            // The handle is read directly, without GcadHelper.Invoke.
            return Application.MainWindow.Handle;
        }

        /// <summary>
        /// 检查当前环境是否是布局空间
        /// </summary>
        /// <returns>是否为布局空间</returns>
        public bool IsPaperSpace()
        {
            // Returns false when the application object is not a GcadApplication or has no active
            // document. Otherwise it is true when ActiveSpace equals 0 or gcPaperSpace.
            GcadApplication acadApp = Application.AcadApplication as GcadApplication;
            return acadApp != null &&
                   acadApp.ActiveDocument != null &&
                   (acadApp.ActiveDocument.ActiveSpace == 0 ||
                    acadApp.ActiveDocument.ActiveSpace == GcActiveSpace.gcPaperSpace);
        }

        /// <summary>
        /// The answer rests only on the database's TileMode, read from the active document without
        /// a null check.
        /// </summary>
        public bool IsInModel()
        {
            if (Application.DocumentManager.MdiActiveDocument.Database.TileMode == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Layout is simply "not model", so every state where TileMode is false counts.
        /// </summary>
        public bool IsInLayout()
        {
            return !IsInModel();
        }

        /// <summary>
        /// Returns true only when TileMode is false, the paper-space viewport id is set, and the
        /// editor's current viewport is that viewport. A null id at either step gives false.
        /// </summary>
        public bool IsInLayoutPaper()
        {
            GrxCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
            GrxCAD.DatabaseServices.Database db = doc.Database;
            GrxCAD.EditorInput.Editor ed = doc.Editor;
            if (db.TileMode == true)
            {
                return false;
            }
            if (db.PaperSpaceVportId == ObjectId.Null)
            {
                return false;
            }
            if (ed.CurrentViewportObjectId == ObjectId.Null)
            {
                return false;
            }
            if (ed.CurrentViewportObjectId == db.PaperSpaceVportId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A layout that is not on its paper-space viewport is taken to be inside a layout
        /// viewport.
        /// </summary>
        public bool IsInLayoutViewport()
        {
            return IsInLayout() && !IsInLayoutPaper();
        }

        /// <summary>
        /// 获取当前活动空间的名称的方法
        /// </summary>
        /// <returns>当前活动空间的名称</returns>
        public string GetCurrentSpaceName()
        {
            // Delegates entirely to GetCurrentSpaceNameEx.
            return GetCurrentSpaceNameEx();
        }

        /// <summary>
        /// 获取文档中所有布局的名称
        /// </summary>
        /// <returns>包含所有布局名称的列表</returns>
        public List<string> GetAllSpaceNames()
        {
            // Names are added in the order the document's Layouts collection enumerates them. On
            // the CAD thread path they are filled inside the Invoke lambda before the list is
            // returned.
            List<string> spaceNames = new List<string>();

            if (GcadHelper.NeedInvoke)
            {
                GcadHelper.Invoke(() =>
                {
                    // The application object is cast directly here and exceptions are not caught,
                    // so a failed cast or missing document reaches the caller.
                    GcadApplication acadApp = (GcadApplication)Application.AcadApplication;

                    // 获取当前文档中的布局集合
                    foreach (GcadLayout layout in acadApp.ActiveDocument.Layouts)
                    {
                        spaceNames.Add(layout.Name);
                    }
                });
            }
            else
            {

                // Same enumeration as the marshalled branch, run directly when no thread switch is
                // needed.
                GcadApplication acadApp = (GcadApplication)Application.AcadApplication;

                // 获取当前文档中的布局集合
                foreach (GcadLayout layout in acadApp.ActiveDocument.Layouts)
                {
                    spaceNames.Add(layout.Name);
                }
            }

            return spaceNames;
        }
    }
}

/*
 * Builds and reads drawing content in the active Gscad document on behalf of IDatabase. It can
 * build a four-column catalog table from an array of FrameBlock items and add it to model space at
 * a point the user picks. It can list visible layer names and attribute tags from model-space
 * block references, return two standard scale lists, and move highlighting from one block
 * reference to another, each found by its handle value. Each drawing operation gets the active
 * document, locks it when there is one, works inside a transaction and commits in a finally block.
 * Exceptions are logged rather than rethrown, so callers get an empty or partial result instead of
 * an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Properties;

using gsApp = Gssoft.Gscad.ApplicationServices;
using gsDb = Gssoft.Gscad.DatabaseServices;
using gsEd = Gssoft.Gscad.EditorInput;
using gsGe = Gssoft.Gscad.Geometry;
using gsRun = Gssoft.Gscad.Runtime;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Builds a table with one title row (row 0), one header row (row 1) and one data row per
        /// frame block, starting at row 2. For example, 3 blocks give a 5-row by 4-column table
        /// whose data rows are numbered 1 to 3. Every length is multiplied by the catalog scale.
        /// Any setting left unset falls back to the current table style of the drawing.
        /// </summary>
        public void InsertFrameTable(FrameBlock[] frameBlocks, CatalogSetting catalogSetting)
        {
            try
            {
                // A null or empty array returns at once, before any document lock or point prompt.
                if (frameBlocks == null || frameBlocks.Length < 1)
                {
                    return;
                }
                // Each size setting at or below 0.01 is turned into 0, and 0 means "use the table
                // style or a derived default" further down. The scale is read here but only
                // checked after the document is locked.
                int scale = catalogSetting.Scale;
                //行高
                double rowHeight = catalogSetting.RowHeight > 0.01M ? (double)catalogSetting.RowHeight : 0;
                //编号标题列宽(首行，标题行)   
                double noTColFWidth = catalogSetting.NoWidth > 0.01M ? (double)catalogSetting.NoWidth : 0;
                //编号列宽（数据行）
                double noColFWidth = catalogSetting.NumberWidth > 0.01M ? (double)catalogSetting.NumberWidth : 0;
                //图名列宽
                double nameColFWidth = catalogSetting.NameWidth > 0.01M ? (double)catalogSetting.NameWidth : 0;
                //图框列宽
                double sizeColFWidth = catalogSetting.FrameWidth > 0.01M ? (double)catalogSetting.FrameWidth : 0;
                //文字高度
                double fontHeight = catalogSetting.TextHeight > 0.01M ? (double)catalogSetting.TextHeight : 0;
                //单元格之间垂直边距
                decimal vMargin = catalogSetting.VMargin;
                // The margins stay decimal here because they are compared against 0.01 later,
                // where a smaller value switches to the table style's own cell margin.
                decimal hMargin = catalogSetting.HMargin;

                // LockDocument is required before changing the database from code that may run
                // outside a command context, such as a palette or dialog.
                var doc = gsApp.Core.Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    var db = doc.Database;
                    var ed = doc.Editor;
                    // A scale of 0 would make every scaled size zero, so the method writes a
                    // message to the command line and stops without prompting.
                    if (scale == 0)
                    {
                        ed.WriteMessage("没有目录");
                        return;
                    }
                    // If the user cancels the point prompt or it fails, the status is not OK and
                    // no table is created.
                    var pr = ed.GetPoint("\n请选择目录表格插入位置：");
                    if (pr.Status == gsEd.PromptStatus.OK)
                    {
                        using (var ts = doc.TransactionManager.StartTransaction())
                        {
                            // The current table style is opened only to read fallback values: text
                            // heights, text styles, cell margins and alignments for each row type.
                            var ts_TableStyle = ts.GetObject(db.Tablestyle, gsDb.OpenMode.ForRead) as gsDb.TableStyle;

                            //获得文字高度
                            var tsTextHeightT = fontHeight <= 0 ? ts_TableStyle.TextHeight(gsDb.RowType.TitleRow) : fontHeight;
                            // When no text height is configured, each row type takes its own
                            // height from the style; otherwise all three rows share the configured
                            // height.
                            var tsTextHeightH = fontHeight <= 0 ? ts_TableStyle.TextHeight(gsDb.RowType.HeaderRow) : fontHeight;
                            var tsTextHeightD = fontHeight <= 0 ? ts_TableStyle.TextHeight(gsDb.RowType.DataRow) : fontHeight;
                            //垂直边距
                            var cell_VerticalMargin = vMargin < 0.01M ? ts_TableStyle.VerticalCellMargin : (double)vMargin;
                            //水平边距
                            var cell_HorizontalMargin = hMargin < 0.01M ? ts_TableStyle.HorizontalCellMargin : (double)hMargin;

                            // The new Table exists only in memory until it is appended to model
                            // space and added to the transaction below.
                            var tb = new gsDb.Table();

                            // The table's position is set to the picked point.
                            tb.Position = pr.Value;
                            tb.TableStyle = db.Tablestyle;
                            // A fixed row height is applied when one is configured; otherwise only
                            // the vertical cell margin is set, so row height follows text size and
                            // margin.
                            if (rowHeight > 0)
                            {
                                //设置行高
                                tb.SetRowHeight(rowHeight * scale);
                            }
                            else
                            {
                                tb.VerticalCellMargin = cell_VerticalMargin * scale;
                            }
                            // Rows are the frame blocks plus two, for the title and header rows;
                            // columns are index, number, name and frame size.
                            tb.SetSize(frameBlocks.Length + 2, 4);
                            // The column names use the same resource strings that later fill the
                            // header cells.
                            tb.Columns[0].Name = Resources.COL_INDEX;
                            tb.Columns[1].Name = Resources.COL_NUMBER;
                            tb.Columns[2].Name = Resources.COL_NAME;
                            tb.Columns[3].Name = Resources.COL_FRAMESIZE;
                            // An unset column width falls back to a multiple of the data text
                            // height. For example, data text height 2.5, scale 100 and no name
                            // width give 32 × 2.5 × 100 = 8000 for the name column.
                            if (noTColFWidth > 0 || noColFWidth >= 0 || nameColFWidth >= 0 || sizeColFWidth >= 0)
                            {
                                //编号标题列宽（0，0）
                                tb.Columns[0].Width = (noTColFWidth <= 0 ? 5 * tsTextHeightD : noTColFWidth) * scale;
                                //编号列宽（2-n,1）
                                tb.Columns[1].Width = (noColFWidth <= 0 ? 12 * tsTextHeightD : noColFWidth) * scale;
                                //图名列宽（2-n,2）
                                tb.Columns[2].Width = (nameColFWidth <= 0 ? 32 * tsTextHeightD : nameColFWidth) * scale;
                                //图框列宽（2-n,3）
                                tb.Columns[3].Width = (sizeColFWidth <= 0 ? 12 * tsTextHeightD : sizeColFWidth) * scale;
                            }
                            else
                            {
                                // The horizontal cell margin is applied at table level only on
                                // this branch; per-cell margins are also set on every cell below.
                                tb.HorizontalCellMargin = cell_HorizontalMargin * scale;
                            }

                            //标题行样式
                            tb.Rows[0].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.TitleRow);
                            // Text height, text style and alignment are set on the row and again
                            // on each cell, so each cell does not depend on row-level inheritance.
                            tb.Rows[0].TextHeight = tsTextHeightT * scale; //文字高度
                            // Title alignment comes from the catalog's TitleLocation, with the
                            // style's title row passed to GetCellAlignmentFromLocaltion.
                            tb.Rows[0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.TitleLocation, ts_TableStyle, gsDb.RowType.TitleRow);
                            if (rowHeight > 0)
                            {
                                tb.Rows[0].Height = rowHeight * scale; //行高
                            }
                            //标题
                            tb.Cells[0, 0].Contents.Add();
                            // The title text comes from the Views resources, not the Core
                            // resources used for the column headers.
                            tb.Cells[0, 0].TextString = Views.Properties.Resources.mulu;
                            tb.Cells[0, 0].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.TitleRow); ;
                            tb.Cells[0, 0].TextHeight = tsTextHeightT * scale; //文字高度
                            tb.Cells[0, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.TitleLocation, ts_TableStyle, gsDb.RowType.TitleRow);
                            // Cell margins use the same scaled values as the rest of the table, so
                            // padding stays in step with text size at any scale.
                            tb.Cells[0, 0].Borders.Vertical.Margin = cell_VerticalMargin * scale; //单元格垂直边距
                            tb.Cells[0, 0].Borders.Horizontal.Margin = cell_HorizontalMargin * scale; //单元格水平边距
                                                                                                                 //填充行
                            tb.Cells[1, 0].Contents.Add();
                            // Contents.Add is called on each header cell before its TextString,
                            // TextStyleId and TextHeight are assigned.
                            tb.Cells[1, 1].Contents.Add();
                            tb.Cells[1, 2].Contents.Add();
                            tb.Cells[1, 3].Contents.Add();
                            //表头栏样式
                            tb.Rows[1].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.HeaderRow);
                            tb.Rows[1].TextHeight = tsTextHeightH * scale; //文字高度
                            // Header cells take their alignment from HeaderLocation, independent
                            // of the title and data alignments.
                            tb.Rows[1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, ts_TableStyle, gsDb.RowType.HeaderRow);
                            if (rowHeight > 0)
                            {
                                tb.Rows[1].Height = rowHeight * scale; //行高
                            }
                            //项目
                            tb.Cells[1, 0].TextString = Resources.COL_INDEX; ;
                            tb.Cells[1, 0].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.HeaderRow);
                            tb.Cells[1, 0].TextHeight = tsTextHeightH * scale; //文字高度
                            tb.Cells[1, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, ts_TableStyle, gsDb.RowType.HeaderRow);
                            tb.Cells[1, 0].Borders.Vertical.Margin = cell_VerticalMargin * scale; //单元格垂直边距
                            tb.Cells[1, 0].Borders.Horizontal.Margin = cell_HorizontalMargin * scale; //单元格水平边距
                            //图号
                            tb.Cells[1, 1].TextString = Resources.COL_NUMBER;
                            tb.Cells[1, 1].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.HeaderRow);
                            tb.Cells[1, 1].TextHeight = tsTextHeightH * scale; //文字高度
                            tb.Cells[1, 1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, ts_TableStyle, gsDb.RowType.HeaderRow);
                            tb.Cells[1, 1].Borders.Vertical.Margin = cell_VerticalMargin * scale; //单元格垂直边距
                            tb.Cells[1, 1].Borders.Horizontal.Margin = cell_HorizontalMargin * scale; //单元格水平边距
                                                                                                      //图名
                            tb.Cells[1, 2].TextString = Resources.COL_NAME;
                            tb.Cells[1, 2].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.HeaderRow);
                            tb.Cells[1, 2].TextHeight = tsTextHeightH * scale; //文字高度
                            tb.Cells[1, 2].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, ts_TableStyle, gsDb.RowType.HeaderRow);
                            tb.Cells[1, 2].Borders.Vertical.Margin = cell_VerticalMargin * scale; //单元格垂直边距
                            tb.Cells[1, 2].Borders.Horizontal.Margin = cell_HorizontalMargin * scale; //单元格水平边距
                                                                                                      //图幅
                            tb.Cells[1, 3].TextString = Resources.COL_FRAMESIZE;
                            tb.Cells[1, 3].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.HeaderRow);
                            tb.Cells[1, 3].TextHeight = tsTextHeightH * scale; //文字高度
                            tb.Cells[1, 3].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, ts_TableStyle, gsDb.RowType.HeaderRow);
                            tb.Cells[1, 3].Borders.Vertical.Margin = cell_VerticalMargin * scale; //单元格垂直边距
                            tb.Cells[1, 3].Borders.Horizontal.Margin = cell_HorizontalMargin * scale; //单元格水平边距

                            // Data rows start at row 2 to skip the title and header rows. The
                            // first cell of each data row shows index − 1, a 1-based sequence:
                            // block 0 goes to row 2 and shows "1".
                            int index = 0;
                            for (int i = 0; i < frameBlocks.Length; i++)
                            {
                                index = i + 2;
                                //填充行
                                tb.Cells[index, 0].Contents.Add();
                                tb.Cells[index, 1].Contents.Add();
                                tb.Cells[index, 2].Contents.Add();
                                tb.Cells[index, 3].Contents.Add();
                                //数据行样式
                                tb.Rows[index].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.DataRow);
                                tb.Rows[index].TextHeight = tsTextHeightD * scale; //文字高度
                                // The row-level alignment passes location 0; each cell then
                                // overrides it with the alignment setting for its own column.
                                tb.Rows[index].Alignment = GetCellAlignmentFromLocaltion(0, ts_TableStyle, gsDb.RowType.DataRow);
                                if (rowHeight > 0)
                                {
                                    tb.Rows[index].Height = rowHeight * scale; //行高
                                }
                                //序号
                                tb.Cells[index, 0].TextString = (index - 1).ToString();
                                tb.Cells[index, 0].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.DataRow);
                                tb.Cells[index, 0].TextHeight = tsTextHeightD * scale; //文字高度
                                tb.Cells[index, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NoLocation, ts_TableStyle, gsDb.RowType.DataRow);
                                tb.Cells[index, 0].Borders.Vertical.Margin = cell_VerticalMargin * scale; //单元格垂直边距
                                tb.Cells[index, 0].Borders.Horizontal.Margin = cell_HorizontalMargin * scale; //单元格水平边距
                                                                                                                     //图号
                                tb.Cells[index, 1].TextString = frameBlocks[i].Number == null ? string.Empty : frameBlocks[i].Number;
                                tb.Cells[index, 1].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.DataRow);
                                tb.Cells[index, 1].TextHeight = tsTextHeightD * scale; //文字高度
                                tb.Cells[index, 1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NumberLocation, ts_TableStyle, gsDb.RowType.DataRow);
                                tb.Cells[index, 1].Borders.Vertical.Margin = cell_VerticalMargin * scale; //单元格垂直边距
                                tb.Cells[index, 1].Borders.Horizontal.Margin = cell_HorizontalMargin * scale; //单元格水平边距
                                                                                                                 //图名
                                tb.Cells[index, 2].TextString = frameBlocks[i].Name == null ? string.Empty : frameBlocks[i].Name;
                                tb.Cells[index, 2].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.DataRow);
                                tb.Cells[index, 2].TextHeight = tsTextHeightD * scale; //文字高度
                                tb.Cells[index, 2].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NameLocation, ts_TableStyle, gsDb.RowType.DataRow);
                                tb.Cells[index, 2].Borders.Vertical.Margin = cell_VerticalMargin * scale; //单元格垂直边距
                                tb.Cells[index, 2].Borders.Horizontal.Margin = cell_HorizontalMargin * scale; //单元格水平边距
                                                                                                              //图幅
                                tb.Cells[index, 3].TextString = frameBlocks[i].SizeName == null ? string.Empty : frameBlocks[i].SizeName;
                                tb.Cells[index, 3].TextStyleId = ts_TableStyle.TextStyle(gsDb.RowType.DataRow);
                                tb.Cells[index, 3].TextHeight = tsTextHeightD * scale; //文字高度
                                tb.Cells[index, 3].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.FrameLocation, ts_TableStyle, gsDb.RowType.DataRow);
                                tb.Cells[index, 3].Borders.Vertical.Margin = cell_VerticalMargin * scale; //单元格垂直边距
                                tb.Cells[index, 3].Borders.Horizontal.Margin = cell_HorizontalMargin * scale; //单元格水平边距
                            }
                            // GenerateLayout recalculates cell and row sizes from all the settings
                            // above before the table is added to the drawing.
                            tb.GenerateLayout(); //更新布局，适应设置

                            try
                            {
                                // Model space is opened for write because a new entity is appended
                                // to it.
                                var bt = (gsDb.BlockTable)ts.GetObject(doc.Database.BlockTableId, gsDb.OpenMode.ForRead);
                                var btr_Model = (gsDb.BlockTableRecord)ts.GetObject(bt[gsDb.BlockTableRecord.ModelSpace], gsDb.OpenMode.ForWrite);
                                //添加图纸表格
                                btr_Model.AppendEntity(tb); //添加表格
                                // AddNewlyCreatedDBObject hands the new table to the transaction,
                                // so it becomes part of the database when the transaction commits.
                                ts.AddNewlyCreatedDBObject(tb, true);//把实体添加到数据库事务
                            }
                            finally
                            {
                                // The commit runs in a finally block; if appending throws, the
                                // transaction is still committed and the exception then reaches
                                // the outer catch.
                                ts.Commit();
                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and uploaded as analytics, then swallowed, so the caller
                // cannot tell whether a table was inserted.
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// Returns the names of all layers that are not hidden, without duplicates and sorted with
        /// the default string comparer. The result is empty or partial if reading fails.
        /// </summary>
        public string[] GetLayers()
        {
            List<string> layerNames = new List<string>();
            try
            {

                var doc = gsApp.Core.Application.DocumentManager.MdiActiveDocument;
                gsDb.Database db = null;
                gsApp.DocumentLock dl = null;
                // With no active document the working database is read without a lock; otherwise
                // the document stays locked until the finally block below.
                if (doc == null)
                {
                    db = gsDb.HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    dl = doc.LockDocument();
                    db = doc.Database;
                }
                try
                {
                    using (var ts = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Each layer table record is opened read-only just to read its name
                            // and IsHidden flag.
                            using (var lt = ts.GetObject(db.LayerTableId, gsDb.OpenMode.ForWrite) as gsDb.LayerTable)
                            {
                                foreach (var oid in lt)
                                {
                                    using (var ltr = ts.GetObject(oid, gsDb.OpenMode.ForRead) as gsDb.LayerTableRecord)
                                    {
                                        var value = ltr.Name;
                                        // Hidden layers are skipped. The Contains check removes
                                        // duplicates with a linear search over the names collected
                                        // so far.
                                        if (!ltr.IsHidden && !layerNames.Contains(value))
                                        {
                                            layerNames.Add(value);
                                        }
                                    }

                                }
                            }
                        }
                        finally
                        {
                            ts.Commit();
                        }
                    }
                }
                finally
                {
                    // The lock is released only when one was taken; the working-database path
                    // leaves dl null.
                    dl?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            // Sorting happens outside the try block, so whatever names were gathered before an
            // exception are still returned, in order.
            return layerNames.OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// Gathers attribute tags from each visible block reference directly in model space and
        /// returns them without duplicates and sorted. Tags are collected per reference through the
        /// GetAttTags(br, ts) overload.
        /// </summary>
        public string[] GetAttTags()
        {

            List<string> attTags = new List<string>();
            try
            {
                var doc = gsApp.Core.Application.DocumentManager.MdiActiveDocument;
                gsDb.Database db = null;
                gsApp.DocumentLock dl = null;
                // The document or working database is chosen the same way as in GetLayers, with
                // the lock released in the finally block.
                if (doc == null)
                {
                    db = gsDb.HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    dl = doc.LockDocument();
                    db = doc.Database;
                }
                try
                {
                    using (var ts = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (var bt = ts.GetObject(db.BlockTableId, gsDb.OpenMode.ForRead) as gsDb.BlockTable)
                            {
                                // Model space is enumerated object by object; entities that are
                                // not block references give null from the cast and are skipped.
                                foreach (var oid in (gsDb.BlockTableRecord)ts.GetObject(bt[gsDb.BlockTableRecord.ModelSpace], gsDb.OpenMode.ForRead))
                                {
                                    using (var br = ts.GetObject(oid, gsDb.OpenMode.ForRead) as gsDb.BlockReference)
                                    {
                                        // Invisible block references add no tags.
                                        if (br != null && br.Visible)
                                        {
                                            attTags.AddRange(GetAttTags(br, ts));
                                        }
                                    }

                                }
                            }
                        }
                        finally
                        {
                            ts.Commit();
                        }
                    }
                }
                finally
                {
                    dl?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            // Duplicates across references are removed before sorting, so a tag shared by many
            // blocks appears once.
            return attTags.Distinct().OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// ToList returns a new list, so a caller that changes the result does not alter
        /// SmartFrame.LEVEL1_SCALE.
        /// </summary>
        public IEnumerable<int> GetStandardScaleLevel1()
        {
            return SmartFrame.LEVEL1_SCALE.ToList();
        }

        /// <summary>
        /// ToList returns a new list here too, keeping SmartFrame.LEVEL2_SCALE unchanged by
        /// callers.
        /// </summary>
        public IEnumerable<int> GetStandardScaleLevel2()
        {
            return SmartFrame.LEVEL2_SCALE.ToList();
        }

        /// <summary>
        /// The arguments are handle values, not runtime ObjectIds, and 0 means "no block". The
        /// method unhighlights the old block reference and highlights the new one; equal values
        /// return at once, so reselecting the same block does nothing.
        /// </summary>
        public void SwitchHighlight(long oldObjectId, long newObjectId)
        {
            if (oldObjectId == newObjectId)
            {
                return; // 选中的块没有改变，不用做任务操作
            }
            try
            {
                var doc = gsApp.Core.Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    var db = doc.Database;
                    var editor = doc.Editor;

                    gsDb.ObjectId oldOid = gsDb.ObjectId.Null;
                    gsDb.ObjectId newOid = gsDb.ObjectId.Null;
                    //通过实休ID查找取消亮显块图层
                    if (oldObjectId != 0)
                    {
                        // The handle is turned into an ObjectId without creating one if it is
                        // missing. Ids that are null or point to erased objects are treated as
                        // absent.
                        var oldEntityId = new gsDb.Handle(oldObjectId);
                        oldOid = db.GetObjectId(false, oldEntityId, 0);
                        if (oldOid == gsDb.ObjectId.Null || oldOid.IsErased)
                        {
                            oldOid = gsDb.ObjectId.Null;
                        }
                    }

                    //通过实休ID查找设置亮显块图层
                    if (newObjectId != 0)
                    {
                        var newEntityId = new gsDb.Handle(newObjectId);
                        newOid = db.GetObjectId(false, newEntityId, 0);
                        if (newOid == gsDb.ObjectId.Null || newOid.IsErased)
                        {
                            newOid = gsDb.ObjectId.Null;
                        }
                    }

                    // When neither handle resolves to a live object there is nothing to change, so
                    // no transaction is opened.
                    if (newOid == gsDb.ObjectId.Null && oldOid == gsDb.ObjectId.Null)
                    {
                        return;
                    }

                    // Set only when a block reference was actually highlighted or unhighlighted,
                    // so the screen is refreshed only when something changed.
                    var isHighlight = false;

                    using (var ts = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            //修改取消亮显块图层
                            if (oldOid != gsDb.ObjectId.Null)
                            {
                                // The entity is opened read-only, with erased objects allowed.
                                // Highlight and Unhighlight only change the display, and anything
                                // other than a BlockReference is ignored.
                                using (var entity = ts.GetObject(oldOid,
                                           gsDb.OpenMode.ForRead, true) as gsDb.Entity)
                                {
                                    if (entity is gsDb.BlockReference blockref)
                                    {
                                        blockref.Unhighlight();
                                        isHighlight = true;
                                    }
                                }
                            }

                            //修改设置亮显块图层
                            if (newOid != gsDb.ObjectId.Null)
                            {
                                using (var entity = ts.GetObject(newOid,
                                           gsDb.OpenMode.ForRead, true) as gsDb.Entity)
                                {
                                    if (entity is gsDb.BlockReference blockref)
                                    {
                                        blockref.Highlight();
                                        isHighlight = true;
                                    }
                                }
                            }

                        }
                        finally
                        {
                            // The commit is in a finally block, so the transaction is also
                            // committed when highlighting throws.
                            ts.Commit();
                        }
                    }
                    if (isHighlight)
                    {
                        // Both the application screen and the editor are refreshed, so the change
                        // in highlighting shows right away.
                        gsApp.Core.Application.UpdateScreen();
                        editor.UpdateScreen();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods in this class, highlight failures are only logged and
                // not uploaded as analytics.
                Logger.Default.Error("Highlight error", ex);
            }
        }
    }
}

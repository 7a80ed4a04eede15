/*
 * Builds a drawing catalog table from an array of frame blocks and places it in model space at a
 * point the user picks. It also lists layer names and attribute tags, returns two standard scale
 * lists, and moves highlighting from one block reference to another by handle. The methods that
 * touch the drawing lock the active document when there is one, do their work in a transaction
 * that is committed in a finally block, and catch and log exceptions rather than rethrowing them.
 * GetLayers and GetAttTags fall back to the working database when no document is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Properties;
using ViewsResources = Welnolia.Tormetro.Views.Properties.Resources;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;

namespace Welnolia.Tormetro.Operation
{
    partial class DwgDatabase : IDatabase
    {
        #region 常用方法

        /// <summary>
        /// 插入图纸目录图框
        /// </summary>
        /// <param name="frameBlocks"></param>
        /// <param name="catalogSetting"></param>
        public void InsertFrameTable(FrameBlock[] frameBlocks, CatalogSetting catalogSetting)
        {
            // Any exception in the prompt, the transaction or the table building is logged and
            // uploaded here, so the caller gets no signal that the insert failed.
            try
            {
                // A null or empty array returns at once, before the user is prompted or anything
                // is drawn.
                if (frameBlocks == null || frameBlocks.Length < 1)
                    return;
                int scale = catalogSetting.Scale;
                // Each optional dimension counts as unset (0) when it is at or below 0.01, and
                // unset values later pick a fallback. For example, a RowHeight of 0.005 becomes 0,
                // so no fixed row height is applied and the vertical cell margin sets the height
                // instead.
                double rowHeight = catalogSetting.RowHeight > 0.01m ? Convert.ToDouble(catalogSetting.RowHeight) : 0;
                double indexWidth = catalogSetting.NoWidth > 0.01m ? Convert.ToDouble(catalogSetting.NoWidth) : 0;
                double numberWidth = catalogSetting.NumberWidth > 0.01m ? Convert.ToDouble(catalogSetting.NumberWidth) : 0;
                double nameWidth = catalogSetting.NameWidth > 0.01m ? Convert.ToDouble(catalogSetting.NameWidth) : 0;
                double sizeWidth = catalogSetting.FrameWidth > 0.01m ? Convert.ToDouble(catalogSetting.FrameWidth) : 0;
                // A text height of 0 means each row type uses the table style's own text height,
                // as resolved below.
                double textHeight = catalogSetting.TextHeight > 0.01m ? Convert.ToDouble(catalogSetting.TextHeight) : 0;
                // The margins stay decimal here because their fallback needs the table style,
                // which is only opened inside the transaction.
                decimal verticalMargin = catalogSetting.VMargin;
                decimal horizontalMargin = catalogSetting.HMargin;

                Document doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    Editor ed = doc.Editor;
                    // Scale multiplies every length in the table, so a zero scale is reported and
                    // the method stops before prompting for a point.
                    if (scale == 0)
                    {
                        ed.WriteMessage("没有目录");
                        return;
                    }

                    // The picked point becomes the table's insertion point. A cancel, or any
                    // status other than OK, ends the method without changes.
                    PromptPointResult ppr = ed.GetPoint("\n请选择目录表格插入位置：");
                    if (ppr.Status != PromptStatus.OK)
                        return;

                    using (Transaction trans = doc.TransactionManager.StartTransaction())
                    {
                        // The database's current table style supplies the default text heights,
                        // margins and text styles, and the new table is given that same style.
                        TableStyle currentTableStyle = trans.GetObject(db.Tablestyle, OpenMode.ForRead) as TableStyle;
                        double titleTextHeight = textHeight == 0 ? currentTableStyle.TextHeight(RowType.TitleRow) : textHeight;
                        double headerTextHeight = textHeight == 0 ? currentTableStyle.TextHeight(RowType.HeaderRow) : textHeight;
                        double dataTextHeight = textHeight == 0 ? currentTableStyle.TextHeight(RowType.DataRow) : textHeight;
                        // A margin below 0.01 falls back to the style's margin. For example,
                        // VMargin 0 uses the style's vertical cell margin, while VMargin 1.5 uses
                        // 1.5.
                        double vMargin = verticalMargin < Convert.ToDecimal(0.01) ? currentTableStyle.VerticalCellMargin : Convert.ToDouble(verticalMargin);
                        double hMargin = horizontalMargin < Convert.ToDecimal(0.01) ? currentTableStyle.HorizontalCellMargin : Convert.ToDouble(horizontalMargin);
                        Table tbl = new Table();
                        tbl.Position = ppr.Value;
                        tbl.TableStyle = db.Tablestyle;

                        // Row height comes either from a fixed value or from the vertical margin.
                        // With rowHeight 8 and scale 100, every row is 800 units high.
                        if (rowHeight > 0)
                        {
                            tbl.SetRowHeight(rowHeight * scale);
                        }
                        else
                        {
                            tbl.VerticalCellMargin = vMargin * scale;
                        }
                        // Rows hold a title, a header and one row per frame block, so 10 blocks
                        // give 12 rows across four columns.
                        tbl.SetSize(frameBlocks.Length + 2, 4);
                        //设置列名称
                        tbl.Columns[0].Name = Resources.COL_INDEX;
                        tbl.Columns[1].Name = Resources.COL_NUMBER;
                        tbl.Columns[2].Name = Resources.COL_NAME;
                        tbl.Columns[3].Name = Resources.COL_FRAMESIZE;
                        // Unset widths fall back to multiples of the data text height. With a
                        // dataTextHeight of 3.5 and scale 100, the four columns are 1750, 4200,
                        // 11200 and 4200 units wide.
                        if (indexWidth > 0 || numberWidth >= 0 || nameWidth >= 0 || sizeWidth >= 0)
                        {
                            tbl.Columns[0].Width = (indexWidth <= 0 ? 5 * dataTextHeight : indexWidth) * scale;
                            tbl.Columns[1].Width = (numberWidth <= 0 ? 12 * dataTextHeight : numberWidth) * scale;
                            tbl.Columns[2].Width = (nameWidth <= 0 ? 32 * dataTextHeight : nameWidth) * scale;
                            tbl.Columns[3].Width = (sizeWidth <= 0 ? 12 * dataTextHeight : sizeWidth) * scale;
                        }
                        else
                        {
                            tbl.HorizontalCellMargin = hMargin * scale;
                        }
                        //设置表格头
                        tbl.Rows[0].TextStyleId = currentTableStyle.TextStyle(RowType.TitleRow);
                        // Text heights and row heights are multiplied by scale so that the table
                        // keeps its proportions at the drawing scale.
                        tbl.Rows[0].TextHeight = titleTextHeight * scale;
                        tbl.Rows[0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.TitleLocation, currentTableStyle, RowType.TitleRow);
                        if (rowHeight > 0)
                        {
                            tbl.Rows[0].Height = rowHeight * scale;
                        }

                        // Only the first cell of the title row gets text; the other three title
                        // cells are left without content.
                        tbl.Cells[0, 0].Contents.Add();
                        tbl.Cells[0, 0].TextString = ViewsResources.mulu;
                        tbl.Cells[0, 0].TextStyleId = currentTableStyle.TextStyle(RowType.TitleRow);
                        tbl.Cells[0, 0].TextHeight = titleTextHeight * scale;
                        tbl.Cells[0, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.TitleLocation, currentTableStyle, RowType.TitleRow);
                        // Margins are also set on each cell, so every cell uses the resolved
                        // vMargin and hMargin whether or not the row height is fixed.
                        tbl.Cells[0, 0].Borders.Vertical.Margin = vMargin * scale;
                        tbl.Cells[0, 0].Borders.Horizontal.Margin = hMargin * scale;
                        //设置列头
                        tbl.Rows[1].TextStyleId = currentTableStyle.TextStyle(RowType.HeaderRow);
                        tbl.Rows[1].TextHeight = headerTextHeight * scale;
                        tbl.Rows[1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, currentTableStyle, RowType.HeaderRow);
                        if (rowHeight > 0)
                        {
                            tbl.Rows[1].Height = rowHeight * scale;
                        }

                        // The header labels reuse the same resource strings that were given to the
                        // columns as names.
                        tbl.Cells[1, 0].Contents.Add();
                        tbl.Cells[1, 1].Contents.Add();
                        tbl.Cells[1, 2].Contents.Add();
                        tbl.Cells[1, 3].Contents.Add();
                        tbl.Cells[1, 0].TextString = Resources.COL_INDEX;
                        tbl.Cells[1, 0].TextStyleId = currentTableStyle.TextStyle(RowType.HeaderRow);
                        tbl.Cells[1, 0].TextHeight = headerTextHeight * scale;
                        tbl.Cells[1, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, currentTableStyle, RowType.HeaderRow);
                        tbl.Cells[1, 0].Borders.Vertical.Margin = vMargin * scale;
                        tbl.Cells[1, 0].Borders.Horizontal.Margin = hMargin * scale;
                        tbl.Cells[1, 1].TextString = Resources.COL_NUMBER;
                        tbl.Cells[1, 1].TextStyleId = currentTableStyle.TextStyle(RowType.HeaderRow);
                        tbl.Cells[1, 1].TextHeight = headerTextHeight * scale;
                        tbl.Cells[1, 1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, currentTableStyle, RowType.HeaderRow);
                        tbl.Cells[1, 1].Borders.Vertical.Margin = vMargin * scale;
                        tbl.Cells[1, 1].Borders.Horizontal.Margin = hMargin * scale;
                        tbl.Cells[1, 2].TextString = Resources.COL_NAME;
                        tbl.Cells[1, 2].TextStyleId = currentTableStyle.TextStyle(RowType.HeaderRow);
                        tbl.Cells[1, 2].TextHeight = headerTextHeight * scale;
                        tbl.Cells[1, 2].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, currentTableStyle, RowType.HeaderRow);
                        tbl.Cells[1, 2].Borders.Vertical.Margin = vMargin * scale;
                        tbl.Cells[1, 2].Borders.Horizontal.Margin = hMargin * scale;
                        tbl.Cells[1, 3].TextString = Resources.COL_FRAMESIZE;
                        tbl.Cells[1, 3].TextStyleId = currentTableStyle.TextStyle(RowType.HeaderRow);
                        tbl.Cells[1, 3].TextHeight = headerTextHeight * scale;
                        tbl.Cells[1, 3].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, currentTableStyle, RowType.HeaderRow);
                        tbl.Cells[1, 3].Borders.Vertical.Margin = vMargin * scale;
                        tbl.Cells[1, 3].Borders.Horizontal.Margin = hMargin * scale;
                        //设置表格内容
                        int row = 0;
                        // Each frame block i fills table row i + 2, which places the data below
                        // the title and header rows.
                        for (int i = 0; i < frameBlocks.Length; i++)
                        {
                            row = i + 2;
                            tbl.Rows[row].TextStyleId = currentTableStyle.TextStyle(RowType.DataRow);
                            tbl.Rows[row].TextHeight = dataTextHeight * scale;
                            // The row alignment is computed with location 0. Each cell below then
                            // receives its own alignment from the location setting for its column.
                            tbl.Rows[row].Alignment = GetCellAlignmentFromLocaltion(0, currentTableStyle, RowType.DataRow);
                            if (rowHeight > 0)
                            {
                                tbl.Rows[row].Height = rowHeight * scale;
                            }

                            tbl.Cells[row, 0].Contents.Add();
                            tbl.Cells[row, 1].Contents.Add();
                            tbl.Cells[row, 2].Contents.Add();
                            tbl.Cells[row, 3].Contents.Add();
                            // The sequence number is 1-based: the first block (i = 0) lands in row
                            // 2 and is shown as "1".
                            tbl.Cells[row, 0].TextString = (row - 1).ToString();
                            tbl.Cells[row, 0].TextStyleId = currentTableStyle.TextStyle(RowType.DataRow);
                            tbl.Cells[row, 0].TextHeight = dataTextHeight * scale;
                            tbl.Cells[row, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NoLocation, currentTableStyle, RowType.DataRow);
                            tbl.Cells[row, 0].Borders.Vertical.Margin = vMargin * scale;
                            tbl.Cells[row, 0].Borders.Horizontal.Margin = hMargin * scale;
                            // A null Number, Name or SizeName is written as empty text, so no cell
                            // is ever given a null string.
                            tbl.Cells[row, 1].TextString = frameBlocks[i].Number == null ? string.Empty : frameBlocks[i].Number;
                            tbl.Cells[row, 1].TextStyleId = currentTableStyle.TextStyle(RowType.DataRow);
                            tbl.Cells[row, 1].TextHeight = dataTextHeight * scale;
                            tbl.Cells[row, 1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NumberLocation, currentTableStyle, RowType.DataRow);
                            tbl.Cells[row, 1].Borders.Vertical.Margin = vMargin * scale;
                            tbl.Cells[row, 1].Borders.Horizontal.Margin = hMargin * scale;
                            tbl.Cells[row, 2].TextString = frameBlocks[i].Name == null ? string.Empty : frameBlocks[i].Name;
                            tbl.Cells[row, 2].TextStyleId = currentTableStyle.TextStyle(RowType.DataRow);
                            tbl.Cells[row, 2].TextHeight = dataTextHeight * scale;
                            tbl.Cells[row, 2].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NameLocation, currentTableStyle, RowType.DataRow);
                            tbl.Cells[row, 2].Borders.Vertical.Margin = vMargin * scale;
                            tbl.Cells[row, 2].Borders.Horizontal.Margin = hMargin * scale;
                            tbl.Cells[row, 3].TextString = frameBlocks[i].SizeName == null ? string.Empty : frameBlocks[i].SizeName;
                            tbl.Cells[row, 3].TextStyleId = currentTableStyle.TextStyle(RowType.DataRow);
                            tbl.Cells[row, 3].TextHeight = dataTextHeight * scale;
                            tbl.Cells[row, 3].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.FrameLocation, currentTableStyle, RowType.DataRow);
                            tbl.Cells[row, 3].Borders.Vertical.Margin = vMargin * scale;
                            tbl.Cells[row, 3].Borders.Horizontal.Margin = hMargin * scale;
                        }
                        //更新表格
                        tbl.GenerateLayout();
                        try
                        {
                            // The finished table is appended to the model space of the active
                            // document's database and registered with the transaction.
                            BlockTable blockTable = trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                            BlockTableRecord btr = trans.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                            btr.AppendEntity(tbl);
                            trans.AddNewlyCreatedDBObject(tbl, true);
                        }
                        finally
                        {
                            // The commit runs even if appending fails. The exception then still
                            // propagates to the outer catch, where it is logged.
                            trans.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are written to the log and also sent as an analytics item without
                // awaiting the upload.
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }
        #endregion

        #region 原方法
        /// <summary>
        /// 获取所有图层名称
        /// <para/>包括被锁定的图层、冻结图层，但不包括隐藏的图层
        /// </summary>
        /// <returns></returns>
        public string[] GetLayers()
        {
            // The list is created outside the try, so a failure partway through still returns the
            // names collected so far, sorted.
            List<string> layers = new List<string>();
            try
            {
                // With no active document, the working database is read and no document lock is
                // taken.
                var doc = Application.DocumentManager.MdiActiveDocument;
                Database db = null;
                DocumentLock docLock = null;
                if (doc == null)
                {
                    db = HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    docLock = doc.LockDocument();
                    db = doc.Database;
                }

                // The inner finally releases the lock only when one was acquired, so the lock is
                // freed on both the success path and the error path.
                try
                {
                    using (Transaction t = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (LayerTable table = t.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable)
                            {
                                foreach (ObjectId id in table)
                                {
                                    using (LayerTableRecord ltr = t.GetObject(id, OpenMode.ForRead) as LayerTableRecord)
                                    {
                                        // Hidden layers are skipped, and the Contains check keeps
                                        // each name only once; locked and frozen layers are
                                        // included.
                                        if (!ltr.IsHidden && !layers.Contains(ltr.Name))//不返回隐藏的图层
                                            layers.Add(ltr.Name);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            t.Commit();
                        }
                    }
                }
                finally
                {
                    docLock?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            // The result is sorted with the default string comparer; if anything failed, the array
            // holds only the names gathered before the error.
            return layers.OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// 选择块参照中的属性名称
        /// </summary>
        /// <returns></returns>
        public string[] GetAttTags()
        {
            // Tags from every visible block reference are collected here, including duplicates,
            // until the final Distinct step.
            List<string> tags = new List<string>();
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                Database db = null;
                DocumentLock docLock = null;
                if (doc == null)
                {
                    db = HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    docLock = doc.LockDocument();
                    db = doc.Database;
                }

                try
                {
                    using (Transaction t = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (BlockTable bt = t.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable)
                            {
                                // Every block table record is walked, whether it is a layout space
                                // or a block definition, and each of its objects is opened for
                                // read. Objects that are not block references become null through
                                // the as cast and are skipped.
                                foreach (ObjectId btrId in bt)
                                foreach (ObjectId id in t.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord)
                                {
                                    // The overload GetAttTags(br, t) is called with the open
                                    // transaction, so it reads within the same transaction.
                                    using (BlockReference br = t.GetObject(id, OpenMode.ForRead) as BlockReference)
                                    {
                                        //可见的块参照
                                        if (br != null && br.Visible)
                                            tags.AddRange(GetAttTags(br, t));
                                    }
                                }
                            }
                        }
                        finally
                        {
                            t.Commit();
                        }
                    }
                }
                finally
                {
                    docLock?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }

            // Duplicate tags across references are removed, then the rest are sorted. If an error
            // occurred, only the tags gathered before it are returned.
            return tags.Distinct().OrderBy(p => p).ToArray();
        }
        #endregion

        #region 图框比例
        /// <summary>
        /// 获取标准比例地方级
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> GetStandardScaleLevel1()
        {
            // Each call returns a fresh list built from SmartFrame.LEVEL1_SCALE, so callers cannot
            // modify that source through the result.
            return SmartFrame.LEVEL1_SCALE.ToList();
        }

        /// <summary>
        /// 获取标准比例中央级
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> GetStandardScaleLevel2()
        {
            // This works the same way as the level-1 method, but reads SmartFrame.LEVEL2_SCALE.
            return SmartFrame.LEVEL2_SCALE.ToList();
        }
        #endregion
        #region 高亮
        /// <summary>
        /// 高亮
        /// </summary>
        public void SwitchHighlight(long oldObjectId, long newObjectId)
        {
            // Equal values mean there is nothing to switch, and this includes both being 0.
            if (oldObjectId == newObjectId) return;
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    var db = doc.Database;

                    var ed = doc.Editor;

                    ObjectId oldId = ObjectId.Null;
                    ObjectId newId = ObjectId.Null;
                    // A value of 0 stands for "no object". Any other value is treated as a handle
                    // and resolved to an ObjectId; a handle that does not resolve, or points to an
                    // erased object, is treated as absent.
                    if (oldObjectId != 0)
                    {
                        var handle = new Handle(oldObjectId);
                        oldId = db.GetObjectId(false, handle, 0);
                        if (oldId == ObjectId.Null || oldId.IsErased)
                        {
                            oldId = ObjectId.Null;
                        }
                    }

                    if (newObjectId != 0)
                    {
                        var handle = new Handle(newObjectId);
                        newId = db.GetObjectId(false, handle, 0);
                        if (newId == ObjectId.Null || newId.IsErased)
                        {
                            newId = ObjectId.Null;
                        }
                    }

                    // If neither id resolves, the method returns before opening a transaction.
                    if (newId == ObjectId.Null && oldId == ObjectId.Null)
                    {
                        return;
                    }

                    // The flag records whether any block reference actually changed its highlight,
                    // so the screen is refreshed only in that case.
                    bool flag = false;

                    using (Transaction trans = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            if (oldId != ObjectId.Null)
                            {
                                using (Entity ent = trans.GetObject(oldId, OpenMode.ForRead) as Entity)
                                {
                                    // Only block references are unhighlighted; entities of any
                                    // other type are ignored.
                                    if (ent is BlockReference br)
                                    {
                                        br.Unhighlight();
                                        flag = true;
                                    }
                                }
                            }
                            if (newId != ObjectId.Null)
                            {
                                using (Entity ent = trans.GetObject(newId, OpenMode.ForRead) as Entity)
                                {
                                    // Only block references are highlighted; for any other entity
                                    // type the flag stays unchanged.
                                    if (ent is BlockReference br)
                                    {
                                        br.Highlight();
                                        flag = true;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            trans.Commit();
                        }
                    }
                    if (flag)
                    {
                        // Both the application screen and the editor view are refreshed after the
                        // highlight changes.
                        Application.UpdateScreen();
                        ed.UpdateScreen();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors here are only logged and are not uploaded as analytics, unlike in the
                // other methods in this class.
                Logger.Default.Error("Highlight error", e);
            }
        }
        #endregion
    }
}

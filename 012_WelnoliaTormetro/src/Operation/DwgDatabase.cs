/*
 * Builds and reads drawing content in the active GrxCAD document for the IDatabase interface. It
 * inserts a four-column catalog table of frame blocks into model space, lists layer names and
 * block attribute tags, returns the standard scale lists, and moves highlighting from one block
 * reference to another. The methods that touch a drawing each take a document lock and open a
 * transaction, then commit in a finally block. GetLayers and GetAttTags fall back to the working
 * database when no document is open. Exceptions are caught and logged inside each method, so
 * callers see an empty, partial or absent result rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Properties;
using Welnolia.Tormetro.DotNetPart;
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Runtime;
using GrxCADApp = GrxCAD.ApplicationServices.Application;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Asks the user for an insertion point, then builds a table with a title row, a header row
        /// and one data row per frame block, and appends it to model space. Each size in
        /// catalogSetting that is not above 0.01 counts as unset and is replaced by a table-style
        /// value or a multiple of the data text height. Every length is then multiplied by Scale.
        /// </summary>
        public void InsertFrameTable(FrameBlock[] frameBlocks, CatalogSetting catalogSetting)
        {
            try
            {
                // A null or empty array returns before the document is locked, so the user is
                // never prompted.
                if (frameBlocks == null || frameBlocks.Length < 1) return;
                var scale = catalogSetting.Scale;
                // The 0.01 threshold maps tiny or negative settings to 0, which the code below
                // treats as "use the default". For example, a RowHeight of 0.005 becomes 0, so no
                // fixed row height is applied.
                var rowHeight = catalogSetting.RowHeight > decimal.Parse("0.01") ? (double)catalogSetting.RowHeight : 0;
                var no_width= catalogSetting.NoWidth > decimal.Parse("0.01") ? (double)catalogSetting.NoWidth : 0;
                var number_width = catalogSetting.NumberWidth > decimal.Parse("0.01") ? (double)catalogSetting.NumberWidth : 0;
                var name_width = catalogSetting.NameWidth > decimal.Parse("0.01") ? (double)catalogSetting.NameWidth : 0;
                var frame_width = catalogSetting.FrameWidth > decimal.Parse("0.01") ? (double)catalogSetting.FrameWidth : 0;
                var TextHeight = catalogSetting.TextHeight >  decimal.Parse("0.01")  ? (double)catalogSetting.TextHeight : 0;
                // Margins stay decimal here and are compared with the threshold only after the
                // table style is available.
                var VMargin= catalogSetting.VMargin;
                var HMargin= catalogSetting.HMargin;

                var acDoc = GrxCADApp.DocumentManager.MdiActiveDocument;

                using (acDoc.LockDocument())
                {
                    var db = acDoc.Database;
                    var ed = acDoc.Editor;
                    // Every dimension is multiplied by scale, so a zero scale would give a
                    // zero-sized table; the method writes a message to the command line and stops
                    // instead.
                    if (scale == 0)
                    {
                        ed.WriteMessage("没有目录");
                        return;
                    }
                    // Any status other than OK, such as a cancelled prompt, ends the method
                    // without creating anything.
                    PromptPointResult pPtRes = ed.GetPoint("\n请选择目录表格插入位置：");
                    if (pPtRes.Status == PromptStatus.OK)
                    {
                        using (Transaction trans =acDoc.TransactionManager.StartTransaction())
                        {
                            // The current table style supplies every fallback below: text heights,
                            // text styles, cell margins and alignment.
                            TableStyle ts = trans.GetObject(db.Tablestyle, OpenMode.ForRead, true, true) as TableStyle;
                            // A single TextHeight setting overrides all three row types. When it
                            // is unset, the title, header and data rows each take their own height
                            // from the style.
                            double textheight = TextHeight <= 0 ? ts.TextHeight(RowType.TitleRow) : TextHeight;
                            double textheight2 = TextHeight <= 0 ? ts.TextHeight(RowType.HeaderRow) : TextHeight;
                            double textheight1 = TextHeight <= 0 ? ts.TextHeight(RowType.DataRow) : TextHeight;

                            // A margin below 0.01 falls back to the style's margin. Both values
                            // are still unscaled and get multiplied by scale at each use.
                            var VMarginValue = (decimal.Compare(VMargin,decimal.Parse("0.01")) < 0) ? ts.VerticalCellMargin : (double)VMargin;
                            var HMarginValue =  (decimal.Compare(HMargin, decimal.Parse("0.01")) < 0) ? ts.HorizontalCellMargin : (double)HMargin;
                            var tb = new Table();
                            tb.Position = pPtRes.Value;
                            tb.TableStyle = db.Tablestyle;
                            // A fixed row height wins over margins. Without one, the vertical cell
                            // margin decides how tall rows come out.
                            if (rowHeight > 0)
                            {
                                tb.SetRowHeight(rowHeight * scale);
                            }
                            else
                            {
                                tb.VerticalCellMargin = VMarginValue * scale;
                            }
                            // The two extra rows are the title and the header. For example, 3
                            // frame blocks give 5 rows, with data in rows 2 to 4.
                            tb.SetSize(frameBlocks.Length + 2, 4);
                            tb.Columns[0].Name = Resources.COL_INDEX;//序号
                            tb.Columns[1].Name = Resources.COL_NUMBER;//编号
                            tb.Columns[2].Name = Resources.COL_NAME;//名称
                            tb.Columns[3].Name = Resources.COL_FRAMESIZE;//图幅大小

                            if (no_width> 0 || number_width >= 0 || name_width >= 0 || frame_width >= 0)
                            {
                                // An unset width defaults to a multiple of the data text height.
                                // For example, a data text height of 2.5 and scale 100 give an
                                // index column of 5 × 2.5 × 100 = 1250 and a name column of 32 ×
                                // 2.5 × 100 = 8000.
                                tb.Columns[0].Width = (no_width <= 0 ? 5 * textheight1 : no_width) * scale;
                                tb.Columns[1].Width = (number_width <= 0 ? 12 * textheight1 : number_width) * scale;
                                tb.Columns[2].Width = (name_width <= 0 ? 32 * textheight1 : name_width) * scale;
                                tb.Columns[3].Width = (frame_width <= 0 ? 12 * textheight1 : frame_width) * scale;
                            }
                            else
                            {
                                tb.HorizontalCellMargin = HMarginValue * scale;
                            }
                            // The title row takes the style's title text style, and its alignment
                            // is chosen from TitleLocation.
                            tb.Rows[0].TextStyleId = ts.TextStyle(RowType.TitleRow);//表头样式
                            tb.Rows[0].TextHeight = textheight * scale;
                            tb.Rows[0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.TitleLocation, ts,RowType.TitleRow);
                            if (rowHeight > 0)
                            {
                                // Each row height is multiplied by scale, like the table-wide
                                // row height above.
                                tb.Rows[0].Height = rowHeight * scale;
                            }
                            // A content entry is added to the cell before its text and format are
                            // set. The same pattern is repeated for every cell below.
                            tb.Cells[0, 0].Contents.Add();
                            // The title text comes from the Views resource set, while the column
                            // names come from the Core resources.
                            tb.Cells[0, 0].TextString = Welnolia.Tormetro.Views.Properties.Resources.mulu;
                            tb.Cells[0, 0].TextStyleId = ts.TextStyle(RowType.TitleRow);//表头样式
                            tb.Cells[0, 0].TextHeight = textheight * scale;
                            tb.Cells[0, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.TitleLocation, ts, RowType.TitleRow); ;
                            // Cell margins are set on each cell individually, so they apply
                            // whichever branch set the table-wide margin above.
                            tb.Cells[0, 0].Borders.Vertical.Margin = VMarginValue * scale;
                            tb.Cells[0, 0].Borders.Horizontal.Margin = HMarginValue * scale;

                            // The header row repeats the four column names as visible text in row
                            // 1.
                            tb.Cells[1, 0].Contents.Add();
                            tb.Cells[1, 1].Contents.Add();
                            tb.Cells[1, 2].Contents.Add();
                            tb.Cells[1, 3].Contents.Add();
                            tb.Rows[1].TextStyleId = ts.TextStyle(RowType.HeaderRow);//第二行样式
                            tb.Rows[1].TextHeight = textheight2 * scale;
                            tb.Rows[1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, ts, RowType.HeaderRow);
                            if (rowHeight > 0)
                            {
                                tb.Rows[1].Height = rowHeight * scale;
                            }
                            tb.Cells[1, 0].TextString = Resources.COL_INDEX;//-序号-
                            tb.Cells[1, 0].TextStyleId = ts.TextStyle(RowType.HeaderRow);
                            tb.Cells[1, 0].TextHeight = textheight2 * scale;
                            tb.Cells[1, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, ts, RowType.HeaderRow);
                            tb.Cells[1, 0].Borders.Vertical.Margin = VMarginValue * scale;
                            tb.Cells[1, 0].Borders.Horizontal.Margin = HMarginValue * scale;

                            tb.Cells[1, 1].TextString = Resources.COL_NUMBER;//- 编号-
                            tb.Cells[1, 1].TextStyleId = ts.TextStyle(RowType.HeaderRow);
                            tb.Cells[1, 1].TextHeight = textheight2 * scale;
                            tb.Cells[1, 1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, ts, RowType.HeaderRow);
                            tb.Cells[1, 1].Borders.Vertical.Margin = VMarginValue * scale;
                            tb.Cells[1, 1].Borders.Horizontal.Margin = HMarginValue * scale;


                            tb.Cells[1, 2].TextString = Resources.COL_NAME;//- 名 称-
                            tb.Cells[1, 2].TextStyleId = ts.TextStyle(RowType.HeaderRow);
                            tb.Cells[1, 2].TextHeight = textheight2 * scale;
                            tb.Cells[1, 2].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, ts, RowType.HeaderRow);
                            tb.Cells[1, 2].Borders.Vertical.Margin = VMarginValue * scale;
                            tb.Cells[1, 2].Borders.Horizontal.Margin = HMarginValue * scale;

                            tb.Cells[1, 3].TextString = Resources.COL_FRAMESIZE;//- 图幅大小-
                            tb.Cells[1, 3].TextStyleId = ts.TextStyle(RowType.HeaderRow);
                            tb.Cells[1, 3].TextHeight = textheight2 * scale;
                            tb.Cells[1, 3].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, ts, RowType.HeaderRow);
                            tb.Cells[1, 3].Borders.Vertical.Margin = VMarginValue * scale;
                            tb.Cells[1, 3].Borders.Horizontal.Margin = HMarginValue * scale;
                            // num is the table row for frame block i, always i + 2, because rows 0
                            // and 1 are taken by the title and header.
                            var num = 0;
                            for (int i = 0; i < frameBlocks.Length; i++)
                            {
                                num = i + 2;
                                tb.Cells[num, 0].Contents.Add();
                                tb.Cells[num, 1].Contents.Add();
                                tb.Cells[num, 2].Contents.Add();
                                tb.Cells[num, 3].Contents.Add();
                                tb.Rows[num].TextStyleId = ts.TextStyle(RowType.DataRow);
                                tb.Rows[num].TextHeight = textheight1 * scale;
                                // The row gets alignment from location 0. Each of its cells is
                                // then given its own alignment from the matching column setting.
                                tb.Rows[num].Alignment = GetCellAlignmentFromLocaltion(0, ts, RowType.DataRow);
                                if (rowHeight > 0)
                                {
                                    tb.Rows[num].Height = rowHeight * scale;
                                }
                                // The displayed index is num - 1 = i + 1, so the first frame block
                                // is numbered 1.
                                tb.Cells[num, 0].TextString = (num - 1).ToString();//- 序号-
                                tb.Cells[num, 0].TextStyleId = ts.TextStyle(RowType.DataRow);
                                tb.Cells[num, 0].TextHeight = textheight1 * scale;
                                tb.Cells[num, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NoLocation, ts, RowType.DataRow);
                                tb.Cells[num, 0].Borders.Vertical.Margin = VMarginValue * scale;
                                tb.Cells[num, 0].Borders.Horizontal.Margin = HMarginValue * scale;

                                // Null fields on a frame block become empty cells rather than
                                // failing.
                                tb.Cells[num, 1].TextString = frameBlocks[i].Number == null ? string.Empty : frameBlocks[i].Number;//- 编号-
                                tb.Cells[num, 1].TextStyleId = ts.TextStyle(RowType.DataRow);
                                tb.Cells[num, 1].TextHeight = textheight1 * scale;
                                tb.Cells[num, 1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NumberLocation, ts, RowType.DataRow);
                                tb.Cells[num, 1].Borders.Vertical.Margin = VMarginValue * scale;
                                tb.Cells[num, 1].Borders.Horizontal.Margin = HMarginValue * scale;

                                tb.Cells[num, 2].TextString = frameBlocks[i].Name == null ? string.Empty : frameBlocks[i].Name;// - 名 称-
                                tb.Cells[num, 2].TextStyleId = ts.TextStyle(RowType.DataRow);
                                tb.Cells[num, 2].TextHeight = textheight1 * scale;
                                tb.Cells[num, 2].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NameLocation, ts, RowType.DataRow);
                                tb.Cells[num, 2].Borders.Vertical.Margin = VMarginValue * scale;
                                tb.Cells[num, 2].Borders.Horizontal.Margin = HMarginValue * scale;

                                tb.Cells[num, 3].TextString = frameBlocks[i].SizeName == null ? string.Empty : frameBlocks[i].SizeName;// - 图幅大小-
                                tb.Cells[num, 3].TextStyleId = ts.TextStyle(RowType.DataRow);
                                tb.Cells[num, 3].TextHeight = textheight1 * scale;
                                tb.Cells[num, 3].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.FrameLocation,ts, RowType.DataRow);
                                tb.Cells[num, 3].Borders.Vertical.Margin = VMarginValue * scale;
                                tb.Cells[num, 3].Borders.Horizontal.Margin = HMarginValue * scale;
                            }
                           
                            // The layout is computed before the table enters the database, so it
                            // is appended with its final row and column sizes.
                            tb.GenerateLayout();
                            // Commit runs even if appending fails. The exception then still
                            // reaches the outer catch, and the table never becomes part of model
                            // space.
                            try
                            {
                                var blocktable = (BlockTable)trans.GetObject(acDoc.Database.BlockTableId, OpenMode.ForRead, true, true);
                                // Model space is the only space written to; the table is never
                                // placed in a paper space layout.
                                var btr = (BlockTableRecord)trans.GetObject(blocktable[BlockTableRecord.ModelSpace], OpenMode.ForWrite, true, true);
                                btr.AppendEntity(tb);
                                trans.AddNewlyCreatedDBObject(tb, true);
                            }
                            finally
                            {
                                trans.Commit();
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The error is logged and sent as an analytics item; the caller receives no
                // indication that insertion failed.
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }
        /// <summary>
        /// Returns the names of all layers not marked hidden, without duplicates and sorted. After
        /// an error, whatever names were collected before the failure are still returned.
        /// </summary>
        public string[] GetLayers()
        {
            var layerList = new List<string>();
            try
            {
                var doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Database db = null;
                DocumentLock documentLock = null;
                // With no active document, the host's working database is read without taking a
                // document lock.
                if (doc == null)
                {
                    db = HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    // The lock is held until the finally block below disposes it, which happens
                    // even when reading fails.
                    documentLock = doc.LockDocument();
                    db = doc.Database;
                }
                try
                {                  
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (var lt = (trans.GetObject(db.LayerTableId, OpenMode.ForRead, true)) as LayerTable)
                            {
                                foreach (ObjectId layobjId in lt)
                                {
                                    using (var ltr = (trans.GetObject(layobjId, OpenMode.ForRead, true)) as LayerTableRecord)
                                    {
                                        // Hidden layers are skipped. The Contains check keeps each
                                        // name once even if it were seen twice.
                                        if (!ltr.IsHidden && !layerList.Contains(ltr.Name))
                                        {
                                            layerList.Add(ltr.Name);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The transaction only reads, but it is committed in every case,
                            // including after an exception.
                            trans.Commit();
                        }
                    }
                }
                finally
                {
                    documentLock?.Dispose();
                }
            }
            catch (Exception ex)
            {
               Logger.Default.Error(ex);
               new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            // Sorting uses the default string comparer on the collected names.
            return layerList.OrderBy(p => p).ToArray();
        }
        /// <summary>
        /// Collects attribute tags from every visible block reference in every block table record.
        /// That includes model space, paper space and references nested inside block definitions.
        /// The tags for a single reference come from the GetAttTags(blockref, trans) overload.
        /// </summary>
        public string[] GetAttTags()
        {
            var attTags = new List<string>();
            try
            {
                var doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Database db = null;
                DocumentLock documentLock = null;
                if (doc == null)
                {
                    db = HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    documentLock = doc.LockDocument();
                    db = doc.Database;
                }
                try
                {
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (var bt = (trans.GetObject(db.BlockTableId, OpenMode.ForRead, true)) as BlockTable)
                            {
                                foreach (ObjectId btrObjId in bt)
                                {
                                    using (var btr = (trans.GetObject(btrObjId, OpenMode.ForRead, true)) as BlockTableRecord)
                                    {
                                        foreach (ObjectId entObjId in btr)
                                        {
                                            // Entities that are not block references cast to null
                                            // and are skipped by the null check.
                                            using (var blockref = (trans.GetObject(entObjId, OpenMode.ForRead, true)) as BlockReference)
                                            {
                                                if (blockref != null && blockref.Visible)
                                                {
                                                        // Duplicates are gathered freely here and removed
                                                        // only once, at the return.
                                                        attTags.AddRange(GetAttTags(blockref, trans));
                                                }
                                            }
                                        }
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
                    documentLock?.Dispose();
                }
            }
            catch (Exception ex)
            {
               Logger.Default.Error(ex);
               new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            // Distinct runs before sorting, so a tag shared by many blocks appears once in the
            // result.
            return attTags.Distinct().OrderBy(p=>p).ToArray();
        }

        /// <summary>
        /// ToList returns a new list on each call, so callers cannot change the shared LEVEL1_SCALE
        /// source through it.
        /// </summary>
        public IEnumerable<int> GetStandardScaleLevel1()
        {
            return SmartFrame.LEVEL1_SCALE.ToList();
        }
        public IEnumerable<int> GetStandardScaleLevel2()
        {
            return SmartFrame.LEVEL2_SCALE.ToList();
        }

        /// <summary>
        /// Both arguments are drawing handle values, with 0 meaning "none". Equal values, including
        /// both 0, leave the highlight as it is.
        /// </summary>
        public void SwitchHighlight(long oldObjectId, long newObjectId)
        {
            if (oldObjectId == newObjectId)
            {
                return;
            }

            try
            {
                var doc = GrxCADApp.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    var db = doc.Database;
                    var ed = doc.Editor;
                    ObjectId oldId = ObjectId.Null;
                    ObjectId newId = ObjectId.Null;

                    if (oldObjectId != 0)
                    {
                        var handle = new Handle(oldObjectId);
                        // Handles are resolved without creating missing objects. An unknown or
                        // erased handle becomes Null and is then ignored.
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

                    // When neither handle resolves to a live object, no transaction is opened and
                    // nothing is redrawn.
                    if (newId == ObjectId.Null && oldId == ObjectId.Null)
                    {
                        return;
                    }

                    bool hasChange = false;

                    using (var trans = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            if (oldId != ObjectId.Null)
                            {
                                // Only a block reference is unhighlighted; any other entity type
                                // under the old handle is left untouched.
                                using (var entity = trans.GetObject(oldId, OpenMode.ForRead, true) as Entity)
                                {
                                    var blockRef = entity as BlockReference;
                                    if (blockRef != null)
                                    {
                                        blockRef.Unhighlight();
                                        hasChange = true;
                                    }
                                }
                            }
                            if (newId != ObjectId.Null)
                            {
                                // The new object is highlighted under the same rule: only a block
                                // reference changes and sets hasChange.
                                using (var entity = trans.GetObject(newId, OpenMode.ForRead, true) as Entity)
                                {
                                    var blockRef = entity as BlockReference;
                                    if (blockRef != null)
                                    {
                                        blockRef.Highlight();
                                        hasChange = true;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            trans.Commit();
                        }
                    }

                    // Both the application screen and the editor are refreshed, but only when at
                    // least one highlight actually changed.
                    if (hasChange)
                    {
                        GrxCADApp.UpdateScreen();
                        ed.UpdateScreen();
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures here are only logged; unlike the other methods, no analytics item is
                // sent.
                Logger.Default.Error("Highlight error", ex);
            }
        }
    }
}

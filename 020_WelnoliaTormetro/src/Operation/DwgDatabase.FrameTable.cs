/*
 * Reads and writes the active AutoCAD drawing for the DwgDatabase class. It looks up the text and
 * extents of a block attribute, starts an editor user interaction, lists layer names and attribute
 * tags, and builds a four-column catalog table of frame blocks in model space. InsertFrameTable
 * reads sizes from CatalogSetting, uses the current table style wherever a setting is below 0.01,
 * and asks for an insertion point. It then fills the title, header and data rows and appends the
 * table in one transaction. GetLayers and GetAttTags lock the active document when there is one,
 * and otherwise read the working database. Failures are logged and uploaded rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Properties;
using Resources_S = Welnolia.Tormetro.Views.Properties.Resources;
using ADApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using ADDocument = Autodesk.AutoCAD.ApplicationServices.Document;
using ADDocumentLock = Autodesk.AutoCAD.ApplicationServices.DocumentLock;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// 找明细表的对应字段的值和位置
        /// </summary>
        public bool FindAttributeText(AttributeDefinition attDef, AttributeCollection attrList, Transaction tr, out string text, out Extents3d? bounds, out ObjectId textObjectId, ref double rotation)
        {
            // The out values are set before any branch, so a false return always leaves empty
            // text, null bounds and ObjectId.Null, while the ref rotation keeps whatever the
            // caller passed in.
            bounds = null;
            text = string.Empty;
            textObjectId = ObjectId.Null;
            // A constant attribute has no matching entry in the reference's attribute collection,
            // so its text, extents, rotation and id are taken from the definition itself.
            if (attDef.Constant)
            {
                // Both flags must agree. Visible is the entity's visibility, while Invisible is
                // the attribute's own hidden mode, so a constant attribute hidden either way
                // reports false.
                if (attDef.Visible && !attDef.Invisible)
                {
                    text = attDef.TextString;
                    bounds = TryGetExtent(attDef);
                    rotation = attDef.Rotation;
                    // The id returned here belongs to the definition inside the block, so anything
                    // written through it lands on the definition shared by every insert of that
                    // block, not on a single reference.
                    textObjectId = attDef.ObjectId;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // The first reference whose tag equals the definition's tag and is Visible wins,
                // so later duplicates of that tag are ignored. Ids that are not AttributeReference
                // become null through the as cast and are skipped. Unlike the constant branch, the
                // Invisible flag is not checked here.
                foreach (ObjectId id in attrList)
                {
                    // Opening with openErased and forceOpenOnLockedLayer set to true means erased
                    // attributes and attributes on locked layers are examined too.
                    using (AttributeReference attRef = tr.GetObject(id, OpenMode.ForRead, true, true) as AttributeReference)
                    {
                        if (attRef != null && attRef.Tag == attDef.Tag && attRef.Visible)
                        {
                            text = attRef.TextString;
                            bounds = attRef.TryGetExtent(tr);
                            rotation = attRef.Rotation;
                            textObjectId = id;
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 开启交互式操作，请务必在操作结束后调用 IDisposable.Dispose 方法
        /// </summary>
        /// <param name="control">当前窗口控件（将被隐藏的窗口）</param>
        public IUserInteraction CreateUserInteraction(Control control)
        {
            // The editor's interaction handle is wrapped in UserInteraction, and the caller must
            // dispose it when finished. If there is no active document, reading Editor throws
            // NullReferenceException.
            return new UserInteraction(ADApp.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(control));
        }

        // 按位置设置文字对齐方式
        private CellAlignment GetCellAlignmentFromLocaltion(int location, TableStyle tableStyle, RowType rowType)
        {
            // Locations 1 to 9 follow a 3×3 grid read left to right, top to bottom, so 5 gives
            // MiddleCenter and 7 gives BottomLeft. Any other value, including 0, falls back to the
            // table style's alignment for rowType, which is the only place tableStyle and rowType
            // are used.
            switch (location)
            {
                case 1:
                    return CellAlignment.TopLeft;
                case 2:
                    return CellAlignment.TopCenter;
                case 3:
                    return CellAlignment.TopRight;
                case 4:
                    return CellAlignment.MiddleLeft;
                case 5:
                    return CellAlignment.MiddleCenter;
                case 6:
                    return CellAlignment.MiddleRight;
                case 7:
                    return CellAlignment.BottomLeft;
                case 8:
                    return CellAlignment.BottomCenter;
                case 9:
                    return CellAlignment.BottomRight;
                default:
                    return tableStyle.Alignment(rowType);
            }
        }

        // 插入目录表格
        public void InsertFrameTable(FrameBlock[] frameBlocks, CatalogSetting catalogSetting)
        {
            try
            {
                // A null or empty array returns before the document is locked or the user is
                // prompted, so nothing is drawn.
                if (frameBlocks == null || frameBlocks.Length < 1)
                {
                    return;
                }
                var scale = catalogSetting.Scale;
                // Each size is kept only when it exceeds 0.01. Anything smaller, including zero or
                // a negative value, becomes 0, and 0 later means "use the default". For example, a
                // RowHeight of 0.005 becomes 0, so rows keep the style height.
                var rowHeight = decimal.Compare(catalogSetting.RowHeight, decimal.Parse("0.01")) > 0 ? (double)catalogSetting.RowHeight : 0;
                var noWidth = decimal.Compare(catalogSetting.NoWidth, decimal.Parse("0.01")) > 0 ? (double)catalogSetting.NoWidth : 0;
                var numberWidth = decimal.Compare(catalogSetting.NumberWidth, decimal.Parse("0.01")) > 0 ? (double)catalogSetting.NumberWidth : 0;
                var nameWidth = decimal.Compare(catalogSetting.NameWidth, decimal.Parse("0.01")) > 0 ? (double)catalogSetting.NameWidth : 0;
                var frameWidth = decimal.Compare(catalogSetting.FrameWidth, decimal.Parse("0.01")) > 0 ? (double)catalogSetting.FrameWidth : 0;
                var textHeight = decimal.Compare(catalogSetting.TextHeight, decimal.Parse("0.01")) > 0 ? (double)catalogSetting.TextHeight : 0;
                // The margins stay decimal here. Inside the transaction, a value below 0.01 makes
                // them fall back to the table style's cell margins.
                var cavity_v = catalogSetting.VMargin;
                var cavity_h = catalogSetting.HMargin;
                ADDocument doc = ADApp.DocumentManager.MdiActiveDocument;
                // The lock covers both the point prompt and the write transaction, and it is
                // released when the using block exits, including on the early returns.
                using (doc.LockDocument())
                {
                    Database dwg = doc.Database;
                    Editor editor = doc.Editor;
                    // Scale multiplies every height, width and margin below, so a zero scale stops
                    // the method after printing a message rather than building a collapsed table.
                    if (scale == 0)
                    {
                        editor.WriteMessage("没有目录");
                        return;
                    }
                    // If the user cancels or gives anything other than a point, no table is
                    // created and no message is printed.
                    var ppro = editor.GetPoint($"\n请选择目录表格插入位置：");
                    if (ppro.Status == PromptStatus.OK)
                    {
                        using (Transaction myT = doc.TransactionManager.StartTransaction())
                        {
                            var tableStyle = (TableStyle)myT.GetObject(dwg.Tablestyle, OpenMode.ForRead);
                            // When textHeight is 0, each row type takes its own height from the
                            // style. A positive override applies one height to the title, header
                            // and data rows alike.
                            var titleTextHeight = textHeight <= 0 ? tableStyle.TextHeight(RowType.TitleRow) : textHeight;
                            var headerTextHeight = textHeight <= 0 ? tableStyle.TextHeight(RowType.HeaderRow) : textHeight;
                            var dataRowTextHeight = textHeight <= 0 ? tableStyle.TextHeight(RowType.DataRow) : textHeight;
                            var cm_v = decimal.Compare(cavity_v, decimal.Parse("0.01")) < 0 ? tableStyle.VerticalCellMargin : (double)cavity_v;  // 垂直间距
                            var cm_h = decimal.Compare(cavity_h, decimal.Parse("0.01")) < 0 ? tableStyle.HorizontalCellMargin : (double)cavity_h;  // 水平间距
                            Table tb = new Table();
                            tb.Position = ppro.Value;
                            tb.TableStyle = dwg.Tablestyle;
                            // A configured row height is set table-wide here and again on every
                            // row below. Without one, only the table-level vertical margin is set,
                            // while the per-cell margins further down are set in both cases.
                            if (rowHeight > 0)
                            {
                                tb.SetRowHeight(rowHeight * scale);
                            }
                            else
                            {
                                tb.VerticalCellMargin = cm_v * scale;
                            }
                            // Row 0 holds the title, row 1 holds the column headers, and each
                            // frame block gets one data row after them. For example, 3 blocks give
                            // 5 rows by 4 columns: index, number, name and frame size.
                            tb.SetSize(frameBlocks.Length + 2, 4);
                            tb.Columns[0].Name = Resources.COL_INDEX;
                            tb.Columns[1].Name = Resources.COL_NUMBER;
                            tb.Columns[2].Name = Resources.COL_NAME;
                            tb.Columns[3].Name = Resources.COL_FRAMESIZE;
                            // A zero width falls back to a multiple of the data text height: 5,
                            // 12, 32 and 12 times that height. For example, a height of 3.5 gives
                            // 17.5, 42, 112 and 42, and with scale 2 these become 35, 84, 224 and
                            // 84.
                            if (noWidth > 0 || numberWidth >= 0 || nameWidth >= 0 || frameWidth >= 0)
                            {
                                tb.Columns[0].Width = (noWidth <= 0 ? 5 * dataRowTextHeight : noWidth) * scale;
                                tb.Columns[1].Width = (numberWidth <= 0 ? 12 * dataRowTextHeight : numberWidth) * scale;
                                tb.Columns[2].Width = (nameWidth <= 0 ? 32 * dataRowTextHeight : nameWidth) * scale;
                                tb.Columns[3].Width = (frameWidth <= 0 ? 12 * dataRowTextHeight : frameWidth) * scale;
                            }
                            else
                            {
                                tb.HorizontalCellMargin = cm_h * scale;
                            }

                            #region 第一行表头

                            // The title row takes its text style and scaled height from the
                            // style's TitleRow, and its alignment from TitleLocation. The same
                            // values are repeated on cell [0,0], which holds the title text.
                            tb.Rows[0].TextStyleId = tableStyle.TextStyle(RowType.TitleRow);
                            tb.Rows[0].TextHeight = titleTextHeight * scale;
                            tb.Rows[0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.TitleLocation, tableStyle, RowType.TitleRow);
                            if (rowHeight > 0)
                            {
                                tb.Rows[0].Height = rowHeight * scale;
                            }
                            // The title text comes from the views resource set, while the column
                            // names come from the core resources.
                            tb.Cells[0, 0].TextString = Resources_S.mulu;
                            tb.Cells[0, 0].TextStyleId = tableStyle.TextStyle(RowType.TitleRow);
                            tb.Cells[0, 0].TextHeight = titleTextHeight * scale;
                            tb.Cells[0, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.TitleLocation, tableStyle, RowType.TitleRow);
                            // The per-cell margins use cm_v and cm_h, which come from the setting
                            // or the style, scaled like everything else.
                            tb.Cells[0, 0].Borders.Vertical.Margin = cm_v * scale;
                            tb.Cells[0, 0].Borders.Horizontal.Margin = cm_h * scale;

                            #endregion

                            #region 第二行表头

                            // The header row repeats the four column names given to tb.Columns
                            // above. Each cell's alignment comes from HeaderLocation, with the
                            // style's HeaderRow as fallback.
                            tb.Rows[1].TextStyleId = tableStyle.TextStyle(RowType.HeaderRow);
                            tb.Rows[1].TextHeight = headerTextHeight * scale;
                            tb.Rows[1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow);
                            if (rowHeight > 0)
                            {
                                tb.Rows[1].Height = rowHeight * scale;
                            }
                            #region 第0列
                            tb.Cells[1, 0].TextString = Resources.COL_INDEX;
                            tb.Cells[1, 0].TextStyleId = tableStyle.TextStyle(RowType.HeaderRow);
                            tb.Cells[1, 0].TextHeight = headerTextHeight * scale;
                            tb.Cells[1, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow);
                            tb.Cells[1, 0].Borders.Vertical.Margin = cm_v * scale;
                            tb.Cells[1, 0].Borders.Horizontal.Margin = cm_h * scale;
                            #endregion
                            #region 第1列
                            tb.Cells[1, 1].TextString = Resources.COL_NUMBER;
                            tb.Cells[1, 1].TextStyleId = tableStyle.TextStyle(RowType.HeaderRow);
                            tb.Cells[1, 1].TextHeight = headerTextHeight * scale;
                            tb.Cells[1, 1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow);
                            tb.Cells[1, 1].Borders.Vertical.Margin = cm_v * scale;
                            tb.Cells[1, 1].Borders.Horizontal.Margin = cm_h * scale;
                            #endregion
                            #region 第2列
                            tb.Cells[1, 2].TextString = Resources.COL_NAME;
                            tb.Cells[1, 2].TextStyleId = tableStyle.TextStyle(RowType.HeaderRow);
                            tb.Cells[1, 2].TextHeight = headerTextHeight * scale;
                            tb.Cells[1, 2].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow);
                            tb.Cells[1, 2].Borders.Vertical.Margin = cm_v * scale;
                            tb.Cells[1, 2].Borders.Horizontal.Margin = cm_h * scale;
                            #endregion
                            #region 第3列
                            tb.Cells[1, 3].TextString = Resources.COL_FRAMESIZE;
                            tb.Cells[1, 3].TextStyleId = tableStyle.TextStyle(RowType.HeaderRow);
                            tb.Cells[1, 3].TextHeight = headerTextHeight * scale;
                            tb.Cells[1, 3].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow);
                            tb.Cells[1, 3].Borders.Vertical.Margin = cm_v * scale;
                            tb.Cells[1, 3].Borders.Horizontal.Margin = cm_h * scale;
                            #endregion

                            #endregion

                            // Data rows start at index 2 because of the two header rows. The index
                            // column shows rowNo - 1, which is i + 1, so i = 0 gives row 2
                            // labelled "1".
                            var rowNo = 0;
                            for (int i = 0; i < frameBlocks.Length; i++)
                            {
                                rowNo = i + 2;
                                tb.Rows[rowNo].TextStyleId = tableStyle.TextStyle(RowType.DataRow);
                                tb.Rows[rowNo].TextHeight = dataRowTextHeight * scale;
                                // Passing 0 always selects the style's data-row alignment for the
                                // whole row, and each cell then overrides it with its own column
                                // setting.
                                tb.Rows[rowNo].Alignment = GetCellAlignmentFromLocaltion(0, tableStyle, RowType.DataRow);
                                if (rowHeight > 0)
                                {
                                    tb.Rows[rowNo].Height = rowHeight * scale;
                                }
                                #region 第0列
                                tb.Cells[rowNo, 0].TextString = (rowNo - 1).ToString();
                                tb.Cells[rowNo, 0].TextStyleId = tableStyle.TextStyle(RowType.DataRow);
                                tb.Cells[rowNo, 0].TextHeight = dataRowTextHeight * scale;
                                tb.Cells[rowNo, 0].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NoLocation, tableStyle, RowType.DataRow);
                                tb.Cells[rowNo, 0].Borders.Vertical.Margin = cm_v * scale;
                                tb.Cells[rowNo, 0].Borders.Horizontal.Margin = cm_h * scale;
                                #endregion
                                #region 第1列
                                // Null Number, Name and SizeName values are written as empty
                                // strings, so no cell is left unassigned.
                                tb.Cells[rowNo, 1].TextString = frameBlocks[i].Number == null ? string.Empty : frameBlocks[i].Number;
                                tb.Cells[rowNo, 1].TextStyleId = tableStyle.TextStyle(RowType.DataRow);
                                tb.Cells[rowNo, 1].TextHeight = dataRowTextHeight * scale;
                                tb.Cells[rowNo, 1].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NumberLocation, tableStyle, RowType.DataRow);
                                tb.Cells[rowNo, 1].Borders.Vertical.Margin = cm_v * scale;
                                tb.Cells[rowNo, 1].Borders.Horizontal.Margin = cm_h * scale;
                                #endregion
                                #region 第2列
                                tb.Cells[rowNo, 2].TextString = frameBlocks[i].Name == null ? string.Empty : frameBlocks[i].Name;
                                tb.Cells[rowNo, 2].TextStyleId = tableStyle.TextStyle(RowType.DataRow);
                                tb.Cells[rowNo, 2].TextHeight = dataRowTextHeight * scale;
                                tb.Cells[rowNo, 2].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.NameLocation, tableStyle, RowType.DataRow);
                                tb.Cells[rowNo, 2].Borders.Vertical.Margin = cm_v * scale;
                                tb.Cells[rowNo, 2].Borders.Horizontal.Margin = cm_h * scale;
                                #endregion
                                #region 第3列
                                tb.Cells[rowNo, 3].TextString = frameBlocks[i].SizeName == null ? string.Empty : frameBlocks[i].SizeName;
                                tb.Cells[rowNo, 3].TextStyleId = tableStyle.TextStyle(RowType.DataRow);
                                tb.Cells[rowNo, 3].TextHeight = dataRowTextHeight * scale;
                                tb.Cells[rowNo, 3].Alignment = GetCellAlignmentFromLocaltion(catalogSetting.FrameLocation, tableStyle, RowType.DataRow);
                                tb.Cells[rowNo, 3].Borders.Vertical.Margin = cm_v * scale;
                                tb.Cells[rowNo, 3].Borders.Horizontal.Margin = cm_h * scale;
                                #endregion
                            }
                            // The layout is computed after every size, height and cell text is set
                            // and before the table is added to the drawing, so the row and column
                            // sizes include all contents.
                            tb.GenerateLayout();
                            // Commit runs in the finally block even if AppendEntity or
                            // AddNewlyCreatedDBObject throws. The exception then reaches the outer
                            // catch.
                            try
                            {
                                BlockTable blockTable = (BlockTable)myT.GetObject(dwg.BlockTableId, OpenMode.ForRead);
                                // The table always goes into model space, whichever space is
                                // current when the point is picked.
                                BlockTableRecord blockTableReferance = (BlockTableRecord)myT.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                                blockTableReferance.AppendEntity(tb);
                                myT.AddNewlyCreatedDBObject(tb, true);
                            }
                            finally
                            {
                                myT.Commit();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and sent to analytics but not rethrown, so the caller
                // cannot tell a failed insert from a cancelled prompt.
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e, "", false).UploadAsync();
            }
        }

        // 获取图层
        public string[] GetLayers()
        {
            // Layer names are collected without duplicates and returned sorted with the default
            // string comparer.
            var layerList = new List<string>();
            try
            {
                ADDocument doc = ADApp.DocumentManager.MdiActiveDocument;
                Database db = null;
                ADDocumentLock acLckDoc = null;
                // The lock is taken only when a document is active, and the finally releases it.
                // With no document, the working database is read unlocked.
                if (doc == null)
                {
                    db = HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    acLckDoc = doc.LockDocument();
                    db = doc.Database;
                }
                try
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Records are opened with openErased set to true, so erased layers are
                            // listed unless they are hidden. IsHidden layers are always left out.
                            using (LayerTable lt = tr.GetObject(db.LayerTableId, OpenMode.ForRead, true, true) as LayerTable)
                            {
                                foreach (var item in lt)
                                {
                                    using (var ltr = tr.GetObject(item, OpenMode.ForRead, true, true) as LayerTableRecord)
                                    {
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
                            // The transaction only reads, so committing it in finally ends it
                            // without changing the drawing, even if reading throws.
                            tr.Commit();
                        }
                    }
                }
                finally
                {
                    if (acLckDoc != null)
                    {
                        acLckDoc.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // After a failure, any names gathered before the exception are still sorted and
                // returned, so the result may be partial.
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e, "", false).UploadAsync();
            }
            return layerList.OrderBy(p => p).ToArray();
        }

        // 获取块属性标签
        public string[] GetAttTags()
        {
            // Every block table record is scanned, including the model space, paper space layouts
            // and ordinary block definitions. Block references nested inside other blocks'
            // definitions contribute tags as well.
            var attTagList = new List<string>();
            try
            {
                ADDocument doc = ADApp.DocumentManager.MdiActiveDocument;
                Database db = null;
                ADDocumentLock acLckDoc = null;
                if (doc == null)
                {
                    db = HostApplicationServices.WorkingDatabase;
                }
                else
                {
                    acLckDoc = doc.LockDocument();
                    db = doc.Database;
                }
                try
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (var blkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead, true, true) as BlockTable)
                            {
                                foreach (var item in blkTbl)
                                {
                                    using (var btr = tr.GetObject(item, OpenMode.ForRead, true, true) as BlockTableRecord)
                                    {
                                        // Records that fail the as cast are skipped instead of
                                        // throwing.
                                        if (btr == null)
                                        {
                                            continue;
                                        }
                                        foreach (ObjectId entId in btr)
                                        {
                                            // Entities that are not block references cast to null
                                            // and are skipped, and so do invisible references.
                                            // Erased ones are opened too, because openErased is
                                            // true.
                                            using (BlockReference blkRef = tr.GetObject(entId, OpenMode.ForRead, true, true) as BlockReference)
                                            {
                                                if (blkRef != null && blkRef.Visible)
                                                {
                                                    // Tags from each visible reference are added as they
                                                    // are found, and duplicates are only removed when
                                                    // the result is returned.
                                                    attTagList.AddRange(GetAttTags(blkRef, tr));
                                                }
                                            }
                                        }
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
                finally
                {
                    if (acLckDoc != null)
                    {
                        acLckDoc.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Default.Error(e);
                new ExceptionAnalyticsItem(e, "", false).UploadAsync();
            }
            // Distinct is applied before sorting, so each tag appears once in ascending
            // default-comparer order. A partial list is returned if an exception stopped the scan.
            return attTagList.Distinct().OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// 获取一层标准比例
        /// </summary>
        public IEnumerable<int> GetStandardScaleLevel1()
        {
            // ToList builds a new list on every call, so a caller changing the result does not
            // touch SmartFrame.LEVEL1_SCALE.
            return SmartFrame.LEVEL1_SCALE.ToList();
        }

        /// <summary>
        /// 获取二层标准比例
        /// </summary>
        public IEnumerable<int> GetStandardScaleLevel2()
        {
            // This does the same for the second level: a fresh copy of SmartFrame.LEVEL2_SCALE,
            // built on every call.
            return SmartFrame.LEVEL2_SCALE.ToList();
        }
    }
}

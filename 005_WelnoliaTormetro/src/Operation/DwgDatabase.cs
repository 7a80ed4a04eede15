/*
 * Builds and reads drawing data for the Tormetro tools through the AutoCAD .NET API on the active
 * document. It resolves the visible text of a block attribute, inserts a scaled catalog table
 * listing frame blocks, lists layer names and attribute tags, and maps standard scale lists from
 * SmartFrame. It also switches highlighting between two block references and zooms to a frame so
 * its naming form can open. Most methods lock the active document, open one transaction and commit
 * it in a finally block. Errors are caught and logged rather than thrown, and some are also sent
 * through ExceptionAnalyticsItem.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.DotNetPart.Delegates;
using Welnolia.Tormetro.DotNetPart.Linq;
using Welnolia.Tormetro.Views.Window;

namespace Welnolia.Tormetro.Operation {
    internal partial class DwgDatabase : IDatabase {
        /// <summary>
        /// Finds the text shown for one attribute definition and fills the out values and the
        /// rotation with its string, extents, rotation and object id. It returns true only when a
        /// visible value was found.
        /// </summary>
        public bool FindAttributeText(AttributeDefinition attDef, AttributeCollection attrList, Transaction tr, out string text, out Extents3d? bounds, out ObjectId textObjectId, ref double rotation) {
            bounds = null;
            text = string.Empty;
            textObjectId = ObjectId.Null;
            // A constant attribute takes its text, extents, rotation and id from the definition
            // itself, so the references in attrList are not searched.
            if (attDef.Constant) {
                // A constant definition counts as shown only when Visible is true and Invisible is
                // false; otherwise the method reports that no text was found.
                if (!attDef.Visible || attDef.Invisible) { return false; }
                text = attDef.TextString;
                bounds = TryGetExtent(attDef);
                rotation = attDef.Rotation;
                textObjectId = attDef.ObjectId;
                return true;
            }
            // Scans the block reference's attribute references and stops at the first visible one
            // whose Tag matches the definition's Tag exactly, using case-sensitive string
            // equality.
            foreach (ObjectId tagId in attrList) {
                // The two true arguments let erased objects and entities on locked layers be
                // opened. An id that is not an AttributeReference yields null, and the null check
                // skips it.
                using (AttributeReference attr = tr.GetObject(tagId, OpenMode.ForRead, true, true) as AttributeReference) {
                    if (attr != null && attr.Tag == attDef.Tag && attr.Visible) {
                        text = attr.TextString;
                        bounds = attr.TryGetExtent(tr);
                        rotation = attr.Rotation;
                        textObjectId = tagId;
                        return true;
                    }
                }
            }
            // When nothing matches, text stays empty, bounds stays null, the id stays
            // ObjectId.Null, and rotation keeps whatever value the caller passed in.
            return false;
        }

        /// <summary>
        /// Wraps the editor's StartUserInteraction for the given control, on the active document,
        /// in the UserInteraction adapter.
        /// </summary>
        public IUserInteraction CreateUserInteraction(System.Windows.Forms.Control control) {
            return new UserInteraction(Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(control));
        }

        /// <summary>
        /// Maps a location code from 1 to 9 onto a 3×3 grid read left to right and top to bottom.
        /// For example, 1 gives TopLeft, 5 gives MiddleCenter and 9 gives BottomRight.
        /// </summary>
        private CellAlignment GetCellAlignmentFromLocaltion(int location, TableStyle tableStyle, RowType rowType) {
            switch (location) {
                case 1: return CellAlignment.TopLeft;
                case 2: return CellAlignment.TopCenter;
                case 3: return CellAlignment.TopRight;
                case 4: return CellAlignment.MiddleLeft;
                case 5: return CellAlignment.MiddleCenter;
                case 6: return CellAlignment.MiddleRight;
                case 7: return CellAlignment.BottomLeft;
                case 8: return CellAlignment.BottomCenter;
                case 9: return CellAlignment.BottomRight;
                // Any other code, such as 0, falls back to the table style's alignment for the
                // given row type.
                default: return tableStyle.Alignment(rowType);
            }
        }

        /// <summary>
        /// Asks the user for a point and inserts a four-column table into model space. It has a
        /// title row, a header row and one row per frame block. Every size comes from
        /// catalogSetting multiplied by its Scale, and style values stand in for settings left
        /// unset.
        /// </summary>
        public void InsertFrameTable(FrameBlock[] frameBlocks, CatalogSetting catalogSetting) {
            try {
                if (frameBlocks == null || frameBlocks.Length < 1) { return; }
                int scale = catalogSetting.Scale;
                // A setting of 0.01 or less counts as unset and becomes 0. The later code reads a
                // value of 0 or less as "use the default".
                double rowHeight = catalogSetting.RowHeight > 0.01m ? (double)catalogSetting.RowHeight : 0;
                double noWidth = catalogSetting.NoWidth > 0.01m ? (double)catalogSetting.NoWidth : 0;
                double numberWidth = catalogSetting.NumberWidth > 0.01m ? (double)catalogSetting.NumberWidth : 0;
                double nameWidth = catalogSetting.NameWidth > 0.01m ? (double)catalogSetting.NameWidth : 0;
                double frameWidth = catalogSetting.FrameWidth > 0.01m ? (double)catalogSetting.FrameWidth : 0;
                double textHeight = catalogSetting.TextHeight > 0.01m ? (double)catalogSetting.TextHeight : 0;
                // The margins stay decimal here and are tested later. Values below 0.01 fall back
                // to the style's cell margins.
                decimal vMargin = catalogSetting.VMargin;
                decimal hMargin = catalogSetting.HMargin;
                Document doc = Application.DocumentManager.MdiActiveDocument;
                using (DocumentLock docLock = doc.LockDocument()) {
                    Database db = doc.Database;
                    Editor ed = doc.Editor;
                    // A scale of 0 writes a message to the command line and inserts nothing. The
                    // check runs after the document is locked and before the user is prompted.
                    if (scale == 0) {
                        ed.WriteMessage("没有目录");
                        return;
                    }
                    // If the point prompt is cancelled or fails, no transaction is started and
                    // nothing is added.
                    PromptPointResult pointSelectResult = ed.GetPoint("\n请选择目录表格插入位置：");
                    if (pointSelectResult.Status == PromptStatus.OK) {
                        using (Transaction tr = doc.TransactionManager.StartTransaction()) {
                            TableStyle tableStyle = tr.GetObject(db.Tablestyle, OpenMode.ForRead, true, true) as TableStyle;
                            // When no text height is set, the title, header and data rows each
                            // take the height of their own row type from the current table style.
                            // Otherwise all three use the configured height.
                            double textMargin = textHeight <= 0 ? tableStyle.TextHeight(RowType.TitleRow) : textHeight;
                            double textMargin1 = textHeight <= 0 ? tableStyle.TextHeight(RowType.HeaderRow) : textHeight;
                            double textMargin2 = textHeight <= 0 ? tableStyle.TextHeight(RowType.DataRow) : textHeight;
                            double vMargin2 = vMargin.CompareTo(0.01m) < 0 ? tableStyle.VerticalCellMargin : (double)vMargin;
                            double hMargin2 = hMargin.CompareTo(0.01m) < 0 ? tableStyle.HorizontalCellMargin : (double)hMargin;

                            Table entTable = new Table();
                            entTable.Position = pointSelectResult.Value;
                            entTable.TableStyle = db.Tablestyle;
                            // A positive row height sets row heights directly. Otherwise the
                            // table-wide vertical cell margin is scaled from vMargin2 instead.
                            if (rowHeight > 0) {
                                // This table-wide height is multiplied by scale, as are the
                                // per-row SetRowHeight calls further down.
                                entTable.SetRowHeight(rowHeight * scale);
                            }
                            else {
                                entTable.VerticalCellMargin = vMargin2 * scale;
                            }
                            // Row 0 is the title, row 1 holds the column headers, and rows 2
                            // onward hold one frame block each.
                            entTable.NumRows = frameBlocks.Length + 2;
                            entTable.NumColumns = 4;
                            // An unset column width becomes a multiple of the data-row text
                            // height. For example, with a text height of 2.5, a scale of 100 and
                            // noWidth at 0, column 0 gets 5 × 2.5 × 100 = 1250.
                            if (noWidth > 0 || numberWidth >= 0 || nameWidth >= 0 || frameWidth >= 0) {
                                entTable.SetColumnWidth(0, (noWidth <= 0 ? 5 * textMargin2 : noWidth) * scale);
                                entTable.SetColumnWidth(1, (numberWidth <= 0 ? 12 * textMargin2 : numberWidth) * scale);
                                entTable.SetColumnWidth(2, (nameWidth <= 0 ? 32 * textMargin2 : nameWidth) * scale);
                                entTable.SetColumnWidth(3, (frameWidth <= 0 ? 12 * textMargin2 : frameWidth) * scale);
                            }
                            else {
                                entTable.HorizontalCellMargin = hMargin2 * scale;
                            }

                            #region 目录抬头
                            // Only cell (0,0) of the title row is filled and styled. It gets the
                            // resource title text, the title-row text style and the title text
                            // height.
                            entTable.SetTextString(0, 0, Welnolia.Tormetro.Views.Properties.Resources.mulu);
                            entTable.SetTextStyle(0, 0, tableStyle.TextStyle(RowType.TitleRow));
                            entTable.SetTextHeight(0, 0, textMargin * scale);
                            entTable.SetMargin(0, 0, CellMargins.Top | CellMargins.Bottom, vMargin2 * scale);
                            // The left and right margins are set from the horizontal margin
                            // value.
                            entTable.SetMargin(0, 0, CellMargins.Left | CellMargins.Right, hMargin2 * scale);
                            if (rowHeight > 0) { entTable.SetRowHeight(0, rowHeight * scale); }
                            // The title cell's alignment comes from TitleLocation, with the
                            // title-row style alignment as the fallback.
                            entTable.SetAlignment(0, 0, GetCellAlignmentFromLocaltion(catalogSetting.TitleLocation, tableStyle, RowType.TitleRow));
                            #endregion

                            #region 插入第2行
                            // The header row fills the four columns with the index, number, name
                            // and frame-size captions. They use header-row style and height,
                            // HeaderLocation alignment, and the scaled margins.
                            if (rowHeight > 0) { entTable.SetRowHeight(1, rowHeight * scale); }
                            entTable.SetTextString(1, 0, Welnolia.Tormetro.Core.Properties.Resources.COL_INDEX);
                            entTable.SetTextStyle(1, 0, tableStyle.TextStyle(RowType.HeaderRow));
                            entTable.SetTextHeight(1, 0, textMargin1 * scale);
                            entTable.SetAlignment(1, 0, GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow));
                            entTable.SetMargin(1, 0, CellMargins.Top | CellMargins.Bottom, vMargin2 * scale);
                            entTable.SetMargin(1, 0, CellMargins.Left | CellMargins.Right, hMargin2 * scale);

                            entTable.SetTextString(1, 1, Welnolia.Tormetro.Core.Properties.Resources.COL_NUMBER);
                            entTable.SetTextStyle(1, 1, tableStyle.TextStyle(RowType.HeaderRow));
                            entTable.SetTextHeight(1, 1, textMargin1 * scale);
                            entTable.SetAlignment(1, 1, GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow));
                            entTable.SetMargin(1, 1, CellMargins.Top | CellMargins.Bottom, vMargin2 * scale);
                            entTable.SetMargin(1, 1, CellMargins.Left | CellMargins.Right, hMargin2 * scale);


                            entTable.SetTextString(1, 2, Welnolia.Tormetro.Core.Properties.Resources.COL_NAME);
                            entTable.SetTextStyle(1, 2, tableStyle.TextStyle(RowType.HeaderRow));
                            entTable.SetTextHeight(1, 2, textMargin1 * scale);
                            entTable.SetAlignment(1, 2, GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow));
                            entTable.SetMargin(1, 2, CellMargins.Top | CellMargins.Bottom, vMargin2 * scale);
                            entTable.SetMargin(1, 2, CellMargins.Left | CellMargins.Right, hMargin2 * scale);

                            entTable.SetTextString(1, 3, Welnolia.Tormetro.Core.Properties.Resources.COL_FRAMESIZE);
                            entTable.SetTextStyle(1, 3, tableStyle.TextStyle(RowType.HeaderRow));
                            entTable.SetTextHeight(1, 3, textMargin1 * scale);
                            entTable.SetAlignment(1, 3, GetCellAlignmentFromLocaltion(catalogSetting.HeaderLocation, tableStyle, RowType.HeaderRow));
                            entTable.SetMargin(1, 3, CellMargins.Top | CellMargins.Bottom, vMargin2 * scale);
                            entTable.SetMargin(1, 3, CellMargins.Left | CellMargins.Right, hMargin2 * scale);

                            #endregion

                            #region 表格内容
                            int rowIndex = 0;
                            // Each frame block i goes to row i + 2, with the same style, height,
                            // margin and alignment steps applied to all four columns.
                            for (var i = 0; i < frameBlocks.Length; i++) {
                                rowIndex = i + 2;
                                if (rowHeight > 0) { entTable.SetRowHeight(rowIndex, rowHeight * scale); }
                                // The index column shows rowIndex − 1, so the first data row (row
                                // 2) shows "1" and the last shows the number of frame blocks.
                                entTable.SetTextString(rowIndex, 0, (rowIndex - 1).ToString());
                                entTable.SetTextStyle(rowIndex, 0, tableStyle.TextStyle(RowType.DataRow));
                                entTable.SetTextHeight(rowIndex, 0, textMargin2 * scale);
                                entTable.SetAlignment(rowIndex, 0, GetCellAlignmentFromLocaltion(catalogSetting.NoLocation, tableStyle, RowType.DataRow));
                                entTable.SetMargin(rowIndex, 0, CellMargins.Top | CellMargins.Bottom, vMargin2 * scale);
                                entTable.SetMargin(rowIndex, 0, CellMargins.Left | CellMargins.Right, hMargin2 * scale);

                                // A null Number, Name or SizeName is written as an empty string,
                                // so no cell is left holding a null text.
                                entTable.SetTextString(rowIndex, 1, frameBlocks[i].Number == null ? string.Empty : frameBlocks[i].Number);
                                entTable.SetTextStyle(rowIndex, 1, tableStyle.TextStyle(RowType.DataRow));
                                entTable.SetTextHeight(rowIndex, 1, textMargin2 * scale);
                                entTable.SetAlignment(rowIndex, 1, GetCellAlignmentFromLocaltion(catalogSetting.NumberLocation, tableStyle, RowType.DataRow));
                                entTable.SetMargin(rowIndex, 1, CellMargins.Top | CellMargins.Bottom, vMargin2 * scale);
                                entTable.SetMargin(rowIndex, 1, CellMargins.Left | CellMargins.Right, hMargin2 * scale);

                                entTable.SetTextString(rowIndex, 2, frameBlocks[i].Name == null ? string.Empty : frameBlocks[i].Name);
                                entTable.SetTextStyle(rowIndex, 2, tableStyle.TextStyle(RowType.DataRow));
                                entTable.SetTextHeight(rowIndex, 2, textMargin2 * scale);
                                entTable.SetAlignment(rowIndex, 2, GetCellAlignmentFromLocaltion(catalogSetting.NameLocation, tableStyle, RowType.DataRow));
                                entTable.SetMargin(rowIndex, 2, CellMargins.Top | CellMargins.Bottom, vMargin2 * scale);
                                entTable.SetMargin(rowIndex, 2, CellMargins.Left | CellMargins.Right, hMargin2 * scale);

                                entTable.SetTextString(rowIndex, 3, frameBlocks[i].SizeName == null ? string.Empty : frameBlocks[i].SizeName);
                                entTable.SetTextStyle(rowIndex, 3, tableStyle.TextStyle(RowType.DataRow));
                                entTable.SetTextHeight(rowIndex, 3, textMargin2 * scale);
                                entTable.SetAlignment(rowIndex, 3, GetCellAlignmentFromLocaltion(catalogSetting.FrameLocation, tableStyle, RowType.DataRow));
                                entTable.SetMargin(rowIndex, 3, CellMargins.Top | CellMargins.Bottom, vMargin2 * scale);
                                entTable.SetMargin(rowIndex, 3, CellMargins.Left | CellMargins.Right, hMargin2 * scale);
                            }
                            #endregion

                            // The layout is generated after every cell is set and before the table
                            // goes into the database.
                            entTable.GenerateLayout();

                            //加入到当前图形数据库
                            try {
                                // The table is always appended to model space, whatever layout is
                                // current.
                                BlockTable blockTable = tr.GetObject(db.BlockTableId, OpenMode.ForRead, true, true) as BlockTable;
                                BlockTableRecord blockTableRecord = tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite, true, true) as BlockTableRecord;
                                blockTableRecord.AppendEntity(entTable);
                                tr.AddNewlyCreatedDBObject(entTable, true);
                            }
                            finally {
                                // The commit sits in finally, so the transaction is committed even
                                // if appending the table throws.
                                tr.Commit();
                            }
                        }
                    }
                }
            }
            catch (Exception exp) {
                // Any exception is logged and uploaded as analytics, and it is not rethrown to the
                // caller.
                Logger.Default.Error(exp);
                new ExceptionAnalyticsItem(exp).UploadAsync();
            }
        }

        /// <summary>
        /// Returns the names of all layers that are not hidden, without duplicates and sorted. With
        /// no active document it reads the working database without taking a document lock.
        /// </summary>
        public string[] GetLayers() {
            List<string> ls = new List<string>();
            try {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = null;
                DocumentLock mDocumentLock = null;
                // With no active document there is nothing to lock, so mDocumentLock stays null
                // and the finally block skips disposing it.
                if (doc == null) {
                    db = HostApplicationServices.WorkingDatabase;
                }
                else {
                    mDocumentLock = doc.LockDocument();
                    db = doc.Database;
                }
                try {
                    //开启事务处理
                    using (Transaction trans = db.TransactionManager.StartTransaction()) {
                        try {
                            using (LayerTable lt = trans.GetObject(db.LayerTableId, OpenMode.ForRead, true, true) as LayerTable) {
                                foreach (ObjectId objId in lt) {
                                    using (LayerTableRecord lt_Record = trans.GetObject(objId, OpenMode.ForRead, true, true) as LayerTableRecord) {
                                        // Hidden layers are skipped, and Contains keeps a name
                                        // from being added twice.
                                        if (!lt_Record.IsHidden && !ls.Contains(lt_Record.Name))
                                            ls.Add(lt_Record.Name);
                                    }
                                }
                            }
                        }
                        finally {
                            // The transaction only reads, and committing it in finally ends it the
                            // same way whether or not the loop threw.
                            trans.Commit();
                        }
                    }
                }
                finally {
                    // The document lock is released only after the transaction has been disposed.
                    if (mDocumentLock != null) { mDocumentLock.Dispose(); }
                }
            }
            catch (Exception exp) {
                Logger.Default.Error(exp);
                new ExceptionAnalyticsItem(exp).UploadAsync();
            }
            // On error the caught exception is logged, and the names gathered up to that point are
            // still returned sorted.
            return ls.OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// Collects attribute tags from every block reference in the block table records, with duplicates removed and
        /// the list sorted. Like GetLayers, it returns whatever was gathered before any error.
        /// </summary>
        public string[] GetAttTags() {
            List<string> ls = new List<string>();
            try {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = null;
                DocumentLock mDocumentLock = null;
                if (doc == null) {
                    db = HostApplicationServices.WorkingDatabase;
                }
                else {
                    mDocumentLock = doc.LockDocument();
                    db = doc.Database;
                }
                try {
                    //开启事务处理
                    using (Transaction trans = db.TransactionManager.StartTransaction()) {
                        try {
                            using (BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead, true, true) as BlockTable) {
                                foreach (ObjectId blockId in bt) {
                                    // The block table enumerates block table records, so the
                                    // entities inside each record are searched for block
                                    // references.
                                    using (BlockTableRecord btr = trans.GetObject(blockId, OpenMode.ForRead, true, true) as BlockTableRecord) {
                                        // Every entity in every block table record is tried.
                                        // Entities that are not block references come back null
                                        // from the cast and are skipped.
                                        foreach (ObjectId entId in btr) {
                                            using (BlockReference blockRef = trans.GetObject(entId, OpenMode.ForRead, true, true) as BlockReference) {
                                                // Only visible block references add their tags.
                                                if (blockRef != null && blockRef.Visible) {
                                                    // Delegates to the GetAttTags overload that takes a
                                                    // single block reference.
                                                    ls.AddRange(GetAttTags(blockRef, trans));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally {
                            trans.Commit();
                        }
                    }
                }
                finally {
                    if (mDocumentLock != null) { mDocumentLock.Dispose(); }
                }
            }
            catch (Exception exp) {
                Logger.Default.Error(exp);
                new ExceptionAnalyticsItem(exp).UploadAsync();
            }
            // One tag can appear on many block references, so Distinct runs before sorting.
            return ls.Distinct().OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// Returns the contents of SmartFrame.LEVEL1_SCALE as a list.
        /// </summary>
        public IEnumerable<int> GetStandardScaleLevel1() {
            return SmartFrame.LEVEL1_SCALE.ToList();
        }

        /// <summary>
        /// Returns the contents of SmartFrame.LEVEL2_SCALE as a list.
        /// </summary>
        public IEnumerable<int> GetStandardScaleLevel2() {
            return SmartFrame.LEVEL2_SCALE.ToList();
        }

        /// <summary>
        /// Turns the highlight off on the block reference with handle oldObjectId and on for the
        /// one with handle newObjectId. A value of 0 means no object, and equal values do nothing.
        /// </summary>
        public void SwitchHighlight(long oldObjectId, long newObjectId) {
            if (oldObjectId == newObjectId) { return; }
            try {
                Document curDoc = Application.DocumentManager.MdiActiveDocument;
                using (DocumentLock docLock = curDoc.LockDocument()) {
                    Editor editor = curDoc.Editor;
                    Database db = curDoc.Database;
                    ObjectId objectIdOld = ObjectId.Null;
                    ObjectId objectIdNew = ObjectId.Null;

                    if (oldObjectId != 0) {
                        Handle hand = new Handle(oldObjectId);
                        // The handle value is resolved without creating an id. A handle that
                        // cannot be found or is erased is treated the same as 0.
                        objectIdOld = db.GetObjectId(false, hand, 0);
                        if (objectIdOld == ObjectId.Null || objectIdOld.IsErased) {
                            objectIdOld = ObjectId.Null;
                        }
                    }
                    if (newObjectId != 0) {

                        Handle hand = new Handle(newObjectId);
                        objectIdNew = db.GetObjectId(false, hand, 0);
                        if (objectIdNew == ObjectId.Null || objectIdNew.IsErased) {
                            objectIdNew = ObjectId.Null;
                        }
                    }
                    // If neither handle resolves to a live object, no transaction is started.
                    if (objectIdNew == ObjectId.Null && objectIdOld == ObjectId.Null) { return; }

                    bool updateScreen = false;

                    using (Transaction transaction = curDoc.TransactionManager.StartTransaction()) {
                        try {
                            if (objectIdOld != ObjectId.Null) {
                                using (Entity entity = transaction.GetObject(objectIdOld, OpenMode.ForRead, true, true) as Entity) {
                                    // Only block references are unhighlighted or highlighted; any
                                    // other entity type is left as it is.
                                    BlockReference blockReference = entity as BlockReference;
                                    if (blockReference != null) {
                                        blockReference.Unhighlight();
                                        updateScreen = true;
                                    }
                                }
                            }

                            if (objectIdNew != ObjectId.Null) {
                                using (Entity entity = transaction.GetObject(objectIdNew, OpenMode.ForRead, true, true) as Entity) {
                                    BlockReference blockReference = entity as BlockReference;
                                    if (blockReference != null) {
                                        blockReference.Highlight();
                                        updateScreen = true;
                                    }
                                }
                            }
                        }
                        finally {
                            transaction.Commit();
                        }
                    }
                    // The screen is redrawn only when at least one highlight actually changed.
                    if (updateScreen) {
                        Application.UpdateScreen();
                        editor.UpdateScreen();
                    }
                }
            }
            catch (Exception exp) {
                // Errors here are only logged and are not uploaded as analytics.
                Logger.Default.Error("Highlight error", exp);
            }
        }

        /// <summary>
        /// Resolves a handle to an entity, zooms the current view to the entity's extents, and
        /// opens the frame naming form for it. A value of 0 or an unresolved or erased handle does
        /// nothing.
        /// </summary>
        public void SetFrameName(long objectId) {
            if (objectId == 0) { return; }
            try {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                using (DocumentLock docLock = doc.LockDocument()) {
                    Database aDb = doc.Database;
                    Handle hand = new Handle(objectId);
                    ObjectId objId = aDb.GetObjectId(false, hand, 0);
                    if (objId == ObjectId.Null || objId.IsErased) { return; }

                    // 开启一个事务
                    using (Transaction trans = doc.TransactionManager.StartTransaction()) {
                        try {
                            // 获取块体
                            using (Entity block = trans.GetObject(objId, OpenMode.ForRead, true, true) as Entity) {
                                if (block != null) {
                                    Extents3d? nullableExts = block.TryGetExtent(trans);
                                    // An entity without extents cannot be zoomed to, so the method
                                    // returns. The finally block still commits the transaction.
                                    if (nullableExts == null || !nullableExts.HasValue) { return; }
                                    Point3d maxPt = nullableExts.Value.MaxPoint;
                                    Point3d minPt = nullableExts.Value.MinPoint;
                                    Welnolia.Tormetro.Core.Entity.Frame curFrame;
                                    Rectangle frameRegionBounds;
                                    Rotation rotation;

                                    //缩放到该图框
                                    using (ViewTableRecord view = doc.Editor.GetCurrentView()) {
                                        // The view is centred on the middle of the extents, offset
                                        // by the view target, and sized to the extents. For
                                        // example, extents from (0,0) to (420,297) with a target
                                        // of (0,0) give a centre of (210,148.5), a width of 420
                                        // and a height of 297.
                                        view.CenterPoint = new Point2d((minPt.X + maxPt.X) / 2 - view.Target.X,
                                             (minPt.Y + maxPt.Y) / 2 - view.Target.Y);
                                        view.Width = maxPt.X - minPt.X;
                                        view.Height = maxPt.Y - minPt.Y;
                                        doc.Editor.SetCurrentView(view);
                                    }

                                    // The form opens only when ExtractFrame succeeds. It gets the
                                    // frame, its region bounds, its rotation, the shared
                                    // FrameCollection and the geometry of frames already marked on
                                    // this block.
                                    if (ExtractFrame(block, trans, out curFrame, out frameRegionBounds, out rotation)) {
                                        System.Windows.Forms.Form frm = new SelectRegionForm(
                                                new DwgDatabase(), new Jigger(),
                                            curFrame, FrameCollection.Instance, frameRegionBounds, rotation, GetMarkedFrameGeometry(block as BlockReference, FrameCollection.Instance, trans));
                                        frm.ShowInTaskbar = true;
                                        frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                                        // The form is shown modelessly, owned by the AutoCAD main
                                        // window through WinWrap, so this method returns without
                                        // waiting for the user.
                                        frm.Show(new WinWrap(Application.MainWindow.Handle));
                                    }

                                }
                            }
                        }
                        finally {
                            trans.Commit();
                        }
                    }

                }
            }
            catch (Exception exp) {
                Logger.Default.Error("SetFrameName error", exp);
            }
        }

        /// <summary>
        /// Returns the current view bounds, running GetCurrentViewBoundsInternal through
        /// ACadHelper.Invoke when ACadHelper reports that a marshalled call is needed.
        /// </summary>
        public Rectangle GetCurrentViewBounds() {
            Rectangle result = null;
            // result is read right after Invoke returns, so it holds a value only if Invoke has
            // run the delegate by then. Otherwise null is returned.
            if (ACadHelper.NeedInvoke) {
                ACadHelper.Invoke(() => {
                    result = GetCurrentViewBoundsInternal();
                });
            }
            else {
                result = GetCurrentViewBoundsInternal();
            }
            return result;
        }


    }
}

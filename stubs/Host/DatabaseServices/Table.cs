// Stand-in for the CAD host's tables (EvnoTec.ZaldeLix.DatabaseServices): the table style and the table entity
// with rows, columns and cells of text. The table hangs down and to the right of its position.
using System;
using System.Collections.Generic;
using System.Linq;
using EvnoTec.ZaldeLix.Geometry;
using Newtonsoft.Json;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    [Flags]
    public enum RowType
    {
        UnknownRow = 0,
        DataRow = 1,
        TitleRow = 2,
        HeaderRow = 4,
    }

    public enum CellAlignment
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomCenter = 8,
        BottomRight = 9,
    }

    public class TableStyle : DBObject
    {
        [JsonProperty] public string Name { get; set; }
        [JsonProperty] public double HorizontalCellMargin { get; set; } = 1.5;
        [JsonProperty] public double VerticalCellMargin { get; set; } = 1.5;
        [JsonProperty] internal Dictionary<RowType, double> Heights = new Dictionary<RowType, double> { { RowType.TitleRow, 6 }, { RowType.HeaderRow, 4.5 }, { RowType.DataRow, 4.5 } };
        [JsonProperty] internal Dictionary<RowType, CellAlignment> Alignments = new Dictionary<RowType, CellAlignment> { { RowType.TitleRow, CellAlignment.MiddleCenter }, { RowType.HeaderRow, CellAlignment.MiddleCenter }, { RowType.DataRow, CellAlignment.TopCenter } };
        [JsonProperty] internal long TextStyleHandle;

        public double TextHeight(RowType rowType) => Heights.TryGetValue(rowType, out double h) ? h : 4.5;
        public void SetTextHeight(double height, int rowTypes) { foreach (RowType t in new[] { RowType.DataRow, RowType.TitleRow, RowType.HeaderRow }) if ((rowTypes & (int)t) != 0) Heights[t] = height; }
        public CellAlignment Alignment(RowType rowType) => Alignments.TryGetValue(rowType, out CellAlignment a) ? a : CellAlignment.TopLeft;
        public void SetAlignment(CellAlignment alignment, int rowTypes) { foreach (RowType t in new[] { RowType.DataRow, RowType.TitleRow, RowType.HeaderRow }) if ((rowTypes & (int)t) != 0) Alignments[t] = alignment; }
        public ObjectId TextStyle(RowType rowType) => new ObjectId(ContextDatabase, TextStyleHandle != 0 ? TextStyleHandle : ContextDatabase?.Textstyle.HandleValue ?? 0);
        public void SetTextStyle(ObjectId id, int rowTypes) => TextStyleHandle = id.HandleValue;
    }

    public class CellMargin
    {
        public double Margin { get; set; }
    }

    public class CellBorders
    {
        public CellMargin Horizontal { get; } = new CellMargin();
        public CellMargin Vertical { get; } = new CellMargin();
    }

    public class CellContents : List<string>
    {
        public int Add() { base.Add(""); return Count - 1; }
    }

    /// <summary>The look shared by a row, a column or a cell.</summary>
    public class CellRange
    {
        [JsonProperty] public double? TextHeight { get; set; }
        [JsonProperty] public CellAlignment? Alignment { get; set; }
        [JsonProperty] internal long TextStyleHandle;
        internal Table Owner;
        public ObjectId TextStyleId
        {
            get => new ObjectId(Owner?.ContextDatabase, TextStyleHandle);
            set => TextStyleHandle = value.HandleValue;
        }
    }

    public class Row : CellRange
    {
        [JsonProperty] public double Height { get; set; } = 10;
    }

    public class Column : CellRange
    {
        [JsonProperty] public string Name { get; set; } = "";
        [JsonProperty] public double Width { get; set; } = 60;
    }

    public class Cell : CellRange
    {
        [JsonProperty] public string TextString { get; set; } = "";
        public CellContents Contents { get; } = new CellContents();
        public CellBorders Borders { get; } = new CellBorders();
    }

    public class CellCollection
    {
        private readonly Table m_table;
        internal CellCollection(Table table) { m_table = table; }
        public Cell this[int row, int column] => m_table.CellAt(row, column);
    }

    public class Table : BlockReference
    {
        [JsonProperty] internal List<Row> RowList = new List<Row>();
        [JsonProperty] internal List<Column> ColumnList = new List<Column>();
        [JsonProperty] internal List<Cell> CellList = new List<Cell>();
        [JsonProperty] internal long TableStyleHandle;
        [JsonProperty] public double HorizontalCellMargin { get; set; } = 1.5;
        [JsonProperty] public double VerticalCellMargin { get; set; } = 1.5;

        public ObjectId TableStyle
        {
            get => new ObjectId(ContextDatabase, TableStyleHandle);
            set => TableStyleHandle = value.HandleValue;
        }

        public int NumRows => RowList.Count;
        public int NumColumns => ColumnList.Count;
        public IReadOnlyList<Row> Rows => Attach(RowList);
        public IReadOnlyList<Column> Columns => Attach(ColumnList);
        public CellCollection Cells => new CellCollection(this);
        public double Width => ColumnList.Sum(c => c.Width);
        public double Height => RowList.Sum(r => r.Height);

        private IReadOnlyList<T> Attach<T>(List<T> list) where T : CellRange
        {
            foreach (T item in list) item.Owner = this;
            return list;
        }

        internal Cell CellAt(int row, int column)
        {
            if (row < 0 || row >= NumRows || column < 0 || column >= NumColumns) throw new ArgumentOutOfRangeException(nameof(row));
            Cell cell = CellList[row * NumColumns + column];
            cell.Owner = this;
            return cell;
        }

        /// <summary>Resizes the table, keeping the cells that stay.</summary>
        public void SetSize(int rows, int columns)
        {
            var cells = new List<Cell>();
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    cells.Add(r < NumRows && c < NumColumns ? CellList[r * NumColumns + c] : new Cell());
            while (RowList.Count < rows) RowList.Add(new Row { Height = RowList.Count > 0 ? RowList[RowList.Count - 1].Height : 10 });
            while (ColumnList.Count < columns) ColumnList.Add(new Column());
            RowList = RowList.Take(rows).ToList();
            ColumnList = ColumnList.Take(columns).ToList();
            CellList = cells;
        }

        public void SetRowHeight(double height) { foreach (Row row in RowList) row.Height = height; }
        public void SetColumnWidth(double width) { foreach (Column column in ColumnList) column.Width = width; }
        public void GenerateLayout() { }
        public void RecomputeTableBlock(bool forceUpdate) { }

        internal override Extents3d? ComputeExtents(Matrix3d transform)
        {
            if (NumRows == 0 || NumColumns == 0) return null;
            var points = TextMetrics.Box(Position, Rotation, Width, Height, 0, Height).Select(p => p.TransformBy(transform)).ToList();
            var extents = new Extents3d(points[0], points[0]);
            foreach (Point3d p in points) extents.AddPoint(p);
            return extents;
        }

        public override void TransformBy(Matrix3d transform)
        {
            double scale = transform.GetScale();
            Rotation = TextMetrics.Angle(transform, Rotation);
            Position = Position.TransformBy(transform);
            foreach (Row row in RowList) row.Height *= scale;
            foreach (Column column in ColumnList) column.Width *= scale;
        }
    }
}

// Stand-in for Microsoft.Office.Interop.Excel: Excel is a host program reached by COM automation,
// which this machine does not have. This is a plain in-process stand-in with only the members the
// Excel publishers call (workbook, sheets, cells, ranges, pictures, SaveAs, Close, Quit). It keeps what is written into cells; formatting is accepted and dropped. SaveAs writes
// the workbook as text: for each sheet a line "[name]", then its used rows, cells separated by tabs
// (a backslash, tab or line break inside a value is written as \\, \t or \n), then an empty line.
// Its objects are plain .NET objects, not COM objects: Marshal.ReleaseComObject refuses them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131 }
    public enum XlVAlign { xlVAlignCenter = -4108, xlVAlignTop = -4160 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        public bool DisplayAlerts { get; set; }

        public void Quit() { }
    }

    public class Workbooks
    {
        /// <summary>A new workbook with one sheet, "Sheet1".</summary>
        public Workbook Add(object Template = null)
        {
            return new Workbook();
        }
    }

    public class Workbook
    {
        public Workbook()
        {
            Worksheets = new Sheets(this);
            Worksheets.Add();
        }

        public Sheets Worksheets { get; }
        internal object ActiveSheet { get; set; }

        public void SaveAs(object Filename)
        {
            var text = new StringBuilder();
            foreach (Worksheet sheet in Worksheets.List)
                sheet.WriteTo(text);
            File.WriteAllText((string)Filename, text.ToString(), Encoding.UTF8);
        }

        /// <summary>Closes without saving (what is kept was saved by SaveAs).</summary>
        public void Close(object SaveChanges)
        {
        }
    }

    public class Sheets
    {
        private readonly Workbook _book;
        private int _named;
        internal readonly List<Worksheet> List = new List<Worksheet>();

        internal Sheets(Workbook book) { _book = book; }

        /// <summary>A sheet by 1-based position or by name.</summary>
        public object this[object Index] => Index is string name ? List.First(s => s.Name == name) : List[Convert.ToInt32(Index) - 1];

        /// <summary>Adds a sheet before Before, after After, or else before the active sheet, and activates it.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            var sheet = new Worksheet(_book) { Name = "Sheet" + ++_named };
            int at = After is Worksheet after ? List.IndexOf(after) + 1
                : Before is Worksheet before ? List.IndexOf(before)
                : _book.ActiveSheet is Worksheet active ? List.IndexOf(active) : 0;
            List.Insert(at, sheet);
            _book.ActiveSheet = sheet;
            return sheet;
        }
    }

    public class Worksheet
    {
        private readonly Workbook _book;
        internal readonly SortedDictionary<(int Row, int Column), object> Values = new SortedDictionary<(int, int), object>();

        internal Worksheet(Workbook book)
        {
            _book = book;
            Cells = new Range(this, 1, 1, 1048576, 16384);
            Range = new RangeAccessor(this);
        }

        public string Name { get; set; }
        /// <summary>All cells; Cells[row, column] is one cell, and assigning to it sets its value.</summary>
        public Range Cells { get; }
        /// <summary>Range[cell1, cell2] as get_Range.</summary>
        public RangeAccessor Range { get; }

        /// <summary>The range from Cell1 to Cell2 (or Cell1 alone); each is an address such as "B4" or a cell Range.</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            var first = Corner(Cell1);
            var last = Cell2 == null || Cell2 == System.Type.Missing ? first : Corner(Cell2);
            return new Range(this, first.Row, first.Column, last.Row, last.Column);
        }

        public object Pictures(object Index = null) { return new Pictures(); }

        private static (int Row, int Column) Corner(object cell)
        {
            if (cell is Range range)
                return (range.Row, range.Column);
            string address = ((string)cell).ToUpperInvariant();
            int letters = address.TakeWhile(char.IsLetter).Count();
            return (int.Parse(address.Substring(letters)), address.Take(letters).Aggregate(0, (n, c) => n * 26 + c - 'A' + 1));
        }

        internal void WriteTo(StringBuilder text)
        {
            text.Append('[').Append(Name).Append("]\n");
            int columns = Values.Keys.Select(k => k.Column).DefaultIfEmpty(0).Max();
            foreach (var row in Values.GroupBy(v => v.Key.Row))
            {
                var cells = new string[columns];
                foreach (var cell in row)
                    cells[cell.Key.Column - 1] = Convert.ToString(cell.Value, CultureInfo.InvariantCulture)
                        .Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
                text.Append(string.Join("\t", cells).TrimEnd('\t')).Append('\n');
            }
            text.Append('\n');
        }

        public class RangeAccessor
        {
            private readonly Worksheet _sheet;

            internal RangeAccessor(Worksheet sheet) { _sheet = sheet; }

            public Range this[object Cell1, object Cell2 = null] => _sheet.get_Range(Cell1, Cell2);
        }
    }

    public class Range
    {
        private readonly Worksheet _sheet;
        internal readonly int Row, Column, LastRow, LastColumn;

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            _sheet = sheet;
            Row = row; Column = column; LastRow = lastRow; LastColumn = lastColumn;
        }

        /// <summary>The cell at row, column counted from this range's top left; setting it sets that cell's value.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = Row + Convert.ToInt32(RowIndex) - 1, column = Column + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(_sheet, row, column, row, column);
            }
            set
            {
                var key = (Row + Convert.ToInt32(RowIndex) - 1, Column + Convert.ToInt32(ColumnIndex) - 1);
                if (value == null)
                    _sheet.Values.Remove(key);
                else
                    _sheet.Values[key] = value;
            }
        }

        public Font Font { get; } = new Font();
        public Style Style { get; } = new Style();
        public Range Rows => this;
        public Range Columns => this;
        public Range EntireRow => new Range(_sheet, Row, 1, LastRow, 16384);
        public object RowHeight { get; set; }
        public object ColumnWidth { get; set; }
        public object WrapText { get; set; }
        public object HorizontalAlignment { get; set; }
        public object VerticalAlignment { get; set; }
        /// <summary>Position in points, as if every column and row had the default size.</summary>
        public double Left => (Column - 1) * 48.0;
        public double Top => (Row - 1) * 15.0;
    }

    public class Font
    {
        public object Bold { get; set; }
        public object Italic { get; set; }
        public object Size { get; set; }
    }

    public class Style
    {
        public object HorizontalAlignment { get; set; }
        public object VerticalAlignment { get; set; }
    }

    public class Pictures
    {
        /// <summary>Throws FileNotFoundException when the picture file is missing; a backslash separates folders, as in Excel.</summary>
        public Picture Insert(string Filename, object Converter = null)
        {
            Filename = Filename.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(Filename))
                throw new FileNotFoundException("The picture file was not found.", Filename);
            return new Picture();
        }
    }

    public class Picture
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public ShapeRange ShapeRange { get; } = new ShapeRange();
    }

    public class ShapeRange
    {
        public MsoTriState LockAspectRatio { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0, msoCTrue = 1 }
}

namespace Microsoft.Office.Interop.Word
{
    // The Excel publishers import this namespace but use nothing from it.
    internal static class WordNamespace { }
}

// Stand-in for the Spire.Doc Word library: character, paragraph and table formats (see Document.cs).
using System.Drawing;
using Spire.Doc.Documents;

namespace Spire.Doc.Formatting
{
    /// <summary>Null members are left to the style.</summary>
    public class CharacterFormat
    {
        internal string Font;
        internal float? Size;
        internal bool? IsBold, IsItalic;
        internal Color? Color;

        public string FontName { get => Font; set => Font = value; }
        /// <summary>Points.</summary>
        public float FontSize { get => Size ?? 11; set => Size = value; }
        public bool Bold { get => IsBold ?? false; set => IsBold = value; }
        public bool Italic { get => IsItalic ?? false; set => IsItalic = value; }
        public Color TextColor { get => Color ?? System.Drawing.Color.Black; set => Color = value; }
    }

    /// <summary>Distances in points.</summary>
    public class ParagraphFormat
    {
        internal HorizontalAlignment? Alignment;
        internal float? Indent, After;

        public HorizontalAlignment HorizontalAlignment { get => Alignment ?? HorizontalAlignment.Left; set => Alignment = value; }
        public float LeftIndent { get => Indent ?? 0; set => Indent = value; }
        public float AfterSpacing { get => After ?? 0; set => After = value; }
        public Borders Borders { get; } = new Borders();
    }

    public class Borders
    {
        public Border Top { get; } = new Border();
        public Border Bottom { get; } = new Border();
    }

    public class Border
    {
        public BorderStyle BorderType { get; set; }
        /// <summary>Distance from the text in points.</summary>
        public float Space { get; set; }
    }

    public class TableFormat
    {
        /// <summary>Points.</summary>
        public float LeftIndent { get; set; }
    }

    public class RowFormat
    {
        private readonly TableRow _row;

        internal RowFormat(TableRow row) { _row = row; }

        internal Color? Back;

        /// <summary>Shades the row; a cell's own BackColor wins.</summary>
        public Color BackColor { get => Back ?? Color.Empty; set => Back = value; }

        /// <summary>Drops the row's height, header mark and shading.</summary>
        public void ClearFormatting()
        {
            Back = null;
            _row.Height = 0;
            _row.IsHeader = false;
            _row.HeightType = TableRowHeightType.AtLeast;
        }
    }

    public class CellFormat
    {
        internal Color? Back;

        public Color BackColor { get => Back ?? Color.Empty; set => Back = value; }
        public VerticalAlignment VerticalAlignment { get; set; }
    }

    public class ListLevel
    {
        /// <summary>The number is written after the previous levels' numbers (2.1, 2.1.1) instead of alone.</summary>
        public bool UsePrevLevelPattern { get; set; }
        /// <summary>Text written before the number.</summary>
        public string NumberPrefix { get; set; } = "";
        /// <summary>Indent of the text in points.</summary>
        public float TextPosition { get; set; }
    }
}

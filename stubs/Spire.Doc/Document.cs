// Stand-in for the Spire.Doc Word library (not served by any registry here): only the members the
// Word publishers call. The document is kept in memory and written as a real .docx through
// DocumentFormat.OpenXml (see DocxWriter.cs).
// FileFormat.Doc (the old binary Word format, which no served package writes) is written in the
// .docx (Office Open XML) format as well, under the file name given; Word opens it by its content.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Spire.Doc.Collections;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using Spire.Doc.Formatting;

namespace Spire.Doc
{
    public enum FileFormat { Doc, Docx }

    public static class PageSize
    {
        /// <summary>A4 in points (210 x 297 mm).</summary>
        public static readonly SizeF A4 = new SizeF(595.3f, 841.9f);
    }

    public class Document
    {
        internal readonly List<Section> Sections = new List<Section>();

        public StyleCollection Styles { get; } = new StyleCollection();
        public ListStyleCollection ListStyles { get; } = new ListStyleCollection();

        /// <summary>A new section takes over the page setup of the one before it, as a section break in Word does.</summary>
        public Section AddSection()
        {
            var section = new Section(this, Sections.Count > 0 ? Sections[Sections.Count - 1].PageSetup : null);
            Sections.Add(section);
            return section;
        }

        public void SaveToFile(string fileName, FileFormat fileFormat)
        {
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                SaveToStream(stream, fileFormat);
        }

        public void SaveToStream(Stream stream, FileFormat fileFormat)
        {
            new DocxWriter(this).Write(stream);
        }

        /// <summary>Fills each table of contents with the headings (text and level) of the body,
        /// in document order. Page numbers are left to Word, which updates the field on opening.</summary>
        public void UpdateTableOfContents()
        {
            foreach (var section in Sections)
                foreach (var toc in section.Tocs())
                {
                    toc.Entries.Clear();
                    foreach (var block in Sections.SelectMany(s => s.Body))
                    {
                        var p = block as Paragraph;
                        int level = p == null ? 0 : p.HeadingLevel;
                        if (level >= toc.LowerLevel && level <= toc.UpperLevel && p.PlainText.Trim().Length > 0)
                            toc.Entries.Add(new KeyValuePair<int, string>(level, p.PlainText.Trim()));
                    }
                }
        }
    }

    public class Section
    {
        internal readonly Document Document;
        internal readonly List<object> Body = new List<object>();

        internal Section(Document document, PageSetup previous)
        {
            Document = document;
            PageSetup = new PageSetup(previous);
            HeadersFooters = new HeadersFooters(document);
        }

        public PageSetup PageSetup { get; }
        public HeadersFooters HeadersFooters { get; }

        public Paragraph AddParagraph()
        {
            var paragraph = new Paragraph(Document);
            Body.Add(paragraph);
            return paragraph;
        }

        public Table AddTable(bool showBorder)
        {
            var table = new Table(Document, showBorder);
            Body.Add(table);
            return table;
        }

        internal IEnumerable<TableOfContent> Tocs()
        {
            foreach (var p in Body.OfType<Paragraph>())
                foreach (var toc in p.Items.OfType<TableOfContent>())
                    yield return toc;
        }
    }

    public class PageSetup
    {
        internal PageSetup(PageSetup previous)
        {
            PageSize = previous?.PageSize ?? Doc.PageSize.A4;
            Orientation = previous?.Orientation ?? PageOrientation.Portrait;
            Margins = new Margins(previous?.Margins);
        }

        /// <summary>Width and height in points, given upright; Orientation turns the page.</summary>
        public SizeF PageSize { get; set; }
        public PageOrientation Orientation { get; set; }
        public Margins Margins { get; }
    }

    public class Margins
    {
        internal Margins(Margins previous)
        {
            Top = previous?.Top ?? 72; Bottom = previous?.Bottom ?? 72;
            Left = previous?.Left ?? 72; Right = previous?.Right ?? 72;
        }

        public float Top { get; set; }
        public float Bottom { get; set; }
        public float Left { get; set; }
        public float Right { get; set; }
    }

    public class HeadersFooters
    {
        internal HeadersFooters(Document document)
        {
            Header = new HeaderFooter(document);
            Footer = new HeaderFooter(document);
        }

        public HeaderFooter Header { get; }
        public HeaderFooter Footer { get; }
    }

    public class HeaderFooter
    {
        internal readonly Document Document;
        internal readonly List<Paragraph> Paragraphs = new List<Paragraph>();

        internal HeaderFooter(Document document) { Document = document; }

        public Paragraph AddParagraph()
        {
            var paragraph = new Paragraph(Document);
            Paragraphs.Add(paragraph);
            return paragraph;
        }
    }

    public class Table
    {
        internal readonly Document Document;
        internal readonly bool ShowBorder;

        internal Table(Document document, bool showBorder)
        {
            Document = document;
            ShowBorder = showBorder;
        }

        public TableFormat TableFormat { get; } = new TableFormat();
        public List<TableRow> Rows { get; } = new List<TableRow>();
        internal int ColumnCount;

        /// <summary>Replaces the rows by rowCount empty rows of columnCount cells.</summary>
        public void ResetCells(int rowCount, int columnCount)
        {
            Rows.Clear();
            ColumnCount = columnCount;
            for (int r = 0; r < rowCount; r++)
            {
                var row = new TableRow();
                for (int c = 0; c < columnCount; c++)
                    row.Cells.Add(new TableCell(Document));
                Rows.Add(row);
            }
        }
    }

    public class TableRow
    {
        public TableRow() { RowFormat = new RowFormat(this); }

        public List<TableCell> Cells { get; } = new List<TableCell>();
        public RowFormat RowFormat { get; }
        public bool IsHeader { get; set; }
        /// <summary>Height in points; 0 leaves it to the content.</summary>
        public float Height { get; set; }
        public TableRowHeightType HeightType { get; set; }
    }

    public class TableCell
    {
        internal readonly Document Document;
        internal readonly List<Paragraph> Paragraphs = new List<Paragraph>();
        internal float Width;

        internal TableCell(Document document) { Document = document; }

        public CellFormat CellFormat { get; } = new CellFormat();
        public CellWidthType CellWidthType { get; set; }

        public void SetCellWidth(float width, CellWidthType widthType)
        {
            Width = width;
            CellWidthType = widthType;
        }

        public Paragraph AddParagraph()
        {
            var paragraph = new Paragraph(Document);
            Paragraphs.Add(paragraph);
            return paragraph;
        }
    }
}

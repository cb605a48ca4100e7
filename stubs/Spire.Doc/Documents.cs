// Stand-in for the Spire.Doc Word library: paragraphs, styles and list styles (see Document.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Spire.Doc.Fields;
using Spire.Doc.Formatting;
using Spire.Doc.Interface;

namespace Spire.Doc.Documents
{
    public enum PageOrientation { Portrait, Landscape }
    public enum BreakType { LineBreak, PageBreak }
    public enum HorizontalAlignment { Left, Center }
    public enum VerticalAlignment { Top, Middle }
    public enum ShapeHorizontalAlignment { None, Left, Center }
    public enum ShapeVerticalAlignment { None, Top }
    public enum HorizontalOrigin { Column, Page }
    public enum VerticalOrigin { Paragraph, Page }
    public enum BorderStyle { None, Single }
    public enum ListType { Numbered }
    public enum CellWidthType { Auto, Percentage }
    public enum TableRowHeightType { AtLeast, Exactly }
    public enum FieldType { FieldPage, FieldNumPages }

    /// <summary>The built-in Word paragraph styles the publishers apply; DocxWriter defines each one used.</summary>
    public enum BuiltinStyle { Normal, Heading1, Heading2, Quote, Subtitle, TOCHeading }

    public class Paragraph
    {
        internal readonly Document Document;
        internal readonly List<object> Items = new List<object>();

        internal Paragraph(Document document)
        {
            Document = document;
            ListFormat = new ListFormat(document);
        }

        public ParagraphFormat Format { get; } = new ParagraphFormat();
        public ListFormat ListFormat { get; }
        internal string StyleName;

        public void ApplyStyle(string styleName) { StyleName = styleName; }
        public void ApplyStyle(BuiltinStyle style) { StyleName = style.ToString(); }

        public TextRange AppendText(string text) { return Add(new TextRange(text)); }
        public TextRange AppendField(string fieldName, FieldType fieldType) { return Add(new Field(fieldName, fieldType)); }
        public TableOfContent AppendTOC(int lowerLevel, int upperLevel) { return Add(new TableOfContent(lowerLevel, upperLevel)); }
        public void AppendBreak(BreakType breakType) { Items.Add(breakType); }

        public DocPicture AppendPicture(Image image)
        {
            var format = image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.MemoryBmp.Guid
                ? System.Drawing.Imaging.ImageFormat.Png : image.RawFormat;
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return AppendPicture(stream.ToArray());
            }
        }

        public DocPicture AppendPicture(byte[] imageBytes) { return Add(new DocPicture(imageBytes)); }

        private T Add<T>(T item) { Items.Add(item); return item; }

        /// <summary>1 for Heading1, 2 for Heading2, else 0.</summary>
        internal int HeadingLevel =>
            StyleName == nameof(BuiltinStyle.Heading1) ? 1 : StyleName == nameof(BuiltinStyle.Heading2) ? 2 : 0;

        internal string PlainText =>
            string.Join(" ", Items.OfType<TextRange>().Where(t => !(t is Field)).Select(t => (t.Text ?? "").Replace('\n', ' ')));
    }

    public class ListFormat
    {
        private readonly Document _document;

        internal ListFormat(Document document) { _document = document; }

        /// <summary>The list style the paragraph is numbered by, or null; DefaultNumbered for ApplyNumberedStyle.</summary>
        internal ListStyle ListStyle;
        internal static readonly ListStyle DefaultNumbered = new ListStyle(null, ListType.Numbered) { Name = "\u0001Numbered", Suffix = "." };

        public void ApplyStyle(string styleName)
        {
            ListStyle = _document.ListStyles.FirstOrDefault(s => s.Name == styleName)
                ?? throw new ArgumentException("No list style named " + styleName, nameof(styleName));
        }

        /// <summary>Numbers the paragraph in the document's one plain numbered list (1., 2., ...),
        /// shared by every paragraph that calls this.</summary>
        public void ApplyNumberedStyle() { ListStyle = DefaultNumbered; }
    }

    public class ParagraphStyle : IStyle
    {
        public ParagraphStyle(Document document) { }

        public string Name { get; set; }
        public CharacterFormat CharacterFormat { get; } = new CharacterFormat();
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();
    }

    public class ListStyle : IStyle
    {
        /// <summary>Nine levels; level i puts its text 18 points further in than level i-1.</summary>
        public ListStyle(Document document, ListType listType)
        {
            Levels = Enumerable.Range(0, 9).Select(i => new ListLevel { TextPosition = 18 * (i + 1) }).ToArray();
        }

        public string Name { get; set; }
        public ListLevel[] Levels { get; }
        internal string Suffix = "";
    }
}

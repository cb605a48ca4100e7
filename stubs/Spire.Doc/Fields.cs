// Stand-in for the Spire.Doc Word library: text runs, fields, pictures and the table of contents
// (see Document.cs).
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Spire.Doc.Documents;
using Spire.Doc.Formatting;

namespace Spire.Doc.Fields
{
    public class TextRange
    {
        internal TextRange(string text) { Text = text; }

        internal string Text;
        public CharacterFormat CharacterFormat { get; } = new CharacterFormat();
    }

    /// <summary>A PAGE or NUMPAGES field; Word computes its value when it lays out the pages.</summary>
    public class Field : TextRange
    {
        internal readonly FieldType Type;

        internal Field(string fieldName, FieldType type) : base("1") { Type = type; }
    }

    /// <summary>A TOC field over the headings of levels LowerLevel..UpperLevel, marked for update on opening.</summary>
    public class TableOfContent
    {
        internal readonly int LowerLevel, UpperLevel;
        /// <summary>Level and text of each heading, as UpdateTableOfContents last found them.</summary>
        internal readonly List<KeyValuePair<int, string>> Entries = new List<KeyValuePair<int, string>>();

        internal TableOfContent(int lowerLevel, int upperLevel)
        {
            LowerLevel = lowerLevel;
            UpperLevel = upperLevel;
        }
    }

    public class DocPicture
    {
        internal readonly byte[] ImageBytes;

        /// <summary>Reads the picture's size (in points, from its pixels and resolution) from the image.</summary>
        internal DocPicture(byte[] imageBytes)
        {
            ImageBytes = imageBytes;
            using (var image = Image.FromStream(new MemoryStream(imageBytes)))
            {
                Width = image.Width * 72f / (image.HorizontalResolution > 0 ? image.HorizontalResolution : 96f);
                Height = image.Height * 72f / (image.VerticalResolution > 0 ? image.VerticalResolution : 96f);
            }
        }

        /// <summary>Unscaled size in points.</summary>
        public float Width { get; }
        public float Height { get; }
        /// <summary>Percentages of the unscaled size.</summary>
        public float WidthScale { get; set; } = 100;
        public float HeightScale { get; set; } = 100;

        /// <summary>Setting an origin makes the picture float, placed by the alignments; else it sits in the line.</summary>
        public HorizontalOrigin? HorizontalOrigin { get; set; }
        public VerticalOrigin? VerticalOrigin { get; set; }
        public ShapeHorizontalAlignment HorizontalAlignment { get; set; }
        public ShapeVerticalAlignment VerticalAlignment { get; set; }
    }
}

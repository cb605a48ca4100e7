/*
 * Base class for the Word publishers, built on Spire.Doc. It holds one Document plus the shared
 * building blocks that subclasses call in order: SetPage sets up A4 margins and the numbered list
 * styles, then WriteFrontPage writes the front page, then InsertHeaderFooter, WriteEntity and
 * WriteSampleMessages fill the body sections. The constructor registers the lazily built title and
 * subtitle styles, so later ApplyStyle calls by style name can find them. The list styles are set
 * only in SetPage, and the writers read their level indents, so SetPage has to run first.
 */
using Spire.Doc;
using Spire.Doc.Interface;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Web;

using ia = TalteLio.Domain.Model;
using helpers = TalteLio.Services.Helpers;
using Spire.Doc.Documents;
using Spire.Doc.Formatting;
using Spire.Doc.Fields;
using Spire.Doc.Collections;
using Spire.Doc.Fields.Shapes;

namespace TalteLio.Services.Publishers
{
    public abstract class WordPublisher
    {
        #region Fields

        /// <summary>
        /// The single document that every helper appends to; subclasses save it.
        /// </summary>
        protected Document _document;
        /// <summary>
        /// The output path is also printed in each footer, and OpenBook opens it.
        /// </summary>
        protected string _filename;

        private string _documentTitle;
        /// <summary>
        /// The front page reads the updater and last update time from this item.
        /// </summary>
        private ia.BaseModel _baseModel;
        private ParagraphStyle _styleDocumentTitle;
        private ParagraphStyle _styleDocumentSubtitle;
        private ParagraphStyle _styleDocumentHeading1NoContents;

        /// <summary>
        /// Numbered list styles with the prefixes "2." and "3.". Their level text positions also
        /// serve as the indents that line up headings, paragraphs and tables.
        /// </summary>
        protected ListStyle _listStyle2Pfx2;
        protected ListStyle _listStyle2Pfx3;

        /// <summary>
        /// Each entry becomes one row of the version history table, so the list must not be null.
        /// </summary>
        private List<ia.IPublishedItem> _publishHistory;

        #endregion

        #region Methods

        /// <summary>
        /// Reading DocumentTitleStyle and DocumentSubtitleStyle here builds both styles, and adding
        /// them to Styles lets WriteFrontPage apply them by name.
        /// </summary>
        protected WordPublisher(string filename, string documentTitle, ia.BaseModel item, List<ia.IPublishedItem> publishHistory)
        {
            _baseModel = item;

            _publishHistory = publishHistory;

            _filename = filename;
            _document = new Document();
            _documentTitle = documentTitle;

            _document.Styles.Add(DocumentTitleStyle);
            _document.Styles.Add(DocumentSubtitleStyle);
        }

        /// <summary>
        /// Opens the saved file with the shell, so PublishSpec must have written _filename first.
        /// </summary>
        public void OpenBook()
        {
            System.Diagnostics.Process.Start(_filename);
        }

        public abstract void PublishSpec();
        public abstract void PublishSpec(string wordVersion);

        public abstract MemoryStream PublishSpecToMem();
        public abstract MemoryStream PublishSpecToMem(string wordVersion);

        /// <summary>
        /// Adds a logo and the document title to the section's header, and a "Page X of Y" line
        /// with the file name to its footer. It returns the same section so the caller can keep
        /// chaining.
        /// </summary>
        protected Section InsertHeaderFooter(Section section)
        {
            HeaderFooter header = section.HeadersFooters.Header;
            Paragraph firstParagraphOfHeader = header.AddParagraph();

            string imageFilename = string.Empty;
            // A non-null AppDomainId means the code is hosted in ASP.NET, so the logo is read from
            // the web application's content folder; otherwise it is read beside the executing
            // assembly.
            if (HttpRuntime.AppDomainId != null)
            {
                // We are running on the server
                imageFilename = HttpRuntime.AppDomainAppPath + "Content\\Images\\LogoIconWithLabel.jpg";
            }
            else
            {
                // We are running on the desktop
                // (Path.Combine: off Windows, System.Drawing's native loader reads no backslash as a separator)
                imageFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "LogoIconWithLabel.jpg");
            }

            DocPicture pic;
            // The image is disposed as soon as it has been appended. If the file is missing,
            // FromFile throws.
            using (System.Drawing.Image logo = System.Drawing.Image.FromFile(imageFilename))
                pic = firstParagraphOfHeader.AppendPicture(logo);
            // The picture is placed relative to the page and aligned to its top-left corner,
            // independent of the margins.
            pic.HorizontalOrigin = HorizontalOrigin.Page;
            pic.HorizontalAlignment = ShapeHorizontalAlignment.Left;
            pic.VerticalOrigin = VerticalOrigin.Page;
            pic.VerticalAlignment = ShapeVerticalAlignment.Top;
            // A scale of 50 shows the logo at half its size.
            pic.WidthScale = 50f;
            pic.HeightScale = 50f;

            // Two tabs move the italic title away from the logo along the default tab stops.
            TextRange txtRange2 = firstParagraphOfHeader.AppendText("\t\t" + _documentTitle);
            txtRange2.CharacterFormat.FontName = "Arial";
            txtRange2.CharacterFormat.Italic = true;
            txtRange2.CharacterFormat.FontSize = 9;
            firstParagraphOfHeader.Format.Borders.Bottom.BorderType = BorderStyle.Single;
            firstParagraphOfHeader.Format.Borders.Bottom.Space = 0.15f;

            HeaderFooter footer = section.HeadersFooters.Footer;
            Paragraph firstParagraphOfFooter = footer.AddParagraph();
            firstParagraphOfFooter.Format.Borders.Top.BorderType = BorderStyle.Single;
            firstParagraphOfFooter.Format.Borders.Top.Space = 0.15f;
            TextRange txtRange = firstParagraphOfFooter.AppendText("Page ");
            txtRange.CharacterFormat.FontName = "Arial";
            txtRange.CharacterFormat.FontSize = 9;
            // PAGE and NUMPAGES are fields, so the numbers are filled in when the document is
            // rendered and stay correct on every page.
            txtRange = firstParagraphOfFooter.AppendField("page number", FieldType.FieldPage);
            txtRange.CharacterFormat.FontName = "Arial";
            txtRange.CharacterFormat.FontSize = 9;
            txtRange = firstParagraphOfFooter.AppendText(" of ");
            txtRange.CharacterFormat.FontName = "Arial";
            txtRange.CharacterFormat.FontSize = 9;
            txtRange = firstParagraphOfFooter.AppendField("number of pages", FieldType.FieldNumPages);
            txtRange.CharacterFormat.FontName = "Arial";
            txtRange.CharacterFormat.FontSize = 9;
            firstParagraphOfFooter.Format.HorizontalAlignment = HorizontalAlignment.Left;
            firstParagraphOfFooter.AppendText("\t");
            txtRange = firstParagraphOfFooter.AppendText(_filename);
            txtRange.CharacterFormat.FontName = "Arial";
            txtRange.CharacterFormat.FontSize = 9;

            // return the section
            return section;
        }

        /// <summary>
        /// Writes the front page: a spacer, the centred title and subtitle, the updater and last
        /// update time, then a version history table with one row per publish history entry.
        /// </summary>
        protected void WriteFrontPage(Section section)
        {
            // spacer
            Paragraph firstParagraph = section.AddParagraph();
            // Blank lines push the title down the page.
            firstParagraph.AppendText("\n\n\n");
            firstParagraph = section.AddParagraph();

            #region Title
            // apply the paragraph style
            firstParagraph.ApplyStyle(DocumentTitleStyle.Name);
            // apply some title text
            firstParagraph.AppendText("\n\n");

            // The title text depends on the runtime type of the publisher; every other subclass
            // gets "Entity Specification".
            if (this is WordMappingDocPublisher)
            {
                firstParagraph.AppendText("Mapping Specification");
            }
            else
            {
                firstParagraph.AppendText("Entity Specification");
            }

            firstParagraph.AppendText("\n");
            #endregion

            #region Sub title
            firstParagraph = section.AddParagraph();
            firstParagraph.ApplyStyle(DocumentSubtitleStyle.Name);
            // apply some sub-title text
            firstParagraph.AppendText(_documentTitle + "\n\n\n\n");
            #endregion

            #region Created by
            firstParagraph = section.AddParagraph();
            firstParagraph.ApplyStyle(BuiltinStyle.Subtitle);


            TextRange txtRange = firstParagraph.AppendText("Updated By: ");
            txtRange.CharacterFormat.Bold = true;

            ia.User lastUpdatedBy = null;

            // Only mapping documents and entities have an updater here; for any other model, or a
            // null UpdatedBy, just a line break is written.
            if (_baseModel is ia.MappingDocument)
            {
                lastUpdatedBy = ((ia.MappingDocument)_baseModel).UpdatedBy;
            }
            else if (_baseModel is ia.Entity)
            {
                lastUpdatedBy = ((ia.Entity)_baseModel).UpdatedBy;
            }

            if (lastUpdatedBy != null)
            {
                firstParagraph.AppendText(lastUpdatedBy.DisplayName + "\n");
            }
            else
            {
                firstParagraph.AppendText("\n");
            }

            txtRange = firstParagraph.AppendText("Last Updated: ");
            txtRange.CharacterFormat.Bold = true;
            // LastUpdated is concatenated with its default string form, so its format follows the
            // current culture.
            firstParagraph.AppendText(_baseModel.LastUpdated + "\n");

            firstParagraph.AppendBreak(BreakType.LineBreak);

            #endregion

            #region Version history
            // Version history heading
            txtRange = firstParagraph.AppendText("Version History");
            // The heading is appended to the same paragraph as the updater lines, after a line
            // break, rather than in a paragraph of its own.
            txtRange.CharacterFormat.Bold = true;
            txtRange.CharacterFormat.FontName = "Arial";
            txtRange.CharacterFormat.FontSize = 12;

            // Version history table
            Table table = section.AddTable(true);
            // set the indent of the table & heading so we can have it nicely in line with the list
            table.TableFormat.LeftIndent = firstParagraph.Format.LeftIndent = _listStyle2Pfx2.Levels[1].TextPosition;

            string[] headings = new string[] { "Version", "Published", "Published By", "Description" };

            // One header row plus one row per history entry: for example, 3 entries give a 4 by 4
            // table. With an empty history, only the header row remains.
            table.ResetCells(_publishHistory.Count + 1, headings.Length);
            TableRow row = table.Rows[0];
            row.RowFormat.ClearFormatting();
            // Marked as a header row so Word repeats it when the table spans pages.
            row.IsHeader = true;
            row.Height = 22;

            // format the header row
            row.RowFormat.BackColor = ColorTranslator.FromHtml("#293955");

            // header row

            for (int i = 0; i < headings.Length; ++i)
            {
                var headerCell = row.Cells[i];
                // The dark background is set on each cell as well as on the row, and white bold
                // text is used so the headings stay readable on it.
                headerCell.CellFormat.BackColor = ColorTranslator.FromHtml("#293955");

                var cell = headerCell.AddParagraph();
                row.Cells[i].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                cell.Format.HorizontalAlignment = HorizontalAlignment.Left;

                txtRange = cell.AppendText(headings[i]);
                txtRange.CharacterFormat.FontName = "Calibri";
                txtRange.CharacterFormat.FontSize = 9;
                txtRange.CharacterFormat.TextColor = Color.White;
                txtRange.CharacterFormat.Bold = true;
            }

            int rowIndex = 1;

            // each row

            foreach (ia.IPublishedItem item in _publishHistory)
            {
                // rowIndex starts at 1 so the header row is skipped; each entry takes the next
                // row.
                row = table.Rows[rowIndex++];

                for (int i = 0; i < headings.Length; ++i)
                {
                    row.Cells[i].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                    row.Cells[i].CellWidthType = CellWidthType.Auto;

                    var cell = row.Cells[i].AddParagraph();
                    TextRange txtRangeCell = null;

                    // Only columns 0, 1 and 3 get text. The other cells keep an empty paragraph,
                    // and txtRangeCell stays null so the formatting below is skipped.
                    switch (i)
                    {
                        case 0:
                            txtRangeCell = cell.AppendText(item.VersionName);
                            break;
                        case 1:
                            // The month is written as a three-letter name.
                            txtRangeCell = cell.AppendText(item.LastUpdated.ToString("dd/MMM/yyyy HH:mm:ss"));
                            break;
                        case 3:
                            txtRangeCell = cell.AppendText(item.VersionDescription);
                            break;
                    }

                    if (txtRangeCell != null)
                    {
                        txtRangeCell.CharacterFormat.FontName = "Calibri";
                        txtRangeCell.CharacterFormat.FontSize = 9;
                        txtRangeCell.CharacterFormat.TextColor = Color.Black;
                    }
                }
            }
            #endregion


        }

        /// <summary>
        /// Writes a Heading 1 title, a block with the entity's context, format, updater and
        /// description, then an attribute table with one row per entry of entityAttributeTree.
        /// Context, EntityFormat and UpdatedBy must not be null.
        /// </summary>
        protected void WriteEntity(Section section, string title, ia.Entity entity, List<ia.Attribute> entityAttributeTree, bool doUseNumberedHeader = false)
        {
            var paragraph = section.AddParagraph();
            paragraph.Format.AfterSpacing = 12;
            paragraph.ApplyStyle(BuiltinStyle.Heading1);

            // A numbered heading takes the "2." list style; otherwise it is indented to the list's
            // level-0 text position so it still lines up.
            if (doUseNumberedHeader)
            {
                paragraph.ListFormat.ApplyStyle(_listStyle2Pfx2.Name);
            }
            else
            {
                paragraph.Format.LeftIndent = _listStyle2Pfx2.Levels[0].TextPosition;
            }

            paragraph.AppendText(title);
            paragraph.AppendBreak(BreakType.LineBreak);

            TextRange range = null;
            var paragraph2 = section.AddParagraph();
            // Body text sits at the level-1 text position, the same indent as the table below.
            paragraph2.Format.LeftIndent = _listStyle2Pfx2.Levels[1].TextPosition;
            paragraph2.Format.AfterSpacing = 6;

            range = paragraph2.AppendText("Context: ");
            range.CharacterFormat.Bold = true;
            range = paragraph2.AppendText(entity.Context.Name);
            paragraph2.AppendBreak(BreakType.LineBreak);
            range = paragraph2.AppendText("Format: ");
            range.CharacterFormat.Bold = true;
            range = paragraph2.AppendText(entity.EntityFormat.Name);
            paragraph2.AppendBreak(BreakType.LineBreak);
            range = paragraph2.AppendText("Last Updated: ");
            range.CharacterFormat.Bold = true;
            range = paragraph2.AppendText(entity.LastUpdated.ToString("dd/MM/yyyy HH:mm:ss"));
            paragraph2.AppendBreak(BreakType.LineBreak);
            range = paragraph2.AppendText("Updated By: ");
            range.CharacterFormat.Bold = true;
            range = paragraph2.AppendText(entity.UpdatedBy.DisplayName);
            paragraph2.AppendBreak(BreakType.LineBreak);
            paragraph2.AppendBreak(BreakType.LineBreak);
            range = paragraph2.AppendText("Description\n");
            range.CharacterFormat.Bold = true;
            // A null description is replaced with the default text and shown in italics to mark it
            // as a placeholder; an empty string is printed as is.
            range = paragraph2.AppendText(entity.Description ?? helpers.DefaultText.EntitiesEntityDescription);

            if (entity.Description == null)
            {
                range.CharacterFormat.Italic = true;
            }

            paragraph2.AppendBreak(BreakType.LineBreak);
            paragraph2.AppendBreak(BreakType.LineBreak);
            range = paragraph2.AppendText("Attributes\n");
            range.CharacterFormat.Bold = true;
            Table table = section.AddTable(true);
            // The chained assignment gives the table and the preceding paragraph the same indent.
            table.TableFormat.LeftIndent = paragraph2.Format.LeftIndent = _listStyle2Pfx2.Levels[1].TextPosition;
            string[] headings = null;

            // Only entities in the DBObject format get the extra Direction column: 8 columns
            // instead of 7.
            if (entity.EntityFormat.Name == "DBObject")
            {
                headings = new string[] { "Name", "Description", "DataType", "Cardinality", "Min/Max Length", "Precision/Scale", "Direction", "Example" };
            }
            else
            {
                headings = new string[] { "Name", "Description", "DataType", "Cardinality", "Min/Max Length", "Precision/Scale", "Example" };
            }

            // The row count is the attribute count plus one header row; for example, 5 attributes
            // in a DBObject entity give a 6 by 8 table.
            table.ResetCells(entityAttributeTree.Count + 1, headings.Length);
            TableRow row = table.Rows[0];
            row.RowFormat.ClearFormatting();
            row.IsHeader = true;
            row.Height = 22;

            // header row
            for (int i = 0; i < headings.Length; ++i)
            {
                var headerCell = row.Cells[i];
                headerCell.CellFormat.BackColor = ColorTranslator.FromHtml("#293955");
                var cell = headerCell.AddParagraph();
                row.Cells[i].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                cell.Format.HorizontalAlignment = HorizontalAlignment.Left;
                range = cell.AppendText(headings[i]);
                range.CharacterFormat.FontName = "Calibri";
                range.CharacterFormat.FontSize = 9;
                range.CharacterFormat.TextColor = Color.White;
                range.CharacterFormat.Bold = true;
            }

            int rowIndex = 1;

            // each row
            foreach (ia.Attribute attribute in entityAttributeTree)
            {
                row = table.Rows[rowIndex++];

                for (int i = 0; i < headings.Length; ++i)
                {
                    row.Cells[i].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                    row.Cells[i].CellWidthType = CellWidthType.Auto;

                    var cell = row.Cells[i].AddParagraph();
                    range = null;

                    // The lowercased type name lets the length and precision checks below match
                    // regardless of case; a missing type becomes an empty string, which matches
                    // neither check.
                    string dataType = attribute.DataType == null ? string.Empty : attribute.DataType.Name.ToLower();

                    // Cells are filled by heading text rather than by index, because the column
                    // positions differ between the 7- and 8-column layouts.
                    switch (headings[i])
                    {
                        case "Name":

                            range = cell.AppendText(attribute.ShortHierarchicalName);
                            break;
                        case "Description":

                            range = cell.AppendText(attribute.Description);
                            break;
                        case "DataType":

                            if (attribute.DataType == null)
                            {
                                range = cell.AppendText("");
                            }
                            else
                            {
                                range = cell.AppendText(attribute.DataType.Name);
                            }

                            break;
                        case "Cardinality":

                            // For example, MinOccurs 0 and MaxOccurs 1 give "0..1".
                            range = cell.AppendText(attribute.MinOccurs + ".." + attribute.MaxOccurs);
                            break;
                        case "Min/Max Length":

                            // The length is shown only for string and binary types. Fixed-width
                            // text shows the single Length, and other formats show the range: for
                            // example, MinLength 1 and MaxLength 50 give "1-50".
                            if (dataType == "string" || dataType == "binary")
                            {
                                if (entity.EntityFormat.Name == "Fixed-width text")
                                {
                                    range = cell.AppendText(attribute.Length.ToString());
                                }
                                else
                                {
                                    range = cell.AppendText(attribute.MinLength + "-" + attribute.MaxLength);
                                }
                            }

                            break;
                        case "Precision/Scale":

                            // For example, precision 10 and scale 2 give "10,2". Other types leave
                            // the cell empty.
                            if (dataType == "number")
                            {
                                range = cell.AppendText(attribute.Precision + "," + attribute.Scale);
                            }

                            break;
                        case "Direction":

                            range = cell.AppendText(attribute.Direction.ToString());
                            break;
                        case "Example":

                            if (attribute.Example == null)
                            {
                                range = cell.AppendText("");
                            }
                            else
                            {
                                range = cell.AppendText(attribute.Example.ToString());
                            }

                            break;
                        default:
                            break;
                    }

                    // If the attribute has an EntityTypeId, every cell in its row is shaded light
                    // grey.
                    if (attribute.EntityTypeId.HasValue)
                    {
                        row.Cells[i].CellFormat.BackColor = Color.LightGray;
                    }

                    // range is null when a case appends nothing, so cells left empty receive no
                    // font formatting.
                    if (range != null)
                    {
                        range.CharacterFormat.FontName = "Calibri";
                        range.CharacterFormat.FontSize = 9;
                        range.CharacterFormat.TextColor = Color.Black;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a new page with a "Sample {name} Messages" heading, then writes one indented
        /// paragraph per sample entity with its name, an optional description and its content. With
        /// no samples, only the heading is written.
        /// </summary>
        protected void WriteSampleMessages(Section section, ia.Entity entity, bool doUseNumberedHeader = false)
        {
            Paragraph heading = section.AddParagraph();
            // The page break comes first in the heading paragraph, so the heading opens the new
            // page.
            heading.AppendBreak(BreakType.PageBreak);
            heading.Format.AfterSpacing = 12;
            heading.ApplyStyle(BuiltinStyle.Heading1);

            if (doUseNumberedHeader)
            {
                heading.ListFormat.ApplyStyle(_listStyle2Pfx2.Name);
            }
            else
            {
                heading.Format.LeftIndent = _listStyle2Pfx2.Levels[0].TextPosition;
            }

            heading.AppendText(string.Format("Sample {0} Messages", entity.Name));
            heading.AppendBreak(BreakType.LineBreak);

            TextRange range = null;

            Paragraph paragraph;

            foreach (ia.SampleEntity sampleEntity in entity.SampleEntities)
            {
                paragraph = section.AddParagraph();
                paragraph.Format.LeftIndent = _listStyle2Pfx2.Levels[1].TextPosition;
                paragraph.Format.AfterSpacing = 6;

                range = paragraph.AppendText("Name:" + sampleEntity.Name);
                range.CharacterFormat.Bold = true;

                // Null or empty descriptions are skipped entirely, including their line breaks.
                if (!string.IsNullOrEmpty(sampleEntity.Description))
                {
                    paragraph.AppendBreak(BreakType.LineBreak);
                    paragraph.AppendBreak(BreakType.LineBreak);

                    range = paragraph.AppendText("Description:");
                    range.CharacterFormat.Bold = true;
                    range = paragraph.AppendText(sampleEntity.Description);
                    range.CharacterFormat.Bold = false;
                    range.CharacterFormat.Italic = true;
                }

                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);

                range = paragraph.AppendText("Content:");
                range.CharacterFormat.Bold = true;

                paragraph.AppendBreak(BreakType.LineBreak);
                paragraph.AppendBreak(BreakType.LineBreak);

                // The content is set in Courier at size 10, so that the sample message text keeps
                // its column alignment.
                range = paragraph.AppendText(sampleEntity.Content);
                range.CharacterFormat.Bold = false;
                range.CharacterFormat.FontName = "Courier";
                range.CharacterFormat.FontSize = 10;
            }
        }

        /// <summary>
        /// Sets the page to A4 with margins in points (72 is one inch, so the top margin is about
        /// 1.46 inches), then creates the two list styles that the other writers need.
        /// </summary>
        protected void SetPage(Section section)
        {
            section.PageSetup.PageSize = PageSize.A4;
            section.PageSetup.Margins.Top = 105;
            section.PageSetup.Margins.Bottom = 72;
            section.PageSetup.Margins.Left = 59.85f;
            section.PageSetup.Margins.Right = 59.85f;

            // Calling SetPage again creates and registers further list styles under the same
            // names.
            _listStyle2Pfx2 = this.CreateListStyle("2.", "HeadingList2Pfx2");
            _listStyle2Pfx3 = this.CreateListStyle("3.", "HeadingList2Pfx3");
        }

        /// <summary>
        /// Builds a numbered list style in which every level reuses the previous level's pattern
        /// with the given prefix. It is added to ListStyles so that ApplyStyle can find it by name.
        /// </summary>
        protected ListStyle CreateListStyle(string prefix, string name)
        {
            ListStyle list = new ListStyle(_document, ListType.Numbered);

            foreach (ListLevel listLevel in list.Levels)
            {
                listLevel.UsePrevLevelPattern = true;
                listLevel.NumberPrefix = prefix;
            }

            list.Name = name;

            _document.ListStyles.Add(list);

            return list;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Built on first access and cached, so the constructor and WriteFrontPage share one
        /// instance, which is the one registered in the document.
        /// </summary>
        protected ParagraphStyle DocumentTitleStyle
        {
            get
            {
                if (_styleDocumentTitle == null)
                {
                    _styleDocumentTitle = new ParagraphStyle(_document);
                    _styleDocumentTitle.Name = "DocumentTitle";
                    _styleDocumentTitle.CharacterFormat.FontName = "Arial";
                    _styleDocumentTitle.CharacterFormat.FontSize = 36;
                    _styleDocumentTitle.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
                }

                return _styleDocumentTitle;
            }
        }

        /// <summary>
        /// Built lazily and cached in the same way as DocumentTitleStyle: centred Arial at size 18.
        /// </summary>
        protected ParagraphStyle DocumentSubtitleStyle
        {
            get
            {
                if (_styleDocumentSubtitle == null)
                {
                    _styleDocumentSubtitle = new ParagraphStyle(_document);
                    _styleDocumentSubtitle.Name = "DocumentSubtitle";
                    _styleDocumentSubtitle.CharacterFormat.FontName = "Arial";
                    _styleDocumentSubtitle.CharacterFormat.FontSize = 18;
                    _styleDocumentSubtitle.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
                }

                return _styleDocumentSubtitle;
            }
        }

        /// <summary>
        /// Built lazily, left-aligned Arial at size 16. Unlike the title styles, it is not added to
        /// the document's Styles here.
        /// </summary>
        protected ParagraphStyle DocumentHeading1NoContentsStyle
        {
            get
            {
                if (_styleDocumentHeading1NoContents == null)
                {
                    _styleDocumentHeading1NoContents = new ParagraphStyle(_document);
                    _styleDocumentHeading1NoContents.Name = "DocumentHeading1NoContents";
                    _styleDocumentHeading1NoContents.CharacterFormat.FontName = "Arial";
                    _styleDocumentHeading1NoContents.CharacterFormat.FontSize = 16;
                    _styleDocumentHeading1NoContents.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;
                }
                return _styleDocumentHeading1NoContents;
            }
        }

        #endregion
    }
}

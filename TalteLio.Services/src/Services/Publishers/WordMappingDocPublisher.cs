/*
 * Builds a mapping specification as a Word document with Spire.Doc and saves it either to the
 * publisher's file or to a memory stream. Both publish paths call CreateDocument, which fills the
 * shared _document section by section in a fixed order: front page, summary, source and
 * destination interface listings, translation properties, the mappings table, rules, and
 * non-functional requirements. It then refreshes the table of contents. The mapping document given
 * to the constructor supplies all content, and the source attribute tree turns each mapped
 * source's attribute id into a hierarchical name. Only the file path writes a table of contents.
 */
using TalteLio.Domain.Model;
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace TalteLio.Services.Publishers
{
    public class WordMappingDocPublisher : WordPublisher
    {
        /// <summary>
        /// The mapping document being rendered; its description, conditions, filter, mappings and
        /// requirements feed every section.
        /// </summary>
        private MappingDocument _mappingDocument;

        /// <summary>
        /// Searched by AttributeId in WriteTranslations to print each mapped source's
        /// HierarchicalName, and passed to WriteEntity for the source listing.
        /// </summary>
        private List<Domain.Model.Attribute> _sourceEntityAttributeTree;
        private List<Domain.Model.Attribute> _destinationEntityAttributeTree;
        /// <summary>
        /// Optional picture shown under the overview; when null the summary has text only.
        /// </summary>
        private Domain.Model.Image _illustration;

        /// <summary>
        /// Set by WriteTableOfContents from AppendTOC; stays null when the document is built
        /// without a table of contents.
        /// </summary>
        private TableOfContent _tableOfContent = null;

        /// <summary>
        /// Passes the document's UniqueName and the mapping document itself to the base publisher.
        /// The trees and illustration are kept by reference and read only when CreateDocument runs.
        /// </summary>
        public WordMappingDocPublisher(string filename, MappingDocument mappingDoc, List<Domain.Model.Attribute> sourceEntityAttributeTree, List<Domain.Model.Attribute> destinationEntityAttributeTree, List<IPublishedItem> publishHistory, Domain.Model.Image illustration) : base(filename, mappingDoc.UniqueName, mappingDoc, publishHistory)
        {
            _mappingDocument = mappingDoc;

            _sourceEntityAttributeTree = sourceEntityAttributeTree;
            _destinationEntityAttributeTree = destinationEntityAttributeTree;

            _illustration = illustration;
        }

        /// <summary>
        /// Defaults to the 2007+ format, so the output is saved as Docx.
        /// </summary>
        public override void PublishSpec()
        {
            PublishSpec("Word (2007+)");
        }

        public override void PublishSpec(string wordVersion)
        {
            // Builds with the table of contents included. Only the exact string "Word (<2007)"
            // selects the legacy Doc format; any other value, including null or a different
            // spelling, falls through to Docx.
            CreateDocument(wordVersion, true);

            switch (wordVersion)
            {
                case "Word (<2007)":
                    _document.SaveToFile(_filename, FileFormat.Doc);
                    break;

                default:
                    _document.SaveToFile(_filename, FileFormat.Docx);
                    break;
            }
        }

        public override MemoryStream PublishSpecToMem()
        {
            // Defaults to Docx, as PublishSpec does.
            return PublishSpecToMem("Word (2007+)");
        }

        public override MemoryStream PublishSpecToMem(string wordVersion)
        {
            // Unlike the file path, the in-memory build leaves out the table of contents. The
            // caller owns the returned stream.
            CreateDocument(wordVersion, false);

            MemoryStream contents = new MemoryStream();

            // Same format choice as PublishSpec: "Word (<2007)" gives Doc, anything else Docx.
            switch (wordVersion)
            {
                case "Word (<2007)":
                    _document.SaveToStream(contents, FileFormat.Doc);
                    break;

                default:
                    _document.SaveToStream(contents, FileFormat.Docx);
                    break;
            }

            return contents;
        }

        /// <summary>
        /// Assembles the whole document in _document by adding sections in a fixed order. Separate
        /// sections let orientation change per part: the interface and translation pages are
        /// landscape, and the rules and requirements return to portrait.
        /// </summary>
        private void CreateDocument(string wordVersion, bool includeToc)
        {
            var sourceEntity = _mappingDocument.SourceEntity;
            var destinationEntity = _mappingDocument.DestinationEntity;
            var mappings = _mappingDocument.Mappings.ToList();
            var requirements = _mappingDocument.Requirements.ToList();


            // The first section holds only the page setup and front page; SetPage and
            // WriteFrontPage act on this section alone.
            Section section = _document.AddSection();

            SetPage(section);

            WriteFrontPage(section);

            section = _document.AddSection();
            // InsertHeaderFooter returns the section that later content must be written to, so its
            // result replaces the local.
            section = InsertHeaderFooter(section);

            if (includeToc)
            {
                // Must run before any chapter heading is added so the contents field sits ahead of
                // them. UpdateTableOfContents fills it in at the end.
                WriteTableOfContents(section);
            }

            WriteSummary(section);

            section = _document.AddSection();

            // Landscape applies only to this section, which holds the interface listings, the
            // translation properties and the mappings table.
            section.PageSetup.Orientation = PageOrientation.Landscape;

            Paragraph paragraph;
            paragraph = section.AddParagraph();
            paragraph.AppendText("Interfaces");
            paragraph.ApplyStyle(BuiltinStyle.Heading1);
            // Numbered Heading1, like the other top-level chapters, so "Interfaces" gets a chapter
            // number and is picked up by the table of contents.
            paragraph.ListFormat.ApplyNumberedStyle();

            // Each entity is written with its own attribute tree and the same flag value.
            WriteEntity(section, "Source Entity: " + _mappingDocument.SourceEntity.Name, _mappingDocument.SourceEntity,
                _sourceEntityAttributeTree, true);
            // insert page break
            paragraph = section.AddParagraph();
            // The page break starts the destination entity listing on a new page.
            paragraph.AppendBreak(BreakType.PageBreak);

            WriteEntity(section, "Destination Entity: " + _mappingDocument.DestinationEntity.Name, _mappingDocument.DestinationEntity,
                _destinationEntityAttributeTree, true);
            // insert page break
            paragraph = section.AddParagraph();
            paragraph.AppendBreak(BreakType.PageBreak);

            // Translation properties and the mappings table share this landscape section, so
            // Preconditions, Postconditions, Filters and Mappings become consecutive numbered
            // subsections under "Translations".
            WriteTranslationProperties(section);

            WriteTranslations(section);

            section = _document.AddSection();
            // Switching back to portrait affects only this new section, which holds rules and
            // requirements.
            section.PageSetup.Orientation = PageOrientation.Portrait;
            WriteRules(section);

            WriteRequirements(section);

            // Runs last so the table of contents picks up every heading written above.
            _document.UpdateTableOfContents();
        }

        private void WriteTableOfContents(Section section)
        {
            Paragraph paragraph = section.AddParagraph();
            paragraph.ApplyStyle(BuiltinStyle.TOCHeading);
            paragraph.AppendText("Contents\n");

            // Collects heading levels 1 to 3, which covers the Heading1 and Heading2 titles
            // written by this class.
            _tableOfContent = paragraph.AppendTOC(1, 3);

            // insert page break
            paragraph.AppendBreak(BreakType.PageBreak);
        }

        private void WriteSummary(Section section)
        {
            TextRange text = null;
            Paragraph paragraph = section.AddParagraph();
            paragraph.ApplyStyle(BuiltinStyle.Heading1);
            paragraph.ListFormat.ApplyNumberedStyle();
            paragraph.AppendText("Overview");

            paragraph = section.AddParagraph();
            // The indent matches the text position of level index 1 of _listStyle2Pfx2, so the
            // quoted description lines up under the numbered heading text.
            paragraph.Format.LeftIndent = _listStyle2Pfx2.Levels[1].TextPosition;
            paragraph.ApplyStyle(BuiltinStyle.Quote);
            // A null description falls back to default text, shown in italics to mark it as
            // placeholder. An empty string is printed as is and stays upright.
            text = paragraph.AppendText(_mappingDocument.Description ?? Helpers.DefaultText.MappingDocumentDescription);
            if (_mappingDocument.Description == null)
                text.CharacterFormat.Italic = true;

            if (_illustration != null)
            {
                paragraph = section.AddParagraph();
                DocPicture pic = paragraph.AppendPicture(_illustration.Data);
                // Shrinks the picture to fit a width of 480 in pic.Width's units. A width of 960
                // gives ratio 50, so both scales become 50 percent. A width of 400 gives 120,
                // which is not applied, so pictures are never enlarged. A width of 0 gives
                // infinity and leaves the picture unscaled.
                float ratio = (480 / pic.Width) * 100;
                pic.HorizontalAlignment = ShapeHorizontalAlignment.Center;
                if (ratio < 100)
                {
                    pic.WidthScale = ratio;
                    pic.HeightScale = ratio;
                }
                // The caption goes into the same paragraph as the picture. Its number is fixed at
                // 1 because at most one illustration is shown.
                text = paragraph.AppendText($"Figure 1: {_illustration.Name}");
                text.CharacterFormat.Italic = true;

            }

            // insert page break
            paragraph.AppendBreak(BreakType.PageBreak);

        }

        private void WriteTranslationProperties(Section section)
        {
            TextRange text = null;
            Paragraph paragraph2 = section.AddParagraph();
            paragraph2.ApplyStyle(BuiltinStyle.Heading1);
            paragraph2.AppendText("Translations");
            paragraph2.ListFormat.ApplyNumberedStyle();

            // Each condition block follows the same pattern: a Heading2 numbered through
            // _listStyle2Pfx3, then a Quote paragraph indented to that list's level index 1 text
            // position. A null value falls back to default text in italics.
            paragraph2 = section.AddParagraph();
            paragraph2.ApplyStyle(BuiltinStyle.Heading2);
            paragraph2.ListFormat.ApplyStyle(_listStyle2Pfx3.Name);
            paragraph2.AppendText("Preconditions");
            paragraph2 = section.AddParagraph();
            paragraph2.ApplyStyle(BuiltinStyle.Quote);
            paragraph2.Format.LeftIndent = _listStyle2Pfx3.Levels[1].TextPosition;
            text = paragraph2.AppendText(_mappingDocument.PreConditions ?? Helpers.DefaultText.MappingDocumentPrecondition + "\n");
            if (_mappingDocument.PreConditions == null)
                text.CharacterFormat.Italic = true;

            paragraph2 = section.AddParagraph();
            paragraph2.ApplyStyle(BuiltinStyle.Heading2);
            paragraph2.ListFormat.ApplyStyle(_listStyle2Pfx3.Name);
            paragraph2.AppendText("Postconditions");
            paragraph2 = section.AddParagraph();
            paragraph2.ApplyStyle(BuiltinStyle.Quote);
            paragraph2.Format.LeftIndent = _listStyle2Pfx3.Levels[1].TextPosition;
            text = paragraph2.AppendText(_mappingDocument.PostConditions ?? Helpers.DefaultText.MappingDocumentPostcondition + "\n");
            if (_mappingDocument.PostConditions == null)
                text.CharacterFormat.Italic = true;

            paragraph2 = section.AddParagraph();
            paragraph2.ApplyStyle(BuiltinStyle.Heading2);
            paragraph2.ListFormat.ApplyStyle(_listStyle2Pfx3.Name);
            paragraph2.AppendText("Filters");
            paragraph2 = section.AddParagraph();
            paragraph2.ApplyStyle(BuiltinStyle.Quote);
            paragraph2.Format.LeftIndent = _listStyle2Pfx3.Levels[1].TextPosition;
            // The filter follows the same null fallback as the conditions.
            text = paragraph2.AppendText(_mappingDocument.Filter ?? Helpers.DefaultText.MappingDocumentFilter);
            if (_mappingDocument.Filter == null)
                text.CharacterFormat.Italic = true;
        }

        private void WriteTranslations(Section section)
        {
            Paragraph paragraph1 = section.AddParagraph();
            paragraph1.ApplyStyle(BuiltinStyle.Heading2);
            paragraph1.ListFormat.ApplyStyle(_listStyle2Pfx3.Name);
            paragraph1.AppendText("Mappings");
            paragraph1.AppendBreak(BreakType.LineBreak);

            // Rows are sized from Mappings.Count() plus one header row. The loop below enumerates
            // Mappings again, so both passes must yield the same items, or Rows[r++] would index
            // past the table.
            Table table1 = section.AddTable(true);
            table1.TableFormat.LeftIndent = _listStyle2Pfx3.Levels[0].TextPosition;
            string[] Headers = { "Source", "Rule", "Destination" };
            table1.ResetCells(_mappingDocument.Mappings.Count() + 1, Headers.Length);
            TableRow FRow = table1.Rows[0];

            FRow.RowFormat.ClearFormatting();
            FRow.IsHeader = true;
            FRow.Height = 22;
            // The header styling is repeated in WriteRules and WriteRequirements: a fill color on
            // each cell, and white bold 9pt Calibri text aligned middle-left.
            FRow.RowFormat.BackColor = ColorTranslator.FromHtml("#293955");

            for (int i = 0; i < Headers.Length; i++)
            {
                TableCell cell = FRow.Cells[i];
                cell.CellFormat.BackColor = ColorTranslator.FromHtml("#293955");

                Paragraph p = cell.AddParagraph();
                FRow.Cells[i].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                p.Format.HorizontalAlignment = HorizontalAlignment.Left;
                TextRange text = p.AppendText(Headers[i]);
                text.CharacterFormat.FontName = "Calibri";
                text.CharacterFormat.FontSize = 9;
                text.CharacterFormat.TextColor = Color.White;
                text.CharacterFormat.Bold = true;
            }



            // r starts at 1 because row 0 is the header.
            int r = 1;
            TableRow row;
            int iCell;

            foreach (Mapping mapping in _mappingDocument.Mappings)
            {
                row = table1.Rows[r++];

                for (iCell = 0; iCell < Headers.Length; iCell++)
                {
                    row.Cells[iCell].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                    row.Cells[iCell].CellWidthType = CellWidthType.Auto;
                    Paragraph cp = row.Cells[iCell].AddParagraph();
                    TextRange txt = null;
                    switch (iCell)
                    {
                        case 0:
                            // Source text precedence: a CustomSource literal wins and is wrapped
                            // in single quotes, so CustomSource N/A prints 'N/A'. Otherwise a
                            // missing SourceAttribute prints NULL. Otherwise the attribute's
                            // HierarchicalName is looked up in the source tree by
                            // SourceAttributeId.
                            if (mapping.CustomSource != null)
                            {
                                txt = cp.AppendText("'" + mapping.CustomSource + "'");
                            }
                            else if (mapping.SourceAttribute is null)
                            {
                                txt = cp.AppendText("NULL");
                            }
                            else
                            {
                                // Takes the first match by id. If the id is not in the tree,
                                // FirstOrDefault yields null.
                                string fullpath = _sourceEntityAttributeTree.Where(a => a.AttributeId == mapping.SourceAttributeId).Select(a => a.HierarchicalName).FirstOrDefault();
                                txt = cp.AppendText(fullpath);
                            }

                            break;
                        case 1:
                            // A CustomRule replaces the named rule. Otherwise the rule name gets
                            // its parameters in parentheses: name Trim with RuleParameters x
                            // prints Trim(x), and null parameters print just the name.
                            if (mapping.CustomRule != null)
                            {
                                txt = cp.AppendText(mapping.CustomRule);
                            }
                            else
                            {
                                string rule = mapping.Rule.Name;
                                if (mapping.RuleParameters != null)
                                {
                                    rule += "(" + mapping.RuleParameters + ")";
                                }
                                txt = cp.AppendText(rule);
                            }

                            break;
                        case 2:
                            // The destination text comes straight from
                            // DestinationAttributeNameFormatted, without a lookup in the
                            // destination tree.
                            txt = cp.AppendText(mapping.DestinationAttributeNameFormatted);
                            break;
                    }

                    if (txt != null)
                    {
                        txt.CharacterFormat.FontName = "Calibri";
                        txt.CharacterFormat.FontSize = 9;
                        txt.CharacterFormat.TextColor = Color.Black;
                    }
                    // The check runs inside the cell loop, so all three cells of the row turn
                    // light gray when the destination attribute has an EntityTypeId.
                    if (mapping.DestinationAttribute.EntityTypeId != null)
                    {
                        row.Cells[iCell].CellFormat.BackColor = Color.LightGray;
                    }
                }
            }
        }

        private void WriteRules(Section section)
        {
            Paragraph paragraph1 = section.AddParagraph();
            paragraph1.ApplyStyle(BuiltinStyle.Heading2);
            paragraph1.ListFormat.ApplyStyle(_listStyle2Pfx3.Name);
            paragraph1.AppendText("Rules");

            paragraph1.AppendBreak(BreakType.LineBreak);

            // Collects each mapping's rule and drops mappings with no rule. Distinct then removes
            // repeats by Rule's equality, so a rule used by several mappings gets one row.
            var rules = _mappingDocument.Mappings.Select(x => x.Rule).Where(x => x != null).ToList();
            rules = rules.Distinct().ToList();

            Table table1 = section.AddTable(true);
            table1.TableFormat.LeftIndent = _listStyle2Pfx3.Levels[0].TextPosition;
            string[] Headers = { "Name", "Description", "Details"};
            // One row per distinct rule plus the header; with no rules, the table has only the
            // header.
            table1.ResetCells(rules.Count() + 1, Headers.Length);
            TableRow FRow = table1.Rows[0];

            FRow.RowFormat.ClearFormatting();
            FRow.IsHeader = true;
            FRow.Height = 22;

            for (int i = 0; i < Headers.Length; i++)
            {
                TableCell cell = FRow.Cells[i];
                cell.CellFormat.BackColor = ColorTranslator.FromHtml("#293955");

                Paragraph p = cell.AddParagraph();
                FRow.Cells[i].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                p.Format.HorizontalAlignment = HorizontalAlignment.Left;
                TextRange text = p.AppendText(Headers[i]);
                text.CharacterFormat.FontName = "Calibri";
                text.CharacterFormat.FontSize = 9;
                text.CharacterFormat.TextColor = Color.White;
                text.CharacterFormat.Bold = true;
            }



            int r = 1;
            TableRow row;
            int iCell;

            foreach (Rule rule in rules)
            {
                row = table1.Rows[r++];

                for (iCell = 0; iCell < Headers.Length; iCell++)
                {
                    row.Cells[iCell].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                    row.Cells[iCell].CellWidthType = CellWidthType.Auto;
                    Paragraph cp = row.Cells[iCell].AddParagraph();
                    TextRange txt = null;
                    switch (iCell)
                    {
                        case 0:
                            txt = cp.AppendText(rule.Name);
                            break;
                        case 1:
                            string description = rule.Description;
                            // For rules with parameters, the label "Input params:" is added, then
                            // one entry per parameter. For example, description "Pads text" with
                            // one optional parameter len described as "width" becomes "Pads
                            // text\nInput params:len, Optional:True, width\n".
                            if (rule.HasParameters )
                            {
                                description += "\nInput params:";
                                var inputParameters = rule.InputParametersList;
                                foreach (var inputParam in inputParameters)
                                {
                                    description += $"{inputParam.Name}, Optional:{inputParam.IsOptional}, {inputParam.Description}\n";
                                }
                            }
                            txt = cp.AppendText(description);

                            break;
                        case 2:
                            // Details are printed unchanged.
                            txt = cp.AppendText(rule.Details);
                            break;
                        
                    }

                    if (txt != null)
                    {
                        txt.CharacterFormat.FontName = "Calibri";
                        txt.CharacterFormat.FontSize = 9;
                        txt.CharacterFormat.TextColor = Color.Black;
                    }
                }
            }
        }



        private void WriteRequirements(Section section)
        {
            Paragraph paragraph1 = section.AddParagraph();
            // The page break goes before the heading text in the same paragraph, so this chapter
            // starts on a new page although it shares the portrait section with the rules.
            paragraph1.AppendBreak(BreakType.PageBreak);
            paragraph1.ApplyStyle(BuiltinStyle.Heading1);
            paragraph1.ListFormat.ApplyNumberedStyle();
            paragraph1.AppendText("Non Functional Requirements");
            paragraph1.AppendBreak(BreakType.LineBreak);

            // Materialized once, so the row count and the loop see the same requirements.
            var requirements = _mappingDocument.Requirements.ToList();

            Table table1 = section.AddTable(true);
            table1.TableFormat.LeftIndent = _listStyle2Pfx3.Levels[0].TextPosition;
            string[] Headers = { "#", "Requirement", "Details", "Units" };
            table1.ResetCells(requirements.Count() + 1, Headers.Length);
            TableRow FRow = table1.Rows[0];

            FRow.RowFormat.ClearFormatting();
            FRow.IsHeader = true;
            FRow.Height = 22;

            // Column widths of 10/30/50/10 percent sum to 100. They are repeated on every data row
            // below, so all rows share the same columns.
            FRow.Cells[0].SetCellWidth(10f, CellWidthType.Percentage);
            FRow.Cells[1].SetCellWidth(30f, CellWidthType.Percentage);
            FRow.Cells[2].SetCellWidth(50f, CellWidthType.Percentage);
            FRow.Cells[3].SetCellWidth(10f, CellWidthType.Percentage);

            for (int i = 0; i < Headers.Length; i++)
            {
                TableCell cell = FRow.Cells[i];
                cell.CellFormat.BackColor = ColorTranslator.FromHtml("#293955");

                Paragraph p = cell.AddParagraph();
                FRow.Cells[i].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                p.Format.HorizontalAlignment = HorizontalAlignment.Left;
                TextRange text = p.AppendText(Headers[i]);
                text.CharacterFormat.FontName = "Calibri";
                text.CharacterFormat.FontSize = 9;
                text.CharacterFormat.TextColor = Color.White;
                text.CharacterFormat.Bold = true;
            }

            int r = 1;
            TableRow row;
            int iCell;

            foreach (MappingDocumentRequirement requirement in requirements)
            {
                row = table1.Rows[r++];

                row.Cells[0].SetCellWidth(10f, CellWidthType.Percentage);
                row.Cells[1].SetCellWidth(30f, CellWidthType.Percentage);
                row.Cells[2].SetCellWidth(50f, CellWidthType.Percentage);
                row.Cells[3].SetCellWidth(10f, CellWidthType.Percentage);

                row.HeightType = TableRowHeightType.Exactly;
                for (iCell = 0; iCell < Headers.Length; iCell++)
                {
                    row.Cells[iCell].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                    Paragraph cp = row.Cells[iCell].AddParagraph();
                    TextRange txt = null;
                    switch (iCell)
                    {
                        case 0:
                            // r was already advanced by Rows[r++], so r - 1 is the 1-based
                            // position. The first requirement fills row 1, r becomes 2, and it is
                            // numbered 1.
                            txt = cp.AppendText((r - 1).ToString());
                            break;
                        case 1:
                            // Name and unit come from the linked Requirement definition, while
                            // Value is this document's own figure for it.
                            txt = cp.AppendText(requirement.Requirement.Name);
                            break;
                        case 2:
                            txt = cp.AppendText(requirement.Value);
                            break;
                        case 3:
                            txt = cp.AppendText(requirement.Requirement.UnitOfMeasurement);
                            break;
                    }

                    
                    if (txt != null)
                    {
                        txt.CharacterFormat.FontName = "Calibri";
                        txt.CharacterFormat.FontSize = 9;
                        txt.CharacterFormat.TextColor = Color.Black;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a numbered "Appendix" chapter on a new page, followed by sample messages for the
        /// source entity and then the destination entity, both with the flag false.
        /// </summary>
        private void WriteSamples(Section section)
        {
            Paragraph paragraph;
            paragraph = section.AddParagraph();
            paragraph.AppendBreak(BreakType.PageBreak);

            paragraph.ApplyStyle(BuiltinStyle.Heading1);
            paragraph.ListFormat.ApplyNumberedStyle();
            paragraph.AppendText("Appendix");
            paragraph.AppendBreak(BreakType.LineBreak);

            WriteSampleMessages(section, _mappingDocument.SourceEntity, false);
            WriteSampleMessages(section, _mappingDocument.DestinationEntity, false);
        }
    }
}

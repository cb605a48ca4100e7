/*
 * Builds an Excel workbook that describes a mapping document, driving Excel through COM
 * automation, and saves it under the inherited file name. PublishSpec runs the whole flow. It
 * starts Excel and reuses the first sheet as the summary. It adds three more sheets, each placed
 * after the one before, and passes each sheet to a writer method. Then it saves, closes, quits and
 * releases the COM objects. Each writer puts bold column headings in row 2, sets column widths and
 * top alignment, and writes one row per item from row 3 down, using the shared range field as
 * scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using TalteLio.Domain.Model;

using Microsoft.Office.Interop.Excel;

using Attribute = TalteLio.Domain.Model.Attribute;


namespace TalteLio.Services.Publishers
{
    public class ExcelMappingDocPublisher : ExcelPublisher
    {
        /// <summary>
        /// Flattened attributes of the source entity. WriteMappingDetails searches this list by
        /// AttributeId to print a mapping's hierarchical source name.
        /// </summary>
        private readonly List<Attribute>        _sourceEntityAttributeTree;
        private readonly List<Attribute>        _destinationEntityAttributeTree;
        private readonly MappingDocument        _mappingDocument;

        /// <summary>
        /// The base class receives the document's UniqueName, the document itself and the publish
        /// history. The attribute lists are kept by reference, not copied.
        /// </summary>
        public ExcelMappingDocPublisher(string filename, MappingDocument mappingDoc,
                List<Attribute> sourceEntityAttributeTree, List<Attribute> destinationEntityAttributeTree,
                List<IPublishedItem> publishHistory)
            : base(filename, mappingDoc.UniqueName, mappingDoc, publishHistory)
        {
            _mappingDocument                = mappingDoc;
            _sourceEntityAttributeTree      = sourceEntityAttributeTree;
            _destinationEntityAttributeTree = destinationEntityAttributeTree;
        }

        //=========
        //== API ==
        //=========

        /// <summary>
        /// Writes the summary, mapping, rule and requirement sheets and saves the workbook to the
        /// file name.
        /// </summary>
        public override void PublishSpec()
        {
            Application app = new Application();
            // With alerts off, Excel shows no prompts, so SaveAs overwrites an existing file
            // instead of blocking on a dialog.
            app.DisplayAlerts = false;
            Workbook book = app.Workbooks.Add(Type.Missing);

            Worksheet summary = (Worksheet)book.Worksheets[1];
            summary.Name = "Summary";
            WriteMappingDocSummary(summary, _mappingDocument);

            // Adding each sheet after the previous one keeps the tabs in the order Summary,
            // Mappings, Rules, Requirements.
            Worksheet mappings = (Worksheet)book.Worksheets.Add(Type.Missing, summary);
            mappings.Name = "Mappings";
            WriteMappingDetails(mappings, _mappingDocument.Mappings.ToList());

            // The rules the mappings use, each once; a mapping may have none.
            Worksheet rules = (Worksheet)book.Worksheets.Add(Type.Missing, mappings);
            rules.Name = "Rules";
            // Distinct compares rules with Rule's Equals, which is reference equality unless Rule
            // overrides it.
            WriteRuleDetails(rules, _mappingDocument.Mappings.Select(m => m.Rule).Where(r => r != null).Distinct().ToList());

            Worksheet requirements = (Worksheet)book.Worksheets.Add(Type.Missing, rules);
            requirements.Name = "Requirements";
            WriteNonFunctionalRequirements(requirements, _mappingDocument.Requirements.ToList());

            // The workbook is saved first, because Close(false) then discards any unsaved state
            // without prompting.
            book.SaveAs(_filename);
            book.Close(false);
            app.Quit();

            // Excel's objects are COM objects, released so Excel can exit; ReleaseComObject refuses
            // any other object (and ReleaseObject rethrows), so only COM objects are released.
            foreach (object obj in new object[] { requirements, rules, mappings, summary, book, app })
                if (Marshal.IsComObject(obj))
                    ReleaseObject(obj);
        }

        /************************************************************************************************************/
        /// <summary>
        /// Writes out the submitted mappings detail info in worksheet formatted sequence.
        /// </summary>
        /************************************************************************************************************/
        protected void WriteMappingDetails(Worksheet sheet, List<Mapping> mappings)
        {
            // The shared sheet header is written first. The table's headings and rows follow it.
            WriteSheetHeader(sheet, 55);

            sheet.Cells[2, 1] = "Source";
            sheet.Cells[2, 2] = "Rule";
            sheet.Cells[2, 3] = "Destination";

            // The three headings in A2:C2 are made bold.
            range = sheet.Range[sheet.Cells[2, 1], sheet.Cells[2, 3]];
            range.Font.Bold        = true;

            // The width of a single named cell applies to its whole column.
            sheet.Range["A1", Type.Missing].Columns.ColumnWidth = 40;
            sheet.Range["B1", Type.Missing].Columns.ColumnWidth = 30;
            sheet.Range["C1", Type.Missing].Columns.ColumnWidth = 40;

            sheet.Range["A1", Type.Missing].Columns.WrapText            = true;
            sheet.Range["A1", Type.Missing].Style.VerticalAlignment     = XlVAlign.xlVAlignTop;
            sheet.Range["B1", Type.Missing].Columns.WrapText            = true;
            sheet.Range["B1", Type.Missing].Style.VerticalAlignment     = XlVAlign.xlVAlignTop;
            sheet.Range["C1", Type.Missing].Style.VerticalAlignment     = XlVAlign.xlVAlignTop;


            var i = 3; //move to the 3rd row

            foreach (var m in mappings)
            {
                // The source text starts empty. It stays empty only if the mapping has no source
                // attribute and no CustomSource.
                var source = "";

                if (m.SourceAttribute != null)
                {
                    // The lookup uses SourceAttributeId, while the guard above checks
                    // SourceAttribute. If no tree entry matches the id, FirstOrDefault yields
                    // null.
                    source = _sourceEntityAttributeTree.Where(a => a.AttributeId == m.SourceAttributeId)
                                                    .Select(a => a.HierarchicalName).FirstOrDefault();

                }

                // A non-empty CustomSource replaces the looked-up name, even when an attribute was
                // found.
                if (!string.IsNullOrEmpty( m.CustomSource ))
                {
                    source = m.CustomSource;
                }

                var rule = "";

                // A non-empty CustomRule wins outright, and RuleParameters is then ignored.
                if (!string.IsNullOrEmpty( m.CustomRule ))
                {
                    rule = m.CustomRule;
                }
                else
                {
                    // Otherwise the text is the rule name plus its parameters in parentheses. For
                    // example, Name "Trim" with RuleParameters "10" gives "Trim(10)". With no rule
                    // but with parameters, the text is just "(10)".
                    rule = m.Rule != null ? m.Rule.Name : "";
                    if (!string.IsNullOrEmpty( m.RuleParameters ))
                    {
                        rule = rule + "(" + m.RuleParameters + ")";
                    }
                }

                sheet.Cells[i, 1] = source;
                sheet.Cells[i, 2] = rule;
                // A null formatted destination is written as an empty string, not left as null.
                sheet.Cells[i, 3] = m.DestinationAttributeNameFormatted ?? "";

                i++;
            }
        }

        /************************************************************************************************************/
        /// <summary>
        /// Writes out the rules used in the mapping doc, rule name, description and details.
        /// </summary>
        /************************************************************************************************************/
        protected static void WriteRuleDetails(Worksheet sheet, List<Rule> rules)
        {
            // This sheet uses the same layout as the mappings sheet, but column C is wider for
            // long rule details.
            WriteSheetHeader(sheet, 55);

            sheet.Cells[2, 1] = "Rule";
            sheet.Cells[2, 2] = "Description";
            sheet.Cells[2, 3] = "Details";

            range = sheet.Range[sheet.Cells[2, 1], sheet.Cells[2, 3]];
            range.Font.Bold        = true;

            sheet.Range["A1", Type.Missing].Columns.ColumnWidth = 40;
            sheet.Range["B1", Type.Missing].Columns.ColumnWidth = 100;
            sheet.Range["C1", Type.Missing].Columns.ColumnWidth = 200;


            sheet.Range["A1", Type.Missing].Columns.WrapText            = true;
            sheet.Range["A1", Type.Missing].Style.VerticalAlignment     = XlVAlign.xlVAlignTop;
            sheet.Range["B1", Type.Missing].Columns.WrapText            = true;
            sheet.Range["B1", Type.Missing].Style.VerticalAlignment     = XlVAlign.xlVAlignTop;
            sheet.Range["C1", Type.Missing].Style.VerticalAlignment     = XlVAlign.xlVAlignTop;

            var i = 3; //move to the 3rd row

            foreach (var m in rules)
            {
                var name = m.Name;
                // The input parameters are added in parentheses. For example, InputParameters "x,
                // y" gives "Name(x, y)". An empty or null value leaves the bare name.
                if (!string.IsNullOrEmpty( m.InputParameters ))
                {
                    name = name + "(" + m.InputParameters + ")";
                }

                sheet.Cells[i, 1] = name;
                // Description and Details are written as they are, so a null leaves the cell
                // empty.
                sheet.Cells[i, 2] = m.Description;
                sheet.Cells[i, 3] = m.Details;

                i++;
            }
        }

        /************************************************************************************************************/
        /// <summary>
        /// Writes the non-functional requirements of the interface in a worksheet.
        /// </summary>
        /************************************************************************************************************/
        protected static void WriteNonFunctionalRequirements(Worksheet sheet, List<MappingDocumentRequirement> requirements)
        {
            WriteSheetHeader(sheet, 55);

            sheet.Cells[2, 1] = "Requirement";
            sheet.Cells[2, 2] = "Details";
            sheet.Cells[2, 3] = "Units";

            // The bold range starts at A2 and runs through column D.
            range = sheet.Range[sheet.Cells[2, 1], sheet.Cells[2, 4]];
            range.Font.Bold = true;

            // Wrapping covers Details cells from row 3 to row Count+3. With two requirements, that
            // is B3:B5.
            range = sheet.Range[sheet.Cells[3, 2], sheet.Cells[requirements.Count+3, 2]];
            range.WrapText = true;


            sheet.Range["A1", Type.Missing].Columns.ColumnWidth = 40;
            sheet.Range["B1", Type.Missing].Columns.ColumnWidth = 80;
            sheet.Range["C1", Type.Missing].Columns.ColumnWidth = 30;


            sheet.Range["A1", Type.Missing].Columns.WrapText            = true;
            sheet.Range["A1", Type.Missing].Style.VerticalAlignment     = XlVAlign.xlVAlignTop;
            sheet.Range["B1", Type.Missing].Columns.WrapText            = true;
            sheet.Range["B1", Type.Missing].Style.VerticalAlignment     = XlVAlign.xlVAlignTop;
            sheet.Range["C1", Type.Missing].Style.VerticalAlignment     = XlVAlign.xlVAlignTop;

            var i = 3; //move to the 3rd row

            foreach (var m in requirements)
            {

                // Name and unit come from the requirement definition, and the value comes from
                // this document's entry. Each entry must have its Requirement set, or this line
                // throws.
                sheet.Cells[i, 1] = m.Requirement.Name;
                sheet.Cells[i, 2] = m.Value;
                sheet.Cells[i, 3] = m.Requirement.UnitOfMeasurement;

                // The next requirement goes on the row below, matching the wrapped Details range.
                i++;
            }
        }
    }
}

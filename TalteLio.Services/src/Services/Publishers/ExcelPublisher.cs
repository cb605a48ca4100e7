using System;
using System.Collections.Generic;
using System.Diagnostics;

using TalteLio.Services.Helpers;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using Word = Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Word;
using TalteLio.Domain.Model;
using Attribute = TalteLio.Domain.Model.Attribute;


namespace TalteLio.Services.Publishers
{
    /// <summary>
    /// Base class for publishing to excel
    /// </summary>
    public abstract class ExcelPublisher
    {

        /// <summary>
        /// static reference to cell inside a excel sheet, range
        /// </summary>
        protected static Excel.Range currentCell;
        /// <summary>
        /// static reference to a range within excel sheet
        /// </summary>
        protected static Excel.Range range;

        /// <summary>
        /// the excel file to output to
        /// </summary>
        protected string _filename;
        /// <summary>
        /// Reference to the base model that will be published to excel file
        /// </summary>
        private BaseModel _baseModel;
        /// <summary>
        /// Reference to the list of objects that were published in the past
        /// </summary>
        private List<IPublishedItem> _publishHistory;

        /// <summary>
        /// need to implement this to make the specification for each class derived to it
        /// </summary>
        public abstract void PublishSpec();

        /// <summary>
        /// Constructor that intializes the excel publisher
        /// instance. sets the main excel document name, and gets
        /// the document title
        /// </summary>
        /// <param name="filename">excel file name</param>
        /// <param name="documentTitle">the document title</param>
        /// <param name="item">the item to be published</param>
        /// <param name="publishHistory">the list of published item that were published in the past</param>
        protected ExcelPublisher(string filename, string documentTitle, BaseModel item, List<IPublishedItem> publishHistory)
        {
            // documentTitle is accepted but not stored.
            _baseModel = item;
            _publishHistory = publishHistory;
            _filename = filename;
        }

        /// <summary>
        /// Open the book with the excel program
        /// </summary>
        /// <param name="filename">filename of the excel file</param>
        public static void OpenBook(string filename)
        {
            // The shell opens the file with the application associated with its extension.
            Process.Start(filename);
        }

        /// <summary>
        /// Helper method to write the spreadsheet header
        /// </summary>
        protected static void WriteSheetHeader(Excel.Worksheet sheet, int topRowHeight)
        {
            // Row 1 starts at 50 points so the logo has room before it is sized. The final height
            // is set again at the end of this method.
            sheet.get_Range("a1").Rows.RowHeight = 50;

            // resize the logo and put it into the top left corner
            Excel.Range logo_position = sheet.get_Range("a1", "a1");
            // Pictures(Type.Missing) returns the sheet's picture collection, and Insert adds the
            // logo image to it.
            Excel.Pictures logo = sheet.Pictures(Type.Missing) as Excel.Pictures;
            Excel.Picture imageOfLogo = null;
            try
            {
                // The image path depends on the application's base directory. If the file is
                // absent, Insert throws, and the header is written without a logo.
                string imageLocation = AppDomain.CurrentDomain.BaseDirectory + @"Resources\Images\LogoIconWithLabel.jpg";
                imageOfLogo = logo.Insert(imageLocation, Type.Missing);
            }
            catch (System.Exception e)
            {
                // The exception is caught and its message is kept only in a local variable. A
                // failed logo insert never stops the sheet being written.
                string msg = e.Message;
            }

            // Every use of the picture is guarded, because imageOfLogo stays null when the insert
            // fails.
            if (imageOfLogo != null)
            {
                imageOfLogo.Left = Convert.ToDouble(logo_position.Left);
                imageOfLogo.Top = logo_position.Top;

                // With the aspect ratio locked, setting Width and then Height keeps the logo's
                // proportions instead of stretching it.
                imageOfLogo.ShapeRange.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoCTrue;
            }
            // The header row is never lower than 50 points. Callers pass 80 for mapping documents
            // and 55 for entities.
            if (topRowHeight < 50)
                topRowHeight = 50;
            if (imageOfLogo != null)
            {
                // The logo is 5 points smaller than the row. With topRowHeight 80 it is 75 points,
                // so it stays inside row 1.
                imageOfLogo.ShapeRange.Width = topRowHeight - 5;
                imageOfLogo.ShapeRange.Height = topRowHeight - 5;
            }

            // This sets the final row 1 height and replaces the 50 points set at the start.
            logo_position.EntireRow.RowHeight = topRowHeight;
        }

        /// <summary>
        /// Create the header summary for mapping document
        /// </summary>
        /// <param name="sheet">the sheet to add the summary to</param>
        /// <param name="mappingDoc">the mappingdocument that has the summary values</param>
        protected static void WriteMappingDocSummary(Excel.Worksheet sheet, MappingDocument mappingDoc)
        {
            //write title and logo
            WriteSheetHeader(sheet, 80);

            // Append the title
            sheet.get_Range("b1").Font.Bold = true;
            sheet.get_Range("b1").Font.Size = 18;
            sheet.get_Range("b1").HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            sheet.get_Range("b1").VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
            // Column B of row 1 holds the title, next to the logo in A1.
            sheet.Cells[1, 2] = mappingDoc.Name;


            // add the summary info now

            // summary info bold
            sheet.get_Range("a2", "a9").Font.Bold = true;


            // Add some data
            sheet.Cells[3, 1] = "Description";
            // A null field falls back to the default text and is shown in italics. An empty string
            // is written as it is, without italics.
            sheet.Cells[3, 2] = mappingDoc.Description ?? DefaultText.MappingDocumentDescription;
            sheet.get_Range("B3").WrapText = true;
            if (mappingDoc.Description == null)
                sheet.get_Range("B3").Font.Italic = true;

            sheet.Cells[4, 1] = "PreConditions";
            sheet.Cells[4, 2] = mappingDoc.PreConditions ?? DefaultText.MappingDocumentPrecondition;
            sheet.get_Range("B4").WrapText = true;
            if (mappingDoc.PreConditions == null)
                sheet.get_Range("B4").Font.Italic = true;

            sheet.Cells[5, 1] = "PostConditions";
            sheet.Cells[5, 2] = mappingDoc.PostConditions ?? DefaultText.MappingDocumentPostcondition;
            sheet.get_Range("B5").WrapText = true;
            if (mappingDoc.PostConditions == null)
                sheet.get_Range("B5").Font.Italic = true;

            sheet.Cells[6, 1] = "Filter";
            sheet.Cells[6, 2] = mappingDoc.Filter ?? DefaultText.MappingDocumentFilter;
            sheet.get_Range("B6").WrapText = true;
            if (mappingDoc.Filter == null)
                sheet.get_Range("B6").Font.Italic = true;

            sheet.Cells[7, 1] = "Updated By";
            // UpdatedBy is dereferenced without a null check, so it must be set.
            sheet.Cells[7, 2] = mappingDoc.UpdatedBy.DisplayName;

            sheet.Cells[8, 1] = "Last Updated";
            sheet.get_Range("B8").HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
            sheet.Cells[8, 2] = mappingDoc.LastUpdated;

            // Setting the width through a cell in row 1 sizes the whole column: A is 40 and B is
            // 100.
            sheet.get_Range("A1").Columns.ColumnWidth = 40;
            sheet.get_Range("B1").Columns.ColumnWidth = 100;
            // Wrapping covers B4 to B4000, so values written later in column B also wrap.
            sheet.get_Range("B4", "B4000").WrapText = true;


        }

        /// <summary>
        /// Write entity details to excel sheet
        /// </summary>
        /// <param name="sheet">the excel sheet to write to</param>
        /// <param name="entity">the entity to writ eto</param>
        protected void WriteEntityDetails(Excel.Worksheet sheet, Entity entity, List<Attribute> entityAttributeTree)
        {
            ////write title and logo
            WriteSheetHeader(sheet, 55);

            // Add some summary information
            sheet.get_Range("a2", "a6").Font.Bold = true;

            // Rows 2 to 6 hold the summary, and their labels in column A are bolded just above.
            sheet.Cells[2, 1] = "Name";
            sheet.Cells[2, 2] = entity.Name;
            sheet.Cells[3, 1] = "Description";
            sheet.Cells[3, 2] = entity.Description;
            sheet.Cells[4, 1] = "Context";
            // Context and UpdatedBy are dereferenced directly, so both must be set on the entity.
            sheet.Cells[4, 2] = entity.Context.Name;
            sheet.Cells[5, 1] = "Updated By";
            sheet.Cells[5, 2] = entity.UpdatedBy.DisplayName;
            sheet.Cells[6, 1] = "Last Updated";
            sheet.Cells[6, 2] = entity.LastUpdated;

            // Add some headers for the field detail region
            sheet.Cells[8, 1] = "Attributes";
            // range is a static field, so the last range written here is shared by every publisher
            // instance.
            range = sheet.get_Range(sheet.Cells[8, 1], sheet.Cells[8, 1]);
            range.Font.Bold = true;
            range.Font.Size = 14;

            sheet.Cells[9, 1] = "Name";
            sheet.Cells[9, 2] = "Description";
            sheet.Cells[9, 3] = "DataType";
            sheet.Cells[9, 4] = "Cardinality";
            sheet.Cells[9, 5] = "Min/Max Length";
            sheet.Cells[9, 6] = "Precision/Scale";
            sheet.Cells[9, 7] = "Direction";

            range = sheet.get_Range(sheet.Cells[9, 1], sheet.Cells[9, 7]);
            range.Font.Bold = true;

            sheet.get_Range("A1").Columns.ColumnWidth = 40;
            sheet.get_Range("B1").Columns.ColumnWidth = 40;
            // Wrapping and left alignment apply to all of column B.
            sheet.get_Range("B1").Columns.WrapText = true;
            sheet.get_Range("B1").Columns.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
            sheet.get_Range("C1").Columns.ColumnWidth = 15;
            sheet.get_Range("D1").Columns.ColumnWidth = 15;
            sheet.get_Range("E1").Columns.ColumnWidth = 15;
            sheet.get_Range("F1").Columns.ColumnWidth = 15;
            sheet.get_Range("G1").Columns.ColumnWidth = 15;

            // The attribute table starts at row 10, right after the header row 9. Each attribute
            // fills one row.
            int row = 10;
            // A null tree leaves only the headers. An empty list does the same.
            if (entityAttributeTree != null)
            {
                foreach (Attribute attrib in entityAttributeTree)
                {
                    sheet.Cells[row, 1] = attrib.ShortHierarchicalName;
                    sheet.Cells[row, 2] = attrib.Description;
                    sheet.Cells[row, 3] = attrib.DataType != null ? attrib.DataType.Name : "";
                    // A value of "0..1" means MinOccurs 0 and MaxOccurs 1.
                    sheet.Cells[row, 4] = attrib.MinOccurs + ".." + attrib.MaxOccurs;
                    // Length goes in column E for "String" and precision/scale in column F for
                    // "Number". The name match is case-sensitive, and other types leave both
                    // columns empty.
                    if (attrib.DataType != null && attrib.DataType.Name == "String")
                        sheet.Cells[row, 5] = "(" + attrib.MinLength + ", " + attrib.MaxLength + ")";
                    else if (attrib.DataType != null && attrib.DataType.Name == "Number")
                        sheet.Cells[row, 6] = "(" + attrib.Precision + ", " + attrib.Scale + ")"; ;
                    sheet.Cells[row, 7] = attrib.Direction.ToString();
                    row++;
                }
            }
        }



        #region static methods
        /// <summary>
        /// Release the excel object after finishing the publishing process
        /// </summary>
        /// <param name="obj">the excel object to release</param>
        protected static void ReleaseObject(object obj)
        {
            try
            {
                // ReleaseComObject drops this reference to the COM object. Setting obj to null
                // afterwards only clears the local parameter.
                Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                obj = null;
                // The exception is rethrown with "throw ex", which resets its stack trace to this
                // method.
                throw ex;
            }
            finally
            {
                // The forced collection runs whether or not the release succeeded.
                GC.Collect();
            }
        }
        #endregion


    }
}

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using TalteLio.Domain.Model;
using TalteLio.Services.Helpers;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;
using Attribute = TalteLio.Domain.Model.Attribute;


namespace TalteLio.Services.Publishers
{
    /// <summary>
    /// Excel publisher implementation for Entity spec
    /// </summary>
    public partial class ExcelEntityPublisher : ExcelPublisher
    {
        /// <summary>
        /// Reference of the entity to publish
        /// </summary>
        private Entity _entity;
        /// <summary>
        /// The flattened attribute list passed to WriteEntityDetails. It may be null, and then only
        /// the table headers are written.
        /// </summary>
        private List<Attribute> _entityAttributeTree;

        /// <summary>
        /// Constructor of Excel publisher
        /// </summary>
        /// <param name="filename">Excel File Name</param>
        /// <param name="entity">Entity to publish</param>
        public ExcelEntityPublisher(string filename, Entity entity, List<Attribute> entityAttributeTree, List<IPublishedItem> publishHistory)
            : base(filename, entity.UniqueName, entity, publishHistory)
        {
            // The entity is also passed to the base as the BaseModel, and its UniqueName is passed
            // as the document title.
            _entity = entity;
            _entityAttributeTree = entityAttributeTree;
        }

        /// <summary>
        /// Writes the entity and its attributes on one sheet and saves the workbook to the file name.
        /// </summary>
        public override void PublishSpec()
        {
            Excel.Application app = new Excel.Application();
            app.DisplayAlerts = false;
            Excel.Workbook book = app.Workbooks.Add(Type.Missing);
            Excel.Worksheet sheet = (Excel.Worksheet)book.Worksheets[1];
            sheet.Name = "Entity";

            WriteEntityDetails(sheet, _entity, _entityAttributeTree);

            book.SaveAs(_filename);
            book.Close(false);
            app.Quit();

            // Excel's objects are COM objects, released so Excel can exit; ReleaseComObject refuses
            // any other object (and ReleaseObject rethrows), so only COM objects are released.
            foreach (object obj in new object[] { sheet, book, app })
                if (Marshal.IsComObject(obj))
                    ReleaseObject(obj);
        }

    }
}

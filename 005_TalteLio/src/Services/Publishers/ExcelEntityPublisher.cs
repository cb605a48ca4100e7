using System;
using System.Collections.Generic;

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


    }
}

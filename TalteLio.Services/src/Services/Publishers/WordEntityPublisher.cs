/*
 * Builds a Word specification for one entity and writes it either to the file path given at
 * construction or to a new memory stream. Each publish call runs CreateDocument, which adds two
 * sections to the document held by the base class: a front page, then a landscape section with a
 * header, a footer and the entity's attribute table. The document is then saved as Docx.
 */
using System.Collections.Generic;
using System.IO;

using ia = TalteLio.Domain.Model;

namespace TalteLio.Services.Publishers
{
    public class WordEntityPublisher : WordPublisher
    {
        private ia.Entity _entity;
        private List<ia.Attribute> _entityAttributeTree;

        /// <summary>
        /// The entity's UniqueName becomes the document title used in the subtitle and the header,
        /// so entity must not be null.
        /// </summary>
        public WordEntityPublisher(string filename, ia.Entity entity, List<ia.Attribute> entityAttributeTree, List<ia.IPublishedItem> publishHistory) : base(filename, entity.UniqueName, entity, publishHistory)
        {
            _entity = entity;
            _entityAttributeTree = entityAttributeTree;
        }

        public override void PublishSpec()
        {
            this.PublishSpec("Word (2007+)");
        }

        public override void PublishSpec(string wordVersion)
        {
            // CreateDocument appends to the shared document, so a second publish on the same
            // instance writes both sections again.
            this.CreateDocument(wordVersion);

            // Both branches save as Docx, so the version label does not change the output format.
            switch (wordVersion)
            {
                case "Word (<2007)":
                    _document.SaveToFile(_filename, Spire.Doc.FileFormat.Docx);
                    break;
                default:
                    _document.SaveToFile(_filename, Spire.Doc.FileFormat.Docx);
                    break;
            }
        }

        public override MemoryStream PublishSpecToMem()
        {
            return this.PublishSpecToMem("Word (2007+)");
        }

        public override MemoryStream PublishSpecToMem(string wordVersion)
        {
            this.CreateDocument(wordVersion);

            // The stream is created here and handed to the caller, who owns and disposes it.
            MemoryStream stream = new MemoryStream();

            switch (wordVersion)
            {
                case "Word (<2007)":
                    _document.SaveToStream(stream, Spire.Doc.FileFormat.Docx);
                    break;
                default:
                    _document.SaveToStream(stream, Spire.Doc.FileFormat.Docx);
                    break;
            }

            return stream;
        }

        private void CreateDocument(string wordVersion)
        {
            // SetPage must run before WriteFrontPage and WriteEntity, because it creates the list
            // styles whose indents those methods read.
            Spire.Doc.Section section = _document.AddSection();
            this.SetPage(section);
            this.WriteFrontPage(section);

            // write the entity specification
            section = _document.AddSection();
            section.PageSetup.Orientation = Spire.Doc.Documents.PageOrientation.Landscape;
            // The header and footer are attached to the landscape specification section.
            section = this.InsertHeaderFooter(section);
            this.WriteEntity(section, "Definition", _entity, _entityAttributeTree);
        }
    }
}

using System;
using System.Runtime.Serialization;
using TalteLio.Domain.Extension;

namespace TalteLio.Domain.Model {

    /// <summary>
    /// Description: The basic mapping document requirement object models the columns in
    /// the mapping document requirement and is used to map that entity to the 
    /// database layer.  Mapping document requirement is used
    /// by the GUI | BL | API layers to provide an abstraction between the application layers and the database layer.
    /// Without this abstraction or common language, the layers are tightly coupled and fragile.  The mapping
    /// document requirement is used by the GUI and business logic layers to manifest requests into database commands.
    /// </summary>
    public class MappingDocumentRequirement : UpdatedByBaseModel {
        private MappingDocument _mappingDocument;
        private Requirement _requirement;
        private string _value;

        /// <summary>
        /// Description: The mapping document id is a foreign key that identifies the mapping document this mapping 
        /// document requirement belongs to.
        /// </summary>
        public virtual Guid MappingDocumentId { get; set; }

        /// <summary>
        /// Description: The mappingDocument column is a reference between the mapping document 
        /// requirement object and the mapping document object.  They belong to one another as a one 
        /// type of relationship.
        /// </summary>
        [IgnoreDataMember]
        public virtual MappingDocument MappingDocument {
            get { return _mappingDocument; }
            set {
                _mappingDocument = value;
                // The document is announced whether or not the requirement is set yet.
                NotifyPropertyChanged(MemberBase.GetName(() => MappingDocument));
            }
        }

        /// <summary>
        /// Description: The mapping document requirement id is a foreign key that identifies the requirement this mapping document
        /// requirement requirement belongs to.
        /// </summary>
        public virtual Guid RequirementId { get; set; }

        public virtual Requirement Requirement {
            get { return _requirement; }
            set {
                _requirement = value;
                // Setting the requirement to null raises no notice.
                if (value != null) { NotifyPropertyChanged(MemberBase.GetName(() => Requirement)); }
            }
        }

        /// <summary>
        /// Description: The value of the requirement.
        /// </summary>
        public virtual String Value {
            get { return _value; }
            set {
                _value = value;
                // The value is announced whether or not the requirement is set yet.
                NotifyPropertyChanged(MemberBase.GetName(() => Value));
            }
        }

        /// <summary>
        /// Description: This flag is used to classify if the object has been saved to the data store before or if it is been saved for
        /// the first time.  This is a helpful mechanism to optmize insert vs. update operations when there are
        /// many updates to carry out in one transaction.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Description: This is a constructor with no specifications.
        /// </summary>
        public MappingDocumentRequirement() {

        }
    }
}

using System;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.Generic;
using TalteLio.Domain.Extension;
using System.Collections.ObjectModel;
using Color = System.Windows.Media.Color;
using System.Drawing.Imaging;
using System.Drawing;

namespace TalteLio.Domain.Model {
    /// <summary>
    /// Description: Models mapping document items within the system.  A mapping document object models the columns in
    /// the mapping document and is used to map that entity to the database layer.  Mapping document is used
    /// by the GUI | BL | API layers to provide an abstraction between the application layers and the database layer.
    /// Without this abstraction or common language, the layers are tightly coupled and fragile.  The mapping
    /// document is used by the GUI and business logic layers to manifest requests into database commands.
    /// </summary>
    public class MappingDocument : UpdatedByBaseModel, INoun {
        private Guid _mappingDocumentId = Guid.Empty;
        private string _name;
        private Context _context;
        private string _description;
        private string _preConditions;
        private string _postConditions;
        private string _filter;
        private Entity _sourceEntity;
        private Entity _destinationEntity;
        private ObservableCollection<Mapping> _mappings;
        private ObservableCollection<MappingDocumentRequirement> _requirements;
        private Image _image;

        /// <summary>
        /// Description: The constructor initializes the in memory collections that hold the mapping document references for
        /// mappings and requirements.
        /// </summary>
        public MappingDocument() {
            // Both collections start empty rather than null, so callers can add items at once; the
            // setters can still replace them with null.
            _mappings = new ObservableCollection<Mapping>();
            _requirements = new ObservableCollection<MappingDocumentRequirement>();
        }

        /// <summary>
        /// Description: The mappingDocumentId column contains the unique primary key created by the store when a
        /// mapping document entity is added to the database.
        /// </summary>
        public Guid MappingDocumentId {
            get { return _mappingDocumentId; }
            set { _mappingDocumentId = value; }
        }

        /// <summary>
        /// Description: The name. It should not be empty.
        /// </summary>
        public String Name {
            get { return _name; }
            set {
                _name = value;
                // A change notice is raised only for a non-null name, so clearing the name to null
                // updates the field without telling bound views.
                if (_name != null) {
                    NotifyPropertyChanged(MemberBase.GetName(() => Name));
                }
            }
        }

        /// <summary>
        /// Description: This is a foreign key to the mapping context of the mapping document object when they are
        /// associated together as a relationship.
        /// </summary>
        public Guid ContextId { get; set; }

        /// <summary>
        /// Description: This is a reference to the mapping context object that belongs to this mapping documenty object when
        /// they have been associated together as a relationship.
        /// </summary>
        public Context Context {
            get { return _context; }
            set {
                _context = value;
                if (value != null) {
                    NotifyPropertyChanged(MemberBase.GetName(() => Context));
                    // UniqueName is computed from Context, so it gets its own notice here; a Name
                    // change raises none for UniqueName, so a view showing it can lag behind a
                    // rename.
                    NotifyPropertyChanged(MemberBase.GetName(() => UniqueName));
                }
            }
        }

        public String UniqueName {
            // With no context the prefix is "n/a", so a document named "Orders" without a context
            // reads "n/a: Orders".
            get { return (Context == null ? "n/a" : Context.Name) + ": " + Name; }
        }
        /// <summary>
        /// Description: The description of this mapping document entity.
        /// </summary>
        public string Description {
            get { return _description; }
            set {
                _description = value;
                if (value != null) { NotifyPropertyChanged(MemberBase.GetName(() => Description)); }
            }
        }

        public string PreConditions {
            get { return _preConditions; }
            set {
                _preConditions = value;
                if (value != null) { NotifyPropertyChanged(MemberBase.GetName(() => PreConditions)); }
            }
        }

        /// <summary>
        /// Description: The post conditions of this mapping document.
        /// </summary>
        public String PostConditions {
            get { return _postConditions; }
            set {
                _postConditions = value;
                if (value != null) { NotifyPropertyChanged(MemberBase.GetName(() => PostConditions)); }
            }
        }

        /// <summary>
        /// Description: If this mapping document comes from some type of event, filter the event by some meaningful constraint so the right
        /// starting code gets called.
        /// </summary>
        public string Filter {
            get { return _filter; }
            set {
                _filter = value;
                if (value != null) { NotifyPropertyChanged(MemberBase.GetName(() => Filter)); }
            }
        }

        /// <summary>
        /// Description: This is a foreign key to the source entity of the mapping document object when they are
        /// associated together as a relationship.
        /// </summary>
        public Guid SourceEntityId { get; set; }

        /// <summary>
        /// Description: This is a reference to the source entity object that belongs to this mapping documenty object when
        /// they have been associated together as a relationship.
        /// </summary>
        public Entity SourceEntity {
            get { return _sourceEntity; }
            set {
                _sourceEntity = value;
                if (value != null) { NotifyPropertyChanged(MemberBase.GetName(() => SourceEntity)); }
            }
        }

        /// <summary>
        /// Description: This is a foreign key to the destination entity of the mapping document object when they are
        /// associated together as a relationship.
        /// </summary>
        public Guid DestinationEntityId { get; set; }

        /// <summary>
        /// Description: This is a reference to the destination entity object that belongs to this mapping documenty object when
        /// they have been associated together as a relationship.
        /// </summary>
        public Entity DestinationEntity {
            get { return _destinationEntity; }
            set {
                _destinationEntity = value;
                if (value != null) { NotifyPropertyChanged(MemberBase.GetName(() => DestinationEntity)); }
            }
        }

        /// <summary>
        /// Description: A mapping document object can have references to none or many mappings to model the 
        /// one to many type of relationship.
        /// </summary>
        public ObservableCollection<Mapping> Mappings {
            get { return _mappings; }
            set {
                _mappings = value;
                // Replacing the whole collection raises a notice only for a non-null value; item
                // changes are reported by the collection itself.
                if (value != null) { NotifyPropertyChanged(MemberBase.GetName(() => Mappings)); }
            }
        }

        /// <summary>
        /// Description: A mapping document object can have references to none or many requirementss to model the 
        /// one to many type of relationship.
        /// </summary>
        public ObservableCollection<MappingDocumentRequirement> Requirements {
            get { return _requirements; }
            set {
                _requirements = value;
                if (value != null) { NotifyPropertyChanged(MemberBase.GetName(() => Requirements)); }
            }
        }

        /// <summary>
        /// Description: This is a foreign key to the image of the mapping document object when they are
        /// associated together as a relationship.
        /// </summary>
        public Guid? ImageId { get; set; }

        /// <summary>
        /// Description: This is a reference to the mapping image object that belongs to this mapping documenty object when
        /// they have been associated together as a relationship.
        /// </summary>
        public Image Image {
            get { return _image; }
            set {
                _image = value;
                if (value != null) { NotifyPropertyChanged(MemberBase.GetName(() => Image)); }
            }
        }

        /// <summary>
        /// Description: This is a basic ToString override for debugging purposes.  It has no
        /// specific requirements and just spits out key information relevant
        /// to this object like the primary key and the name.
        /// </summary>
        /// <returns>this-string</returns>
        public override string ToString() {
            // Equals compares this text, so changing what is printed here changes equality as
            // well.
            return "Id: " + MappingDocumentId + ", " +
                "Name: " + Name;
        }

        /// <summary>
        /// Description: This is a basic Equals override to determine when this object
        /// and another object are the same.
        /// </summary>
        /// <param name="obj">object</param>
        /// <returns>boolean representing if the lhs and rhs are equal</returns>
        public override bool Equals(Object obj) {
            // Equality rests on the ToString text alone, so two documents with the same id and
            // name are equal, and any other object whose text matches would be too.
            return obj != null && this.ToString() == obj.ToString();
        }

        /// <summary>
        /// Description: Validates the data held within the mapping document model object.  If there
        /// is an error, then this routine will return various error messages based
        /// on the expected requirements regarding the mapping document object.
        /// </summary>
        public override string this[string columnName] {
            get {
                // Error is cleared before the switch so a column with no rule reports no error
                // rather than the last one computed.
                Error = null;
                switch(columnName) {
                    // Only these four columns are checked; any other column name always validates
                    // as having no error.
                    case "Name": Error = ValidateNotEmpty(columnName, Name); break;
                    case "Context": Error = ValidateNotEmpty(columnName, Context); break;
                    case "SourceEntity": Error = ValidateNotEmpty(columnName, SourceEntity); break;
                    case "DestinationEntity": Error = ValidateNotEmpty(columnName, DestinationEntity); break;
                }
                // PropertyErrors keeps one entry per failing column, removed as soon as that
                // column passes, so IsValid reflects the latest check of each column.
                if(string.IsNullOrEmpty(Error)) {
                    // remove the error from the hashtable if its there
                    PropertyErrors.Remove(columnName);
                } else {
                    PropertyErrors[columnName] = Error;
                }
                // IsValid is announced on every validation call, pass or fail, because adding or
                // removing an entry can flip it.
                NotifyPropertyChanged(MemberBase.GetName(() => IsValid));
                return Error;
            }
        }
    }
}

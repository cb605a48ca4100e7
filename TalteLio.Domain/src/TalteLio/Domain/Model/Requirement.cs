using System;

namespace TalteLio.Domain.Model
{
    /// <summary>
    /// A non-functional requirement a mapping document can state a value for (see
    /// MappingDocumentRequirement); equality and hashing go by RequirementId alone.
    /// </summary>
    public class Requirement : UpdatedByBaseModel, INounAndContext
    {
        /// <summary>
        /// Stays Guid.Empty until an id is assigned, and every requirement still holding Guid.Empty
        /// then equals every other one.
        /// </summary>
        private Guid _requirementId = Guid.Empty;
        private string _name;
        private string _description;
        private string _unitOfMeasurement;
        private bool _isUserDefinedType = false;
        private bool _isIncludedByDefault = false;
        private Context _context;
        private Guid _contextId;

        public Requirement() { /* default ctor */ }

        /// <summary>
        /// RequirementId and ContextId raise no change notification, unlike the other settable
        /// properties.
        /// </summary>
        public Guid RequirementId { get { return _requirementId; } set { _requirementId = value; } }
        public string Name { get { return _name; } set { _name = value; NotifyPropertyChanged("Name"); } }
        public string Description { get { return _description; } set { _description = value; NotifyPropertyChanged("Description"); } }
        public string UnitOfMeasurement { get { return _unitOfMeasurement; } set { _unitOfMeasurement = value; NotifyPropertyChanged("UnitOfMeasurement"); } }
        public bool IsUserDefinedType { get { return _isUserDefinedType; } set { _isUserDefinedType = value; NotifyPropertyChanged("IsUserDefinedType"); } }
        /// <summary>Set on the requirements a new mapping document starts with (Proxy.GetRequirementsIncludedByDefault).</summary>
        public bool IsIncludedByDefault { get { return _isIncludedByDefault; } set { _isIncludedByDefault = value; NotifyPropertyChanged("IsIncludedByDefault"); } }
        public Guid ContextId { get { return _contextId; } set { _contextId = value; } }
        /// <summary>
        /// A null Context is stored but not announced. ContextId is not updated from the Context
        /// set here.
        /// </summary>
        public Context Context { get { return _context; } set { _context = value; if (value != null) NotifyPropertyChanged("Context"); } }

        public override string ToString() { return Name; }
        public override int GetHashCode() { return RequirementId.GetHashCode(); }
        public override bool Equals(object obj)
        {
            // The types must match exactly, so an instance of a subclass never equals a
            // Requirement with the same id.
            if (obj == null || GetType() != obj.GetType()) return false;
            return RequirementId == ((Requirement)obj).RequirementId;
        }

        /// <summary>
        /// Only "Name" must be non-empty.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                string returnValue = null;
                // Any column other than "Name" yields null, which also clears that column's entry
                // in PropertyErrors.
                switch (columnName)
                {
                    case "Name":
                        returnValue = ValidateNotEmpty(columnName, Name);
                        break;
                }
                if (!string.IsNullOrEmpty(returnValue))
                    PropertyErrors[columnName] = returnValue;
                else
                    PropertyErrors.Remove(columnName);

                // This is raised on every read of the indexer, whether or not the error changed.
                NotifyPropertyChanged("PropertyErrors");
                return returnValue;
            }
        }
    }
}

/*
 * Holds a data type that belongs to a context, with a name, description and user-defined flag.
 * Equality and hashing depend only on DataTypeId. A copy constructor duplicates the stored values
 * of another instance. The string indexer validates Name and records or clears the result in
 * PropertyErrors, as Context does.
 */
using System;

namespace TalteLio.Domain.Model
{
    public class DataType : UpdatedByBaseModel, INoun
    {
        /// <summary>
        /// Guid.Empty default: all data types without an assigned id are equal to each other.
        /// </summary>
        private Guid _dataTypeId = Guid.Empty;
        private string _name;
        private string _description;
        private bool _isUserDefinedType = false;
        private Context _context;
        private Guid _contextId;

        public DataType() { /* default ctor */ }
        /// <summary>
        /// Copies the ids, text, flag and audit fields but leaves the Context reference null. Each
        /// copied setter fires its notification, and a null argument throws NullReferenceException.
        /// </summary>
        public DataType(DataType dt)
        {
            DataTypeId = dt.DataTypeId;
            ContextId = dt.ContextId;
            Name = dt.Name;
            Description = dt.Description;
            IsUserDefinedType = dt.IsUserDefinedType;
            LastUpdated = dt.LastUpdated;
            UpdatedBy = dt.UpdatedBy;
        }
        public Guid DataTypeId { get { return _dataTypeId; } set { _dataTypeId = value; } }
        public string Name { get { return _name; } set { _name = value; NotifyPropertyChanged("Name"); } }
        /// <summary>
        /// Unlike Context.Description, this setter notifies even when the value is null.
        /// </summary>
        public string Description { get { return _description; } set { _description = value; NotifyPropertyChanged("Description"); } }
        public bool IsUserDefinedType { get { return _isUserDefinedType; } set { _isUserDefinedType = value; NotifyPropertyChanged("IsUserDefinedType"); } }
        public Guid ContextId { get { return _contextId; } set { _contextId = value; } }
        /// <summary>
        /// A null assignment is stored silently, without notification.
        /// </summary>
        public Context Context { get { return _context; } set { _context = value; if (value != null) NotifyPropertyChanged("Context"); } }

        #region Base Overrides

        public override string ToString() { return Name; }
        public override int GetHashCode() { return DataTypeId.GetHashCode(); }
        /// <summary>
        /// Because only the id is compared, a copy made by the copy constructor equals its source.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            return DataTypeId == ((DataType)obj).DataTypeId;
        }

        /// <summary>
        /// Any column other than "Name" returns null and clears its entry in PropertyErrors; a
        /// PropertyErrors notification is raised on every read.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                string returnValue = null;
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

                NotifyPropertyChanged("PropertyErrors");
                return returnValue;
            }
        }
        #endregion
    }

}

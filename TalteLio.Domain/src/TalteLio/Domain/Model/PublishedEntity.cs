/*
 * Holds the record of one published version of a mapping entity: its ids, the linked Entity and
 * DocumentType, the version number, name and description, and the output file name. It mirrors the
 * published document record, with Entity and EntityId in place of the mapping document. Most
 * setters raise NotifyPropertyChanged so bound views refresh, while the id setters store silently.
 * Equality and hashing rest on the ToString text built from EntityId and VersionName, and the
 * string indexer validates columns and updates the base PropertyErrors map.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalteLio.Domain.Model
{
    // ReSharper disable InconsistentNaming
    /// <summary>
    /// Tracks basic information about a published Mapping Entity.
    /// </summary>
    public class PublishedEntity : UpdatedByBaseModel, IPublishedItem
    {
        #region Fields
        private string _documentFileName;
        private int _version;
        private string _versionName;
        private string _versionDescription;
        private Entity _entity;
        private DocumentType _documentType;
        private Guid _publishedEntityId = Guid.Empty;
        private Guid _entityId;
        /// <summary>
        /// Backs ItemLastUpdated, which is not mapped, so this timestamp is kept only in memory as
        /// last set.
        /// </summary>
        private DateTime _entityLastUpdated;
        private int _documentTypeId;
        #endregion

        #region Construction

        /// <summary>
        /// No Parameter PublishedEntity Constructor
        /// </summary>
        public PublishedEntity()
        {
            // Intentionally Empty
        }
        #endregion

        # region Properties

        /// <summary>
        /// Stored without a change notification, as are EntityId and DocumentTypeId.
        /// </summary>
        public Guid PublishedEntityId
        {
            get { return _publishedEntityId; }
            set { _publishedEntityId = value; }
        }


        public Guid EntityId
        {
            get { return _entityId; }
            set { _entityId = value; }
        }

        public Entity Entity
        {
            get { return _entity; }
            set
            {
                _entity = value;
                NotifyPropertyChanged("Entity");
            }
        }

        public int Version
        {
            get { return _version; }
            set
            {
                _version = value;
                NotifyPropertyChanged("Version");
            }
        }
        /// <summary>
        /// Setting this directly leaves DocumentType unchanged, so the id and the object can
        /// disagree.
        /// </summary>
        public int DocumentTypeId
        {
            get { return _documentTypeId; }
            set { _documentTypeId = value; }
        }
        public DocumentType DocumentType
        {
            get { return _documentType; }
            set 
            { 
                // A non-null type copies its id into DocumentTypeId and then notifies; null clears
                // the reference, keeps the old DocumentTypeId and raises nothing.
                _documentType = value;
                if (_documentType!= null)
                {
                    DocumentTypeId = _documentType.DocumentTypeId;
                    NotifyPropertyChanged("DocumentType");
                }
            }
        }

        public string DocumentFileName
        {
            get { return _documentFileName; }
            set
            {
                // A null file name is kept without notification; VersionName and
                // VersionDescription behave the same way.
                _documentFileName = value;
                if (_documentFileName != null)
                {
                    NotifyPropertyChanged("DocumentFileName");
                }
            }
        }

        /// <summary>
        /// NotMapped excludes this property from the persisted schema.
        /// </summary>
        [NotMapped]
        public DateTime ItemLastUpdated
        {
            get { return _entityLastUpdated; }
            set
            {
                _entityLastUpdated = value;
                NotifyPropertyChanged("ItemLastUpdated");
            }
        }

        public string VersionName
        {

            get { return _versionName; }
            set
            {
                _versionName = value;
                if (_versionName != null)
                {
                    NotifyPropertyChanged("VersionName");
                }
            }
        }

        public string VersionDescription
        {

            get { return _versionDescription; }
            set
            {
                _versionDescription = value;
                if (_versionDescription != null)
                {
                    NotifyPropertyChanged("VersionDescription");
                }
            }
        }
        #endregion

        #region Methods


        /// <summary>
        /// Concatenate the key values for the Mapping Entity.
        /// </summary>
        /// <returns>String containing concatenation of key values.</returns>
        public override string ToString()
        {
            // A null VersionName becomes empty text, as in "EntityId=<guid>, VersionName=";
            // Version and PublishedEntityId are not included.
            return string.Concat("EntityId=", EntityId, ", VersionName=", VersionName);
        }

        public override bool Equals(object obj)
        {
            // Two entities with the same EntityId and VersionName compare equal whatever their
            // Version or PublishedEntityId, and any object whose ToString yields the same text
            // also matches.
            return obj != null && ToString() == obj.ToString();
        }

        public override int GetHashCode()
        {
            // Hashes the same text Equals compares, so changing EntityId or VersionName moves an
            // instance to a different hash bucket.
            return ToString().GetHashCode();
        }
        #endregion

        #region Validation

        /// <summary>
        /// Reports field errors for the Published Entity.
        /// </summary>
        /// <param name="columnName">Name of the column to Validate.</param>
        /// <returns>Error message or null if no error was found.</returns>
        public override string this[string columnName]
        {
            get
            {
                string error = null;

                // Only DocumentFileName is checked; other column names produce no error.
                switch (columnName)
                {
                    case "DocumentFileName":
                        error = ValidateNotEmpty(columnName, DocumentFileName);
                        break;
                }

                // Update PropertyErrors based on findings
                if (!string.IsNullOrEmpty(error))
                {
                    // A non-empty message is stored under the column name, overwriting any earlier
                    // entry.
                    PropertyErrors[columnName] = error;
                }
                else
                {
                    // Removing on success clears any error recorded by an earlier check of this
                    // column.
                    PropertyErrors.Remove(columnName);
                }
                // Raised on each lookup, whether or not the error set changed, so IsValid is
                // re-read.
                NotifyPropertyChanged("IsValid");

                return error;
            }
        }

        #endregion
    }
}

/*
 * Holds the record of one published version of a mapping document: its ids, the linked
 * MappingDocument and DocumentType, the version number, name and description, and the output file
 * name. Most setters raise NotifyPropertyChanged from the base model so bound views refresh, while
 * the id setters store silently. Equality and hashing come from ToString, so identity rests only
 * on MappingDocumentId and VersionName. The string indexer validates by column name and keeps the
 * base PropertyErrors map in step, raising IsValid after each check.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalteLio.Domain.Model
{
    // ReSharper disable InconsistentNaming
    /// <summary>
    /// Tracks basic information about a published mapping document.
    /// </summary>
    public class PublishedDocument : UpdatedByBaseModel, IPublishedItem
    {
        #region Fields
        private string _documentFileName;
        private int _version;
        private string _versionName;
        private string _versionDescription;
        private MappingDocument _mappingDocument;
        private DocumentType _documentType;
        private Guid _publishedDocumentId = Guid.Empty;
        private Guid _mappingDocumentId;
        /// <summary>
        /// Backs ItemLastUpdated, which is not mapped, so this value lives only in memory and holds
        /// whatever a caller last set.
        /// </summary>
        private DateTime _mappingDocumentLastUpdated;
        private int _documentTypeId;
        #endregion

        #region Construction
        public PublishedDocument()
        {
            // Intentionally Empty
        }
        #endregion

        # region Properties

        /// <summary>
        /// Stored without a change notification, unlike Version and the reference and text
        /// properties.
        /// </summary>
        public Guid PublishedDocumentId
        {
            get { return _publishedDocumentId; }
            set { _publishedDocumentId = value; }
        }

        public Guid MappingDocumentId
        {
            get { return _mappingDocumentId; }
            set { _mappingDocumentId = value; }
        }

        public MappingDocument MappingDocument
        {
            get { return _mappingDocument; }
            set
            {
                _mappingDocument = value;
                NotifyPropertyChanged("MappingDocument");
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
        /// Setting this directly does not touch DocumentType, so the two can disagree until
        /// DocumentType is assigned again.
        /// </summary>
        public int DocumentTypeId
        {
            get { return _documentTypeId; }
            set { _documentTypeId = value; }
        }

        public DocumentType DocumentType
        {
            get { return _documentType; }
            // A non-null type copies its id into DocumentTypeId before notifying; assigning null
            // clears the reference but leaves DocumentTypeId at its old value and raises no
            // notification.
            set
            {
                _documentType = value;
                if (_documentType != null)
                {
                    DocumentTypeId = _documentType.DocumentTypeId;
                    NotifyPropertyChanged("DocumentType");
                }
            }
        }

        public string DocumentFileName
        {
            get { return _documentFileName; }
            // Null is stored but not announced, so listeners are not told when the name is
            // cleared; VersionName and VersionDescription follow the same pattern.
            set
            {
                _documentFileName = value;
                if (_documentFileName != null)
                {
                    NotifyPropertyChanged("DocumentFileName");
                }
            }
        }

        /// <summary>
        /// NotMapped keeps this property out of the persisted schema.
        /// </summary>
        [NotMapped]
        public DateTime ItemLastUpdated
        {
            get { return _mappingDocumentLastUpdated; }
            set
            {
                _mappingDocumentLastUpdated = value;
                NotifyPropertyChanged("ItemLastUpdated");
            }
        }

        public string VersionName
        {
            
            get { return _versionName;}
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
        /// Concatenate the key values of the PublishedDocument
        /// </summary>
        /// <returns>Concatenated PublishedDocument Key Values.</returns>
        public override string ToString()
        {
            // string.Concat turns a null VersionName into nothing, giving text such as
            // "MappingDocumentId=<guid>, VersionName="; Version and PublishedDocumentId play no
            // part.
            return string.Concat("MappingDocumentId=", MappingDocumentId, ", VersionName=", VersionName);
        }

        public override bool Equals(object obj)
        {
            // Compares text forms, so two records with the same MappingDocumentId and VersionName
            // are equal even when Version or PublishedDocumentId differ, and obj may be of any
            // type whose ToString gives the same text.
            return obj != null && ToString() == obj.ToString();
        }

        public override int GetHashCode()
        {
            // Hashes the same text that Equals compares; changing MappingDocumentId or VersionName
            // changes the hash, so an instance should not be altered while held in a hashed
            // collection.
            return ToString().GetHashCode();
        }
        #endregion

        #region Validation
        /// <summary>
        /// Validation for PublishedDocument
        /// </summary>
        /// <param name="columnName">Name of the field to validate.</param>
        /// <returns>Error message or null if no error condition was identified.</returns>
        public override string this[string columnName]
        {
            get
            {
                string error = null;

                // Only DocumentFileName has a rule here; any other column name leaves error null.
                switch (columnName)
                {
                    case "DocumentFileName":
                        error = ValidateNotEmpty(columnName, DocumentFileName);
                        break;
                }

                // Update PropertyErrors based on findings
                if (!string.IsNullOrEmpty(error))
                {
                    // A non-empty message is stored under the column name, replacing any earlier
                    // one.
                    PropertyErrors[columnName] = error;
                }
                else
                {
                    // Removing on success also clears a stale error left by an earlier check of
                    // the same column.
                    PropertyErrors.Remove(columnName);
                }
                // Raised on every lookup, even when the result did not change, so listeners can
                // re-read IsValid.
                NotifyPropertyChanged("IsValid");

                return error;
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace TalteLio.Domain.Model
{
    /// <summary>
    /// Base of the domain objects: change notification that marks the object dirty, and
    /// IDataErrorInfo validation whose failing columns are kept in PropertyErrors. The object's
    /// own state (IsDirty, PropertyErrors, Error, ...) is not sent to the server.
    /// </summary>
    public abstract class BaseModel : INotifyPropertyChanged, IDataErrorInfo
    {
        private readonly Dictionary<string, string> _propertyErrors = new Dictionary<string, string>();
        private bool _isDirty;
        private bool _isDeserializing;
        private bool _notifyingAll;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by every change notice of a data property; the proxy clears it after a load or save.
        /// </summary>
        [IgnoreDataMember]
        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    RaisePropertyChanged("IsDirty");
                }
            }
        }

        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// One entry per column whose last validation failed, keyed by the column name.
        /// </summary>
        [IgnoreDataMember]
        public Dictionary<string, string> PropertyErrors { get { return _propertyErrors; } }

        [IgnoreDataMember]
        public bool HasPropertyErrors { get { return _propertyErrors.Count > 0; } }

        [IgnoreDataMember]
        public bool IsValid { get { return !HasPropertyErrors; } }

        [IgnoreDataMember]
        public string Error { get; protected set; }

        /// <summary>
        /// Validation of one column; null when the column has no error.
        /// </summary>
        public virtual string this[string columnName] { get { return null; } }

        /// <summary>
        /// Raises PropertyChanged and marks the object dirty, unless the notice is about the
        /// validation state or refreshes every property (a null or empty name), or the object is
        /// being filled from the server's JSON.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (!_isDeserializing && !string.IsNullOrEmpty(propertyName) && !IsValidationNotice(propertyName))
            {
                IsDirty = true;
            }
            RaisePropertyChanged(propertyName);
        }

        private static bool IsValidationNotice(string propertyName)
        {
            switch (propertyName)
            {
                case "IsValid":
                case "IsError":
                case "Error":
                case "PropertyErrors":
                case "HasPropertyErrors":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A notice for every property (a null or empty name) is not raised again while one is
        /// being delivered: a listener that validates on it, as a ValidatesOnDataErrors binding
        /// does, reads an indexer that raises it again.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            bool all = string.IsNullOrEmpty(propertyName);
            if (handler != null && !(all && _notifyingAll))
            {
                if (all) _notifyingAll = true;
                try { handler(this, new PropertyChangedEventArgs(propertyName)); }
                finally { if (all) _notifyingAll = false; }
            }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context) { _isDeserializing = true; }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) { _isDeserializing = false; }

        /// <summary>
        /// Error text when the value is null, or a string that is empty or blank.
        /// </summary>
        public string ValidateNotEmpty(string propertyName, object value)
        {
            string text = value as string;
            if (value == null || (text != null && text.Trim().Length == 0))
            {
                return propertyName + " must not be empty.";
            }
            return null;
        }

        /// <summary>
        /// Error text when the value is given but is not a number; an empty value passes.
        /// </summary>
        public string ValidateIsNumeric(string propertyName, string value)
        {
            double number;
            if (!string.IsNullOrEmpty(value) && !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return propertyName + " must be numeric.";
            }
            return null;
        }

        /// <summary>
        /// Error text when the value is empty or cannot be an XML element name (e.g. "1st", "a b").
        /// </summary>
        public string ValidateXmlElementName(string propertyName, string value)
        {
            string error = ValidateNotEmpty(propertyName, value);
            if (error == null)
            {
                try
                {
                    XmlConvert.VerifyName(value);
                }
                catch (XmlException)
                {
                    error = propertyName + " must be a valid XML element name.";
                }
            }
            return error;
        }
    }
}

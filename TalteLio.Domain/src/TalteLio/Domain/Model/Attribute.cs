/*
 * Models one named attribute of an entity: its data type, occurrence and length limits, numeric
 * precision and scale, default value, pattern and direction. Most setters store the value and then
 * raise a property-change notification, so bound views refresh as values change. Several read-only
 * properties derive display text from the data type and the parent hierarchy, comparing the type
 * name against string-table entries. The string indexer validates one property at a time, keeps
 * the result in the inherited PropertyErrors map, and returns the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Licensing;

namespace TalteLio.Domain.Model
{
    public class Attribute : UpdatedByBaseModel, ICloneable, INoun
    {
        #region local variables

        private Guid _attributeId = Guid.Empty;
        private string _name = null;
        private Context _context = null;

        private string _description = null;

        private Guid _dataTypeId = Guid.Empty;
        private DataType _dataType = null;
        private Entity _entityType = null;
        
        /// <summary>
        /// Occurrence and length limits start at 1, so a new attribute is required (IsNullable is
        /// false) until MinOccurs is set to 0.
        /// </summary>
        private int _minOccurs = 1;
        private int _maxOccurs = 1;
        private int _minLength = 1;
        private int _maxLength = 1;
        private int _length = 0;
        private int _precision = 0;
        private int _scale = 0;
        private string _defaultValue = null;
        private string _pattern = null;
        private AttributeDirection _direction = 0;
        private int _orderNumber = 0;
        private string _example = null;

        #endregion

        #region Constructors

        public Attribute()
        {
        }

        #endregion
        #region Properties

        public Guid AttributeId { get { return _attributeId; } set { _attributeId = value; } }
        public Guid EntityId { get; set; }

        [IgnoreDataMember]
        public Entity Entity { get; set; }

        /// <summary>
        /// Assigning null stores the null but raises no notification.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; if (_name != null) { NotifyPropertyChanged("Name"); } } }
        public string Description { get { return _description; } set { _description = value; if (value != null) NotifyPropertyChanged("Description"); } }
        
        /// <summary>
        /// MaxLength is announced as well because the length shown can depend on which data type is
        /// selected.
        /// </summary>
        public Guid DataTypeId { get { return _dataTypeId; } set { _dataTypeId = value; NotifyPropertyChanged("DataTypeId"); NotifyPropertyChanged("MaxLength"); } }
        public DataType DataType { 
            get { return _dataType; } 
            
            // A null assignment clears the reference but leaves DataTypeId unchanged and raises no
            // notifications.
            set 
            { 
                _dataType = value;
                
                if (value != null)
                {
                    // Goes through the DataTypeId property so its own notifications fire before
                    // those below.
                    DataTypeId = _dataType.DataTypeId;

                    NotifyPropertyChanged("DataType");
                    
                    NotifyPropertyChanged("MinLength");
                    NotifyPropertyChanged("MaxLength");
                    NotifyPropertyChanged("Length");

                    NotifyPropertyChanged("MaxLength");

                    NotifyPropertyChanged("EntityType");
                    NotifyPropertyChanged("DefaultValue");
                }
            }
        }
        public Guid? EntityTypeId { get; set; }
        public Entity EntityType { get { return _entityType; } set { _entityType = value; if (value != null) NotifyPropertyChanged("EntityType"); } }
        
        public int MinOccurs { get { return this._minOccurs; } set { this._minOccurs = value; NotifyPropertyChanged("MinOccurs"); } }
    
        public Boolean IsNullable { get { return MinOccurs == 0; } }

        public int MaxOccurs { get { return this._maxOccurs; } set { this._maxOccurs = value; NotifyPropertyChanged("MaxOccurs"); } }
        public int MinLength { get { return this._minLength; } set { this._minLength = value; NotifyPropertyChanged("MinLength"); } }
        public int MaxLength { get { return this._maxLength; } set { this._maxLength = value; NotifyPropertyChanged("MaxLength"); } }
        public int Length { get { return this._length; } set { this._length = value; NotifyPropertyChanged("Length"); } }
        public int Precision { get { return this._precision; } set { this._precision = value; NotifyPropertyChanged("Precision"); } }
        public int Scale { get { return this._scale; } set { this._scale = value; NotifyPropertyChanged("Scale"); } }
        public string DefaultValue { get { return this._defaultValue; } set { this._defaultValue = value; if (value != null) NotifyPropertyChanged("DefaultValue"); } }
        public string Pattern { get { return this._pattern; } set { this._pattern = value; if (value != null) NotifyPropertyChanged("Pattern"); } }
        
        /// <summary>
        /// Integer view of Direction over the same field; unlike Direction, its setter raises no
        /// notification.
        /// </summary>
        public int ParamDirection { get { return (int)this._direction; } set { this._direction = (AttributeDirection)value; } }
        [NotMapped]
        public AttributeDirection Direction { get { return this._direction; } set { this._direction = value; NotifyPropertyChanged("Direction"); } }

        public int OrderNumber { get { return _orderNumber; } set { _orderNumber = value; NotifyPropertyChanged("OrderNumber"); } }
        public string Example { get { return _example; } set { _example = value; NotifyPropertyChanged("Example"); } }

        /// <summary>
        /// Each of these four flags compares the data type name with a string-table entry and is
        /// false when no data type is set; their private setters discard any value.
        /// </summary>
        public Boolean IsNumeric { get { return (this.DataType != null) ? this.DataType.Name == StringTable.ReadString(665) : false; } private set { } }
        public Boolean IsInteger { get { return (this.DataType != null) ? this.DataType.Name == StringTable.ReadString(678) : false; } private set { } }
        public Boolean IsString { get { return (this.DataType != null) ? this.DataType.Name == StringTable.ReadString(685) : false; } private set { } }
        public Boolean IsEntityType { get { return (this.DataType != null) ? this.DataType.Name == StringTable.ReadString(698) : false; } private set { } }
        [NotMapped]
        public String ParentHierarchy { get; set; }
        [NotMapped]
        public String HierarchicalName 
        { 
            get 
            {
                // When ParentHierarchy is null the result is just Name.
                string hierarchicalName = Name;
                if (ParentHierarchy != null)
                {
                    hierarchicalName = ParentHierarchy + StringTable.ReadString(711) + hierarchicalName;
                }
                return hierarchicalName;
            } 
        }

        [NotMapped]
        public string ShortHierarchicalName 
        {
            get
            {
                string result = "";

                // If both Name and ParentHierarchy are null, HierarchicalName is null and Split
                // throws a NullReferenceException.
                string[] splitName = HierarchicalName.Split('.');
                // Adds ".." for each pair of segments beyond the first three. With 7 segments, i
                // takes the values 0 and 2, so the result is "...." plus Name. With 3 or fewer
                // segments, the result is Name alone.
                for (int i = 0; i < (splitName.Count() - 3); i += 2)
                {
                    result += "..";
                }
                result += Name;

                return result;
            }
        }

        [NotMapped]
        public String DataTypeDisplay 
        {
            get 
            {
                String result = null;
                if (this.DataType != null)
                {
                    // Lowercased so that the string-table comparisons ignore the case of the type
                    // name.
                    string lowerName = this.DataType.Name.ToLower();

                    if (lowerName == StringTable.ReadString(723) || lowerName == StringTable.ReadString(736))
                    {
                        // A fixed Length takes precedence; otherwise the MinLength to MaxLength
                        // range is formatted.
                        if (Length > 0)
                        {
                            result = String.Format(StringTable.ReadString(762), this.DataType.Name, Length);
                        }
                        else
                        {
                            result = String.Format(StringTable.ReadString(779), this.DataType.Name, MinLength, MaxLength);
                        }
                    }
                    else if (lowerName == StringTable.ReadString(749))
                    {
                        result = String.Format(StringTable.ReadString(806), this.DataType.Name, Precision, Scale);
                    }
                    else
                    {
                        result = this.DataType.Name;
                    }
                }
                // Null when no data type is set.
                return result;
            }
        }

        public string ObjectType
        {
            get
            {
                string ret = null;
                if (this.DataType != null)
                {
                    ret = this.DataType.Name;
                    // For the same type name that IsEntityType matches, the referenced entity's
                    // name is reported instead, or null when EntityType is unset.
                    if (ret == StringTable.ReadString(698))
                    {
                        ret = (EntityType != null) ? EntityType.Name : null;
                    }
                }

                return ret;
            }
        }
        #endregion
        #region Methods

        public override int GetHashCode()
        {
            // Hashes only AttributeId, while Equals also compares Name through ToString.
            return AttributeId.GetHashCode();
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy, so DataType and EntityType stay shared with
            // the source. The clone is detached from its owning entity so it can be attached
            // elsewhere.
            Attribute result = (Attribute)this.MemberwiseClone();
            result.EntityId = Guid.Empty;
            result.Entity = null;
            return result;
        }

        public override string ToString()
        {
            // The text holds the id and the name, which is what Equals compares.
            return "Attribute [" + AttributeId + "], Name [" + Name;
        }

        public override bool Equals(Object obj)
        {
            // Any object whose ToString text matches counts as equal, whatever its type.
            return obj != null && this.ToString() == obj.ToString();
        }
        #endregion

        /// <summary>
        /// Gets the validation error message for the named property
        /// </summary>
        public override String this[String columnName]
        {
            get
            {
                string error = null;
                switch (columnName)
                {
                    case "Name":
                        error = ValidateXmlElementName(columnName, this.Name);
                        break;
                    case "DataType":
                        error = ValidateNotEmpty(columnName, this.DataType);
                        break;
                    case "DefaultValue":
                        // DefaultValue is checked only for numeric or integer types; for any other
                        // type the error is null and any earlier entry is cleared.
                        if ((IsNumeric) || (IsInteger)) { error = ValidateIsNumeric(columnName, this.DefaultValue); }
                        break;
                    case "MinOccurs":
                        error = ValidateNotEmpty(columnName, MinOccurs);
                        break;
                    case "MaxOccurs":
                        error = ValidateNotEmpty(columnName, MaxOccurs);
                        break;
                    case "Precision":
                        error = ValidateNotEmpty(columnName, Precision);
                        break;
                    case "Scale":
                        error = ValidateNotEmpty(columnName, Scale);
                        break;
                }

                // Unrecognised column names also yield null, which removes any stored entry for
                // that name.
                if (!String.IsNullOrEmpty(error))
                {
                    PropertyErrors[columnName] = error;
                }
                else
                {
                    PropertyErrors.Remove(columnName);
                }
                // Raised on every read of the indexer, after PropertyErrors has been updated.
                NotifyPropertyChanged(StringTable.ReadString(1));
                return error;
            }
        }

    }
}

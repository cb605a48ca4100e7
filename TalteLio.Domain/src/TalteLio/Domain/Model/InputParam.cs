/*
 * Models an input parameter with a name, a description and an optional flag. Each setter stores
 * the new value and raises a property-change notification only when the value actually differs.
 * The property keys for these notifications come from StringTable. The column indexer validates
 * Name on demand and records the outcome in PropertyErrors. ToString gives a single-line text form
 * of the three values.
 */
namespace TalteLio.Domain.Model
{
    using Licensing;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    public class InputParam : UpdatedByBaseModel
    {
        public InputParam()
        {
        }
        private System.String name;
        public System.String Name
        {
            get
            {
                try
                {
                    return name;
                }
                catch (System.Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // The comparison comes first, so assigning an equal value raises no
                    // notification. String inequality here compares by value, not by reference.
                    if (name != value)
                    {
                        name = value;
                        // This key from StringTable entry 269 is the same one the indexer matches
                        // to decide when Name needs validating, so the two must stay in step.
                        NotifyPropertyChanged(StringTable.ReadString(269));
                    }
                }
                catch (System.Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }
        private System.String description;
        public System.String Description
        {
            get
            {
                try
                {
                    return description;
                }
                catch (System.Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (description != value)
                    {
                        description = value;
                        NotifyPropertyChanged(StringTable.ReadString(287));
                    }
                }
                catch (System.Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }
        private System.Boolean isOptional;
        public System.Boolean IsOptional
        {
            get
            {
                try
                {
                    return isOptional;
                }
                catch (System.Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (isOptional != value)
                    {
                        isOptional = value;
                        NotifyPropertyChanged(StringTable.ReadString(4142));
                    }
                }
                catch (System.Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }
        /// <summary>
        /// Joins Name, Description and IsOptional in that order, with the same StringTable
        /// separator between each pair. String.Concat turns a null Name or Description into an
        /// empty string.
        /// </summary>
        public override System.String ToString()
        {
            System.String result = default;
            try
            {
                System.Object[] parts = new System.Object[NumericConstants.ReadInt32(812)];
                parts[NumericConstants.ReadInt32(816)] = Name;
                parts[NumericConstants.ReadInt32(820)] = StringTable.ReadString(882);
                parts[NumericConstants.ReadInt32(824)] = Description;
                parts[NumericConstants.ReadInt32(828)] = StringTable.ReadString(882);
                parts[NumericConstants.ReadInt32(832)] = IsOptional;
                result = System.String.Concat(parts);
                return result;
            }
            catch (System.Exception ex)
            {
                ErrorReporter.LogSetFailure(ex, this, result);
                throw;
            }
        }
        /// <summary>
        /// Reading this indexer has side effects: every call updates PropertyErrors and raises a
        /// change notification.
        /// </summary>
        public override System.String this[System.String columnName]
        {
            get
            {
                System.String result = default;
                try
                {
                    result = null;
                    // Only the Name column is checked. Any other column name, including null,
                    // leaves result null, so that column's entry is removed from PropertyErrors.
                    if (columnName != null && columnName == StringTable.ReadString(269))
                    {
                        result = ValidateNotEmpty(columnName, Name);
                    }
                    // A non-empty message is stored under the column name. Otherwise any earlier
                    // error for that column is cleared, so validating a corrected value removes
                    // the stale error.
                    if (!String.IsNullOrEmpty(result))
                    {
                        PropertyErrors[columnName] = result;
                    }
                    else
                    {
                        PropertyErrors.Remove(columnName);
                    }
                    // This notification uses a different StringTable key and is raised after every
                    // validation, whether or not the result changed.
                    NotifyPropertyChanged(StringTable.ReadString(1));
                    return result;
                }
                catch (System.Exception ex)
                {
                    ErrorReporter.LogBlockCopyFailure(ex, this, columnName, result);
                    throw;
                }
            }
        }
    }
}

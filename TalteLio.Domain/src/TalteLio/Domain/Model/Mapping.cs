using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;

// ReSharper disable InconsistentNaming

namespace TalteLio.Domain.Model
{
    /// <summary>
    /// This is a representation of a single mapping for attribute on another attribute.
    /// Each mapping can correlate parent/children attribute of the complex types 
    /// if those parents and children have mappings too, or it can contain complex rules.
    /// </summary>
    public class Mapping : UpdatedByBaseModel 
    {
        /// <summary>
        /// This is Mapping ID.
        /// </summary>
        private Guid _mappingId = Guid.Empty;

        /// <summary>
        /// This is Mapping ID.
        /// </summary>
        public Guid MappingId
        {
            get => _mappingId;
            set => _mappingId = value;
        }
        /// <summary>
        /// This is a destination attribute ID. Often referred to as the projection attribute.
        /// </summary>
        public Guid DestinationAttributeId { get; set; }
        /// <summary>
        /// This is a destination attribute ID. Often referred to as the projection attribute.
        /// </summary>
        private Attribute _destinationAttribute;
        /// <summary>
        /// This is a destination attribute ID. Often referred to as the projection attribute.
        /// </summary>
        public Attribute DestinationAttribute
        {
            get => _destinationAttribute;
            set
            {
                _destinationAttribute = value;
                // The notice is raised only for non-null values, so clearing the destination is
                // not announced. ParentMapping, Rule, MappingDocument, CustomSource and CustomRule
                // behave the same way.
                if (value != null)
                {
                    NotifyPropertyChanged(nameof(DestinationAttribute));
                }
            }
        }
        /// <summary>
        /// This is a destination attribute index. Destination attributes may contain several copies
        /// of the same form.
        /// </summary>
        public int DestinationAttributeIndex { get; set; }
        /// <summary>
        /// ID for the parent mapping.
        /// </summary>
        public Guid? ParentMappingId { get; set; }
        /// <summary>
	    /// Navigational property for a parent mapping. 
	    /// Added for mapping deletions using "Cascade on delete" functionality.
	    /// </summary>
	    private Mapping _parentMapping;
        /// <summary>
	    /// Navigational property for a parent mapping. 
	    /// Added for mapping deletions using "Cascade on delete" functionality.
	    /// </summary>
	    public Mapping ParentMapping
		{
			get => _parentMapping;

		    set
			{
				_parentMapping = value;
				if (value != null)
				{
					NotifyPropertyChanged(nameof(ParentMapping));
				}
			}
		}
        /// <summary>
        /// This is a source attribute ID.
        /// </summary>
        public Guid? SourceAttributeId { get; set; }
        /// <summary>
        /// This is a source attribute ID.
        /// </summary>
        private Attribute _sourceAttribute;
        /// <summary>
        /// This is a source attribute ID.
        /// </summary>
        public Attribute SourceAttribute
        {
            get => _sourceAttribute;
            set
            {
                _sourceAttribute = value;
                // Clearing the source also clears SourceAttributeId, so the stored key cannot
                // point to a removed source. Unlike the other setters, this one raises a notice
                // for null as well.
                if (value == null)
                {
                    SourceAttributeId = null;
                }
                NotifyPropertyChanged(nameof(SourceAttribute));
            }
        }
        /// <summary>
        /// This is a rule ID.
        /// </summary>
        public Guid RuleId { get; set; }
        /// <summary>
        /// This is a rule ID. 
        /// </summary>
        private Rule _mappingRule;
        /// <summary>
        /// This is a rule. This points to the rule that was used for mapping.
        /// </summary>
        public Rule Rule
        {
            get => _mappingRule;
            set
            {
                _mappingRule = value;
                if (value != null)
                {
                    NotifyPropertyChanged(nameof(Rule)); 
                }
            }
        }
        /// <summary>
        /// This is a parasmeters that rule omght need did don that. This MUST contain all parameters the rule needs.
        /// </summary>
        private string _ruleParams;
        /// <summary>
        /// This is a parasmeters that rule omght need did don that. This must contain all parameters the rule needs.
        /// </summary>
        public string RuleParameters
        {
            get => _ruleParams;
            set
            {
                _ruleParams = value;
                if (value != null)
                {
                    // The change notice is raised only for non-null values.
                    NotifyPropertyChanged(nameof(RuleParameters)); 
                }
            }
        }
        /// <summary>
        /// This is a number pertaining to this mapping's order in line. It can be manipulated from the application.
        /// </summary>
        private int _orderNumber;

        /// <summary>
        /// This is a number pertaining to this mapping's order in line. It can be manipulated from the application.
        /// </summary>
        public int OrderNumber
        {
            get => _orderNumber;
            set
            {
                _orderNumber = value;
                // The notice is raised for every value, including 0.
                NotifyPropertyChanged("OrderNumber");
            }
        }
        /// <summary>
        /// This is a mapping document ID.
        /// </summary>
        public Guid MappingDocumentId { get; set; }
        /// <summary>
        /// This is a mapping document ID.
        /// </summary>
        private MappingDocument _mappingDocument;

        /// <summary>
        /// This is a mapping document ID.
        /// </summary>
        [IgnoreDataMember]
        public MappingDocument MappingDocument
        {
            get => _mappingDocument;
            set
            {
                _mappingDocument = value;
                if (value != null)
                {
                    NotifyPropertyChanged(nameof(MappingDocument)); 
                }
            }
        }
        /// <summary>
        /// This is a source custom text.
        /// </summary>
        private string _customSource;
        /// <summary>
        /// This is a source custom text.
        /// </summary>
        public string CustomSource 
        {
            get => _customSource;
            set
            {
                _customSource = value;
                if (value != null)
                {
                    NotifyPropertyChanged(nameof(CustomSource)); 
                }
            }
        }
        /// <summary>
        /// This is a rule custom text.
        /// </summary>
        private string _customRule;
        /// <summary>
        /// This is a rule custom text.
        /// </summary>
        public string CustomRule
        {
            get => _customRule;
            set
            {
                _customRule = value;
                if (value != null)
                {
                    NotifyPropertyChanged(nameof(CustomRule)); 
                }
            }
        }
        /// <summary>
        /// This is a read only cardinality of the destination attribufte.
        /// </summary>
	    [NotMapped]
	    public string Cardinality => $"<{DestinationAttribute.MinOccurs}...{DestinationAttribute.MaxOccurs}>";
        /// <summary>
        /// This is a read only attribute name formatted for display.
        /// </summary>
	    [NotMapped]
        public string DestinationAttributeNameFormatted
        {
            get
            {
                // Reading this property writes an empty string into ParentHierarchy when it is
                // null, so a root mapping formats as "/Name".
                if (ParentHierarchy == null)
                {
                    ParentHierarchy = string.Empty;
                }
                var name = ParentHierarchy + "/" + DestinationAttribute.Name;
                // The index is added for repeating destinations, where MaxOccurs is above 1 or
                // negative. For example, MaxOccurs -1 and index 2 give "/Parent/Name[2]".
                // DestinationAttribute must be loaded before this is read.
                if ((DestinationAttribute.MaxOccurs > 1) || (DestinationAttribute.MaxOccurs < 0))
                {
                    name = name + "[" + DestinationAttributeIndex + "]";
                }
                return name;
            }
        }
        /// <summary>
        /// This is a parent hierarchy of this mapping. This is updated when mappings are saved. A root attribute
        /// would have no parents. 
        /// </summary>
        private string _parentHierarchy;

        /// <summary>
        /// This is a parent hierarchy of this mapping. This is updated when mappings are saved. A root attribute
        /// would have no parents. 
        /// </summary>
        public string ParentHierarchy
        {
            get => _parentHierarchy;
            set => _parentHierarchy = value;
        }
        /// <summary>
        /// Take hashcode of the text Equals compares.
        /// </summary>
        /// <returns></returns>
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

        /// <summary>
        /// Return a string that makes it human-readable.
        /// </summary>
        /// <returns></returns>
		public override string ToString()
		{
			// Every part falls back to "UNSET", so this works on a partly loaded mapping, and
			// Equals depends on that.
			return $"{{Mapping {MappingDocument?.MappingDocumentId.ToString() ?? "UNSET"}:{(DestinationAttribute != null ? DestinationAttribute.Name : "UNSET")} on {(SourceAttribute != null ? SourceAttribute.Name : "UNSET")} using {(Rule != null ? Rule.Name : "UNSET")}";
		}

        /// <summary>
	    /// Define Equals and pick a decent comparison
	    /// </summary>
	    /// <param name="obj"></param>
	    /// <returns></returns>
		public override bool Equals(object obj)
		{
			if ((null == obj) || (GetType() != obj.GetType()))
			{
				return false;
			}

			// Two mappings are equal when their ToString texts match, so different mappings with
			// the same document, destination, source and rule names compare equal. GetHashCode
			// hashes the same text, so equal mappings hash alike.
			return this.ToString() == obj.ToString();
		}

        /// <summary>
	    /// Validate the rule's parameters against the rule's input parameters list.
	    /// </summary>
	    /// <param name="columnName"></param>
	    /// <returns></returns>
		public override string this[string columnName]
		{
			get
			{
				string error = null;

				switch (columnName)
				{
					// Only RuleParameters is validated; every other column returns null and clears
					// its entry.
					case "RuleParameters":
						error = HasValidParameters();
						break;
				}

				// PropertyErrors holds only columns that currently fail, so a column that passes
				// is removed again. IsError is raised on every lookup, even when nothing changed.
				if (!string.IsNullOrEmpty(error))
				    PropertyErrors[columnName] = error;
				else PropertyErrors.Remove(columnName);

				NotifyPropertyChanged("IsError");

				return error;
			}
		}

        /// <summary>
	    /// This validates the rule parameters entered against the rule input parameters.
	    /// </summary>
	    /// <returns></returns>
		private string HasValidParameters()
		{
			string error = "";

		    string[] parameters = null;
		    
            // A null parameter string is never validated and gives an empty error, which the
            // indexer treats as no error.
            if (RuleParameters != null)
			{
				// Parameters are separated by character 30, not by a comma or semicolon, so a
				// value can hold ordinary punctuation. Two parameters "a" and "b" arrive as "a" +
				// (char)30 + "b" and split into 2 entries, which must equal
				// Rule.InputParametersList.Count().
				parameters = RuleParameters.Split((char) 30);
				// Rule is dereferenced without a null check, so validating non-null parameters
				// needs Rule set first. An empty string still splits into one empty entry and is
				// counted as one parameter.
				if (parameters.Length != Rule.InputParametersList.Count())
				{
					error = "This rule requires " + Rule.InputParametersList.Count() + " parameters. You entered " + parameters.Length + ".";
				}

				// The empty-value check runs after the count check and overwrites its message, so
				// only the last error found is returned. A doubled separator such as "a" +
				// (char)30 + (char)30 + "b" yields an empty middle entry.
				foreach (var item in parameters)
				{
					if (item == "")
					{
						// An intended empty value has to be typed as two single quotes, because a
						// truly empty entry is always treated as an error.
						error = "The value in one of the parameters is empty. When use of empty string is intended, enter ''.";
					}
				}
			}

			return error;
		}
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace TalteLio.Domain.Model
{
    /// <summary>
    /// A mapping rule (copy, constant, substring, ...). InputParameters holds the rule's input
    /// parameters as a JSON array of InputParam, e.g.
    /// [{"Name":"Start","Description":"First position","IsOptional":false}]; a mapping passes one
    /// value per parameter (Mapping.RuleParameters). Equality and hashing go by RuleId alone.
    /// </summary>
    public class Rule : UpdatedByBaseModel, INoun
    {
        private Guid _ruleId = Guid.Empty;
        private string _name;
        private string _description;
        private string _details;
        private string _inputParameters;

        public Guid RuleId { get { return _ruleId; } set { _ruleId = value; } }
        public string Name { get { return _name; } set { _name = value; NotifyPropertyChanged("Name"); } }
        public string Description { get { return _description; } set { _description = value; NotifyPropertyChanged("Description"); } }
        public string Details { get { return _details; } set { _details = value; NotifyPropertyChanged("Details"); } }
        public string InputParameters
        {
            get { return _inputParameters; }
            set
            {
                _inputParameters = value;
                NotifyPropertyChanged("InputParameters");
                NotifyPropertyChanged("HasParameters");
            }
        }

        [IgnoreDataMember]
        public bool HasParameters { get { return InputParametersList.Any(); } }

        /// <summary>
        /// The parameters InputParameters describes; empty when it is null or blank.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<InputParam> InputParametersList
        {
            get
            {
                if (string.IsNullOrWhiteSpace(InputParameters))
                {
                    return new List<InputParam>();
                }
                return JsonConvert.DeserializeObject<List<InputParam>>(InputParameters) ?? new List<InputParam>();
            }
        }

        public override string ToString() { return Name; }
        public override int GetHashCode() { return RuleId.GetHashCode(); }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            return RuleId == ((Rule)obj).RuleId;
        }
    }
}

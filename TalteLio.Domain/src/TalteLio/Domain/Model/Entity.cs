using System;
using System.Collections.ObjectModel;

namespace TalteLio.Domain.Model
{
    /// <summary>
    /// A data structure inside a context: its attributes, format and sample messages. Entities
    /// are also the types that attributes refer to (Attribute.EntityType). Equality and hashing
    /// go by EntityId alone.
    /// </summary>
    public class Entity : UpdatedByBaseModel, INounAndContext
    {
        private Guid _entityId = Guid.Empty;
        private string _name;
        private string _description;
        private Context _context;
        private EntityFormat _entityFormat;
        private bool _isRootType;
        private ObservableCollection<Attribute> _attributes;
        private ObservableCollection<SampleEntity> _sampleEntities;

        public Entity()
        {
            _attributes = new ObservableCollection<Attribute>();
            _sampleEntities = new ObservableCollection<SampleEntity>();
        }

        public Guid EntityId { get { return _entityId; } set { _entityId = value; } }
        public string Name { get { return _name; } set { _name = value; if (value != null) { NotifyPropertyChanged("Name"); NotifyPropertyChanged("UniqueName"); } } }
        public string Description { get { return _description; } set { _description = value; if (value != null) NotifyPropertyChanged("Description"); } }
        public Guid ContextId { get; set; }
        public Context Context
        {
            get { return _context; }
            set
            {
                _context = value;
                if (value != null)
                {
                    NotifyPropertyChanged("Context");
                    NotifyPropertyChanged("UniqueName");
                }
            }
        }

        /// <summary>
        /// Context name and entity name, e.g. "Sales: Order"; "n/a" stands for a missing context.
        /// </summary>
        public string UniqueName { get { return (Context == null ? "n/a" : Context.Name) + ": " + Name; } }

        public EntityFormat EntityFormat { get { return _entityFormat; } set { _entityFormat = value; if (value != null) NotifyPropertyChanged("EntityFormat"); } }
        public bool IsRootType { get { return _isRootType; } set { _isRootType = value; NotifyPropertyChanged("IsRootType"); } }
        public ObservableCollection<Attribute> Attributes { get { return _attributes; } set { _attributes = value; if (value != null) NotifyPropertyChanged("Attributes"); } }
        public ObservableCollection<SampleEntity> SampleEntities { get { return _sampleEntities; } set { _sampleEntities = value; if (value != null) NotifyPropertyChanged("SampleEntities"); } }

        public override string ToString() { return Name; }
        public override int GetHashCode() { return EntityId.GetHashCode(); }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            // Entities not saved yet have no id: each is only itself.
            if (EntityId == Guid.Empty) return ReferenceEquals(this, obj);
            return EntityId == ((Entity)obj).EntityId;
        }
    }
}

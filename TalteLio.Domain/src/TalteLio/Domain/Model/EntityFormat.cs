namespace TalteLio.Domain.Model
{
    /// <summary>
    /// Layout of an entity's data; the names are the EntityFormatType constants.
    /// </summary>
    public class EntityFormat : BaseModel
    {
        private string _name;

        public string Name { get { return _name; } set { _name = value; NotifyPropertyChanged("Name"); } }

        public override string ToString() { return Name; }
    }
}

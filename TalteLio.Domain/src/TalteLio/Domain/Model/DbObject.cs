/*
 * Plain holder pairing an object name with its DbObjectType, with no logic or validation.
 */
namespace TalteLio.Domain.Model
{
    public class DbObject
    {
        string _name;
        public DbObjectType DbObjectType;

        public DbObject()
        {
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}

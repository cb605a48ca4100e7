/*
 * Describes a vendor by numeric id and name; equality and hashing use only DbVendorId, so
 * instances sharing an id but differing in name are equal and hash alike.
 */
namespace TalteLio.Domain.Model
{
    public class DbVendor 
    {
        private int _dbVendorId;
        private string _name;

        public DbVendor() 
        {
        }

        public int DbVendorId
        {
            get { return _dbVendorId; }
            set { _dbVendorId = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override int GetHashCode()
        {
            return DbVendorId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null or an object of any other type gives false.
            if (obj is DbVendor)
            {
                if (((DbVendor)obj).DbVendorId == this.DbVendorId)
                {
                    return true;
                }
            }

            return false;
        }

    }
}

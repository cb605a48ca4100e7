/*
 * Represents an image with a name, raw bytes and a link to a Context, whose equality and hash
 * depend only on ImageId. The Context, Name and Data setters raise change notifications through
 * the inherited NotifyPropertyChanged, but only for non-null values; the ImageId and ContextId
 * setters raise none.
 */
using System;

namespace TalteLio.Domain.Model
{
    public class Image : UpdatedByBaseModel
    {
        private Context _context;
        private string _name;
        private byte[] _data;
        /// <summary>
        /// Starts as Guid.Empty, so all new images compare equal and share a hash code until an id
        /// is assigned.
        /// </summary>
        private Guid _imageId = Guid.Empty;
        private Guid _ContextId;

        public Image()
        {
        }

        public Guid ImageId
        {
            get { return _imageId; }
            set { _imageId = value; }
        }

        public Guid ContextId
        {
            get { return _ContextId; }
            set { _ContextId = value; }
        }

        public Context Context
        {
            get { return _context; }
            set
            {
                _context = value;
                // Assigning null clears the reference without notifying. A non-null value also
                // announces ContextId, although _ContextId itself is left unchanged here.
                if (value != null)
                {
                    NotifyPropertyChanged("ContextId");
                    NotifyPropertyChanged("Context");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                if (_name != null)
                {
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public byte[] Data
        {
            get { return _data; }
            set
            {
                _data = value;
                if (_data != null)
                {
                    NotifyPropertyChanged("Data");
                }
            }
        }

        #region IdentifiableBase

        /// <summary>
        /// Agrees with Equals by using only ImageId. Changing ImageId while the image sits in a
        /// hashed collection leaves it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return ImageId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Requires the exact runtime type, so a subclass instance never equals a plain Image
            // with the same id.
            if (obj == null || GetType() != obj.GetType()) return false;
            return ImageId == ((Image)obj).ImageId;
        }

        #endregion

    }
}

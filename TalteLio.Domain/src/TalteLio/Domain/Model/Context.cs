/*
 * Holds a named context that belongs to a subscription, with a description and a user-defined
 * flag. The setters for Name, Description, IsUserDefinedType and Subscription raise change
 * notifications, while the two id setters raise none. Equality and hashing rest only on ContextId.
 * The string indexer validates one column at a time and keeps PropertyErrors in step with the
 * result.
 */
using System;
using System.Runtime.Serialization;

namespace TalteLio.Domain.Model
{
    public class Context : UpdatedByBaseModel, INoun
    {
        /// <summary>
        /// Starts as Guid.Empty, so two contexts that have no id assigned compare equal.
        /// </summary>
        private Guid _contextId = Guid.Empty;
        private string _name;
        private string _description;
        private bool _isUserDefinedType = false;
        private Subscription _subscription;
        private Guid _subscriptionId;

        public Context() { /* default */ }

        public Guid ContextId { get { return _contextId; } set { _contextId = value; } }
        public string Name { get { return _name; } set { _name = value; NotifyPropertyChanged("Name"); } }
        public string Description
        {
            get { return _description; }
            // Assigning null still stores the value but raises no change notification.
            set { _description = value; if (value != null) NotifyPropertyChanged("Description"); }
        }
        public bool IsUserDefinedType { get { return _isUserDefinedType; } set { _isUserDefinedType = value; NotifyPropertyChanged("IsUserDefinedType"); } }
        public Guid SubscriptionId { get { return _subscriptionId; } set { _subscriptionId = value; } }
        /// <summary>
        /// Kept out of data-contract serialization; the link is still carried by SubscriptionId.
        /// </summary>
        [IgnoreDataMember]
        public Subscription Subscription { get { return _subscription; } set { _subscription = value; if (value != null) NotifyPropertyChanged("Subscription"); } }

        #region Base Overrides

        public override string ToString()
        {
            // Returns null when no name has been set.
            return _name;
        }

        /// <summary>
        /// Only "Name" is validated; any other column yields null and removes that column's entry
        /// from PropertyErrors.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                string returnValue = null;
                switch (columnName)
                {
                    case "Name":
                        returnValue = this.ValidateNotEmpty(columnName, this.Name);
                        break;
                }
                if (!string.IsNullOrEmpty(returnValue))
                    this.PropertyErrors[columnName] = returnValue;
                else
                    this.PropertyErrors.Remove(columnName);

                // Raised on every read, even when the error set did not change.
                NotifyPropertyChanged("PropertyErrors");
                return returnValue;
            }
        }

        /// <summary>
        /// Hash and equality use only ContextId, so changing the id of a context already held as a
        /// dictionary key or set member will lose it.
        /// </summary>
        public override int GetHashCode()
        {
            return ContextId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The exact-type check means a derived instance never equals a plain Context with the
            // same id.
            if (obj == null || GetType() != obj.GetType()) return false;
            return ContextId == ((Context)obj).ContextId;
        }

        #endregion
    }
}

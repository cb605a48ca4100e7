/*
 * Plain mutable data holder for a subscription: an identifier, a reference string, a product name
 * and object, an expiry time and a list of contexts. Each property reads or writes its backing
 * field with no checks.
 */
using System;
using System.Collections.ObjectModel;

namespace TalteLio.Domain.Model
{
	public class Subscription
    {
	    public Subscription()
	    {
            // Field initializers run before this body, so without this line Contexts would start
            // as null.
            _contexts = new ObservableCollection<Context>();
	    }

        Guid _subscriptionId = Guid.Empty;
        public Guid SubscriptionId
        {
            get { return _subscriptionId; }
            set { _subscriptionId = value; }
        }
        
        ObservableCollection<Context> _contexts = null;
        string _subscriptionRef;
        public string SubscriptionRef
        {
            get { return _subscriptionRef; }
            set { _subscriptionRef = value; }
        }
        
        string _productName;
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }
        
        Product _product;
        /// <summary>
        /// Not linked to ProductName; setting one leaves the other unchanged.
        /// </summary>
        public Product Product
        {
            get { return _product; }
            set { _product = value; }
        }
        
        /// <summary>
        /// Defaults to DateTime.MinValue when never set; its Kind is not checked.
        /// </summary>
        DateTime _expiryDateUtc;
        public DateTime ExpiryDateUtc
        {
            get { return _expiryDateUtc; }
            set { _expiryDateUtc = value; }
        }
        
        public ObservableCollection<Context> Contexts
        {
            get { return _contexts; }
            set { _contexts = value; }
        }
    }
}

/*
 * Holds one name/value property that belongs to a test endpoint. The property links to its
 * endpoint both by the TestEndpointId key and by a TestEndpoint reference, and the class inherits
 * from UpdatedByBaseModel and implements INoun.
 */
#region

using System;
using System.Runtime.Serialization;

#endregion

namespace TalteLio.Domain.Model
{
    public class TestEndpointProperty : UpdatedByBaseModel, INoun
    {
        /// <summary>
        /// Starts as Guid.Empty until an identifier is assigned.
        /// </summary>
        private Guid _testEndpointPropertyId = Guid.Empty;
        private string _name;
        private string _value;
        private Guid _testEndpointId;
        private TestEndpoint _testEndpoint;

        public TestEndpointProperty()
        {
        }
        public Guid TestEndpointPropertyId
        {
            get { return _testEndpointPropertyId; }
            set { _testEndpointPropertyId = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        public Guid TestEndpointId
        {
            get { return _testEndpointId; }
            set { _testEndpointId = value; }
        }
        /// <summary>
        /// Data contract serialization leaves this reference out, so a serialized property carries
        /// its endpoint link only through TestEndpointId.
        /// </summary>
        [IgnoreDataMember]
        public TestEndpoint TestEndpoint
        {
            get { return _testEndpoint; }
            set { _testEndpoint = value; }
        }
    }
}

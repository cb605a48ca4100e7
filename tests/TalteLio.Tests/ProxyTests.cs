using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using TalteLio.DataLayer;
using TalteLio.Domain.Model;
using TalteLio.Services;
using Xunit;
using Attribute = TalteLio.Domain.Model.Attribute;

namespace TalteLio.Tests
{
    /// <summary>
    /// The data jobs the screens rest on, through the real Proxy and sign-in against the web API
    /// stand-in. The server is shared, so each test names what it saves uniquely.
    /// </summary>
    [Collection("WebApi")]
    public class ProxyTests
    {
        private readonly Proxy _proxy;
        private readonly Context _context;
        private readonly string _tag = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ProxyTests(WebApiFixture fixture)
        {
            _proxy = fixture.Proxy;
            _context = _proxy.GetContext(SystemContexts.Default);
        }

        private Attribute Attr(string name, Guid dataTypeId, Entity entityType = null) =>
            new Attribute { Name = name, DataType = _proxy.GetDataType(dataTypeId), EntityType = entityType, EntityTypeId = entityType?.EntityId };

        private Entity SaveEntity(string name, bool isRoot, params Attribute[] attributes) =>
            _proxy.SaveEntity(new Entity { Name = name + _tag, Context = _context, ContextId = _context.ContextId, IsRootType = isRoot, Attributes = new ObservableCollection<Attribute>(attributes) });

        [Fact]
        public void EntitiesSaveWithAttributesAndReadBackByIdAsRootsAsATreeAndDelete()
        {
            var address = SaveEntity("Address", false, Attr("Street", SystemDataType.String), Attr("Zip", SystemDataType.Int));
            var customer = SaveEntity("Customer", true, Attr("Name", SystemDataType.String), Attr("Home", SystemDataType.Entity, address));
            Assert.NotEqual(Guid.Empty, customer.EntityId);
            Assert.All(customer.Attributes, a => Assert.NotEqual(Guid.Empty, a.AttributeId));
            Assert.False(customer.IsDirty);

            var read = _proxy.GetEntity(customer.EntityId);
            Assert.Equal(new[] { "Name", "Home" }, read.Attributes.Select(a => a.Name));
            Assert.Equal(new[] { SystemDataType.String, SystemDataType.Entity }, read.Attributes.Select(a => a.DataTypeId));
            Assert.Equal(address.EntityId, read.Attributes[1].EntityTypeId);
            Assert.False(read.IsDirty);

            var roots = _proxy.GetRootEntities();
            Assert.Contains(customer, roots);
            Assert.DoesNotContain(address, roots);
            Assert.Contains(address, _proxy.GetEntities());

            var tree = _proxy.GetEntityAttributesTree(customer.EntityId);
            Assert.Equal(new[] { "Name", "Home", "Street", "Zip" }, tree.Select(a => a.Name));
            Assert.Equal(new[] { null, null, "Home", "Home" }, tree.Select(a => a.ParentHierarchy));
            var under = _proxy.GetEntityAttributesTree(address.EntityId, read.Attributes[1].HierarchicalName);
            Assert.Equal(new[] { "Street", "Zip" }, under.Select(a => a.Name));
            Assert.All(under, a => Assert.Equal("Home", a.ParentHierarchy));

            Assert.True(_proxy.DeleteEntity(customer.EntityId));
            Assert.DoesNotContain(customer, _proxy.GetEntities());
        }
    }
}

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
        /// <summary>
        /// Eight hex characters of a Guid keep saved names apart on the shared server.
        /// </summary>
        private readonly string _tag = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ProxyTests(WebApiFixture fixture)
        {
            _proxy = fixture.Proxy;
            // Saves go into the Default context unless a test creates its own.
            _context = _proxy.GetContext(SystemContexts.Default);
        }

        /// <summary>
        /// Entity-typed attributes name their type by both object and id. Other types leave both
        /// null.
        /// </summary>
        private Attribute Attr(string name, Guid dataTypeId, Entity entityType = null) =>
            new Attribute { Name = name, DataType = _proxy.GetDataType(dataTypeId), EntityType = entityType, EntityTypeId = entityType?.EntityId };

        /// <summary>
        /// Returns the server's copy, which carries the assigned ids.
        /// </summary>
        private Entity SaveEntity(string name, bool isRoot, params Attribute[] attributes) =>
            _proxy.SaveEntity(new Entity { Name = name + _tag, Context = _context, ContextId = _context.ContextId, IsRootType = isRoot, Attributes = new ObservableCollection<Attribute>(attributes) });

        [Fact]
        public void EntitiesSaveWithAttributesAndReadBackByIdAsRootsAsATreeAndDelete()
        {
            var address = SaveEntity("Address", true, Attr("Street", SystemDataType.String), Attr("Zip", SystemDataType.Int));
            var customer = SaveEntity("Customer", false, Attr("Name", SystemDataType.String), Attr("Home", SystemDataType.Entity, address));
            Assert.NotEqual(Guid.Empty, customer.EntityId);
            Assert.All(customer.Attributes, a => Assert.NotEqual(Guid.Empty, a.AttributeId));
            // The returned entity is the stored state, so it is not dirty.
            Assert.False(customer.IsDirty);

            var read = _proxy.GetEntity(customer.EntityId);
            Assert.Equal(new[] { "Name", "Home" }, read.Attributes.Select(a => a.Name));
            Assert.Equal(new[] { SystemDataType.String, SystemDataType.Entity }, read.Attributes.Select(a => a.DataTypeId));
            // OrderNumber follows the order the attributes were given, starting at 1.
            Assert.Equal(new[] { 1, 2 }, read.Attributes.Select(a => a.OrderNumber));
            Assert.Equal(address.EntityId, read.Attributes[1].EntityTypeId);
            Assert.False(read.IsDirty);

            var roots = _proxy.GetRootEntities();
            // Customer, saved with isRoot false, is listed among the roots, and Address, saved
            // with isRoot true, is not. GetEntities and GetEntityTypes hold both.
            Assert.Contains(customer, roots);
            Assert.DoesNotContain(address, roots);
            Assert.Contains(address, _proxy.GetEntities());
            Assert.Contains(address, _proxy.GetEntityTypes());
            Assert.Contains(customer, _proxy.GetEntityTypes());

            var tree = _proxy.GetEntityAttributesTree(customer.EntityId);
            // The entity's own attributes come first, then those of the Home type. ParentHierarchy
            // names the attribute they hang under.
            Assert.Equal(new[] { "Name", "Home", "Street", "Zip" }, tree.Select(a => a.Name));
            Assert.Equal(new[] { null, null, "Home", "Home" }, tree.Select(a => a.ParentHierarchy));
            // Asking for Address under Home's hierarchical name yields the same parent label.
            var under = _proxy.GetEntityAttributesTree(address.EntityId, read.Attributes[1].HierarchicalName);
            Assert.Equal(new[] { "Street", "Zip" }, under.Select(a => a.Name));
            Assert.All(under, a => Assert.Equal("Home", a.ParentHierarchy));

            Assert.True(_proxy.DeleteEntity(customer.EntityId));
            Assert.DoesNotContain(customer, _proxy.GetEntities());
        }
        [Fact]
        public void MappingDocumentsSaveWithMappingsAndReadBackListAndDelete()
        {
            var source = SaveEntity("Source", true, Attr("Id", SystemDataType.Int), Attr("Label", SystemDataType.String));
            var destination = SaveEntity("Target", true, Attr("Key", SystemDataType.Int), Attr("Text", SystemDataType.String));
            // For a document not yet saved (Guid.Empty), one mapping is proposed per destination
            // attribute, each with the empty rule.
            var mappings = _proxy.GetMappings(Guid.Empty, destination.EntityId);
            Assert.Equal(new[] { "Key", "Text" }, mappings.Select(m => m.DestinationAttribute.Name));
            Assert.All(mappings, m => Assert.Equal(StaticRules.EmptyRuleId, m.Rule.Name));
            // Both the source object and its id are set on the mapping.
            mappings[0].SourceAttribute = source.Attributes[0];
            mappings[0].SourceAttributeId = source.Attributes[0].AttributeId;
            mappings[0].Rule = _proxy.GetRule("Copy");

            var saved = _proxy.SaveMappingDocument(new MappingDocument
            {
                Name = "Orders" + _tag, Context = _context, SourceEntity = source, DestinationEntity = destination,
                Mappings = new ObservableCollection<Mapping>(mappings)
            });
            Assert.NotEqual(Guid.Empty, saved.MappingDocumentId);
            Assert.False(saved.IsDirty);

            var read = _proxy.GetMappingDocument(saved.MappingDocumentId);
            Assert.Equal(saved.Name, read.Name);
            Assert.Equal(destination.EntityId, read.DestinationEntityId);
            var other = _proxy.SaveMappingDocument(new MappingDocument { Name = "Returns" + _tag, Context = _context, SourceEntity = source, DestinationEntity = destination });
            // GetMappingDocuments lists the latest saved first. Saving Returns puts it on top, and
            // resaving Orders brings that back to the top.
            Assert.Equal(other.MappingDocumentId, _proxy.GetMappingDocuments()[0].MappingDocumentId);
            _proxy.SaveMappingDocument(read);
            Assert.Equal(saved.MappingDocumentId, _proxy.GetMappingDocuments()[0].MappingDocumentId);

            var stored = _proxy.GetMappings(saved.MappingDocumentId, destination.EntityId);
            // The unmapped Text is stored too, with the empty rule and a null source.
            Assert.Equal(new[] { "Copy", StaticRules.EmptyRuleId }, stored.Select(m => m.Rule.Name));
            Assert.Equal(new Guid?[] { source.Attributes[0].AttributeId, null }, stored.Select(m => m.SourceAttributeId));
            // Each stored mapping has its own id.
            Assert.All(stored, m => Assert.NotEqual(Guid.Empty, m.MappingId));

            Assert.True(_proxy.DeleteMappingDocument(saved.MappingDocumentId));
            Assert.DoesNotContain(_proxy.GetMappingDocuments(), d => d.MappingDocumentId == saved.MappingDocumentId);
        }

        [Fact]
        public void AChangedReferenceIsStoredUnderItsObjectsId()
        {
            var first = SaveEntity("First", true, Attr("Id", SystemDataType.Int));
            var second = SaveEntity("Second", true, Attr("Code", SystemDataType.String));
            var document = _proxy.SaveMappingDocument(new MappingDocument { Name = "Moves" + _tag, Context = _context, SourceEntity = first, DestinationEntity = first });
            // Only the references change, not the id properties. The save must store the new
            // objects' ids.
            document.SourceEntity = second;
            document.DestinationEntity = second;
            var read = _proxy.GetMappingDocument(_proxy.SaveMappingDocument(document).MappingDocumentId);
            Assert.Equal(new[] { second.EntityId, second.EntityId }, new[] { read.SourceEntityId, read.DestinationEntityId });

            var holder = SaveEntity("Holder", true, Attr("Part", SystemDataType.Entity, first));
            // The same holds for an attribute's EntityType and for the entity's Context.
            holder.Attributes[0].EntityType = second;
            holder.Context = _proxy.GetContext("Project");
            var moved = _proxy.SaveEntity(holder);
            Assert.Equal(second.EntityId, moved.Attributes[0].EntityTypeId);
            Assert.Equal(holder.Context.ContextId, moved.ContextId);
        }

        [Fact]
        public void EachKeyIsAnsweredWithTheObjectItNamesAsNowStoredAndSavesNameTheSignedInUser()
        {
            var context = _proxy.CreateContext("Keys" + _tag);
            var added = new Attribute { Name = "Label", DataTypeId = SystemDataType.String };
            // Only DataTypeId is given, and the saved copy comes back with the DataType object
            // filled in.
            var saved = _proxy.SaveEntity(new Entity { Name = "Keyed" + _tag, ContextId = context.ContextId, Attributes = new ObservableCollection<Attribute> { added } });
            Assert.Equal("String", saved.Attributes[0].DataType.Name);

            context.Name = "Renamed" + _tag;
            _proxy.SaveContext(context);
            // Read back by the new context name, to show the rename was stored.
            var read = _proxy.GetEntity(saved.Name, context.Name);
            Assert.Equal(context.Name, read.Context.Name);
            Assert.Equal("Default", _proxy.GetDataType(SystemDataType.String).Context.Name);
            // UpdatedBy is the signed-in Windows user, written as domain\name.
            Assert.Equal(Environment.UserDomainName + "\\" + Environment.UserName, read.UpdatedBy.DisplayName);

            // Keys are answered at every depth, as publishing reads them; a self-typed attribute ends.
            read.EntityFormat = _proxy.GetEntityFormats()[0];
            read.Attributes.Add(new Attribute { Name = "Parent", DataTypeId = SystemDataType.Entity, EntityTypeId = read.EntityId });
            _proxy.SaveEntity(read);
            var document = _proxy.GetMappingDocument(_proxy.SaveMappingDocument(new MappingDocument { Name = "Deep" + _tag, Context = context, SourceEntity = read, DestinationEntity = read }).MappingDocumentId);
            // The document's entities come back with their nested objects filled, not only their
            // ids.
            Assert.Equal(context.Name, document.SourceEntity.Context.Name);
            Assert.Equal(read.EntityFormat.Name, document.SourceEntity.EntityFormat.Name);
            Assert.Equal(read.UpdatedBy.DisplayName, document.DestinationEntity.UpdatedBy.DisplayName);
        }

        [Fact]
        public void DataTypesAndRequirementsSaveListAndDelete()
        {
            var dataType = _proxy.SaveDataType(new DataType { Name = "Money" + _tag, IsUserDefinedType = true, ContextId = _context.ContextId });
            Assert.NotEqual(Guid.Empty, dataType.DataTypeId);
            Assert.Equal(dataType.Name, _proxy.GetDataType(dataType.Name).Name);
            var dataTypes = _proxy.GetDataTypes();
            Assert.Contains(dataType, dataTypes);
            // System data types are listed alongside user-defined ones.
            Assert.Contains(dataTypes, d => d.DataTypeId == SystemDataType.String);

            var included = _proxy.SaveRequirement(new Requirement { Name = "Latency" + _tag, UnitOfMeasurement = "ms", IsIncludedByDefault = true, Context = _context });
            var optional = _proxy.SaveRequirement(new Requirement { Name = "Volume" + _tag, UnitOfMeasurement = "rows", Context = _context });
            Assert.False(included.IsDirty);
            Assert.Equal("ms", _proxy.GetRequirement(included.RequirementId).UnitOfMeasurement);
            Assert.Contains(optional, _proxy.GetRequirements());
            var byDefault = _proxy.GetRequirementsIncludedByDefault();
            Assert.Contains(included, byDefault);
            // Only requirements flagged IsIncludedByDefault are in the default list.
            Assert.DoesNotContain(optional, byDefault);

            Assert.True(_proxy.DeleteDataType(dataType.DataTypeId));
            Assert.True(_proxy.DeleteRequirement(optional.RequirementId));
            Assert.DoesNotContain(dataType, _proxy.GetDataTypes());
            Assert.DoesNotContain(optional, _proxy.GetRequirements());
        }

        [Fact]
        public void ContextsCreateReadByNameAndIdListAndDelete()
        {
            var created = _proxy.CreateContext("Sales" + _tag);
            Assert.NotEqual(Guid.Empty, created.ContextId);
            Assert.Equal(created.ContextId, _proxy.GetContext(created.Name).ContextId);
            Assert.Equal(created.Name, _proxy.GetContext(created.ContextId).Name);
            var contexts = _proxy.GetContexts();
            Assert.Contains(contexts, c => c.ContextId == created.ContextId);
            // Built-in contexts are listed besides the ones created.
            Assert.Contains(contexts, c => c.ContextId == SystemContexts.BravetorPC);
            Assert.Contains(contexts, c => c.Name == "Project");
            Assert.Contains(contexts, c => c.Name == "Root");

            Assert.True(_proxy.DeleteContext(created.ContextId));
            Assert.DoesNotContain(_proxy.GetContexts(), c => c.ContextId == created.ContextId);
        }

        [Fact]
        public void RulesListCustomByNameSaveAndDelete()
        {
            Assert.Equal(SystemRules.Custom, _proxy.GetCustomRule().RuleId);
            Assert.Equal(SystemRules.Substring, _proxy.GetRule("Substring").RuleId);
            var empty = _proxy.GetRule(StaticRules.EmptyRuleId);
            Assert.False(empty.IsDirty);
            Assert.Contains(empty, _proxy.GetRules());

            var parameters = "[{\"Name\":\"Width\",\"Description\":\"Pad to\",\"IsOptional\":false}]";
            var saved = _proxy.SaveRule(new Rule { Name = "Pad" + _tag, Description = "Pads the value", InputParameters = parameters });
            Assert.NotEqual(Guid.Empty, saved.RuleId);
            // Read back by name, the rule still parses its stored parameter JSON.
            Assert.True(_proxy.GetRule(saved.Name).HasParameters);

            Assert.True(_proxy.DeleteRule(saved.RuleId));
            Assert.DoesNotContain(saved, _proxy.GetRules());
        }

        [Fact]
        public void ImagesSaveListByContextReadAndDelete()
        {
            var other = _proxy.CreateContext("Pictures" + _tag);
            var first = _proxy.SaveImage(new Image { Name = "Flow", Data = new byte[] { 1, 2, 3 }, ContextId = other.ContextId });
            var second = _proxy.SaveImage(new Image { Name = "Layout", Data = new byte[] { 4 }, ContextId = other.ContextId });
            // Images come back in saved order, limited to the given context.
            Assert.Equal(new[] { first, second }, _proxy.GetImages(other.ContextId));
            Assert.Equal(new byte[] { 1, 2, 3 }, _proxy.GetImage(first.ImageId).Data);
            var document = _proxy.SaveMappingDocument(new MappingDocument { Name = "Shots" + _tag, Context = other, ImageId = first.ImageId, Image = first });

            Assert.True(_proxy.DeleteImage(first));
            Assert.Equal(new[] { second }, _proxy.GetImages(other.ContextId));
            var read = _proxy.GetMappingDocument(document.MappingDocumentId);
            // Deleting an image clears the document's link to it, and the document itself remains.
            Assert.Null(read.ImageId);
            Assert.Null(read.Image);
        }

        [Fact]
        public void PublishedVersionsAreNumberedPerItemAndReadAsHistory()
        {
            var entity = SaveEntity("Invoice", true, Attr("Total", SystemDataType.Number), Attr("Due", SystemDataType.DateTime));
            var excel = _proxy.GetDocumentTypes().Single(t => t.Name == "Microsoft Excel");
            PublishedEntity Publish(string name) => _proxy.SavePublishVersion(new PublishedEntity
                { Entity = entity, EntityId = entity.EntityId, DocumentType = excel, DocumentFileName = "invoice.xlsx", VersionName = name });
            // Versions count from 1 per item, and each publish adds one.
            Assert.Equal(1, Publish("Draft").Version);
            Assert.Equal(2, Publish("Final").Version);
            var history = _proxy.GetPublishedEntityHistory(entity.EntityId).Cast<PublishedEntity>().ToList();
            Assert.Equal(new[] { "Draft", "Final" }, history.Select(h => h.VersionName));
            Assert.All(history, h => Assert.Equal(excel.DocumentTypeId, h.DocumentTypeId));

            var document = _proxy.SaveMappingDocument(new MappingDocument { Name = "Billing" + _tag, Context = _context, SourceEntity = entity, DestinationEntity = entity });
            var word = _proxy.GetDocumentTypes().Single(t => t.Name == "Word (2007+)");
            var published = _proxy.SavePublishVersion(new PublishedDocument { MappingDocumentId = document.MappingDocumentId, DocumentType = word, VersionName = "One" });
            Assert.Equal(1, published.Version);
            var documentHistory = _proxy.GetPublishedDocumentHistory(document.MappingDocumentId);
            Assert.Equal(new[] { "One" }, documentHistory.Cast<PublishedDocument>().Select(h => h.VersionName));
            // An unknown document id gives an empty history, not an error.
            Assert.Empty(_proxy.GetPublishedDocumentHistory(Guid.NewGuid()));
        }

        [Fact]
        public void SearchFindsSavedNamesOfTheKindsAsked()
        {
            var entity = SaveEntity("Parcel", true, Attr("Weight" + _tag, SystemDataType.Number), Attr("Sender", SystemDataType.String));
            _proxy.SaveRule(new Rule { Name = "Round " + _tag });
            var request = new SearchRequest { SearchQuery = _tag, DoIncludeEntities = true, DoIncludeAttributes = true };

            var found = _proxy.GetSearchResults(request);
            // Entities come before attributes. The rule also holds the tag but is not listed,
            // since rules were not asked for.
            Assert.Equal(new[] { "Entity", "Attribute" }, found.Select(r => r.Type));
            Assert.Equal(new[] { entity.EntityId, entity.Attributes[0].AttributeId }, found.Select(r => r.Id));

            request.DoMatchWholeWordOnly = true;
            // The entity and attribute names only end in the tag, so they no longer match. The
            // rule "Round <tag>" holds it as a whole word.
            Assert.Empty(_proxy.GetSearchResults(request));
            request.DoIncludeRules = true;
            request.ContextId = _context.ContextId;
            Assert.Equal("Rule", _proxy.GetSearchResults(request).Single().Type);
            request.DoMatchCase = true;
            request.SearchQuery = _tag.ToLowerInvariant();
            // The tag begins with an upper-case T, so its lower-case form fails once case counts.
            Assert.Empty(_proxy.GetSearchResults(request));
        }

        [Fact]
        public void TestEndpointsSaveListByEntityAndDelete()
        {
            var entity = SaveEntity("Quote", true, Attr("Price", SystemDataType.Number), Attr("Currency", SystemDataType.String));
            TestEndpoint Save(string name) => _proxy.SaveTestEndpoint(new TestEndpoint
            {
                Name = name, EntityId = entity.EntityId, Url = "http://127.0.0.1/quotes", Method = "POST",
                Properties = new ObservableCollection<TestEndpointProperty> { new TestEndpointProperty { Name = "Accept", Value = "application/json" } }
            });
            var first = Save("Create");
            var second = Save("Update");
            var listed = _proxy.GetTestEndpoints(entity.EntityId);
            // Endpoints are listed in saved order, each with its properties.
            Assert.Equal(new[] { first.TestEndpointId, second.TestEndpointId }, listed.Select(e => e.TestEndpointId));
            Assert.Equal("Accept", listed[0].Properties.Single().Name);

            Assert.True(_proxy.DeleteEndpoint(first));
            Assert.Equal(new[] { "Update" }, _proxy.GetTestEndpoints(entity.EntityId).Select(e => e.Name));
        }

        [Fact]
        public void AnIdTheServerDoesNotHoldDeletesNothingAndFailsToRead()
        {
            var unknown = Guid.NewGuid();
            // Deleting an unknown id answers false, while reading one throws HttpRequestException.
            Assert.False(_proxy.DeleteEntity(unknown));
            Assert.False(_proxy.DeleteRule(unknown));
            Assert.Throws<HttpRequestException>(() => _proxy.GetEntity(unknown));
            Assert.Throws<HttpRequestException>(() => _proxy.GetMappingDocument(unknown));
        }

        [Fact]
        public void ObjectQueryFactoryPicksTheQueryOfTheVendor()
        {
            Assert.IsType<SqlServerObjectQuery>(DbObjectQueryFactory.GetDbObjectQuery(_proxy, DBVendor.SQLServer));
            Assert.IsType<OracleObjectQuery>(DbObjectQueryFactory.GetDbObjectQuery(_proxy, DBVendor.Oracle));
            // There is no object query for MySQL, so the factory returns null.
            Assert.Null(DbObjectQueryFactory.GetDbObjectQuery(_proxy, DBVendor.MYSQL));
        }
    }
}

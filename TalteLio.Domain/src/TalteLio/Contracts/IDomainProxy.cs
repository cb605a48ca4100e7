using System;
using System.Collections.Generic;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using TalteLio.Domain.Model;
using Attribute = TalteLio.Domain.Model.Attribute;

namespace TalteLio.Contracts
{
    /// <summary>
    /// The client's access to the domain data held by the web API (implemented by Services.Proxy).
    /// </summary>
    public interface IDomainProxy
    {
        UserInfo User { get; }
        List<Entity> GetEntities();
        List<Entity> GetRootEntities();
        List<Entity> GetEntityTypes();
        List<EntityFormat> GetEntityFormats();
        EntityFormat GetEntityFormat(string name);
        Entity GetEntity(Guid entityId);
        /// <summary>
        /// Overload without a parent hierarchy. The next one also takes a parentHierarchy string.
        /// </summary>
        List<Attribute> GetEntityAttributesTree(Guid entityId);
        List<Attribute> GetEntityAttributesTree(Guid entityId, string parentHierarchy);
        /// <summary>
        /// Looks up by name within a context, where the overload above looks up by id.
        /// </summary>
        Entity GetEntity(string name, string context);
        List<MappingDocument> GetMappingDocuments();
        List<DocumentType> GetDocumentTypes();
        MappingDocument GetMappingDocument(Guid mappingDocumentId);
        List<IPublishedItem> GetPublishedDocumentHistory(Guid mappingDocumentId);
        List<IPublishedItem> GetPublishedEntityHistory(Guid entityId);
        List<Context> GetContexts();
        List<Requirement> GetRequirements();
        List<Requirement> GetRequirementsIncludedByDefault();
        List<DataType> GetDataTypes();
        Rule GetRule(string ruleName);
        List<SearchResponse> GetSearchResults(SearchRequest request);
        List<Rule> GetRules();
        bool DeleteRule(Guid ruleId);
        /// <summary>
        /// Takes a second id, destinationEntityIdIfNewDoc, alongside the document id.
        /// </summary>
        List<Mapping> GetMappings(Guid mappingDocumentId, Guid destinationEntityIdIfNewDoc);
        Entity SaveEntity(Entity entity);
        MappingDocument SaveMappingDocument(MappingDocument mappingDocument);
        PublishedEntity SavePublishVersion(PublishedEntity publishEntity);
        /// <summary>
        /// Overloaded on the published item type, PublishedEntity or PublishedDocument.
        /// </summary>
        PublishedDocument SavePublishVersion(PublishedDocument publishDocument);
        bool DeleteEntity(Guid entityId);
        bool DeleteMappingDocument(Guid mappingDocumentId);
        ICollection<Rule> SaveRules(ICollection<Rule> rules);
        Rule SaveRule(Rule rule);
        /// <summary>
        /// CreateContext and GetContext both take a name. One creates a context and the other looks
        /// one up.
        /// </summary>
        Context CreateContext(string name);
        Context GetContext(string name);
        Context GetContext(Guid contextId);
        Context SaveContext(Context context);
        bool DeleteContext(Guid contextId);
        Requirement GetRequirement(Guid requirementId);
        Requirement SaveRequirement(Requirement requirement);
        bool DeleteRequirement(Guid requirementId);
        /// <summary>
        /// GetDataType has three overloads, by id, by name, and by vendor plus vendor-specific type
        /// name.
        /// </summary>
        DataType GetDataType(Guid dataTypeId);
        DataType GetDataType(string name);
        DataType SaveDataType(DataType dataType);
        bool DeleteDataType(Guid dataTypeId);
        List<TestEndpoint> GetTestEndpoints(Guid entityId);
        TestEndpoint SaveTestEndpoint(TestEndpoint endpoint);
        bool DeleteEndpoint(TestEndpoint endpoint);
        List<Image> GetImages(Guid contextId);
        Image GetImage(Guid imageId);
        User GetUser(Guid userId);
        Image SaveImage(Image image);
        bool DeleteImage(Image image);
        DataType GetDataType(DbVendor vendor, string vendorDataType);
        DbVendor GetVendor(string vendorName);
        Rule GetCustomRule();
    }
}

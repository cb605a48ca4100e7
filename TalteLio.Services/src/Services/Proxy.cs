/*
 * A client wrapper that serves the domain model over a web API: every public method builds a URL
 * under the configured base address, sends an HTTP request and turns the JSON reply into model
 * objects with Json.NET. Most calls go through the private DoGet, DoPost and DoDelete helpers,
 * which ask the injected authenticator for a header before each request, send it, block on the
 * result, and throw when the status is not a success. Four save methods (requirements, data types,
 * test endpoints, images) build their own POST and take the header from the authenticator's
 * current AuthenticationResult instead. The base address and the authenticator are the only state,
 * both set once in the constructor. Single objects returned by fetch or save usually have IsDirty
 * cleared, so callers get them as unmodified.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using Attribute = TalteLio.Domain.Model.Attribute;
using HttpMethod = System.Net.Http.HttpMethod;

namespace TalteLio.Services
{
    /// <summary>
    /// Implements IDomainProxy by mapping each domain operation to one REST call. Every call blocks
    /// on .Result, so a failed request surfaces as an AggregateException wrapping the
    /// HttpRequestException or other task error.
    /// </summary>
    public class Proxy : IDomainProxy
    {
        /// <summary>
        /// Supplies the Authorization header value for each request and the user info exposed by
        /// User. It is assigned only in the constructor.
        /// </summary>
        private IAuthenticator _authenticator;
        /// <summary>
        /// Base address for every URL, read from the "webApiUrl" app setting. If the setting is
        /// absent the field stays null, String.Format renders it as an empty string, and URLs then
        /// begin with "/api/...".
        /// </summary>
        private string webApiSite;

        /// <summary>
        /// The authenticator must be non-null, because Authenticate is called on it here and again
        /// in each helper.
        /// </summary>
        public Proxy(IAuthenticator authenticator)
        {
            _authenticator = authenticator;
            // The setting is read twice: once for the null check and once for the value. Only a
            // present key overwrites the field.
            if (ConfigurationManager.AppSettings["webApiUrl"] != null)
                webApiSite = ConfigurationManager.AppSettings["webApiUrl"];

            // Runs one authentication at construction and discards the return value. This lets
            // User and the four direct-POST save methods read AuthenticationResult before any
            // helper-based call has run.
            _authenticator.Authenticate();

        }

        /// <summary>
        /// Returns null rather than throwing when there is no authenticator or no authentication
        /// result yet. Otherwise it returns the UserInfo held by the result.
        /// </summary>
        public UserInfo User
        { get {return _authenticator != null && _authenticator.AuthenticationResult != null ? _authenticator.AuthenticationResult.UserInfo : null;} }

        #region Methods

        #region Entity

        #region getters

        /// <summary>
        /// Fetches the full entity list. A JSON null reply yields a null list, not an empty one,
        /// and no IsDirty flags are reset on list items here.
        /// </summary>
        public List<Entity> GetEntities()
        {
            var response = DoGet(String.Format("{0}/api/Entities", webApiSite));
            var lstEntities = JsonConvert.DeserializeObject<List<Entity>>(response);
            return lstEntities;
        }

        /// <summary>
        /// Returns all Root Entities
        /// </summary>
        public List<Entity> GetRootEntities()
        {
            // Same endpoint as GetEntities, narrowed by the isRootOnly=true query flag.
            string response = DoGet(String.Format("{0}/api/Entities?isRootOnly=true", webApiSite));
            var lstEntities = JsonConvert.DeserializeObject<List<Entity>>(response);
            return lstEntities;
        }


        /// <summary>
        /// Entity types come back as plain Entity objects from their own endpoint.
        /// </summary>
        public List<TalteLio.Domain.Model.Entity> GetEntityTypes()
        {
            string response = DoGet(String.Format("{0}/api/EntityTypes", webApiSite));
            var lstEntities = JsonConvert.DeserializeObject<List<TalteLio.Domain.Model.Entity>>(response);
            return lstEntities;
        }

        public List<EntityFormat> GetEntityFormats()
        {
            var response = DoGet(String.Format("{0}/api/EntityFormats", webApiSite));
            var lstEntityFormats = JsonConvert.DeserializeObject<List<EntityFormat>>(response);
            return lstEntityFormats;
        }

        /// <summary>
        /// The name is URL-encoded into the query string. A JSON null body deserializes to null
        /// and the IsDirty assignment then throws.
        /// </summary>
        public EntityFormat GetEntityFormat(string name)
        {
            var response = DoGet(String.Format("{0}/api/EntityFormats?name={1}", webApiSite, Uri.EscapeDataString(name)));
            var entityFormat = JsonConvert.DeserializeObject<EntityFormat>(response);
            entityFormat.IsDirty = false;
            return entityFormat;
        }

        /// <summary>
        /// The Guid is formatted in its default hyphenated form as the entityId query value.
        /// IsDirty is cleared after deserialization, so a JSON null reply throws a
        /// NullReferenceException here.
        /// </summary>
        public Entity GetEntity(Guid entityId)
        {
            

            var response = DoGet(String.Format("{0}/api/Entities?entityId={1}", webApiSite, entityId));
            var entity = JsonConvert.DeserializeObject<Entity>(response);
            entity.IsDirty = false;
            return entity;
        }

        /// <summary>
        /// With only an entity id, the attribute endpoint is queried without a parentHierarchy
        /// filter.
        /// </summary>
        public List<Attribute> GetEntityAttributesTree(Guid entityId)
        {
            var response = DoGet(String.Format("{0}/api/Attributes?entityId={1}", webApiSite, entityId));
            var attributes = JsonConvert.DeserializeObject<List<Attribute>>(response);
            return attributes;
        }
        /// <summary>
        /// Adds parentHierarchy to the query exactly as given. For example, entity e and hierarchy
        /// "A" produce "{base}/api/Attributes?entityId=e&amp;parentHierarchy=A".
        /// </summary>
        public List<Attribute> GetEntityAttributesTree(Guid entityId, string parentHierarchy)
        {
            var response = DoGet(String.Format("{0}/api/Attributes?entityId={1}&parentHierarchy={2}", webApiSite, entityId, parentHierarchy));
            var attributes = JsonConvert.DeserializeObject<List<Attribute>>(response);
            return attributes;
        }

        /// <summary>
        /// Looks an entity up by name within a context. Both values are inserted into the query
        /// string as given, unlike GetEntityFormat, which escapes its name.
        /// </summary>
        public Entity GetEntity(string name, string context)
        {

            var response = DoGet(String.Format("{0}/api/Entities?name={1}&context={2}", webApiSite, name, context));
            var entity = JsonConvert.DeserializeObject<Entity>(response);
            entity.IsDirty = false;
            return entity;
        }
        #endregion

        #region GetMappings

        /// <summary>
        /// Lists all mapping documents. Items keep whatever IsDirty value deserialization produced.
        /// </summary>
        public List<MappingDocument> GetMappingDocuments()
        {
            var response = DoGet(String.Format("{0}/api/MappingDocuments", webApiSite));
            var lstMapping = JsonConvert.DeserializeObject<List<MappingDocument>>(response);
            return lstMapping;
        }


        public List<DocumentType> GetDocumentTypes()
        {
            var response = DoGet(String.Format("{0}/api/DocumentTypes", webApiSite));
            var lstDoctype = JsonConvert.DeserializeObject<List<DocumentType>>(response);
            return lstDoctype;
        }

        /// <summary>
        /// Loads one mapping document and marks it clean. A JSON null reply makes the IsDirty
        /// assignment throw.
        /// </summary>
        public MappingDocument GetMappingDocument(Guid mappingDocumentId)
        {
            string request = String.Format("{0}/api/MappingDocuments?mappingDocumentId={1}", webApiSite, mappingDocumentId);
            var response = DoGet(request);
            MappingDocument md = JsonConvert.DeserializeObject<MappingDocument>(response);
            md.IsDirty = false;
            return md;
        }
        #endregion

        #region getpublisheditems

         /// <summary>
         /// The reply is read as concrete PublishedDocument items and then exposed through the
         /// IPublishedItem interface.
         /// </summary>
         public List<IPublishedItem> GetPublishedDocumentHistory(Guid mappingDocumentId)
         {
             string request = String.Format("{0}/api/PublishedItems?mappingDocumentId={1}", webApiSite, mappingDocumentId);
             var response = DoGet(request);
             var publisheddocuments = JsonConvert.DeserializeObject<List<PublishedDocument>>(response);
             // Cast only reinterprets the items, so the list has the same count and order as the
             // JSON array. A null deserialized list makes Cast throw ArgumentNullException.
             return publisheddocuments.Cast<IPublishedItem>().ToList();
         }

         /// <summary>
         /// Same shape as the document history, but keyed by entityId and read as PublishedEntity
         /// items.
         /// </summary>
         public List<IPublishedItem> GetPublishedEntityHistory(Guid entityId)
         {
             string request = String.Format("{0}/api/PublishedItems?entityId={1}", webApiSite, entityId);
             var response = DoGet(request);
             var publishedentities = JsonConvert.DeserializeObject<List<PublishedEntity>>(response);
             return publishedentities.Cast<IPublishedItem>().ToList();
         }
        #endregion

       
        #endregion

        #region Context

        /// <summary>
        /// Returns every context from the Contexts endpoint with no filter.
        /// </summary>
        public List<Context> GetContexts()
        {
            string request = String.Format("{0}/api/Contexts", webApiSite);
            var response = DoGet(request);
            var lstContext = JsonConvert.DeserializeObject<List<Context>>(response);
            return lstContext;
        }

        #endregion

        #region Requirement

        public List<Requirement> GetRequirements()
        {
            string request = String.Format("{0}/api/Requirements", webApiSite);
            var response = DoGet(request);
            var lstRequirements = JsonConvert.DeserializeObject<List<Requirement>>(response);
            return lstRequirements;
        }

        /// <summary>
        /// Uses the same Requirements endpoint as GetRequirements, restricted by
        /// isIncludedByDefaultOnly=true.
        /// </summary>
        public List<Requirement> GetRequirementsIncludedByDefault()
        {
            string request = String.Format("{0}/api/Requirements?isIncludedByDefaultOnly=true", webApiSite);
            var response = DoGet(request);
            var lstRequirements = JsonConvert.DeserializeObject<List<Requirement>>(response);
            return lstRequirements;
        }

        #endregion

        #region Data Type

        public List<DataType> GetDataTypes()
        {
            string request = String.Format("{0}/api/DataTypes", webApiSite);
            var response = DoGet(request);
            var lst = JsonConvert.DeserializeObject<List<DataType>>(response);
            return lst;
        }
        #endregion

        #region Rules

        /// <summary>
        /// Fetches one rule by name, with the name placed unescaped in the query. The returned rule
        /// is marked clean.
        /// </summary>
        public Rule GetRule(string ruleName)
        {
            string request = String.Format("{0}/api/Rules?ruleName={1}", webApiSite, ruleName);
            var response = DoGet(request);
            var rule = JsonConvert.DeserializeObject<Rule>(response);
            rule.IsDirty = false;
            return rule;
        }


        /// <summary>
        /// Search goes out as a POST, not a GET: the whole SearchRequest is serialized as the JSON
        /// body, and the reply is a list of SearchResponse.
        /// </summary>
        public List<SearchResponse> GetSearchResults(SearchRequest request)
        {
            var content = JsonConvert.SerializeObject(request);
            string url = String.Format("{0}/api/Search", webApiSite);
            var response = DoPost(url, content);
            var lstSearchResults = JsonConvert.DeserializeObject<List<SearchResponse>>(response);
            return lstSearchResults;
        }

        public List<Rule> GetRules()
        {
            string request = String.Format("{0}/api/Rules", webApiSite);
            var response = DoGet(request);
            var lstRules = JsonConvert.DeserializeObject<List<Rule>>(response);
            return lstRules;
        }

        /// <summary>
        /// The rule id is put into the path (/api/Rules/{id}) rather than the query. The result is
        /// the boolean the server returns in the reply body, read by DoDelete.
        /// </summary>
        public bool DeleteRule(Guid ruleId)
        {
            string request = String.Format("{0}/api/Rules/{1}", webApiSite, ruleId);
            var response = DoDelete(request);
            return response;
        }

        #endregion

        #region GetMappings

        /// <summary>
        /// Both ids are always sent. The server receives the destination entity id alongside the
        /// document id, so it has both values to build the mapping list.
        /// </summary>
        public List<Mapping> GetMappings(Guid mappingDocumentId, Guid destinationEntityIdIfNewDoc)
        {
            string request = String.Format("{0}/api/Mappings?mappingDocumentId={1}&destinationEntityIdIfNewDoc={2}",
                                                        webApiSite, mappingDocumentId, destinationEntityIdIfNewDoc);
            var response = DoGet(request);
            var lstMappings = JsonConvert.DeserializeObject<List<Mapping>>(response);
            return lstMappings;
        }


        #endregion


        #region Save Entities


        /// <summary>
        /// Posts the entity as JSON and returns the server's copy, not the instance passed in.
        /// Callers should keep using the returned object.
        /// </summary>
        public Entity SaveEntity(TalteLio.Domain.Model.Entity entity)
        {
            var content = JsonConvert.SerializeObject(entity);
            string url = String.Format("{0}/api/Entities", webApiSite);
            var response = DoPost(url, content);
            var savedEntity = JsonConvert.DeserializeObject<TalteLio.Domain.Model.Entity>(response);
            // The saved copy is reset to clean so it matches the stored state.
            savedEntity.IsDirty = false;
            return savedEntity;
        }

        public MappingDocument SaveMappingDocument(MappingDocument mappingDocument)
        {
            var content = JsonConvert.SerializeObject(mappingDocument);
            string url = String.Format("{0}/api/MappingDocuments", webApiSite);
            var response = DoPost(url, content);
            var savedMDocument = JsonConvert.DeserializeObject<MappingDocument>(response);
            savedMDocument.IsDirty = false;
            return savedMDocument;
        }

        /// <summary>
        /// Overloaded by argument type: a PublishedEntity goes to PublishEntity, and the
        /// PublishedDocument overload below goes to PublishDocument.
        /// </summary>
        public PublishedEntity SavePublishVersion(PublishedEntity publishEntity)
        {
            var content = JsonConvert.SerializeObject(publishEntity);
            string url = String.Format("{0}/api/PublishEntity", webApiSite);
            var response = DoPost(url, content);
            var savedPublishEntity = JsonConvert.DeserializeObject<PublishedEntity>(response);
            savedPublishEntity.IsDirty = false;
            return savedPublishEntity;
        }

        public PublishedDocument SavePublishVersion(PublishedDocument publishDocument)
        {
            var content = JsonConvert.SerializeObject(publishDocument);
            string url = String.Format("{0}/api/PublishDocument", webApiSite);
            var response = DoPost(url, content);
            var savedPublishDocument = JsonConvert.DeserializeObject<PublishedDocument>(response);
            savedPublishDocument.IsDirty = false;
            return savedPublishDocument;
        }


        #endregion

        #region Delete

        /// <summary>
        /// Deletes by query string (?entityId=), while rules, contexts and requirements put the id
        /// in the path.
        /// </summary>
        public bool DeleteEntity(Guid entityId)
        {
            string url = String.Format("{0}/api/Entities?entityId={1}", webApiSite, entityId);
            var response = DoDelete(url);
            return response;
        }

        public bool DeleteMappingDocument(Guid mappingDocumentId)
        {
            string url = String.Format("{0}/api/MappingDocuments?mappingDocumentId={1}", webApiSite, mappingDocumentId);
            var response = DoDelete(url);
            return response;
        }

        #endregion


        #region Save Rule

        /// <summary>
        /// Sends the whole collection in one POST to the same endpoint SaveRule uses. The reply is
        /// read as a list, and unlike the single-item save, no IsDirty flags are reset.
        /// </summary>
        public ICollection<Rule> SaveRules(ICollection<Rule> rules)
        {
            var content = JsonConvert.SerializeObject(rules);
            string url = String.Format("{0}/api/Rules", webApiSite);
            var response = DoPost(url, content);
            // The result is a List typed as ICollection. It is a new collection built from the
            // reply, not the one passed in.
            var savedRules = JsonConvert.DeserializeObject<List<Rule>>(response);
            return savedRules;
        }

        /// <summary>
        /// Posts a single rule to /api/Rules and returns the saved rule marked clean.
        /// </summary>
        public Rule SaveRule(Rule rule)
        {
            var content = JsonConvert.SerializeObject(rule);
            string url = String.Format("{0}/api/Rules", webApiSite);
            var response = DoPost(url, content);
            var savedRules = JsonConvert.DeserializeObject<Rule>(response);
            savedRules.IsDirty = false;
            return savedRules;
        }


        #endregion

        #region Save Context

        /// <summary>
        /// Builds a Context with only Name set and saves it through SaveContext, so any other
        /// fields are left to the server. Its result is marked clean.
        /// </summary>
        public Context CreateContext(string name)
        {
            var result = SaveContext(new Context { Name = name });
            result.IsDirty = false;
            return result;
        }

        /// <summary>
        /// Looks a context up by name, unescaped in the query, and marks the result clean. A JSON
        /// null reply throws at the IsDirty assignment.
        /// </summary>
        public Context GetContext(string name)
        {
            string request = String.Format("{0}/api/Contexts?name={1}", webApiSite, name);
            var response = DoGet(request);
            var c = JsonConvert.DeserializeObject<Context>(response);
            c.IsDirty = false;
            return c;
        }

        /// <summary>
        /// Same endpoint as the name lookup, keyed by contextId instead.
        /// </summary>
        public Context GetContext(Guid contextId)
        {
            string request = String.Format("{0}/api/Contexts?contextId={1}", webApiSite, contextId);
            var response = DoGet(request);
            var c = JsonConvert.DeserializeObject<Context>(response);
            c.IsDirty = false;
            return c;
        }

        public Context SaveContext(Context context)
        {
            var content = JsonConvert.SerializeObject(context);
            string url = String.Format("{0}/api/Contexts", webApiSite);
            var response = DoPost(url, content);
            var savedContext = JsonConvert.DeserializeObject<Context>(response);
            savedContext.IsDirty = false;
            return savedContext;
        }

        /// <summary>
        /// Deletes a context using the path form /api/Contexts/{id}, returning the server's boolean
        /// reply.
        /// </summary>
        public bool DeleteContext(Guid contextId)
        {
            string request = String.Format("{0}/api/Contexts/{1}", webApiSite, contextId);
            var response = DoDelete(request);
            return response;
        }


        #endregion

        #region Save Requirements

        /// <summary>
        /// Fetches one requirement by id and marks it clean.
        /// </summary>
        public Requirement GetRequirement(Guid requirementId)
        {
            string request = String.Format("{0}/api/Requirements?requirementId={1}", webApiSite, requirementId);
            var response = DoGet(request);
            var c = JsonConvert.DeserializeObject<Requirement>(response);
            c.IsDirty = false;
            return c;
        }

        /// <summary>
        /// Posts directly instead of through DoPost, so Authenticate is not called for this
        /// request. It relies on the AuthenticationResult already held by the authenticator.
        /// </summary>
        public Requirement SaveRequirement(Requirement requirement)
        {
            var content = JsonConvert.SerializeObject(requirement);
            var c = new System.Net.Http.StringContent(content, System.Text.Encoding.UTF8, "application/json");
            // CreateAuthorizationHeader on the ADAL AuthenticationResult builds the bearer header
            // value. If AuthenticationResult is null, this line throws a NullReferenceException.
            var authHeader = _authenticator.AuthenticationResult.CreateAuthorizationHeader();
            var client = new System.Net.Http.HttpClient();
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authHeader);
            // Blocks on the POST, and EnsureSuccessStatusCode then throws for any non-success
            // status before the body is read.
            var result = client.PostAsync(String.Format("{0}/api/Requirements", webApiSite), c).Result;
            result.EnsureSuccessStatusCode();
            string response = result.Content.ReadAsStringAsync().Result;
            var savedRequirement = JsonConvert.DeserializeObject<Requirement>(response);
            savedRequirement.IsDirty = false;
            return savedRequirement;
        }

        /// <summary>
        /// Deletes a requirement using the path form /api/Requirements/{id}.
        /// </summary>
        public bool DeleteRequirement(Guid requirementId)
        {
            string request = String.Format("{0}/api/Requirements/{1}", webApiSite, requirementId);
            var response = DoDelete(request);
            return response;
        }


        #endregion

        #region Save Data Types

        /// <summary>
        /// Fetches one data type by id and marks it clean.
        /// </summary>
        public DataType GetDataType(Guid dataTypeId)
        {
            string request = String.Format("{0}/api/DataTypes?dataTypeId={1}", webApiSite, dataTypeId);
            var response = DoGet(request);
            var c = JsonConvert.DeserializeObject<DataType>(response);
            c.IsDirty = false;
            return c;
        }


        /// <summary>
        /// Looks a data type up by name. The name is inserted unescaped, so characters such as
        /// '&amp;' change the query.
        /// </summary>
        public DataType GetDataType(string name)
        {
            string request = String.Format("{0}/api/DataTypes?name={1}", webApiSite, name);
            var response = DoGet(request);
            var c = JsonConvert.DeserializeObject<DataType>(response);
            c.IsDirty = false;
            return c;
        }

        /// <summary>
        /// Same direct-POST pattern as SaveRequirement: the header comes from the current
        /// AuthenticationResult, with no Authenticate call first.
        /// </summary>
        public DataType SaveDataType(DataType dataType)
        {
            var content = JsonConvert.SerializeObject(dataType);
            var c = new System.Net.Http.StringContent(content, System.Text.Encoding.UTF8, "application/json");
            var authHeader = _authenticator.AuthenticationResult.CreateAuthorizationHeader();
            var client = new System.Net.Http.HttpClient();
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authHeader);
            var result = client.PostAsync(String.Format("{0}/api/DataTypes", webApiSite), c).Result;
            result.EnsureSuccessStatusCode();
            string response = result.Content.ReadAsStringAsync().Result;
            var savedDataType = JsonConvert.DeserializeObject<DataType>(response);
            savedDataType.IsDirty = false;
            return savedDataType;
        }

        /// <summary>
        /// Unlike the other delete methods keyed by path, data types are deleted by the dataTypeId
        /// query parameter.
        /// </summary>
        public bool DeleteDataType(Guid dataTypeId)
        {
            string request = String.Format("{0}/api/DataTypes?dataTypeId={1}", webApiSite, dataTypeId);
            var response = DoDelete(request);
            return response;
        }
        #endregion

        #region Save Test Endpoint


        /// <summary>
        /// Lists the test endpoints that belong to one entity.
        /// </summary>
        public List<TestEndpoint> GetTestEndpoints(Guid entityId)
        {
            var response = DoGet(String.Format("{0}/api/TestEndpoints?entityId={1}", webApiSite, entityId));
            var lstEndpoints = JsonConvert.DeserializeObject<List<TestEndpoint>>(response);
            return lstEndpoints;
        }

        /// <summary>
        /// Direct POST with the header from the current AuthenticationResult. The saved endpoint is
        /// returned marked clean.
        /// </summary>
        public TestEndpoint SaveTestEndpoint(TestEndpoint endpoint)
        {
            var content = JsonConvert.SerializeObject(endpoint);
            var c = new System.Net.Http.StringContent(content, System.Text.Encoding.UTF8, "application/json");
            var authHeader = _authenticator.AuthenticationResult.CreateAuthorizationHeader();

            var client = new System.Net.Http.HttpClient();
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authHeader);
            var result = client.PostAsync(String.Format("{0}/api/TestEndpoints", webApiSite), c).Result;
            result.EnsureSuccessStatusCode();
            string response = result.Content.ReadAsStringAsync().Result;
            var savedTestEndpoint = JsonConvert.DeserializeObject<TestEndpoint>(response);
            savedTestEndpoint.IsDirty = false;
            return savedTestEndpoint;
        }

        /// <summary>
        /// Only TestEndpointId is read from the argument, so a null endpoint throws a
        /// NullReferenceException before any request is sent.
        /// </summary>
        public bool DeleteEndpoint(TestEndpoint endpoint)
        {
            string request = String.Format("{0}/api/TestEndPoints/{1}", webApiSite, endpoint.TestEndpointId);
            var response = DoDelete(request);
            return response;
        }

        #endregion

        #region Save Images

        /// <summary>
        /// Lists the images for a context. The items are not marked clean.
        /// </summary>
        public List<Image> GetImages(Guid contextId)
        {
            var response = DoGet(String.Format("{0}/api/Images?contextId={1}", webApiSite, contextId));
            var lstImages = JsonConvert.DeserializeObject<List<Image>>(response);
            return lstImages;
        }

        /// <summary>
        /// Fetches one image by id. Unlike most single-item fetches here, IsDirty is left as
        /// deserialized.
        /// </summary>
        public Image GetImage(Guid imageId)
        {
            var response = DoGet(String.Format("{0}/api/Images?imageId={1}", webApiSite, imageId));
            var image = JsonConvert.DeserializeObject<Image>(response);
            return image;
        }

        /// <summary>
        /// Fetches a User record by id, deserialized without touching any dirty flag.
        /// </summary>
        public User GetUser(Guid userId)
        {
            var response = DoGet(String.Format("{0}/api/Users?userId={1}", webApiSite, userId));
            var user = JsonConvert.DeserializeObject<User>(response);
            return user;
        }

        /// <summary>
        /// Direct POST like the other three save methods that skip DoPost. The result is marked
        /// clean.
        /// </summary>
        public Image SaveImage(Image image)
        {
            var content = JsonConvert.SerializeObject(image);
            var c = new System.Net.Http.StringContent(content, System.Text.Encoding.UTF8, "application/json");
            var authHeader = _authenticator.AuthenticationResult.CreateAuthorizationHeader();

            var client = new System.Net.Http.HttpClient();
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authHeader);
            var result = client.PostAsync(String.Format("{0}/api/Images", webApiSite), c).Result;
            result.EnsureSuccessStatusCode();
            string response = result.Content.ReadAsStringAsync().Result;
            var savedImage = JsonConvert.DeserializeObject<Image>(response);
            savedImage.IsDirty = false;
            return savedImage;
        }

        /// <summary>
        /// Deletes by the image's ImageId in the query string, so the image argument must be
        /// non-null.
        /// </summary>
        public bool DeleteImage(Image image)
        {
            string request = String.Format("{0}/api/Images?imageId={1}", webApiSite, image.ImageId);
            var response = DoDelete(request);
            return response;
        }
        #endregion
        #region Db Vendors and Db Types
        /// <summary>
        /// Maps a vendor-specific type name to a domain DataType using vendor.Name, so the vendor
        /// must be non-null. The result is marked clean.
        /// </summary>
        public DataType GetDataType(DbVendor vendor, string vendorDataType)
        {
            var response = DoGet(String.Format("{0}/api/DbVendorDataTypes?vendorName={1}&vendorDataType={2}", webApiSite, vendor.Name, vendorDataType));
            var d = JsonConvert.DeserializeObject<DataType>(response);
            d.IsDirty = false;
            return d;
        }

        /// <summary>
        /// Looks a database vendor up by name and returns it as deserialized.
        /// </summary>
        public DbVendor GetVendor(string vendorName)
        {
            var response = DoGet(String.Format("{0}/api/DbVendors?vendorName={1}", webApiSite, vendorName));
            var d = JsonConvert.DeserializeObject<DbVendor>(response);
            return d;
        }

        #endregion


        /// <summary>
        /// Loads every rule and picks the one named exactly "Default", using ordinal,
        /// case-sensitive comparison.
        /// </summary>
        public Rule GetCustomRule()
        {
            var lstRules = GetRules();
            // SingleOrDefault returns null when no rule matches and throws
            // InvalidOperationException when two or more rules share the name.
            var customRule = lstRules.Where(x => x.Name == "Default").SingleOrDefault();
            return customRule;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Shared GET path: authenticate, attach the header, send, check the status, and return the
        /// raw body string for the caller to deserialize.
        /// </summary>
        private string DoGet(string url)
        {
            // Called before every request, so each helper call gets the authenticator's current
            // header value.
            var authHeader = _authenticator.Authenticate();

            var client = new System.Net.Http.HttpClient();
            // A null header is skipped, so the request is sent without an Authorization header and
            // any rejection surfaces through EnsureSuccessStatusCode.
            if (authHeader != null)
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authHeader);
            }
            var request = new System.Net.Http.HttpRequestMessage(HttpMethod.Get, url);

            // SendAsync is awaited with .Result, which blocks the calling thread until the whole
            // response is available.
            var result = client.SendAsync(request).Result;

            // Throws HttpRequestException for any non-2xx status, so callers never deserialize an
            // error body.
            result.EnsureSuccessStatusCode();
            string response = result.Content.ReadAsStringAsync().Result;
            return response;
        }

        /// <summary>
        /// Same sequence as DoGet, but the caller's JSON string is sent as a UTF-8 application/json
        /// body.
        /// </summary>
        private string DoPost(string url, string jsonRequest)
        {
            var authHeader = _authenticator.Authenticate();

            var client = new System.Net.Http.HttpClient();
            if (authHeader != null)
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authHeader);
            }

            // StringContent sets the Content-Type to application/json with charset utf-8, and the
            // server's JSON reply is returned unparsed.
            var content = new System.Net.Http.StringContent(jsonRequest, System.Text.Encoding.UTF8, "application/json");
            var result = client.PostAsync(url, content).Result;

            result.EnsureSuccessStatusCode();
            string response = result.Content.ReadAsStringAsync().Result;
            return response;
        }

        /// <summary>
        /// Unlike DoGet and DoPost, this helper parses the reply itself and returns it as a bool.
        /// </summary>
        private bool DoDelete(string url)
        {
            var authHeader = _authenticator.Authenticate();

            var client = new System.Net.Http.HttpClient();
            if (authHeader != null)
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authHeader);
            }


            // Blocks on the DELETE, and the status check follows before the body is read.
            var result = client.DeleteAsync(url).Result;

            result.EnsureSuccessStatusCode();
            var response = result.Content.ReadAsStringAsync().Result;
            // The body must be a JSON boolean: a reply of true returns true and false returns
            // false. Any other JSON value makes Json.NET throw.
            var value = JsonConvert.DeserializeObject<bool>(response);
            return value;
        }

        #endregion
    }
}

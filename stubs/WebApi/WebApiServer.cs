// Stand-in for the TalteLio REST web API server that TalteLio.Services.Proxy calls: every route
// Proxy uses, over HttpListener on a loopback prefix. It keeps what it is sent in memory for the
// life of the process, as JSON objects keyed by their id properties, and starts from the
// reference data in WebApiSeed.json (document types, entity formats, data types, contexts, rules,
// vendors and their type names, the system user). Saves are recorded as made by the user that the
// request's token names.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalteLio.WebApi
{
    public class WebApiServer
    {
        /// <summary>
        /// One stored kind: its id property, the query key naming one by id, query keys that answer
        /// one object (key -> properties, any of which may match), query keys filtering the list,
        /// child arrays whose items get on save an id, their parent's id and (where a third name is
        /// given) that property numbered 1..n in the order sent, for published versions the
        /// property whose versions are counted, and whether the list is answered newest saved first.
        /// </summary>
        class Resource
        {
            public Resource(string id, string idQuery = null) { Id = id; IdQuery = idQuery; }
            public string Id, IdQuery, VersionOf;
            public bool NewestFirst;
            public Dictionary<string, string[]> One { get; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, string[]> Filter { get; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            public string[][] Children = new string[0][];
        }

        class HttpError : Exception
        {
            public HttpError(int status, string message) : base(message) { Status = status; }
            public int Status;
        }

        static readonly Dictionary<string, Resource> Resources = new Dictionary<string, Resource>(StringComparer.OrdinalIgnoreCase)
        {
            ["Entities"] = new Resource("EntityId", "entityId")
            {
                One = { ["name"] = new[] { "Name" }, ["context"] = new[] { "Context.Name", "ContextId" } },
                Filter = { ["isRootOnly"] = new[] { "IsRootType" } },
                Children = new[] { new[] { "Attributes", "AttributeId", "OrderNumber" }, new[] { "SampleEntities", "SampleEntityId" } }
            },
            // Proxy asks for a format by "name".
            ["EntityFormats"] = new Resource("EntityFormatId") { One = { ["name"] = new[] { "Name" } } },
            ["MappingDocuments"] = new Resource("MappingDocumentId", "mappingDocumentId")
            {
                NewestFirst = true,
                Children = new[] { new[] { "Mappings", "MappingId" }, new[] { "Requirements", null } }
            },
            ["DocumentTypes"] = new Resource("DocumentTypeId"),
            ["Contexts"] = new Resource("ContextId", "contextId") { One = { ["name"] = new[] { "Name" } } },
            ["Requirements"] = new Resource("RequirementId", "requirementId") { Filter = { ["isIncludedByDefaultOnly"] = new[] { "IsIncludedByDefault" } } },
            ["DataTypes"] = new Resource("DataTypeId", "dataTypeId") { One = { ["name"] = new[] { "Name" } } },
            ["Rules"] = new Resource("RuleId", "ruleId") { One = { ["ruleName"] = new[] { "Name" } } },
            ["TestEndpoints"] = new Resource("TestEndpointId", "testEndpointId")
            {
                Filter = { ["entityId"] = new[] { "EntityId" } },
                Children = new[] { new[] { "Properties", "TestEndpointPropertyId" } }
            },
            ["Images"] = new Resource("ImageId", "imageId") { Filter = { ["contextId"] = new[] { "ContextId" } } },
            ["Users"] = new Resource("Id", "userId"),
            ["DbVendors"] = new Resource("DbVendorId") { One = { ["vendorName"] = new[] { "Name" } } },
            ["DbVendorDataTypes"] = new Resource("Id"),
            ["PublishEntity"] = new Resource("PublishedEntityId") { VersionOf = "EntityId", Filter = { ["entityId"] = new[] { "EntityId" } } },
            ["PublishDocument"] = new Resource("PublishedDocumentId") { VersionOf = "MappingDocumentId", Filter = { ["mappingDocumentId"] = new[] { "MappingDocumentId" } } },
        };

        /// <summary>
        /// Navigation property, the key it fills on its holder, the key read from it, and the stored
        /// kind that answers the key with its object on reading (null: not answered).
        /// </summary>
        static readonly string[][] Keys =
        {
            new[] { "Context", "ContextId", "ContextId", "Contexts" }, new[] { "EntityFormat", "EntityFormatId", "EntityFormatId", "EntityFormats" },
            new[] { "DataType", "DataTypeId", "DataTypeId", "DataTypes" }, new[] { "EntityType", "EntityTypeId", "EntityId", "Entities" },
            new[] { "SourceEntity", "SourceEntityId", "EntityId", "Entities" }, new[] { "DestinationEntity", "DestinationEntityId", "EntityId", "Entities" },
            new[] { "SourceAttribute", "SourceAttributeId", "AttributeId", null }, new[] { "DestinationAttribute", "DestinationAttributeId", "AttributeId", null },
            new[] { "Rule", "RuleId", "RuleId", "Rules" }, new[] { "Requirement", "RequirementId", "RequirementId", "Requirements" },
            new[] { "Image", "ImageId", "ImageId", "Images" }, new[] { "DocumentType", "DocumentTypeId", "DocumentTypeId", "DocumentTypes" },
            new[] { "Entity", "EntityId", "EntityId", null }, new[] { "MappingDocument", "MappingDocumentId", "MappingDocumentId", null },
            new[] { "UpdatedBy", "UpdatedById", "Id", "Users" },
        };

        const string SystemUserId = "bbbbbbbb-bbbb-bbbb-bbbb-bbbbbbbbbbbb";
        const string EmptyRuleName = "Empty";

        readonly Dictionary<string, List<JObject>> _store = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        HttpListener _listener;
        Thread _thread;

        /// <summary>
        /// Reads the seed file, by default WebApiSeed.json in the program's folder (the build copies
        /// it beside this assembly and beside any project referencing it).
        /// </summary>
        public WebApiServer(string seedPath = null)
        {
            SeedPath = seedPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebApiSeed.json");
            var seed = JObject.Parse(File.ReadAllText(SeedPath));
            foreach (var name in Resources.Keys)
                _store[name] = (seed[name] as JArray ?? new JArray()).OfType<JObject>().Select(o => (JObject)o.DeepClone()).ToList();
        }

        public string SeedPath { get; }

        /// <summary>Starts serving on a loopback prefix such as http://127.0.0.1:5080/.</summary>
        public void Start(string prefix)
        {
            if (!prefix.EndsWith("/")) prefix += "/";
            var host = new Uri(prefix).Host.Trim('[', ']');
            if (host != "localhost" && !(IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip)))
                throw new ArgumentException("The web API stand-in listens on loopback only: " + prefix);
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            _listener?.Close();
            _thread?.Join();
        }

        // Requests are answered one at a time, so the store needs no locking.
        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                Handle(context);
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            int status = 200;
            JToken answer;
            try
            {
                var segments = request.Url.AbsolutePath.Trim('/').Split('/');
                int api = Array.FindIndex(segments, s => s.Equals("api", StringComparison.OrdinalIgnoreCase));
                string route = api >= 0 && segments.Length > api + 1 ? segments[api + 1] : "";
                string pathId = api >= 0 && segments.Length > api + 2 ? Uri.UnescapeDataString(segments[api + 2]) : null;
                JToken body = null;
                if (request.HasEntityBody)
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        body = JToken.Parse(reader.ReadToEnd());
                answer = Answer(request.HttpMethod, route, pathId, request.QueryString, body, request.Headers["Authorization"]);
            }
            catch (HttpError e) { status = e.Status; answer = new JObject { ["Message"] = e.Message }; }
            catch (JsonException e) { status = 400; answer = new JObject { ["Message"] = e.Message }; }
            catch (Exception e) { status = 500; answer = new JObject { ["Message"] = e.ToString() }; }

            var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            try { response.OutputStream.Write(bytes, 0, bytes.Length); response.Close(); }
            catch (Exception) { response.Abort(); }
        }

        JToken Answer(string verb, string route, string pathId, NameValueCollection query, JToken body, string authorization)
        {
            switch (verb + " " + route.ToLowerInvariant())
            {
                case "GET entitytypes": return new JArray(_store["Entities"].Select(o => Read(o, "Entities")));
                case "GET attributes": return new JArray(AttributeTree(query["entityId"], query["parentHierarchy"], new List<string>()));
                case "GET mappings": return Mappings(query["mappingDocumentId"], query["destinationEntityIdIfNewDoc"]);
                case "GET publisheditems": return Get(query["entityId"] != null ? "PublishEntity" : "PublishDocument", null, query);
                case "GET dbvendordatatypes": return VendorDataType(query["vendorName"], query["vendorDataType"]);
                case "POST search": return Search(Required(body));
            }
            if (!Resources.TryGetValue(route, out var resource))
                throw new HttpError(404, "No route /api/" + route);
            switch (verb)
            {
                case "GET": return Get(route, pathId, query);
                case "POST":
                    var user = User(authorization);
                    return body is JArray many ? new JArray(many.OfType<JObject>().Select(o => Save(route, o, user))) : Save(route, Required(body), user);
                case "DELETE":
                    string id = pathId ?? (resource.IdQuery != null ? query[resource.IdQuery] : null);
                    // A deleted image is an optional key of the mapping documents: they lose it.
                    if (resource == Resources["Images"])
                        foreach (var document in _store["MappingDocuments"].Where(d => Same(d["ImageId"], id)))
                            document["ImageId"] = null;
                    return new JValue(id != null && _store[route].RemoveAll(o => Same(o[resource.Id], id)) > 0);
            }
            throw new HttpError(405, verb + " is not served on /api/" + route);
        }

        static JObject Required(JToken body) => body as JObject ?? throw new HttpError(400, "A JSON object body is expected.");

        JToken Get(string route, string pathId, NameValueCollection query)
        {
            var resource = Resources[route];
            string id = pathId ?? (resource.IdQuery != null ? query[resource.IdQuery] : null);
            if (id != null)
                return Read(Find(route, id) ?? throw new HttpError(404, route + " holds no " + id), route);
            bool one = query.AllKeys.Any(k => k != null && resource.One.ContainsKey(k));
            var found = _store[route].Select(o => Read(o, route)).Where(o => (one ? resource.One : resource.Filter).All(f => string.IsNullOrEmpty(query[f.Key]) || f.Value.Any(p => Same(o.SelectToken(p), query[f.Key]))));
            if (one)
                return found.FirstOrDefault() ?? throw new HttpError(404, route + " holds none matching " + string.Join("&", query.AllKeys.Select(k => k + "=" + query[k])));
            return new JArray(found);
        }

        JObject Find(string route, string id) => id == null ? null : _store[route].FirstOrDefault(o => Same(o[Resources[route].Id], id));

        /// <summary>
        /// A stored object as it is answered: each reference key in it is answered with the object
        /// it names as now stored, itself answered so, except where that object is already being
        /// answered higher up the same path (so an object is not answered with itself); an entity is
        /// a root type while no other entity's attribute is typed by it.
        /// </summary>
        JObject Read(JObject stored, string route = null, ISet<string> answering = null)
        {
            var item = (JObject)stored.DeepClone();
            bool Is(string kind) => string.Equals(kind, route, StringComparison.OrdinalIgnoreCase);
            answering = new HashSet<string>(answering ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            if (route != null)
                answering.Add(route + "/" + item[Resources[route].Id]);
            foreach (var o in item.DescendantsAndSelf().OfType<JObject>().ToList())
                foreach (var key in Keys.Where(k => k[3] != null && !Empty(o[k[1]]) && !answering.Contains(k[3] + "/" + o[k[1]])))
                {
                    var named = Find(key[3], o[key[1]].ToString());
                    if (named != null)
                        o[key[0]] = Read(named, key[3], answering);
                }
            if (Is("Entities"))
                item["IsRootType"] = !_store["Entities"].Any(e => !Same(e["EntityId"], (string)item["EntityId"])
                                         && (e["Attributes"] as JArray ?? new JArray()).Any(a => Same(a["EntityTypeId"], (string)item["EntityId"])));
            return item;
        }

        /// <summary>
        /// The user the request's bearer token names, added to the users on first sight (the
        /// sign-in stand-in's token is "account|resource|client id" in base64); System without one.
        /// </summary>
        JObject User(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer "))
                return Find("Users", SystemUserId);
            string account = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(7))).Split('|')[0];
            var user = _store["Users"].FirstOrDefault(u => Same(u["DisplayName"], account));
            if (user == null)
                _store["Users"].Add(user = new JObject { ["Id"] = NewId(), ["DisplayName"] = account });
            return user;
        }

        /// <summary>
        /// Stores the object sent, replacing the one with its id; a new object (no id) gets one, and
        /// a published version always gets a new id and the next version number of its item. The
        /// user given is recorded as the one who updated it.
        /// </summary>
        JObject Save(string route, JObject item, JObject user)
        {
            var resource = Resources[route];
            var items = _store[route];
            if (resource.VersionOf != null)
            {
                item[resource.Id] = NewId();
                item["Version"] = items.Where(p => Same(p[resource.VersionOf], (string)item[resource.VersionOf]))
                                       .Select(p => (int?)p["Version"] ?? 0).DefaultIfEmpty(0).Max() + 1;
            }
            else if (Empty(item[resource.Id]))
                item[resource.Id] = NewId();

            foreach (var children in resource.Children)
            {
                int order = 0;
                foreach (var child in (item[children[0]] as JArray ?? new JArray()).OfType<JObject>())
                {
                    if (children[1] != null && Empty(child[children[1]]))
                        child[children[1]] = NewId();
                    child[resource.Id] = item[resource.Id].DeepClone();
                    if (children.Length > 2)
                        child[children[2]] = ++order;
                }
            }

            // Where an object is sent with its key, the object's id sets the key; an object that
            // reading answers from the store is kept as its key alone.
            foreach (var o in item.DescendantsAndSelf().OfType<JObject>().ToList())
                foreach (var key in Keys)
                    if (o[key[0]] is JObject navigation && !Empty(navigation[key[2]]))
                    {
                        o[key[1]] = navigation[key[2]].DeepClone();
                        if (key[3] != null && Find(key[3], o[key[1]].ToString()) != null)
                            o.Remove(key[0]);
                    }

            item["LastUpdated"] = DateTime.Now;
            item["UpdatedById"] = user["Id"].DeepClone();

            int at = items.FindIndex(p => Same(p[resource.Id], item[resource.Id].ToString()));
            if (at >= 0) items.RemoveAt(at);
            items.Insert(resource.NewestFirst ? 0 : at >= 0 ? at : items.Count, item);
            return Read(item, route);
        }

        /// <summary>
        /// The entity's attributes, each followed by the attributes of the entity it is typed by,
        /// with ParentHierarchy set to the path of the attributes above it ("." between names).
        /// </summary>
        List<JObject> AttributeTree(string entityId, string parentHierarchy, List<string> seen)
        {
            var tree = new List<JObject>();
            var entity = Find("Entities", entityId);
            if (entity == null || seen.Contains(entityId.ToLowerInvariant()))
                return tree;
            seen = seen.Concat(new[] { entityId.ToLowerInvariant() }).ToList();
            string parent = string.IsNullOrEmpty(parentHierarchy) ? null : parentHierarchy;
            foreach (var attribute in (entity["Attributes"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var a = Read(attribute);
                a["ParentHierarchy"] = parent;
                tree.Add(a);
                if (!Empty(a["EntityTypeId"]))
                    tree.AddRange(AttributeTree(a["EntityTypeId"].ToString(), parent == null ? (string)a["Name"] : parent + "." + a["Name"], seen));
            }
            return tree;
        }

        /// <summary>
        /// The stored document's mappings while its destination is the entity given; otherwise (a new
        /// document or a new destination) one new mapping per attribute of that entity's tree.
        /// </summary>
        JArray Mappings(string mappingDocumentId, string destinationEntityId)
        {
            var document = Find("MappingDocuments", mappingDocumentId);
            if (document != null && Same(document["DestinationEntityId"], destinationEntityId) && document["Mappings"] is JArray stored && stored.Count > 0)
                return new JArray(stored.OfType<JObject>().Select(m => Read(m)));
            var rule = _store["Rules"].FirstOrDefault(r => Same(r["Name"], EmptyRuleName));
            int order = 0;
            return new JArray(AttributeTree(destinationEntityId, null, new List<string>()).Select(a => new JObject
            {
                ["MappingDocumentId"] = mappingDocumentId,
                ["DestinationAttributeId"] = a["AttributeId"],
                ["DestinationAttribute"] = a,
                ["DestinationAttributeIndex"] = 0,
                ["OrderNumber"] = order++,
                ["ParentHierarchy"] = a["ParentHierarchy"],
                ["RuleId"] = rule?["RuleId"],
                ["Rule"] = rule?.DeepClone(),
            }));
        }

        /// <summary>
        /// Matches the request's text against the names (or every text property) of the kinds it
        /// includes, whole word and case as asked, within its context when one is given.
        /// </summary>
        JArray Search(JObject request)
        {
            string text = (string)request["SearchQuery"] ?? "";
            bool wholeWord = (bool?)request["DoMatchWholeWordOnly"] == true, allProperties = (bool?)request["DoSearchAllProperties"] == true;
            var pattern = new Regex(wholeWord ? @"\b" + Regex.Escape(text) + @"\b" : Regex.Escape(text),
                                    (bool?)request["DoMatchCase"] == true ? RegexOptions.None : RegexOptions.IgnoreCase);
            string contextId = Empty(request["ContextId"]) ? null : request["ContextId"].ToString();

            var candidates = new List<Tuple<string, JObject, string, JObject>>();
            void Add(string flag, string type, string route, string idProperty)
            {
                if ((bool?)request[flag] == true)
                    candidates.AddRange(_store[route].Select(o => Tuple.Create(type, o, idProperty, o)));
            }
            Add("DoIncludeEntities", "Entity", "Entities", "EntityId");
            if ((bool?)request["DoIncludeAttributes"] == true)
                foreach (var entity in _store["Entities"])
                    candidates.AddRange((entity["Attributes"] as JArray ?? new JArray()).OfType<JObject>().Select(a => Tuple.Create("Attribute", a, "AttributeId", entity)));
            Add("DoIncludeRules", "Rule", "Rules", "RuleId");
            Add("DoIncludeRequirements", "Requirement", "Requirements", "RequirementId");
            Add("DoIncludeMappingDocuments", "MappingDocument", "MappingDocuments", "MappingDocumentId");

            var rows = new JArray();
            foreach (var c in candidates)
            {
                var owner = c.Item4;
                // Only kinds that carry a context (rules do not) are filtered by it.
                if (contextId != null && owner.Property("ContextId") != null && !Same(owner["ContextId"], contextId))
                    continue;
                var texts = allProperties ? c.Item2.Properties().Where(p => p.Value.Type == JTokenType.String).Select(p => (string)p.Value) : new[] { (string)c.Item2["Name"] };
                if (!texts.Any(t => t != null && pattern.IsMatch(t)))
                    continue;
                string ownerContext = Empty(owner["ContextId"]) ? null : owner["ContextId"].ToString();
                rows.Add(new JObject
                {
                    ["ContextId"] = ownerContext ?? Guid.Empty.ToString(),
                    ["ContextName"] = Find("Contexts", ownerContext)?["Name"] ?? owner.SelectToken("Context.Name"),
                    ["Type"] = c.Item1,
                    ["Id"] = Empty(c.Item2[c.Item3]) ? Guid.Empty.ToString() : c.Item2[c.Item3].ToString(),
                    ["Name"] = c.Item2["Name"],
                });
            }
            return rows;
        }

        /// <summary>
        /// The data type a vendor's column type name maps to; sizes in brackets, as in Oracle's
        /// TIMESTAMP(6), are left out of the comparison.
        /// </summary>
        JToken VendorDataType(string vendorName, string vendorDataType)
        {
            string Plain(string s) => Regex.Replace(s ?? "", @"\(\s*\d+\s*\)", "").Trim();
            var vendor = _store["DbVendors"].FirstOrDefault(v => Same(v["Name"], vendorName)) ?? throw new HttpError(404, "No vendor " + vendorName);
            var row = _store["DbVendorDataTypes"].FirstOrDefault(d => Same(d["DbVendorId"], vendor["DbVendorId"].ToString())
                          && string.Equals(Plain((string)d["VendorDataType"]), Plain(vendorDataType), StringComparison.OrdinalIgnoreCase))
                      ?? throw new HttpError(404, vendorName + " type " + vendorDataType + " maps to no data type");
            return Read(Find("DataTypes", row["DataTypeId"].ToString()) ?? throw new HttpError(404, "No data type " + row["DataTypeId"]), "DataTypes");
        }

        static JValue NewId() => new JValue(Guid.NewGuid().ToString());

        static bool Same(JToken token, string value) =>
            token is JValue v && v.Value != null && string.Equals(Convert.ToString(v.Value, CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase);

        static bool Empty(JToken token)
        {
            if (!(token is JValue v) || v.Value == null) return true;
            var s = Convert.ToString(v.Value, CultureInfo.InvariantCulture);
            return s == "" || (Guid.TryParse(s, out var g) && g == Guid.Empty) || (v.Type == JTokenType.Integer && s == "0");
        }
    }
}

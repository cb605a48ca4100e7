using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using TalteLio.Domain.Model;
using TalteLio.Services;
using TalteLio.Services.Publishers;
using Xunit;
using Attribute = TalteLio.Domain.Model.Attribute;

namespace TalteLio.Tests
{
    /// <summary>
    /// Each publisher on an entity or mapping document built as the web API returns them (ids,
    /// Context, UpdatedBy, flattened attribute tree, published versions), called as the publish
    /// view models call it.
    /// </summary>
    public class PublisherTests : IDisposable
    {
        static readonly User Author = new User { Id = Guid.NewGuid(), DisplayName = "Ann Author" };
        static readonly Context Context = new Context { ContextId = Guid.NewGuid(), Name = "Payments" };
        static readonly DataType Text = new DataType { DataTypeId = Guid.NewGuid(), Name = "String" };
        static readonly DataType Number = new DataType { DataTypeId = Guid.NewGuid(), Name = "Number" };

        /// <summary>
        /// A fresh folder for each test, as xunit builds a new instance per test; Dispose removes
        /// it with everything the publishers wrote.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "publishers-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The Word publishers load the logo beside TalteLio.Services.dll, where the build copies it
        /// (as into the test folder); xunit runs a shadow copy of the assembly, so the logo is put
        /// beside that copy as well.
        /// </summary>
        public PublisherTests()
        {
            Directory.CreateDirectory(_folder);
            string logo = Path.Combine("Resources", "Images", "LogoIconWithLabel.jpg"), built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, logo),
                shadow = Path.Combine(Path.GetDirectoryName(typeof(WordPublisher).Assembly.Location), logo);
            // Fails here if the build did not copy the logo, rather than later inside a publisher.
            Assert.True(File.Exists(built));
            Directory.CreateDirectory(Path.GetDirectoryName(shadow));
            // Without a shadow copy both paths name the same file, and File.Copy onto its own
            // source throws.
            if (Path.GetFullPath(built) != Path.GetFullPath(shadow))
                File.Copy(built, shadow, true);
        }

        public void Dispose() { Directory.Delete(_folder, true); }

        /// <summary>
        /// The 1 and 35 set here appear as "1-35" in Word and "(1, 35)" in Excel. Precision 12 and
        /// Scale 2 appear as "12,2" and "(12, 2)".
        /// </summary>
        static Attribute NewAttribute(Guid entityId, string name, DataType type, int order) => new Attribute
        {
            AttributeId = Guid.NewGuid(), EntityId = entityId, Name = name, Description = name + " of the payment",
            DataTypeId = type.DataTypeId, DataType = type, MinOccurs = 1, MaxOccurs = 1, MaxLength = 35, Length = 35,
            Precision = 12, Scale = 2, OrderNumber = order, UpdatedBy = Author, UpdatedById = Author.Id, LastUpdated = DateTime.Now
        };

        static Entity NewEntity(string name, params string[] attributes)
        {
            var entity = new Entity
            {
                EntityId = Guid.NewGuid(), Name = name, Description = name + " as the bank sends it", ContextId = Context.ContextId,
                Context = Context, EntityFormat = new EntityFormat { Name = "Delimited text" }, UpdatedBy = Author,
                UpdatedById = Author.Id, LastUpdated = DateTime.Now
            };
            // Only the second attribute is a Number, so "Amount" is the one row showing precision
            // instead of length. OrderNumber follows the order given.
            entity.Attributes = new ObservableCollection<Attribute>(attributes.Select((a, i) => NewAttribute(entity.EntityId, a, i == 1 ? Number : Text, i)));
            return entity;
        }

        /// <summary>
        /// Versions count from 1 in the order given, and each description is "Release " plus the
        /// name, e.g. "Release 1.1" for the second.
        /// </summary>
        static List<IPublishedItem> History(params string[] versions) => versions.Select((v, i) => (IPublishedItem)new PublishedEntity
        {
            PublishedEntityId = Guid.NewGuid(), Version = i + 1, VersionName = v, VersionDescription = "Release " + v,
            UpdatedBy = Author, LastUpdated = DateTime.Now
        }).ToList();

        static Rule NewRule(string name) => new Rule { RuleId = Guid.NewGuid(), Name = name, Description = name + " rule", Details = name + " details" };

        static MappingDocument NewMappingDocument()
        {
            var source = NewEntity("BankPayment", "Payer", "Amount", "Reference");
            var destination = NewEntity("LedgerEntry", "Account", "Value", "Memo");
            var document = new MappingDocument
            {
                MappingDocumentId = Guid.NewGuid(), Name = "BankToLedger", ContextId = Context.ContextId, Context = Context,
                Description = "Books bank payments", SourceEntityId = source.EntityId, SourceEntity = source,
                DestinationEntityId = destination.EntityId, DestinationEntity = destination, UpdatedBy = Author, LastUpdated = DateTime.Now
            };
            // Rules line up with the attribute index. Mapping 0 copies. Mapping 1 rounds with
            // parameter "2", shown as "Round(2)". Mapping 2 carries a custom rule, shown as
            // "Upper(Reference)" in place of the rule name.
            Rule copy = NewRule("Copy"), round = NewRule("Round"), custom = NewRule("Default");
            var rules = new[] { copy, round, custom };
            for (int i = 0; i < 3; i++)
                document.Mappings.Add(new Mapping
                {
                    MappingId = Guid.NewGuid(), MappingDocumentId = document.MappingDocumentId, SourceAttributeId = source.Attributes[i].AttributeId,
                    SourceAttribute = source.Attributes[i], DestinationAttributeId = destination.Attributes[i].AttributeId,
                    DestinationAttribute = destination.Attributes[i], RuleId = rules[i].RuleId, Rule = rules[i], OrderNumber = i,
                    RuleParameters = i == 1 ? "2" : null, CustomRule = i == 2 ? "Upper(Reference)" : null
                });
            // Throughput is in "msg/s" and Latency in "ms"; the Requirements sheet keeps this
            // order.
            foreach (var r in new[] { "Throughput", "Latency" })
                document.Requirements.Add(new MappingDocumentRequirement
                {
                    MappingDocumentId = document.MappingDocumentId, Value = r + " target",
                    Requirement = new Requirement { RequirementId = Guid.NewGuid(), Name = r, UnitOfMeasurement = r == "Latency" ? "ms" : "msg/s" }
                });
            return document;
        }

        static string DocxText(string file)
        {
            using (var doc = WordprocessingDocument.Open(file, false))
                return doc.MainDocumentPart.Document.Body.InnerText;
        }

        /// <summary>The lines of one sheet's block in the saved workbook: its used rows, cells tab-separated.</summary>
        static string[] SheetRows(string file, string sheet) => File.ReadAllText(file).Split(new[] { "\n\n" }, StringSplitOptions.None)
            .Single(b => b.StartsWith("[" + sheet + "]")).Split('\n').Skip(1).ToArray();

        [Fact]
        public void WordEntityPublisher_WritesEntityAttributesAndVersions()
        {
            var entity = NewEntity("BankPayment", "Payer", "Amount", "Reference");
            string file = Path.Combine(_folder, "entity.docx");

            var history = History("1.0", "1.1");
            // A draft entry has no version or name, only a description, and comes after the
            // published entries.
            history.Add(new PublishedEntity { VersionDescription = "Draft entry" }); // as PublishEntityViewModel.Draft
            new WordEntityPublisher(file, entity, entity.Attributes.ToList(), history).PublishSpec("Microsoft Word (2007+)");

            string text = DocxText(file);
            Assert.Contains("Payments: BankPayment", text);
            Assert.All(new[] { "Payer", "Amount", "Reference", "12,2", "1-35", "1.0", "Release 1.1", "Draft entry", "Ann Author" }, s => Assert.Contains(s, text));
        }

        [Fact]
        public void WordMappingDocPublisher_WritesEntitiesMappingsRulesAndRequirements()
        {
            var document = NewMappingDocument();
            // Checks that the Word publisher writes the custom rule text with no Rule to read.
            document.Mappings[2].Rule = null; // a custom rule needs no Rule
            string file = Path.Combine(_folder, "mapping.docx");

            var history = History("0.9");
            history.Add(new PublishedDocument { VersionDescription = "DRAFT" }); // as PublishViewModel.Draft
            new WordMappingDocPublisher(file, document, document.SourceEntity.Attributes.ToList(), document.DestinationEntity.Attributes.ToList(),
                history, null).PublishSpec("Word (2007+)");

            string text = DocxText(file);
            Assert.All(new[] { "Payments: BankToLedger", "Release 0.9", "DRAFT", "Source Entity: BankPayment", "Destination Entity: LedgerEntry", "Payer",
                "Memo", "Round(2)", "Upper(Reference)", "/Value", "Round rule", "Copy details", "Latency", "Throughput target", "msg/s" },
                s => Assert.Contains(s, text));
        }

        [Fact]
        public void ExcelEntityPublisher_WritesEntitySummaryAndAttributeRows()
        {
            var entity = NewEntity("BankPayment", "Payer", "Amount", "Reference");
            string file = Path.Combine(_folder, "entity.xlsx");

            new ExcelEntityPublisher(file, entity, entity.Attributes.ToList(), History("1.0")).PublishSpec();

            var rows = SheetRows(file, "Entity");
            // Summary rows are checked for presence only, not position.
            Assert.All(new[] { "Name\tBankPayment", "Context\tPayments", "Updated By\tAnn Author" }, r => Assert.Contains(r, rows));
            // The last three rows are the attributes in order. A String fills the length column
            // and leaves precision empty; the Number does the reverse.
            Assert.Equal(new[] { "Payer\tPayer of the payment\tString\t1..1\t(1, 35)\t\tInput", "Amount\tAmount of the payment\tNumber\t1..1\t\t(12, 2)\tInput",
                "Reference\tReference of the payment\tString\t1..1\t(1, 35)\t\tInput" }, rows.Skip(rows.Length - 3));
        }

        [Fact]
        public void ExcelMappingDocPublisher_WritesSummaryMappingsRulesAndRequirements()
        {
            var document = NewMappingDocument();
            string file = Path.Combine(_folder, "mapping.xlsx");

            new ExcelMappingDocPublisher(file, document, document.SourceEntity.Attributes.ToList(), document.DestinationEntity.Attributes.ToList(),
                History("DRAFT")).PublishSpec();

            // Only the value cell of the name row is fixed, whatever its label.
            Assert.All(new[] { "\tBankToLedger", "Description\tBooks bank payments", "Updated By\tAnn Author" }, r => Assert.Contains(r, SheetRows(file, "Summary")));
            Assert.Equal(new[] { "Source\tRule\tDestination", "Payer\tCopy\t/Account", "Amount\tRound(2)\t/Value", "Reference\tUpper(Reference)\t/Memo" },
                SheetRows(file, "Mappings"));
            // Rules are listed in mapping order, including the rule behind the custom mapping.
            Assert.Equal(new[] { "Rule\tDescription\tDetails", "Copy\tCopy rule\tCopy details", "Round\tRound rule\tRound details", "Default\tDefault rule\tDefault details" },
                SheetRows(file, "Rules"));
            Assert.Equal(new[] { "Requirement\tDetails\tUnits", "Throughput\tThroughput target\tmsg/s", "Latency\tLatency target\tms" },
                SheetRows(file, "Requirements"));
        }
    }

    /// <summary>
    /// The DFDL publisher reloads the entity through the proxy, so it runs on an entity saved to the
    /// web API stand-in.
    /// </summary>
    [Collection("WebApi")]
    public class DfdlPublisherTests
    {
        private readonly Proxy _proxy;

        public DfdlPublisherTests(WebApiFixture fixture)
        {
            _proxy = fixture.Proxy;
        }

        [Fact]
        public void DfdlEntityPublisher_WritesSchemaWithEachAttribute()
        {
            var proxy = _proxy;
            // GetTempFileName leaves an empty file that the publisher overwrites; finally removes
            // it even when an assertion fails.
            string file = Path.GetTempFileName();
            try
            {
                var text = proxy.GetDataType("String");
                var entity = new Entity { Name = "BankPayment", Context = proxy.GetContext("Default"), EntityFormat = proxy.GetEntityFormat("Fixed-width text") };
                // The second attribute, Reference, is optional and repeating, and MaxOccurs -1 is
                // written as "unbounded". Lengths run 10, 11, 12.
                entity.Attributes = new ObservableCollection<Attribute>(new[] { "Payer", "Reference", "Currency" }.Select((n, i) =>
                    new Attribute { Name = n, DataType = text, DataTypeId = text.DataTypeId, MinOccurs = i == 1 ? 0 : 1, MaxOccurs = i == 1 ? -1 : 1, Length = 10 + i }));
                Guid id = proxy.SaveEntity(entity).EntityId;

                // as PublishEntityViewModel.Draft
                var saved = proxy.GetEntity(id);
                // The publisher gets the entity, attribute tree and history as read back from the
                // API, with the ids the save assigned.
                new DfdlEntityPublisher(proxy, file, saved, proxy.GetEntityAttributesTree(id), proxy.GetPublishedEntityHistory(id)).PublishSpec();

                XNamespace xsd = "http://www.w3.org/2001/XMLSchema", dfdl = "http://www.ogf.org/dfdl/dfdl-1.0/";
                // The schema's first top-level element is the entity; its nested elements, in
                // document order, are the attributes.
                var root = XDocument.Load(file).Root.Element(xsd + "element");
                Assert.Equal("BankPayment", (string)root.Attribute("name"));
                var elements = root.Descendants(xsd + "element").ToList();
                Assert.Equal(new[] { "Payer", "Reference", "Currency" }, elements.Select(e => (string)e.Attribute("name")));
                Assert.Equal(new[] { "10", "11", "12" }, elements.Select(e => (string)e.Attribute(dfdl + "length")));
                Assert.Equal(new[] { "0", "unbounded" }, new[] { (string)elements[1].Attribute("minOccurs"), (string)elements[1].Attribute("maxOccurs") });
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

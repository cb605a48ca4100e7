using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using TalteLio.Domain.Model;
using Xunit;
using Attribute = TalteLio.Domain.Model.Attribute;
using DbConnection = TalteLio.Domain.Model.DbConnection;

namespace TalteLio.Tests
{
    public class DomainRulesTests
    {
        /// <summary>
        /// Two parameters in the JSON shape InputParametersList reads. The second is optional, yet
        /// the mapping test still expects two values.
        /// </summary>
        private const string TwoParameters =
            "[{\"Name\":\"Start\",\"Description\":\"First position\",\"IsOptional\":false}," +
            "{\"Name\":\"Length\",\"Description\":\"Characters to take\",\"IsOptional\":true}]";

        [Fact]
        public void AttributeNameMustBeAnXmlElementNameAndValidatingDoesNotDirty()
        {
            var attribute = new Attribute { Name = "1st field" };
            Assert.True(attribute.IsDirty);
            // Cleared by hand so the asserts below show that reading the indexer alone leaves
            // IsDirty false.
            attribute.IsDirty = false;

            // Reading the indexer validates that one property. "1st field" fails here, and
            // "FirstField" passes below.
            Assert.NotNull(attribute["Name"]);
            Assert.True(attribute.HasPropertyErrors);
            // DataType was never set, so it stays an error after Name is corrected.
            Assert.NotNull(attribute["DataType"]);
            Assert.False(attribute.IsDirty);

            attribute.Name = "FirstField";
            Assert.Null(attribute["Name"]);
            // PropertyErrors keeps only the properties still failing, so the Name entry is gone
            // once it validates.
            Assert.Equal(new[] { "DataType" }, attribute.PropertyErrors.Keys.ToArray());
            Assert.True(attribute.IsDirty);
        }

        [Fact]
        public void AListenerThatValidatesOnEveryNoticeEndsAndIsCalled()
        {
            var attribute = new Attribute();
            var notices = new List<string>();
            // The handler reads the indexer inside every notice. The test ends only if that read
            // does not keep raising notices.
            attribute.PropertyChanged += (sender, e) => { notices.Add(e.PropertyName); var error = attribute["Name"]; };

            attribute.Name = "Street";

            Assert.Contains("Name", notices);
            // A null property name is the all-properties notice of INotifyPropertyChanged, and it
            // must be raised too.
            Assert.Contains(null, notices);
        }

        [Fact]
        public void MappingDocumentReportsEachMissingPartUntilItIsSet()
        {
            var document = new MappingDocument();
            var notices = new List<string>();
            document.PropertyChanged += (s, e) => notices.Add(e.PropertyName);

            Assert.NotNull(document["Name"]);
            Assert.NotNull(document["Context"]);
            // While Name is also missing, Error carries the same text as the Context error.
            Assert.Equal(document["Context"], document.Error);
            Assert.False(document.IsValid);
            Assert.False(document.IsDirty);
            // Validating raises an IsValid notice but does not set IsDirty.
            Assert.Contains("IsValid", notices);

            document.Name = "Orders";
            document.Context = new Context { Name = "Sales" };
            Assert.Null(document["Name"]);
            Assert.Null(document["Context"]);
            Assert.True(document.IsValid);
            Assert.True(document.IsDirty);
            // UniqueName joins the context name and the document name as "Sales: Orders".
            Assert.Equal("Sales: Orders", document.UniqueName);
        }

        [Fact]
        public void MappingParametersMustMatchTheRuleParameterCount()
        {
            var mapping = new Mapping { Rule = new Rule { InputParameters = TwoParameters } };

            // Parameter values are separated by char 30, so "1", 30, "5" gives two values,
            // matching the two declared.
            mapping.RuleParameters = "1" + (char)30 + "5";
            // A passing mapping answers with an empty string, not null.
            Assert.Empty(mapping["RuleParameters"]);
            Assert.False(mapping.HasPropertyErrors);

            mapping.RuleParameters = "1";
            Assert.Equal("This rule requires 2 parameters. You entered 1.", mapping["RuleParameters"]);
            Assert.True(mapping.HasPropertyErrors);

            // A trailing separator gives two values with the second empty. This is reported even
            // though the count matches and that parameter is optional.
            mapping.RuleParameters = "1" + (char)30;
            Assert.StartsWith("The value in one of the parameters is empty", mapping["RuleParameters"]);

            // A semicolon is kept inside the value and is not taken as a separator.
            mapping.RuleParameters = ";" + (char)30 + "5";
            Assert.Equal(";" + (char)30 + "5", mapping.RuleParameters);
            Assert.Empty(mapping["RuleParameters"]);
        }

        [Fact]
        public void RecordsThatAreEqualHashAlikeAndNullIsNoRecord()
        {
            var document = new MappingDocument { MappingDocumentId = System.Guid.NewGuid() };
            // Two new mappings on one document compare equal and hash alike, so the set keeps one.
            var mappings = new HashSet<Mapping> { new Mapping { MappingDocument = document }, new Mapping { MappingDocument = document } };
            Assert.Single(mappings);

            // Published documents with the same version name also collapse to one entry.
            var versions = new HashSet<PublishedDocument> { new PublishedDocument { VersionName = "v1" }, new PublishedDocument { VersionName = "v1" } };
            Assert.Single(versions);
            Assert.False(versions.Single().Equals(null));
        }

        [Fact]
        public void RuleInputParametersListReadsInputParameters()
        {
            var rule = new Rule { InputParameters = TwoParameters };

            var parameters = rule.InputParametersList.ToList();
            Assert.True(rule.HasParameters);
            Assert.Equal(new[] { "Start", "Length" }, parameters.Select(p => p.Name));
            Assert.Equal(new[] { false, true }, parameters.Select(p => p.IsOptional));
            Assert.Equal("Characters to take", parameters[1].Description);

            // A null InputParameters yields an empty list rather than throwing.
            rule.InputParameters = null;
            Assert.Empty(rule.InputParametersList);
            Assert.False(rule.HasParameters);
        }

        [Fact]
        public void JsonCarriesDataButNotModelStateAndLoadsClean()
        {
            var entity = new Entity { Name = "Order" };
            var attribute = new Attribute { Name = "Id", Entity = entity };
            entity.Attributes.Add(attribute);
            // Reading the indexer runs validation, so there is error state the JSON must leave
            // out.
            var ignored = attribute["Name"];

            string json = JsonConvert.SerializeObject(entity);
            Assert.DoesNotContain("IsDirty", json);
            Assert.DoesNotContain("PropertyErrors", json);

            var loaded = JsonConvert.DeserializeObject<Entity>(json);
            Assert.Equal("Id", loaded.Attributes.Single().Name);
            // Deserializing sets every property, yet the loaded objects start not dirty.
            Assert.False(loaded.IsDirty);
            Assert.False(loaded.Attributes.Single().IsDirty);
        }

        [Theory]
        [InlineData(DBVendor.SQLServer)]
        [InlineData(DBVendor.Oracle)]
        [InlineData(DBVendor.MYSQL)]
        public void SavedConnectionDetailsComeBackWhole(DBVendor vendor)
        {
            var saved = new DbConnection { Vendor = vendor, DbAlias = "Sales", DbHost = "db1", Database = "crm", IsTrustedConnection = false, UserId = "ann", Password = "pw" };

            // ConnectionDetails carries every field in one value. Assigning it to a fresh
            // connection must restore them all, including the false trusted flag.
            var loaded = new DbConnection { ConnectionDetails = saved.ConnectionDetails };

            Assert.Equal(vendor, loaded.Vendor);
            Assert.Equal(new[] { "Sales", "db1", "crm", "ann", "pw" }, new[] { loaded.DbAlias, loaded.DbHost, loaded.Database, loaded.UserId, loaded.Password });
            Assert.False(loaded.IsTrustedConnection);
        }

        [Fact]
        public void ALoginIsAskedUnlessTheConnectionIsTrusted()
        {
            var sql = new DbConnection { Vendor = DBVendor.SQLServer };
            // A new SQL Server connection defaults to trusted, so no login is asked.
            Assert.False(sql.IsUserRequired);
            var notices = new List<string>();
            sql.PropertyChanged += (sender, e) => notices.Add(e.PropertyName);
            sql.IsTrustedConnection = false;
            Assert.True(sql.IsUserRequired);
            // Changing IsTrustedConnection must also raise IsUserRequired so bound screens re-read
            // it.
            Assert.Contains("IsUserRequired", notices);

            Assert.True(new DbConnection { Vendor = DBVendor.Oracle }.IsUserRequired);
        }

        [Fact]
        public void ConnectionStringsNameHostDatabaseAndLogin()
        {
            var sql = new DbConnection { Vendor = DBVendor.SQLServer, DbHost = "db1", Database = "crm" };
            var trusted = new SqlConnectionStringBuilder(sql.ConnectionString);
            Assert.Equal(new[] { "db1", "crm" }, new[] { trusted.DataSource, trusted.InitialCatalog });
            Assert.True(trusted.IntegratedSecurity);

            sql.IsTrustedConnection = false;
            sql.UserId = "ann";
            sql.Password = "pw";
            var login = new SqlConnectionStringBuilder(sql.ConnectionString);
            Assert.False(login.IntegratedSecurity);
            Assert.Equal(new[] { "ann", "pw" }, new[] { login.UserID, login.Password });

            string oracleText = new DbConnection { Vendor = DBVendor.Oracle, DbHost = "ora", Database = "crm", UserId = "ann", Password = "pw" }.ConnectionString;
            // The Oracle string carries no database, only the host as its data source.
            Assert.DoesNotContain("crm", oracleText);
            var oracle = new DbConnectionStringBuilder { ConnectionString = oracleText };
            Assert.Equal(new object[] { "ora", "ann", "pw" }, new[] { oracle["Data Source"], oracle["User Id"], oracle["Password"] });

            var mysql = new DbConnectionStringBuilder { ConnectionString = new DbConnection { Vendor = DBVendor.MYSQL, DbHost = "my", UserId = "ann", Password = "pw" }.ConnectionString };
            // MySQL uses the Server and User ID keys where Oracle uses Data Source and User Id.
            Assert.Equal(new object[] { "my", "ann", "pw" }, new[] { mysql["Server"], mysql["User ID"], mysql["Password"] });
        }
    }
}

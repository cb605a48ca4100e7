/*
 * Reads the Oracle data dictionary through the System.Data.OracleClient provider. Each public
 * method opens a fresh connection from the string it is given, runs one fixed query against the
 * ALL_ views, maps each row to a DbObject or Attribute, and closes the connection in a finally
 * block, so no connection state is kept between calls. The names the three listing methods return
 * are dotted paths. GetDbObjectAttributes matches them, upper-cased, against the same
 * concatenation, so a name picked from a list can be passed back to get its columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using TalteLio.Contracts;
using TalteLio.Domain.Model;
using DbConnection = System.Data.Common.DbConnection;

namespace TalteLio.DataLayer
{
    public class OracleObjectQuery : DbObjectQuery
    {
        /// <summary>
        /// Invariant provider name: DbProviderFactories.GetFactory looks up the factory registered
        /// under it, so every method gets a connection of the same provider type.
        /// </summary>
        private const string DB_PROVIDER = "System.Data.OracleClient";
        public OracleObjectQuery(IDomainProxy domainProxy) : base(domainProxy) { }

        /// <summary>
        /// Returns true only when Open succeeds. A failure surfaces as the exception thrown by
        /// Open, after the finally block has closed the connection.
        /// </summary>
        public override bool TestConnection(string connStr)
        {
            DbProviderFactory factory = DbProviderFactories.GetFactory(DB_PROVIDER);
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = connStr;
            try
            {
                conn.Open();
            }
            finally
            {
                conn.Close();
            }
            return true;
        }

        /// <summary>
        /// Lists each table in ALL_TABLES as an 'OWNER.TABLE' name, for example 'HR.EMPLOYEES',
        /// sorted by that name. When no row matches, the result is an empty list, not null.
        /// </summary>
        public override List<DbObject> GetDbTables(string connStr)
        {
            List<DbObject> tables = new List<DbObject>();
            DbProviderFactory factory = DbProviderFactories.GetFactory(DB_PROVIDER);
            DbConnection conn = factory.CreateConnection();
            IDataReader reader = null;
            conn.ConnectionString = connStr;
            try
            {
                conn.Open();
                IDbCommand cmd = conn.CreateCommand();
                string cmdString = "";
                // '$' is not a LIKE wildcard, so this drops every table whose name contains a
                // literal dollar sign.
                cmdString =
                @"select owner || '.' || table_name
			        from all_tables
			        where table_name not like '%$%'
			        order by 1 ";
                cmd.CommandText = cmdString;
                cmd.CommandType = CommandType.Text;
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    DbObject dbo = new DbObject()
                    {
                        Name = reader.GetString(0),
                        DbObjectType = DbObjectType.Table
                    };
                    tables.Add(dbo);
                }
            }
            finally
            {
                // Closes only when the connection got past the closed state; if Open itself threw,
                // the connection is still closed and nothing is done.
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            return tables;
        }

        /// <summary>
        /// Same steps as GetDbTables, read from ALL_VIEWS and tagged as View, with the same
        /// dollar-sign filter.
        /// </summary>
        public override List<DbObject> GetDbViews(string connStr)
        {
            List<DbObject> dbObjects = new List<DbObject>();
            DbProviderFactory factory = DbProviderFactories.GetFactory(DB_PROVIDER);
            DbConnection conn = factory.CreateConnection();
            IDataReader reader = null;
            conn.ConnectionString = connStr;
            try
            {
                conn.Open();
                IDbCommand cmd = conn.CreateCommand();
                string cmdString = "";
                cmdString =
                @"select owner || '.' || view_name
                        from all_views
                        where view_name not like '%$%'
			            order by 1 ";
                cmd.CommandText = cmdString;
                cmd.CommandType = CommandType.Text;
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    DbObject dbo = new DbObject()
                    {
                        Name = reader.GetString(0),
                        DbObjectType = DbObjectType.View
                    };
                    dbObjects.Add(dbo);
                }
            }
            finally
            {
                if ( conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            return dbObjects;
        }

        /// <summary>
        /// Reads the columns of a table or view from ALL_TAB_COLUMNS, or the arguments of a
        /// procedure from ALL_ARGUMENTS, and turns each row into an Attribute. Both queries alias
        /// their columns to the same eight names, so the one row mapping below serves either kind.
        /// </summary>
        public override List<Domain.Model.Attribute> GetDbObjectAttributes(string connStr, DbObject selectedDbObject)
        {
            List<Domain.Model.Attribute> attributes = new List<Domain.Model.Attribute>();
            DbProviderFactory factory = DbProviderFactories.GetFactory(DB_PROVIDER);
            DbConnection conn = factory.CreateConnection();
            IDataReader reader = null;
            conn.ConnectionString = connStr;
            try
            {
                conn.Open();
                IDbCommand cmd = conn.CreateCommand();
                string cmdString = "";
                // Tables and views share one query because ALL_TAB_COLUMNS holds columns for both.
                if (selectedDbObject.DbObjectType == DbObjectType.Table || selectedDbObject.DbObjectType == DbObjectType.View)
                {
                    // TABLE and column are quoted because they are reserved words in Oracle.
                    // Ordering by column_id keeps the attributes in declared column order.
                    cmdString =
  @"select 
    owner as schema, 
    table_name as ""TABLE"", 
    column_name as ""column"", 
    data_type as datatype, 
    data_length as max_length, 
    data_precision as precision,
    data_scale as scale,
    nullable as is_nullable
    from all_tab_columns
    where  upper(owner || '.' || table_name) = :object
    order by owner, table_name, column_id
";
                }
                else if (selectedDbObject.DbObjectType == DbObjectType.StoredProcedure)
                {
                    // Matches 'OWNER.PACKAGE.PROCEDURE', the three-part form GetDbProcedures
                    // produces, and orders by argument position. is_nullable is a fixed 'N', so
                    // every argument becomes mandatory.
                    cmdString =
  @"select 
    owner as schema, 
    owner || '.' || package_name || '.' || object_name as ""TABLE"", 
    argument_name as ""column"",
    data_type as datatype, 
    data_length as max_length, 
    data_precision as precision,
    data_scale as scale,
    'N' as is_nullable
    from sys.all_arguments 
    where  upper(owner || '.' || package_name || '.' || object_name) = :object
    order by owner, package_name, object_name, position
";
                }
                
                IDbDataParameter param = cmd.CreateParameter();
                param.ParameterName = ":object";
                param.DbType = DbType.String;
                // Both sides of the comparison are upper-cased, so 'hr.employees' finds
                // 'HR.EMPLOYEES'.
                param.Value = selectedDbObject.Name.ToUpper();
                cmd.Parameters.Add(param);
                cmd.CommandText = cmdString;
                cmd.CommandType = CommandType.Text;
                reader = cmd.ExecuteReader();
                // Ordinals are looked up once by alias, before the loop, rather than on every row.
                int schemaOrd = reader.GetOrdinal("schema");
                int tableOrd = reader.GetOrdinal("table");
                int columnOrd = reader.GetOrdinal("column");
                int datatypeOrd = reader.GetOrdinal("datatype");
                int maxLengthOrd = reader.GetOrdinal("max_length");
                int precisionOrd = reader.GetOrdinal("precision");
                int scaleOrd = reader.GetOrdinal("scale");
                int isNullableOrd = reader.GetOrdinal("is_nullable");

                // The vendor record is fetched once and reused for every row's data-type lookup.
                DbVendor dbVendor = _domainProxy.GetVendor("Oracle");

                while (reader.Read())
                {
                    Domain.Model.Attribute attribute = new Domain.Model.Attribute();
                    if (!reader.IsDBNull(columnOrd))
                    {
                        attribute.Name = reader.GetString(columnOrd);
                    }
                    if (!reader.IsDBNull(datatypeOrd))
                    {
                        string dataTypeNm = reader.GetString(datatypeOrd);
                        // Maps the Oracle type name, such as VARCHAR2, to this vendor's domain
                        // DataType; its id is copied alongside.
                        attribute.DataType = _domainProxy.GetDataType(dbVendor, dataTypeNm);
                        attribute.DataTypeId = attribute.DataType.DataTypeId;
                    }
                    if (!reader.IsDBNull(maxLengthOrd))
                    {
                        // Oracle NUMBER columns arrive as decimal and are narrowed to int. A NULL,
                        // such as data_precision on a VARCHAR2 column, leaves the property at its
                        // default.
                        attribute.MaxLength = (int)reader.GetDecimal(maxLengthOrd);
                    }
                    if (!reader.IsDBNull(precisionOrd))
                    {
                        attribute.Precision = (int)reader.GetDecimal(precisionOrd);
                    }
                    if (!reader.IsDBNull(scaleOrd))
                    {
                        attribute.Scale = (int)reader.GetDecimal(scaleOrd);
                    }
                    if (!reader.IsDBNull(isNullableOrd))
                    {
                        // 'Y' makes the attribute optional (MinOccurs 0). Any other value,
                        // including the fixed 'N' for procedure arguments, makes it required
                        // (MinOccurs 1).
                        attribute.MinOccurs = (reader.GetString(isNullableOrd)== "Y") ? 0: 1;
                    }
                    // Every attribute read here is single-valued.
                    attribute.MaxOccurs = 1;
                    attributes.Add(attribute);
                }

            }
            finally
            {
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            return attributes;
        }
               
        /// <summary>
        /// Lists procedures as 'OWNER.OBJECT.PROCEDURE' and skips the SYS and SYSMAN owners. Under
        /// SQL null rules, a row whose procedure_name is NULL fails the NOT LIKE test and is
        /// dropped. Only subprograms inside an enclosing object come through, which gives the
        /// three-part name that GetDbObjectAttributes matches.
        /// </summary>
        public override List<DbObject> GetDbProcedures(string connStr)
        {
            List<DbObject> dbObjects = new List<DbObject>();
            DbProviderFactory factory = DbProviderFactories.GetFactory(DB_PROVIDER);
            DbConnection conn = factory.CreateConnection();
            IDataReader reader = null;
            conn.ConnectionString = connStr;
            try
            {
                conn.Open();
                IDbCommand cmd = conn.CreateCommand();
                string cmdString = "";
                cmdString =
                @"select owner || '.' || object_name || '.' || procedure_name
                    from all_procedures 
                    where procedure_name not like '%$%' 
			        and owner NOT IN ('SYS', 'SYSMAN')  
			        order by 1 ";
                cmd.CommandText = cmdString;
                cmd.CommandType = CommandType.Text;
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    DbObject dbo = new DbObject()
                    {
                        Name = reader.GetString(0),
                        DbObjectType = DbObjectType.StoredProcedure
                    };
                    dbObjects.Add(dbo);
                }
            }
            finally
            {
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            return dbObjects;
        }
    }
}

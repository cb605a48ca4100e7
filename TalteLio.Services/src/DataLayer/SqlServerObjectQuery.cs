/*
 * Lists SQL Server tables, views and stored procedures, and reads the columns or parameters of one
 * of them, using the System.Data.SqlClient provider factory and the sys catalog views. The three
 * public list methods all delegate to GetDbEntities, which returns names in schema.name form.
 * GetDbObjectAttributes expects a DbObject with such a name and its type, so a listed object can
 * be passed straight back to it. Each call opens its own connection from the given connection
 * string and closes it in a finally block, so no connection is kept between calls. Column type
 * names are mapped to domain data types through the domain proxy.
 */
namespace TalteLio.DataLayer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using TalteLio.Contracts;
    using TalteLio.Domain.Model;
    using Attribute = TalteLio.Domain.Model.Attribute;

    /// <summary>
    /// Driver to query SqlServer DB objects 
    /// </summary>
    public class SqlServerObjectQuery : DbObjectQuery
    {
        /// <summary>
        /// Provider invariant name handed to DbProviderFactories.GetFactory in every method; the
        /// factory it resolves supplies the connections and, through them, the commands.
        /// </summary>
        private const string DB_PROVIDER = "System.Data.SqlClient";

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerObjectQuery"/> class.
        /// </summary>
        /// <param name="domainProxy">A domain reader instance.</param>
        public SqlServerObjectQuery(IDomainProxy domainProxy) : base(domainProxy)
        {
        }

        /// <summary>
        /// Tests the connection to the database
        /// </summary>
        /// <param name="connStr">A connection string</param>
        /// <returns>true for successful connections</returns>
        public override bool TestConnection(string connStr)
        {
            // Open either succeeds or throws, so a failed connection reaches the caller as the
            // exception from Open rather than as a false result; the finally block still closes
            // the connection.
            DbProviderFactory dbprovider = DbProviderFactories.GetFactory(DB_PROVIDER);
            var dbconn = dbprovider.CreateConnection();
            dbconn.ConnectionString = connStr;
            try
            {
                dbconn.Open();
            }
            finally
            {
                dbconn.Close();
            }

            // Reached only after Open returned without throwing.
            return true;
        }

        /// <summary>
        ///  Gets the list of tables in the scope
        /// </summary>
        /// <param name="connStr">A connection string</param>
        /// <returns>A list of DB tables</returns>
        public override List<DbObject> GetDbTables(string connStr)
        {
            return this.GetDbEntities(connStr, DbObjectType.Table);
        }

        /// <summary>
        /// Gets a list of DB views in the scope.
        /// </summary>
        /// <param name="connStr">The DB connection string</param>
        /// <returns>A list of DB views</returns>
        public override List<DbObject> GetDbViews(string connStr)
        {
            return this.GetDbEntities(connStr, DbObjectType.View);
        }

        /// <summary>
        /// Gets a list of stored procedures in the scope.
        /// </summary>
        /// <param name="connStr">The DB connection string</param>
        /// <returns>A list of stored procedures</returns>
        public override List<DbObject> GetDbProcedures(string connStr)
        {
            return this.GetDbEntities(connStr, DbObjectType.StoredProcedure);
        }

        /// <summary>
        /// Gets a list of database entities.
        /// </summary>
        /// <param name="connStr">The DB connection string</param>
        /// <param name="dbType">The object DB type to query for.</param>
        /// <returns>A list of DB objects.</returns>
        private List<DbObject> GetDbEntities(string connStr, DbObjectType dbType)
        {
            // Stays empty when no object of the requested type exists, so callers get an empty
            // list, not null.
            List<DbObject> dbObjects = new List<DbObject>();
            DbProviderFactory dbprovider = DbProviderFactories.GetFactory(DB_PROVIDER);
            var dbconn = dbprovider.CreateConnection();
            IDataReader dr = null;
            dbconn.ConnectionString = connStr;
            try
            {
                dbconn.Open();

                IDbCommand cmd = dbconn.CreateCommand();
                string sql = "";
                // Names are concatenated as schema.name, for example dbo.Orders, and sorted by
                // schema then name; GetDbObjectAttributes later compares against this form.
                sql = "select c.name + '.' + a.name from sys.objects a inner join sys.schemas c on a.schema_id = c.schema_id where a.type=@type order by c.name, a.name ";

                var dbtype = cmd.CreateParameter();
                dbtype.ParameterName = "@type";
                dbtype.DbType = DbType.String;
                // Maps the requested kind to the sys.objects type code: U for user tables, V for
                // views, P for stored procedures.
                switch (dbType)
                {
                    case DbObjectType.Table:
                        dbtype.Value = "U";
                        break;
                    case DbObjectType.View:
                        dbtype.Value = "V";
                        break;
                    case DbObjectType.StoredProcedure:
                        dbtype.Value = "P";
                        break;
                }

                cmd.Parameters.Add(dbtype);

                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    DbObject dbObject = new DbObject
                    {
                        Name = dr.GetString(0),
                        DbObjectType = dbType
                    };
                    dbObjects.Add(dbObject);
                }
            }
            finally
            {
                // Closes only a connection that Open left open; if Open threw, the state is still
                // Closed and nothing more is done.
                if (dbconn != null && dbconn.State != ConnectionState.Closed)
                {
                    dbconn.Close();
                }
            }

            return dbObjects;
        }

        /// <summary>
        /// Gets the attributes of a DB entity.
        /// </summary>
        /// <param name="connStr">The DB connection string</param>
        /// <param name="selectedDbObject">The selected DB object.</param>
        /// <returns>A list of DB object attributes</returns>
        public override List<Attribute> GetDbObjectAttributes(string connStr, DbObject selectedDbObject)
        {
            List<Attribute> attributes = new List<Attribute>();
            DbProviderFactory dbprovider = DbProviderFactories.GetFactory(DB_PROVIDER);
            var dbconn = dbprovider.CreateConnection();
            IDataReader dr = null;
            dbconn.ConnectionString = connStr;
            try
            {
                dbconn.Open();

                IDbCommand cmd = dbconn.CreateCommand();

                string sql = "";
                // Tables and views share one query over sys.columns and differ only in the type
                // code, while procedures read sys.parameters with the code fixed in the SQL text.
                if (selectedDbObject.DbObjectType == DbObjectType.Table || selectedDbObject.DbObjectType == DbObjectType.View)
                {
                    string typeFilter = "U";
                    if (selectedDbObject.DbObjectType == DbObjectType.View)
                    {
                        typeFilter = "V";
                    }

                    // The object name is matched after upper-casing both sides, so dbo.orders
                    // finds DBO.Orders; the selected name must be in the schema.name form that
                    // GetDbEntities produces.
                    sql = "select c.name [schema], a.name [table], b.name [column], d.system_type_id, d.name datatype, b.max_length, b.precision, b.scale, b.is_nullable from sys.objects a inner join sys.columns b on a.object_id = b.object_id inner join sys.schemas c on a.schema_id = c.schema_id inner join sys.types d on b.system_type_id = d.user_type_id where a.type=@type and upper(c.name + '.' + a.name) = @object order by c.name, a.name, b.column_id ";

                    var dbobject = cmd.CreateParameter();
                    dbobject.ParameterName = "@object";
                    dbobject.DbType = DbType.String;
                    dbobject.Value = selectedDbObject.Name.ToUpper();

                    var dbtype = cmd.CreateParameter();
                    dbtype.ParameterName = "@type";
                    dbtype.DbType = DbType.String;
                    dbtype.Value = typeFilter;

                    cmd.Parameters.Add(dbobject);
                    cmd.Parameters.Add(dbtype);
                }
                else if (selectedDbObject.DbObjectType == DbObjectType.StoredProcedure)
                {
                    // is_nullable is selected as a constant 0 so both queries expose the same
                    // shared columns, which makes every parameter map to MinOccurs 1;
                    // default_value and is_output are extra columns read only for procedures.
                    sql = "select c.name [schema], a.name [table], b.name [column], d.system_type_id, d.name datatype, b.max_length, b.precision, b.scale, cast(0 as bit) is_nullable, b.default_value, b.is_output from sys.objects a inner join sys.parameters b on a.object_id = b.object_id inner join sys.schemas c on a.schema_id = c.schema_id inner join sys.types d on b.system_type_id = d.user_type_id where a.type='P' and upper(c.name + '.' + a.name) = @object order by c.name, a.name, b.parameter_id ";

                    var dbobject = cmd.CreateParameter();
                    dbobject.ParameterName = "@object";
                    dbobject.DbType = DbType.String;
                    dbobject.Value = selectedDbObject.Name.ToUpper();

                    cmd.Parameters.Add(dbobject);
                }
                else
                {
                    // Any other DbObjectType fails here before a command runs, and the finally
                    // block still closes the opened connection.
                    throw new NotSupportedException("Only tables and viewa are catered for");
                }

                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;
                dr = cmd.ExecuteReader();

                // Ordinals are looked up once before rows are read; GetOrdinal throws if a named
                // column is missing from the result set.
                dr.GetOrdinal("schema");
                dr.GetOrdinal("table");
                int ordName = dr.GetOrdinal("column");
                dr.GetOrdinal("system_type_id");
                int ordDbType = dr.GetOrdinal("datatype");
                int ordMaxLen = dr.GetOrdinal("max_length");
                int ordPrecision = dr.GetOrdinal("precision");
                int ordScale = dr.GetOrdinal("scale");
                int ordIsNullable = dr.GetOrdinal("is_nullable");

                // -1 marks the procedure-only columns as absent for tables and views, and the row
                // loop reads them only when the object is a stored procedure.
                int ordDefault = -1;
                int ordIsOutput = -1;
                if (selectedDbObject.DbObjectType == DbObjectType.StoredProcedure)
                {
                    ordDefault = dr.GetOrdinal("default_value");
                    ordIsOutput = dr.GetOrdinal("is_output");
                }

                // The vendor is fetched once and reused for every row's type lookup.
                DbVendor dbVendor = this._domainProxy.GetVendor("SqlServer");
                while (dr.Read())
                {
                    Attribute attr = new Attribute();
                    attr.Name = dr.GetString(ordName);
                    string dbType = dr.GetString(ordDbType);
                    // The SQL Server type name, such as nvarchar, is resolved to a domain data
                    // type; the same raw name is later passed to GetCharFieldLength.
                    attr.DataType = this._domainProxy.GetDataType(dbVendor, dbType);
                    attr.DataTypeId = attr.DataType.DataTypeId;
                    if (!dr.IsDBNull(ordMaxLen))
                    {
                        // max_length is a smallint in sys.columns and sys.parameters, hence
                        // GetInt16; the value widens to int without loss before GetCharFieldLength
                        // adjusts it.
                        attr.MaxLength = GetCharFieldLength(dr.GetInt16(ordMaxLen), dbType);
                    }

                    if (!dr.IsDBNull(ordPrecision))
                    {
                        // precision and scale are tinyint columns in the catalog, so they are read
                        // as bytes.
                        attr.Precision = dr.GetByte(ordPrecision);
                    }

                    if (!dr.IsDBNull(ordScale))
                    {
                        attr.Scale = dr.GetByte(ordScale);
                    }

                    if (!dr.IsDBNull(ordIsNullable))
                    {
                        // A nullable column becomes optional (MinOccurs 0) and a non-nullable one
                        // required (MinOccurs 1).
                        attr.MinOccurs = dr.GetBoolean(ordIsNullable) ? 0 : 1;
                    }

                    // Each column or parameter holds a single value, so the upper bound is set to
                    // 1 for every row.
                    attr.MaxOccurs = 1;

                    if (selectedDbObject.DbObjectType == DbObjectType.StoredProcedure)
                    {
                        if (!dr.IsDBNull(ordDefault))
                        {
                            attr.DefaultValue = dr.GetString(ordDefault);
                        }

                        if (!dr.IsDBNull(ordIsOutput))
                        {
                            // An output parameter gets ParamDirection 1 and an input parameter
                            // gets 0.
                            attr.ParamDirection = dr.GetBoolean(ordIsOutput) ? 1 : 0;
                        }
                    }

                    attributes.Add(attr);
                }
            }
            finally
            {
                if (dbconn != null && dbconn.State != ConnectionState.Closed)
                {
                    dbconn.Close();
                }
            }

            return attributes;
        }

        /// <summary>
        /// Converts a catalog max_length into the length stored on the attribute, choosing the case
        /// from the SQL type name compared in lower case, so NVARCHAR and nvarchar are treated
        /// alike.
        /// </summary>
        private static int GetCharFieldLength(int maxLength, string type)
        {
            switch (type.ToLower())
            {
                case "nchar":
                case "nvarchar":
                case "ntext":
                    // SQL Server reports max_length in bytes, and these Unicode types store 2
                    // bytes per character, so the byte count is halved to get a character count
                    // (nvarchar(50) has max_length 100 and gives 50). Other types keep their byte
                    // length. A max_length of -1 means (max) and is kept, as for varchar(max).
                    if (maxLength > 0) maxLength = maxLength / 2;
                    break;
            }

            return maxLength;
        }
    }
}

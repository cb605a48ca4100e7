/*
 * Holds the settings of one database connection and calls NotifyPropertyChanged as they change.
 * ConnectionString turns the settings into a vendor-specific connection string. ConnectionDetails
 * writes them as a key=value; list, and its setter parses such a list back into the properties.
 * Vendor and IsTrustedConnection drive the derived IsUserRequired and IsTrustedConnectionAvailable
 * flags, so their setters also announce those names.
 */
using System;
using System.Collections.Generic;

namespace TalteLio.Domain.Model
{
    public class DbConnection : UpdatedByBaseModel
    {
        DBVendor _vendor;
        string _dbAlias;
        string _dbHost;
        string _database;
        string _userId;
        string _password;
        bool _isTrustedConnection;
        string _provider;

        public DbConnection()
        {
        }

        public DBVendor Vendor
        {
            get { return _vendor; }
            // Choosing SQLServer forces IsTrustedConnection on, and a later assignment can still
            // turn it off; no notification is raised under the name Vendor itself.
            set
            {
                _vendor = value;
                if (_vendor == DBVendor.SQLServer)
                    this.IsTrustedConnection = true;
                NotifyPropertyChanged("IsUserRequired");
                NotifyPropertyChanged("IsTrustedConnectionAvailable");
            }
        }

        public string DbAlias
        {
            get { return _dbAlias; }
            set
            {
                _dbAlias = value;
                // A null value is stored but not announced; the other string setters below follow
                // the same rule.
                if (_dbAlias != null)
                    NotifyPropertyChanged("DbAlias");
            }
        }

        public string DbHost
        {
            get { return _dbHost; }
            set
            {
                _dbHost = value;
                if (_dbHost != null)
                    NotifyPropertyChanged("DbHost");
            }
        }

        public string Database
        {
            get { return _database; }
            set
            {
                _database = value;
                if (_database != null)
                    NotifyPropertyChanged("Database");
            }
        }

        public string Provider
        {
            get { return _provider; }
            set
            {
                _provider = value;
                if (_provider != null)
                    NotifyPropertyChanged("Provider");
            }
        }

        public string UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                if (_userId != null)
                    NotifyPropertyChanged("UserId");
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                if (_password != null)
                    NotifyPropertyChanged("Password");
            }
        }

        public bool IsTrustedConnectionAvailable { get { return this.Vendor == DBVendor.SQLServer; } }
        public bool IsTrustedConnection
        {
            get
            {
                return _isTrustedConnection;
            }
            set
            {
                // Both names are raised on every assignment, even when the value is unchanged.
                _isTrustedConnection = value;
                NotifyPropertyChanged("IsTrustedConnection");
                NotifyPropertyChanged("IsUserRequired");
            }
        }

        public bool IsUserRequired
        {
            get
            {
                // A login is needed unless the connection is trusted; Oracle always names a user.
                return (IsTrustedConnection == false || this.Vendor == DBVendor.Oracle);
            }
        }

        public string ConnectionString
        {
            get
            {
                // Stays empty for a vendor outside the three handled below.
                string result = "";
                if (Vendor == DBVendor.Oracle)
                {
                    // The data source names the database; with a password login the User Id from
                    // UserId is appended after it.
                    result = "Data Source=" + this.DbHost + ";";
                    // The trusted form ends without a trailing semicolon, unlike the other
                    // branches.
                    if (IsTrustedConnection)
                        result = result + "Integrated Security=yes";
                    else
                    {
                        // A null password becomes empty text; the other branches concatenate null
                        // directly, which C# also renders as empty.
                        string dbPassword = this.Password != null ? this.Password : "";
                        result = result + "User Id=" + this.UserId + ";Password=" + dbPassword + ";";
                    }
                }
                else if (Vendor == DBVendor.SQLServer)
                {
                    // Example: host srv, database db and a trusted connection give Data
                    // Source=srv;Initial Catalog=db;Integrated Security=True;
                    result = "Data Source=" + this.DbHost + ";Initial Catalog=" + this.Database + ";";
                    if (IsTrustedConnection)
                        result = result + "Integrated Security=True;";
                    else
                        result = result + "User ID=" + this.UserId + ";Password=" + this.Password + ";";
                }
                else if (Vendor == DBVendor.MYSQL)
                {
                    // MySQL takes only the host and credentials; Database and IsTrustedConnection
                    // are not used here.
                    result = "Server=" + this.DbHost + ";User ID=" + this.UserId + ";Password=" + this.Password + ";";
                }

                return result;
            }
        }

        public string ConnectionDetails
        {
            get
            {
                string result;
                // Written with the keys the setter reads back; the provider names the vendor.
                result = "DbAlias=" + this.DbAlias + ";Provider=";
                // Any vendor other than Oracle or MYSQL, SQLServer included, is written as
                // System.Data.SqlClient.
                if (Vendor == DBVendor.Oracle)
                    result = result + "System.Data.OracleClient";
                else if (Vendor == DBVendor.MYSQL)
                    result = result + "MySql.Data.MySqlClient";
                else
                    result = result + "System.Data.SqlClient";
                // The bool prints as True or False, which bool.Parse in the setter accepts, and
                // credentials are written even for a trusted connection. Example: Oracle, alias a,
                // host h, no database, user u, password p give
                // DbAlias=a;Provider=System.Data.OracleClient;Data
                // Source=h;Database=;Trusted_Connection=False;UserId=u;Password=p;
                result = result + ";Data Source=" + this.DbHost + ";Database=" + this.Database + ";Trusted_Connection=" + this.IsTrustedConnection + ";UserId=" + this.UserId + ";Password=" + this.Password + ";";
                return result;
            }
            set
            {
                string tmpValue;
                Dictionary<string, string> result;
                char[] delimiterChars = { ';' };
                char[] separatorChars = { '=' };
                tmpValue = "";
                // Null, or text without a semicolon, leaves every property as it was.
                if ((value != null) && (value.Contains(";")))
                {
                    result = new Dictionary<string, string>();
                    string[] items;
                    items = value.Split(delimiterChars);
                    foreach (string item in items)
                    {
                        string[] pair;
                        // Items without '=' are skipped, and only the text between the first and
                        // second '=' is kept, so a value containing '=' is cut short.
                        pair = item.Split(separatorChars);
                        // Keys are case-sensitive, and a repeated key makes Dictionary.Add throw
                        // ArgumentException.
                        if (pair.Length > 1)
                            result.Add(pair[0], pair[1]);
                    }
                    if (result.TryGetValue("DbAlias", out tmpValue))
                        this.DbAlias = tmpValue;
                    // Only an exact, case-sensitive "System.Data.SqlClient" or
                    // "System.Data.OracleClient" provider names SQL Server or Oracle; every other
                    // input, with or without a Provider key, is treated as MySQL.
                    result.TryGetValue("Provider", out tmpValue);
                    if (tmpValue == "System.Data.SqlClient")
                        this.Vendor = DBVendor.SQLServer;
                    else if (tmpValue == "System.Data.OracleClient")
                        this.Vendor = DBVendor.Oracle;
                    else
                        this.Vendor = DBVendor.MYSQL;
                    // When there is no Provider key, TryGetValue leaves tmpValue null, so Provider
                    // becomes null without a notification.
                    this.Provider = tmpValue;
                    if (result.TryGetValue("Data Source", out tmpValue))
                        this.DbHost = tmpValue;
                    if (result.TryGetValue("Database", out tmpValue))
                        this.Database = tmpValue;
                    // Runs after Vendor is set, so a Trusted_Connection key overrides the true
                    // that SQLServer forces; non-boolean text makes bool.Parse throw
                    // FormatException.
                    if (result.TryGetValue("Trusted_Connection", out tmpValue))
                        this.IsTrustedConnection = bool.Parse(tmpValue);
                    // On a trusted connection, UserId and Password in the text are ignored and the
                    // earlier values are kept.
                    if (!this.IsTrustedConnection)
                    {
                        if (result.TryGetValue("UserId", out tmpValue))
                            this.UserId = tmpValue;
                        if (result.TryGetValue("Password", out tmpValue))
                            this.Password = tmpValue;
                    }
                }
            }
        }
    }
}

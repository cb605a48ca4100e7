/*
 * Abstract base for vendor-specific catalogue readers. Each subclass opens its own connection from
 * the string it is given. It lists tables, views and procedures as DbObject items, or reads one
 * object's columns as Attribute items.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using TalteLio.Contracts;
using TalteLio.Domain.Model;

namespace TalteLio.DataLayer
{
    public abstract class DbObjectQuery : IDbObjectQuery
    {
        #region Fields

        /// <summary>
        /// Shared with subclasses, which use it to look up vendor and data-type records while they
        /// build attributes.
        /// </summary>
        protected IDomainProxy _domainProxy;
        #endregion

        #region Public Methods
        public DbObjectQuery(IDomainProxy domainProxy)
        {
            _domainProxy = domainProxy;
        }
        public abstract bool TestConnection(string connStr);
        public abstract List<DbObject> GetDbTables(string connStr);
        public abstract List<DbObject> GetDbViews(string connStr);
        public abstract List<DbObject> GetDbProcedures(string connStr);
        public abstract List<Domain.Model.Attribute> GetDbObjectAttributes(string connStr, DbObject selectedDbObject);
        #endregion
    }
}

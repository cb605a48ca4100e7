using System.Collections.Generic;
using TalteLio.Domain.Model;

namespace TalteLio.DataLayer
{
    /// <summary>
    /// Reads a database's objects and their columns through a connection string.
    /// </summary>
    public interface IDbObjectQuery
    {
        bool TestConnection(string connStr);
        List<DbObject> GetDbTables(string connStr);
        List<DbObject> GetDbViews(string connStr);
        List<DbObject> GetDbProcedures(string connStr);
        List<Domain.Model.Attribute> GetDbObjectAttributes(string connStr, DbObject selectedDbObject);
    }
}

/*
 * Picks the vendor-specific catalogue reader for a DBVendor value and passes the domain proxy
 * through. Any vendor other than Oracle or SQLServer yields null, so callers must check.
 */
using TalteLio.Contracts;
using TalteLio.Domain.Model;

namespace TalteLio.DataLayer
{
    public class DbObjectQueryFactory
    {
        private DbObjectQueryFactory() {}
        public static IDbObjectQuery GetDbObjectQuery(IDomainProxy proxy, DBVendor vendor)
        {
            if (vendor == DBVendor.Oracle)
            {
                return new OracleObjectQuery(proxy);
            }
            if (vendor == DBVendor.SQLServer)
            {
                return new SqlServerObjectQuery(proxy);
            }
            return null;
        }
    }
}

using System;
using System.Linq.Expressions;

namespace TalteLio.Domain.Extension
{
    public static class MemberBase
    {
        /// <summary>
        /// The name of the member the expression reads, e.g. GetName(() => Name) gives "Name".
        /// </summary>
        public static string GetName<T>(Expression<Func<T>> memberExpression)
        {
            return ((MemberExpression)memberExpression.Body).Member.Name;
        }
    }
}

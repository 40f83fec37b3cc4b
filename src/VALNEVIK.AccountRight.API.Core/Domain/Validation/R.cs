using System;
using System.Linq.Expressions;

namespace VALNEVIK.AccountRight.API.Core.Domain.Validation
{
    /// <summary>
    /// Short names of the paths of a resource of the type T's properties (see JSonPath).
    /// </summary>
    public static class R<T>
    {
        /// <summary>
        /// The path of an element of the collection the expression reads: R&lt;T&gt;.N(r => r.Lines, 0) gives "Lines[0]".
        /// </summary>
        public static string N<TProperty>(Expression<Func<T, TProperty>> collection, int index)
        {
            return JSonPath.PathFor(collection, index);
        }
    }
}

using System;
using System.Linq.Expressions;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public partial class ODataQueryHelper<T>
    {
        /// <summary>
        /// The OData path of the property the lambda reads, for callers that name the entity type (the property's value
        /// is boxed to object).
        /// </summary>
        protected static string GetFullODataPropertyPathName<TEntity>(Expression<Func<TEntity, object>> memberExpression)
        {
            var body = memberExpression.Body is UnaryExpression convert && convert.NodeType == ExpressionType.Convert ? convert.Operand : memberExpression.Body;
            return BuildODataPropertyPath(body as MemberExpression);
        }
    }
}

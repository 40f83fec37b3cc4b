using System;
using System.Linq.Expressions;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public partial class ODataQueryHelper<T>
    {
        /// <summary>
        /// The OData path of a property of the resource named with the resource's type (the property boxed to object).
        /// </summary>
        protected static string GetFullODataPropertyPathName<TEntity>(Expression<Func<TEntity, object>> memberExpression)
            where TEntity : T
        {
            var body = memberExpression.Body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert
                ? unary.Operand
                : memberExpression.Body;
            return BuildODataPropertyPath(body as MemberExpression);
        }
    }
}

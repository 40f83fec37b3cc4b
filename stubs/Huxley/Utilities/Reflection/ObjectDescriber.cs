// Stand-in for Huxley's reflection utilities: the name of the member a lambda expression reads.
using System;
using System.Linq.Expressions;

namespace VALNEVIK.Huxley.Utilities.Reflection
{
    public static class ObjectDescriber
    {
        /// <summary>The member path the expression reads, e.g. "Id" for a => a.Id, "Address.City" for a => a.Address.City.</summary>
        public static string GetName<T, TProperty>(Expression<Func<T, TProperty>> expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            var body = expression.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;

            string name = null;
            while (body is MemberExpression member)
            {
                name = name == null ? member.Member.Name : member.Member.Name + "." + name;
                body = member.Expression;
            }

            return name ?? throw new ArgumentException("The expression does not read a member: " + expression, nameof(expression));
        }
    }
}

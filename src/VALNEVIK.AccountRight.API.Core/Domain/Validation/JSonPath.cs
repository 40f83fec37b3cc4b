using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace VALNEVIK.AccountRight.API.Core.Domain.Validation
{
    /// <summary>
    /// Names a property of a resource as the API's JSON names it, to tell the caller which value a validation error is about.
    /// </summary>
    public static class JSonPath
    {
        /// <summary>
        /// Joins a path and a path below it with a dot, as PathFor joins names; an empty part is left out.
        /// </summary>
        public static string PathCombine(this string path, string subPath)
        {
            if (string.IsNullOrEmpty(path))
            {
                return subPath ?? string.Empty;
            }

            return string.IsNullOrEmpty(subPath) ? path : path + "." + subPath;
        }

        /// <summary>
        /// The path of the property of the resource that the expression reads (the resource only names the type).
        /// </summary>
        public static string PathFor<T, TProperty>(this T resource, Expression<Func<T, TProperty>> expression)
        {
            return PathFor(expression);
        }

        /// <summary>
        /// The path that a link of the resource is reported under: the resource's name (a link validator adds the link's
        /// index and UID).
        /// </summary>
        public static string LinkUidPathFor<T>(T resource)
        {
            return typeof(T).Name;
        }

        /// <summary>
        /// The path of the property that the expression reads, for a property of any type (value types are boxed, which the walk skips).
        /// </summary>
        public static string PathFor<T>(Expression<Func<T, object>> expression)
        {
            return PathFor<T, object>(expression);
        }

        /// <summary>
        /// The path of the property that the expression reads, its names joined by dots: a => a.ParentAccount.UID gives "ParentAccount.UID", and r => r.Lines[i].RowID
        /// "Lines[0].RowID" (for i = 0).
        /// </summary>
        public static string PathFor<T, TProperty>(Expression<Func<T, TProperty>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            var names = new List<string>();
            var node = expression.Body;
            while (node != null && node.NodeType != ExpressionType.Parameter)
            {
                switch (node)
                {
                    case UnaryExpression unary when unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked:
                        node = unary.Operand;
                        break;
                    case MemberExpression member:
                        names.Insert(0, member.Member.Name);
                        node = member.Expression;
                        break;
                    case BinaryExpression element when element.NodeType == ExpressionType.ArrayIndex:
                        // An element of an array: its index (a constant or a captured value) follows the array's name.
                        names.Insert(0, $"[{Expression.Lambda(element.Right).Compile().DynamicInvoke()}]");
                        node = element.Left;
                        break;
                    case MethodCallExpression element when element.Method.Name == "get_Item" && element.Arguments.Count == 1:
                        names.Insert(0, $"[{Expression.Lambda(element.Arguments[0]).Compile().DynamicInvoke()}]");
                        node = element.Object;
                        break;
                    case MethodCallExpression element when element.Method.Name == "ElementAt" && element.Arguments.Count == 2:
                        names.Insert(0, $"[{Expression.Lambda(element.Arguments[1]).Compile().DynamicInvoke()}]");
                        node = element.Arguments[0];
                        break;
                    default:
                        throw new ArgumentException($"'{expression}' does not read a property.", nameof(expression));
                }
            }

            return string.Join(".", names).Replace(".[", "[");
        }

        /// <summary>
        /// The path of an element of the collection the expression reads: r => r.Lines and 2 give "Lines[2]".
        /// </summary>
        public static string PathFor<T, TProperty>(Expression<Func<T, TProperty>> collection, int index)
        {
            return $"{PathFor(collection)}[{index}]";
        }

        /// <summary>
        /// The path of a property of an element of the collection: r => r.Lines, 2 and l => l.Purchase give "Lines[2].Purchase";
        /// l => l names the element itself.
        /// </summary>
        public static string PathFor<T, TItem>(Expression<Func<T, IEnumerable<TItem>>> collection, int index, Expression<Func<TItem, object>> item)
        {
            return PathFor(collection, index).PathCombine(PathFor(item));
        }
    }
}

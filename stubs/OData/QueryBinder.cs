// Part of the Web API OData v3 stand-in: applies a parsed $filter, $orderby, $skip and $top to an IQueryable, as LINQ expressions.
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.OData;
using Microsoft.Data.OData.Query;
using Microsoft.Data.OData.Query.SemanticAst;
using Microsoft.OData.Edm;

namespace System.Web.Http.OData.Query
{
    internal static class QueryBinder
    {
        private static readonly Type[] NumericOrder =
        {
            typeof(byte), typeof(sbyte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal)
        };

        public static void CheckElementType(IQueryable query, Type elementClrType)
        {
            if (!elementClrType.IsAssignableFrom(query.ElementType))
            {
                throw new ArgumentException($"The query options were read for {elementClrType.Name} and cannot be applied to a query of {query.ElementType.Name}.", nameof(query));
            }
        }

        public static IQueryable Where(IQueryable query, SingleValueNode filter)
        {
            var it = Expression.Parameter(query.ElementType, "$it");
            var body = AsBool(Bind(filter, it));
            return Call(query, "Where", new[] { query.ElementType }, Expression.Quote(Expression.Lambda(body, it)));
        }

        public static IQueryable OrderBy(IQueryable query, IEnumerable<OrderByNode> nodes)
        {
            var first = true;
            foreach (var node in nodes)
            {
                var it = Expression.Parameter(query.ElementType, "$it");
                var key = Bind(node.Expression, it);
                var keyType = Nullable.GetUnderlyingType(key.Type) ?? key.Type;
                if (!typeof(IComparable).IsAssignableFrom(keyType))
                {
                    throw new ODataException($"The $orderby cannot sort by a value of type {keyType.Name}.");
                }

                var method = (first ? "OrderBy" : "ThenBy") + (node.Direction == OrderByDirection.Descending ? "Descending" : string.Empty);
                query = Call(query, method, new[] { query.ElementType, key.Type }, Expression.Quote(Expression.Lambda(key, it)));
                first = false;
            }

            return query;
        }

        public static IQueryable Page(IQueryable query, string method, int count)
        {
            return Call(query, method, new[] { query.ElementType }, Expression.Constant(count));
        }

        private static IQueryable Call(IQueryable query, string method, Type[] typeArguments, Expression argument)
        {
            return query.Provider.CreateQuery(Expression.Call(typeof(Queryable), method, typeArguments, query.Expression, argument));
        }

        private static Expression Bind(SingleValueNode node, ParameterExpression it)
        {
            switch (node)
            {
                case EntityRangeVariableReferenceNode _:
                    return it;
                case SingleValuePropertyAccessNode property:
                    return BindProperty(property, it);
                case ConstantNode constant:
                    return Expression.Constant(constant.Value);
                case ConvertNode convert:
                    return BindConvert(convert, it);
                case BinaryOperatorNode binary:
                    return BindBinary(binary.OperatorKind, Bind(binary.Left, it), Bind(binary.Right, it));
                case UnaryOperatorNode unary:
                    var operand = Bind(unary.Operand, it);
                    return unary.OperatorKind == UnaryOperatorKind.Not ? Expression.Not(operand) : Expression.Negate(operand);
                case SingleValueFunctionCallNode function:
                    return BindFunction(function.Name, function.Arguments.Cast<SingleValueNode>().Select(a => Bind(a, it)).ToArray());
                // Any other node, such as an any or all lambda over a collection, ends here with
                // an ODataException; Web API OData v3 binds any and all in a $filter, so such
                // filters fail only in this stub.
                default:
                    throw new ODataException($"The query node {node.GetType().Name} cannot be applied.");
            }
        }

        // A property of a nested object that is null reads as null.
        private static Expression BindProperty(SingleValuePropertyAccessNode node, ParameterExpression it)
        {
            var source = Bind(node.Source, it);
            var access = Expression.Property(source, node.ClrProperty);
            if (node.Source is EntityRangeVariableReferenceNode)
            {
                return access;
            }

            var type = Lifted(access.Type);
            return Expression.Condition(Expression.Equal(source, Expression.Constant(null, source.Type)), Expression.Constant(null, type), Expression.Convert(access, type));
        }

        private static Expression BindConvert(ConvertNode node, ParameterExpression it)
        {
            var source = Bind(node.Source, it);
            var target = node.TypeReference.IsPrimitive() ? ClrNumericType(node.TypeReference.AsPrimitive().PrimitiveKind()) : null;
            var sourceType = Nullable.GetUnderlyingType(source.Type) ?? source.Type;
            if (target == null || target == sourceType || !NumericOrder.Contains(sourceType))
            {
                return source;
            }

            return Expression.Convert(source, sourceType == source.Type ? target : Lifted(target));
        }

        private static Expression BindBinary(BinaryOperatorKind kind, Expression left, Expression right)
        {
            switch (kind)
            {
                case BinaryOperatorKind.And:
                    return Expression.AndAlso(AsBool(left), AsBool(right));
                case BinaryOperatorKind.Or:
                    return Expression.OrElse(AsBool(left), AsBool(right));
            }

            Unify(ref left, ref right);
            switch (kind)
            {
                case BinaryOperatorKind.Equal:
                    return Expression.Equal(left, right);
                case BinaryOperatorKind.NotEqual:
                    return Expression.NotEqual(left, right);
                case BinaryOperatorKind.GreaterThan:
                    return Compare(ExpressionType.GreaterThan, left, right);
                case BinaryOperatorKind.GreaterThanOrEqual:
                    return Compare(ExpressionType.GreaterThanOrEqual, left, right);
                case BinaryOperatorKind.LessThan:
                    return Compare(ExpressionType.LessThan, left, right);
                case BinaryOperatorKind.LessThanOrEqual:
                    return Compare(ExpressionType.LessThanOrEqual, left, right);
                case BinaryOperatorKind.Add:
                    return Arithmetic(ExpressionType.Add, left, right);
                case BinaryOperatorKind.Subtract:
                    return Arithmetic(ExpressionType.Subtract, left, right);
                case BinaryOperatorKind.Multiply:
                    return Arithmetic(ExpressionType.Multiply, left, right);
                case BinaryOperatorKind.Divide:
                    return Arithmetic(ExpressionType.Divide, left, right);
                default:
                    return Arithmetic(ExpressionType.Modulo, left, right);
            }
        }

        // Gives both operands one type: null takes the other side's type, an enum met by a string compares as EnumOperands
        // says, numbers widen, a DateTime meets a DateTimeOffset as a DateTimeOffset, and a value meets a nullable as nullable.
        private static void Unify(ref Expression left, ref Expression right)
        {
            if (IsNull(left) && IsNull(right))
            {
                left = right = Expression.Constant(null, typeof(object));
                return;
            }

            if (IsNull(left) || IsNull(right))
            {
                var other = IsNull(left) ? right : left;
                var type = Lifted(other.Type);
                left = IsNull(left) ? Expression.Constant(null, type) : ConvertTo(left, type);
                right = IsNull(right) ? Expression.Constant(null, type) : ConvertTo(right, type);
                return;
            }

            if (IsEnum(left.Type) && right.Type == typeof(string))
            {
                EnumOperands(ref left, ref right);
            }
            else if (IsEnum(right.Type) && left.Type == typeof(string))
            {
                EnumOperands(ref right, ref left);
            }

            var leftType = Nullable.GetUnderlyingType(left.Type) ?? left.Type;
            var rightType = Nullable.GetUnderlyingType(right.Type) ?? right.Type;
            if (leftType != rightType)
            {
                Type common;
                if (NumericOrder.Contains(leftType) && NumericOrder.Contains(rightType))
                {
                    common = Array.IndexOf(NumericOrder, leftType) > Array.IndexOf(NumericOrder, rightType) ? leftType : rightType;
                }
                else if ((leftType == typeof(DateTime) || leftType == typeof(DateTimeOffset)) && (rightType == typeof(DateTime) || rightType == typeof(DateTimeOffset)))
                {
                    common = typeof(DateTimeOffset);
                }
                else
                {
                    throw new ODataException($"A value of type {leftType.Name} cannot be compared or combined with a value of type {rightType.Name}.");
                }

                left = ConvertTo(left, left.Type == leftType ? common : Lifted(common));
                right = ConvertTo(right, right.Type == rightType ? common : Lifted(common));
            }

            if (left.Type != right.Type)
            {
                left = ConvertTo(left, Lifted(left.Type));
                right = ConvertTo(right, Lifted(right.Type));
            }
        }

        private static Expression Compare(ExpressionType comparison, Expression left, Expression right)
        {
            var type = Nullable.GetUnderlyingType(left.Type) ?? left.Type;
            if (type == typeof(string))
            {
                var compare = Expression.Call(typeof(string).GetMethod(nameof(string.CompareOrdinal), new[] { typeof(string), typeof(string) }), left, right);
                return Expression.MakeBinary(comparison, compare, Expression.Constant(0));
            }

            if (type.IsPrimitive && type != typeof(bool) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan))
            {
                return Expression.MakeBinary(comparison, left, right);
            }

            if (!typeof(IComparable).IsAssignableFrom(type))
            {
                throw new ODataException($"Values of type {type.Name} cannot be ordered.");
            }

            // Guid, bool, enums: through the type's comparer, where null comes first.
            var comparerType = typeof(Comparer<>).MakeGenericType(left.Type);
            var comparer = Expression.Property(null, comparerType.GetProperty(nameof(Comparer<int>.Default)));
            var result = Expression.Call(comparer, comparerType.GetMethod(nameof(Comparer<int>.Compare)), left, right);
            return Expression.MakeBinary(comparison, result, Expression.Constant(0));
        }

        private static Expression Arithmetic(ExpressionType operation, Expression left, Expression right)
        {
            try
            {
                return Expression.MakeBinary(operation, left, right);
            }
            catch (InvalidOperationException)
            {
                throw new ODataException($"The operator {operation} cannot be applied to values of type {left.Type.Name}.");
            }
        }

        private static Expression BindFunction(string name, Expression[] arguments)
        {
            switch (name)
            {
                case "startswith":
                    return StringCall(arguments, 2, a => Expression.Call(a[0], typeof(string).GetMethod(nameof(string.StartsWith), new[] { typeof(string), typeof(StringComparison) }), a[1], Expression.Constant(StringComparison.Ordinal)));
                case "endswith":
                    return StringCall(arguments, 2, a => Expression.Call(a[0], typeof(string).GetMethod(nameof(string.EndsWith), new[] { typeof(string), typeof(StringComparison) }), a[1], Expression.Constant(StringComparison.Ordinal)));
                case "contains":
                    return StringCall(arguments, 2, a => Expression.Call(a[0], typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) }), a[1]));
                case "substringof":
                    return StringCall(arguments, 2, a => Expression.Call(a[1], typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) }), a[0]));
                case "tolower":
                    return StringCall(arguments, 1, a => Expression.Call(a[0], typeof(string).GetMethod(nameof(string.ToLowerInvariant), Type.EmptyTypes)));
                case "toupper":
                    return StringCall(arguments, 1, a => Expression.Call(a[0], typeof(string).GetMethod(nameof(string.ToUpperInvariant), Type.EmptyTypes)));
                case "trim":
                    return StringCall(arguments, 1, a => Expression.Call(a[0], typeof(string).GetMethod(nameof(string.Trim), Type.EmptyTypes)));
                case "length":
                    return StringCall(arguments, 1, a => Expression.Property(a[0], nameof(string.Length)));
                case "year":
                case "month":
                case "day":
                    return DatePart(arguments, char.ToUpperInvariant(name[0]) + name.Substring(1));
                // Only these eleven names are bound, counting year, month and day. Web API OData
                // v3 also binds functions such as substring, indexof, concat, round, floor,
                // ceiling, hour, minute and second, and each of those throws here instead.
                default:
                    throw new ODataException($"The function '{name}' is not supported here.");
            }
        }

        // A string function of a null string gives null (false in a filter), as Web API's null propagation does.
        private static Expression StringCall(Expression[] arguments, int count, Func<Expression[], Expression> call)
        {
            if (arguments.Length != count || arguments.Any(a => a.Type != typeof(string) && !IsNull(a)))
            {
                throw new ODataException("A string function was given arguments that are not strings.");
            }

            arguments = arguments.Select(a => IsNull(a) ? Expression.Constant(null, typeof(string)) : a).ToArray();
            var result = call(arguments);
            var type = Lifted(result.Type);
            var anyNull = arguments.Select(a => (Expression)Expression.Equal(a, Expression.Constant(null, typeof(string)))).Aggregate(Expression.OrElse);
            return Expression.Condition(anyNull, Expression.Constant(null, type), ConvertTo(result, type));
        }

        private static Expression DatePart(Expression[] arguments, string part)
        {
            var argument = arguments.Single();
            var type = Nullable.GetUnderlyingType(argument.Type) ?? argument.Type;
            if (type != typeof(DateTime) && type != typeof(DateTimeOffset))
            {
                throw new ODataException($"The function '{part.ToLowerInvariant()}' needs a date.");
            }

            if (type == argument.Type)
            {
                return Expression.Property(argument, part);
            }

            return Expression.Condition(Expression.Property(argument, "HasValue"),
                Expression.Convert(Expression.Property(Expression.Property(argument, "Value"), part), typeof(int?)),
                Expression.Constant(null, typeof(int?)));
        }

        private static Expression AsBool(Expression expression)
        {
            if (expression.Type == typeof(bool))
            {
                return expression;
            }

            if (expression.Type == typeof(bool?))
            {
                return Expression.Equal(expression, Expression.Constant(true, typeof(bool?)));
            }

            throw new ODataException("The $filter expression is not a true/false condition.");
        }

        // A string naming a member of the enum (by any of its names) becomes that member's value; other strings meet the enum's name.
        private static void EnumOperands(ref Expression value, ref Expression name)
        {
            var type = Nullable.GetUnderlyingType(value.Type) ?? value.Type;
            if (name is ConstantExpression constant && constant.Value is string text && Enum.IsDefined(type, text))
                name = Expression.Constant(Enum.Parse(type, text), value.Type);
            else
                value = EnumName(value);
        }

        private static Expression EnumName(Expression expression)
        {
            var name = Expression.Call(Expression.Convert(expression, typeof(object)), typeof(object).GetMethod(nameof(ToString)));
            return expression.Type.IsValueType && Nullable.GetUnderlyingType(expression.Type) == null
                ? (Expression)name
                : Expression.Condition(Expression.Equal(expression, Expression.Constant(null, expression.Type)), Expression.Constant(null, typeof(string)), name);
        }

        private static Expression ConvertTo(Expression expression, Type type)
        {
            return expression.Type == type ? expression : Expression.Convert(expression, type);
        }

        private static bool IsNull(Expression expression)
        {
            return expression is ConstantExpression constant && constant.Value == null;
        }

        private static bool IsEnum(Type type)
        {
            return (Nullable.GetUnderlyingType(type) ?? type).IsEnum;
        }

        private static Type Lifted(Type type)
        {
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? typeof(Nullable<>).MakeGenericType(type) : type;
        }

        private static Type ClrNumericType(EdmPrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case EdmPrimitiveTypeKind.Byte: return typeof(byte);
                case EdmPrimitiveTypeKind.SByte: return typeof(sbyte);
                case EdmPrimitiveTypeKind.Int16: return typeof(short);
                case EdmPrimitiveTypeKind.Int32: return typeof(int);
                case EdmPrimitiveTypeKind.Int64: return typeof(long);
                case EdmPrimitiveTypeKind.Single: return typeof(float);
                case EdmPrimitiveTypeKind.Double: return typeof(double);
                case EdmPrimitiveTypeKind.Decimal: return typeof(decimal);
                default: return null;
            }
        }
    }
}

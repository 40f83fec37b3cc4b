// Stand-in for LLBLGen Pro QuerySpec's Functions, ConvertFunctions, InPredicateProducers, IsNullPredicateProducers, SortClauseProducers, JoinOperandExtensionMethods and function expressions.
// Coalesce is COALESCE over a field or expression and a value.
// Constants, a value as text, IIF and '+' of values, and IN over one field or pairs of fields, computed per row; row counts over rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec.Expressions;

namespace SD.LLBLGen.Pro.QuerySpec
{
    public static class Functions
    {
        public static FunctionMappingExpression Constant(object value) => new FunctionMappingExpression(value);

        /// <summary>The number of rows (COUNT(*)); a query that selects it returns one row for all its rows.</summary>
        public static AggregateExpression CountRow() => new AggregateExpression(AggregateFunction.CountRow, null);

        /// <summary>The first value when the predicate holds for the row, else the second (CASE WHEN ... THEN ... ELSE ... END).</summary>
        public static FunctionMappingExpression IIF(IPredicate condition, object trueValue, object falseValue)
            => new FunctionMappingExpression(Predicate.Of(condition), Value(trueValue), Value(falseValue));

        /// <summary>The value, or the other when the value is null (COALESCE); an enum is its number.</summary>
        public static EntityField2 Coalesce(IExpression value, object otherwise)
            => new EntityField2("Coalesce", new DbFunctionCall("COALESCE({0}, {1})", value, otherwise is Enum e ? Convert.ToInt64(e, CultureInfo.InvariantCulture) : otherwise));

        /// <summary>The field, or the other value when the field is null (COALESCE).</summary>
        public static EntityField2 Coalesce(this EntityField2 field, object otherwise) => Coalesce((IExpression)field, otherwise);

        private static IExpression Value(object value) => value as IExpression ?? Constant(value);
    }

    /// <summary>IS NULL tests, for callers that import them statically.</summary>
    public static class IsNullPredicateProducers
    {
        public static IPredicate IsNull(IEntityFieldCore field) => new FieldCompareNullPredicate(field);
    }

    public static class JoinOperandExtensionMethods
    {
        /// <summary>The join operand the function makes of this one (to add joins in a chain).</summary>
        public static IJoinOperand Call(this IJoinOperand operand, Func<IJoinOperand, IJoinOperand> function) => function(operand);
    }

    public static class SortClauseProducers
    {
        public static SortClause Ascending(IEntityFieldCore field) => new SortClause(field, SortOperator.Ascending);
        public static SortClause Descending(IEntityFieldCore field) => new SortClause(field, SortOperator.Descending);
    }

    public static class ConvertFunctions
    {
        public static FunctionMappingExpression ToString(IExpression value) => new FunctionMappingExpression(FunctionMappingExpression.Function.ToText, value);
    }

    public static class InPredicateProducers
    {
        /// <summary>The field equals one of the values (or of the values of one sequence argument).</summary>
        public static IPredicate In(IEntityFieldCore field, params object[] values) => new FieldCompareRangePredicate(field, values);

        /// <summary>
        /// The pair of fields equals the pair of some value: each field's alias (field.As("Item1")) names the member of
        /// the value it is compared with.
        /// </summary>
        public static IPredicate In<T>(IEntityFieldCore field1, IEntityFieldCore field2, IEnumerable<T> values)
        {
            var any = new PredicateExpression();
            foreach (var value in values)
                any.AddWithOr(new PredicateExpression(Equal(field1, value)).AddWithAnd(Equal(field2, value)));
            return any.Count == 0 ? new FieldCompareRangePredicate(field1) : (IPredicate)any;
        }

        private static Predicate Equal(IEntityFieldCore field, object value)
        {
            var member = field.Alias ?? field.Name;
            var type = value.GetType();
            var memberValue = type.GetProperty(member) != null ? type.GetProperty(member).GetValue(value)
                : type.GetField(member) != null ? type.GetField(member).GetValue(value)
                : throw new ArgumentException($"{type.Name} has no member {member} for field {field.Name}");
            return memberValue == null
                ? (Predicate)new FieldCompareNullPredicate(field)
                : new FieldCompareValuePredicate(field, ComparisonOperator.Equal, memberValue);
        }
    }
}

namespace SD.LLBLGen.Pro.QuerySpec.Expressions
{
    /// <summary>A function of values: a constant, a value as text, or the sum (or, with text, concatenation) of two.</summary>
    public sealed class FunctionMappingExpression : IExpression, IEvaluable
    {
        internal enum Function
        {
            Constant,
            ToText,
            Add,
            IIF
        }

        private readonly Function _function;
        private readonly object _constant;
        private readonly IExpression[] _arguments;
        private readonly Predicate _condition;

        internal FunctionMappingExpression(object constant)
        {
            _function = Function.Constant;
            _constant = constant;
            _arguments = new IExpression[0];
        }

        internal FunctionMappingExpression(Function function, params IExpression[] arguments)
        {
            _function = function;
            _arguments = arguments;
        }

        internal FunctionMappingExpression(Predicate condition, IExpression whenTrue, IExpression whenFalse)
        {
            _function = Function.IIF;
            _condition = condition;
            _arguments = new[] { whenTrue, whenFalse };
        }

        public FunctionMappingExpression Add(IExpression other) => new FunctionMappingExpression(Function.Add, this, other);

        object IEvaluable.Evaluate(QueryRow row)
        {
            if (_function == Function.Constant)
                return _constant;
            if (_function == Function.IIF)
                return row.Evaluate(_arguments[_condition.Matches(row) == true ? 0 : 1]);
            var values = _arguments.Select(row.Evaluate).ToArray();
            // As in SQL, a function of null is null.
            if (values.Any(v => ValueComparer.Normalize(v) == null))
                return null;
            if (_function == Function.ToText)
                return Text(values[0]);
            var left = ValueComparer.Normalize(values[0]);
            var right = ValueComparer.Normalize(values[1]);
            return left is decimal x && right is decimal y ? x + y : (object)(Text(values[0]) + Text(values[1]));
        }

        IEnumerable<EntityField2> IEvaluable.Fields
            => _arguments.SelectMany(QueryRow.FieldsOf).Concat(_condition?.Fields ?? Enumerable.Empty<EntityField2>());

        private static string Text(object value)
            => value is Enum e ? Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>An aggregate of a value over the rows an aggregated row stands for (see QueryRow.Aggregate).</summary>
    public sealed class AggregateExpression : IExpression, IEvaluable
    {
        private readonly AggregateFunction _function;
        private readonly IExpression _argument;

        internal AggregateExpression(AggregateFunction function, IExpression argument)
        {
            if (function == AggregateFunction.None || (argument == null && function != AggregateFunction.CountRow))
                throw new ArgumentException($"{function} is not an aggregate of that argument", nameof(function));
            _function = function;
            _argument = argument;
        }

        object IEvaluable.Evaluate(QueryRow row)
        {
            var rows = row.Group ?? new[] { row };
            return _function == AggregateFunction.CountRow
                ? rows.Count
                : rows.Count(r => ValueComparer.Normalize(r.Evaluate(_argument)) != null);
        }

        IEnumerable<EntityField2> IEvaluable.Fields => _argument == null ? Enumerable.Empty<EntityField2>() : QueryRow.FieldsOf(_argument);
    }
}

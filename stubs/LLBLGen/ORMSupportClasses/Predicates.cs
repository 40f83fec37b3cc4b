// Stand-in for the LLBLGen Pro runtime's predicates (compare, range, like, null, predicate expressions).
// Each tests a query row with the database's three-valued logic (unknown when a compared value is null); only true matches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    public interface IPredicate
    {
        bool Negate { get; set; }
    }

    /// <summary>
    /// Only AddWithAnd is declared here; the runtime's interface also declares Add, AddWithOr and
    /// more.
    /// </summary>
    public interface IPredicateExpression : IPredicate
    {
        /// <summary>Adds the predicate with AND; this expression.</summary>
        IPredicateExpression AddWithAnd(IPredicate predicate);
    }

    public enum ComparisonOperator
    {
        Equal,
        NotEqual,
        LesserThan,
        LessEqual,
        GreaterThan,
        GreaterEqual
    }

    public enum PredicateExpressionOperator
    {
        And,
        Or
    }

    /// <summary>
    /// In this stub, predicates are tested in memory against query rows through Matches and Test,
    /// whereas the runtime turns them into SQL that the database evaluates.
    /// </summary>
    public abstract class Predicate : IPredicate
    {
        public bool Negate { get; set; }

        public static PredicateExpression operator &(Predicate left, IPredicate right) => new PredicateExpression(left).AddWithAnd(right);
        public static PredicateExpression operator |(Predicate left, IPredicate right) => new PredicateExpression(left).AddWithOr(right);
        public static Predicate operator !(Predicate predicate) => new PredicateExpression(predicate) { Negate = true };

        /// <summary>true, false, or null for unknown.</summary>
        internal bool? Matches(QueryRow row)
        {
            var result = Test(row);
            return Negate && result.HasValue ? !result : result;
        }

        internal abstract bool? Test(QueryRow row);

        internal abstract IEnumerable<EntityField2> Fields { get; }

        internal static Predicate Of(IPredicate predicate)
            => predicate as Predicate ?? throw new NotSupportedException($"Predicate {predicate?.GetType().Name} cannot be evaluated here");
    }

    public class FieldCompareValuePredicate : Predicate
    {
        /// <summary>The comparison of a field or expression with a value (persistence info is not needed here).</summary>
        public FieldCompareValuePredicate(IExpression field, IFieldPersistenceInfo persistenceInfo, ComparisonOperator comparisonOperator, object value)
            : this(field, comparisonOperator, value)
        {
        }

        public FieldCompareValuePredicate(IExpression field, ComparisonOperator comparisonOperator, object value)
        {
            Field = field;
            Operator = comparisonOperator;
            Value = value;
        }

        public IExpression Field { get; }
        public ComparisonOperator Operator { get; }

        /// <summary>A constant, or another field or expression (a join condition).</summary>
        public object Value { get; }

        internal override bool? Test(QueryRow row)
        {
            var right = Value is IExpression expression ? row.Evaluate(expression) : Value;
            var c = ValueComparer.Compare(row.Evaluate(Field), right);
            if (c == null)
                return null;
            switch (Operator)
            {
                case ComparisonOperator.Equal: return c == 0;
                case ComparisonOperator.NotEqual: return c != 0;
                case ComparisonOperator.LesserThan: return c < 0;
                case ComparisonOperator.LessEqual: return c <= 0;
                case ComparisonOperator.GreaterThan: return c > 0;
                default: return c >= 0;
            }
        }

        internal override IEnumerable<EntityField2> Fields
            => QueryRow.FieldsOf(Field).Concat(Value is IExpression e ? QueryRow.FieldsOf(e) : Enumerable.Empty<EntityField2>());
    }

    public class FieldCompareNullPredicate : Predicate
    {
        public FieldCompareNullPredicate(IExpression field)
        {
            Field = field;
        }

        public IExpression Field { get; }

        internal override bool? Test(QueryRow row) => ValueComparer.Normalize(row.Evaluate(Field)) == null;

        internal override IEnumerable<EntityField2> Fields => QueryRow.FieldsOf(Field);
    }

    public class FieldCompareRangePredicate : Predicate
    {
        /// <summary>The field's value is (negate: is not) one of the values.</summary>
        public FieldCompareRangePredicate(IExpression field, bool negate, params object[] values)
            : this(field, values)
        {
            Negate = negate;
        }

        public FieldCompareRangePredicate(IExpression field, params object[] values)
        {
            Field = field;
            // A single sequence argument (not a string) gives the values, as In(list) does.
            Values = values.Length == 1 && values[0] is IEnumerable sequence && !(values[0] is string) && !(values[0] is byte[])
                ? sequence.Cast<object>().ToArray()
                : values;
        }

        public IExpression Field { get; }
        public object[] Values { get; }
        public bool Negate { get; }

        internal override bool? Test(QueryRow row)
        {
            var value = row.Evaluate(Field);
            if (ValueComparer.Normalize(value) == null)
                return null;
            return Values.Any(v => ValueComparer.Compare(value, v) == 0) != Negate;
        }

        internal override IEnumerable<EntityField2> Fields => QueryRow.FieldsOf(Field);
    }

    /// <summary>The field's value lies between the two values, both included.</summary>
    public class FieldBetweenPredicate : Predicate
    {
        public FieldBetweenPredicate(IExpression field, object valueBegin, object valueEnd)
            : this(field, null, valueBegin, valueEnd)
        {
        }

        /// <summary>
        /// The persistence info is ignored here; the runtime uses it to name the field's column in
        /// the SQL it emits.
        /// </summary>
        public FieldBetweenPredicate(IExpression field, IFieldPersistenceInfo persistenceInfo, object valueBegin, object valueEnd)
        {
            Field = field;
            ValueBegin = valueBegin;
            ValueEnd = valueEnd;
        }

        public IExpression Field { get; }
        public object ValueBegin { get; }
        public object ValueEnd { get; }

        internal override bool? Test(QueryRow row)
        {
            var value = row.Evaluate(Field);
            var fromBegin = ValueComparer.Compare(value, ValueBegin);
            var toEnd = ValueComparer.Compare(value, ValueEnd);
            return fromBegin == null || toEnd == null ? (bool?)null : fromBegin >= 0 && toEnd <= 0;
        }

        internal override IEnumerable<EntityField2> Fields => QueryRow.FieldsOf(Field);
    }

    public class FieldLikePredicate : Predicate
    {
        private readonly Regex _regex;

        public FieldLikePredicate(IExpression field, string pattern)
        {
            Field = field;
            Pattern = pattern;
            // LIKE always ignores case here, and Test also trims the value's trailing spaces,
            // whereas in the runtime the database evaluates LIKE and its collation decides case.
            _regex = new Regex(ToRegex(pattern), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }

        public IExpression Field { get; }
        public string Pattern { get; }

        internal override bool? Test(QueryRow row)
        {
            var value = ValueComparer.Normalize(row.Evaluate(Field));
            return value == null ? (bool?)null : _regex.IsMatch(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).TrimEnd());
        }

        internal override IEnumerable<EntityField2> Fields => QueryRow.FieldsOf(Field);

        /// <summary>SQL LIKE: % any text, _ one character, [...] a character class.</summary>
        private static string ToRegex(string pattern)
        {
            var sb = new StringBuilder("^");
            for (var i = 0; i < pattern.Length; i++)
            {
                var ch = pattern[i];
                var close = ch == '[' ? pattern.IndexOf(']', i + 1) : -1;
                if (ch == '%')
                    sb.Append(".*");
                else if (ch == '_')
                    sb.Append('.');
                else if (close > i)
                {
                    var set = pattern.Substring(i + 1, close - i - 1);
                    sb.Append('[').Append(set.StartsWith("^") ? "^" + Regex.Escape(set.Substring(1)) : Regex.Escape(set)).Append(']');
                    i = close;
                }
                else
                    sb.Append(Regex.Escape(ch.ToString()));
            }
            return sb.Append('$').ToString();
        }
    }

    /// <summary>Predicates joined with AND and OR; AND binds tighter, as in SQL.</summary>
    public class PredicateExpression : Predicate, IPredicateExpression, IEnumerable
    {
        private readonly List<KeyValuePair<PredicateExpressionOperator, Predicate>> _items = new List<KeyValuePair<PredicateExpressionOperator, Predicate>>();

        public PredicateExpression()
        {
        }

        public PredicateExpression(IPredicate predicate)
        {
            Add(predicate);
        }

        public PredicateExpression(IPredicate left, PredicateExpressionOperator op, IPredicate right)
        {
            Add(left);
            Append(op, right);
        }

        public int Count => _items.Count;

        public PredicateExpression Add(IPredicate predicate) => AddWithAnd(predicate);

        public PredicateExpression AddWithAnd(IPredicate predicate) => Append(PredicateExpressionOperator.And, predicate);

        IPredicateExpression IPredicateExpression.AddWithAnd(IPredicate predicate) => AddWithAnd(predicate);

        /// <summary>The predicates (for a collection initializer of predicates joined with AND).</summary>
        IEnumerator IEnumerable.GetEnumerator() => _items.Select(i => i.Value).GetEnumerator();

        public PredicateExpression AddWithOr(IPredicate predicate) => Append(PredicateExpressionOperator.Or, predicate);

        private PredicateExpression Append(PredicateExpressionOperator op, IPredicate predicate)
        {
            if (predicate != null)
                _items.Add(new KeyValuePair<PredicateExpressionOperator, Predicate>(op, Of(predicate)));
            return this;
        }

        internal override bool? Test(QueryRow row)
        {
            if (_items.Count == 0)
                return true;
            bool? any = false;
            bool? all = true;
            for (var i = 0; i < _items.Count; i++)
            {
                if (i > 0 && _items[i].Key == PredicateExpressionOperator.Or)
                {
                    any = Or(any, all);
                    all = true;
                }
                all = And(all, _items[i].Value.Matches(row));
            }
            return Or(any, all);
        }

        internal override IEnumerable<EntityField2> Fields => _items.SelectMany(i => i.Value.Fields);

        private static bool? And(bool? a, bool? b) => a == false || b == false ? false : a == null || b == null ? (bool?)null : true;
        private static bool? Or(bool? a, bool? b) => a == true || b == true ? true : a == null || b == null ? (bool?)null : false;
    }
}

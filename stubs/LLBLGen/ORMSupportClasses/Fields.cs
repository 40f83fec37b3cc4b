// Stand-in for the LLBLGen Pro runtime's entity fields, expressions and sort clauses.
// A field names an entity's field (or carries an expression) and is evaluated against a query row, the entities a query joined.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    public interface IExpression
    {
    }

    public interface IEntityFieldCore : IExpression
    {
        string Name { get; }
        string ContainingObjectName { get; }
        string ObjectAlias { get; }
        string Alias { get; }
        Type DataType { get; }
    }

    public interface IEntityField2 : IEntityFieldCore
    {
    }

    /// <summary>An expression the in-memory query engine can compute for a row.</summary>
    internal interface IEvaluable
    {
        object Evaluate(QueryRow row);

        /// <summary>The entity fields the expression reads.</summary>
        IEnumerable<EntityField2> Fields { get; }
    }

    public class EntityField2 : IEntityField2, IEvaluable
    {
        /// <summary>A field computed by an expression rather than read from an entity.</summary>
        public EntityField2(string name, IExpression expressionToApply)
        {
            Name = name;
            ExpressionToApply = expressionToApply ?? throw new ArgumentNullException(nameof(expressionToApply));
            DataType = typeof(object);
        }

        /// <summary>The field of that name of the entity class.</summary>
        public EntityField2(string name, Type entityType)
        {
            var info = EntityInfo.Of(entityType);
            if (!info.Fields.TryGetValue(name, out var dataType))
                throw new ArgumentException($"{entityType.Name} has no field {name}", nameof(name));
            Name = name;
            ContainingObjectName = info.Name;
            EntityType = entityType;
            DataType = dataType;
        }

        public string Name { get; }
        public string ContainingObjectName { get; }
        public string ObjectAlias { get; private set; }
        public string Alias { get; private set; }
        public Type DataType { get; }
        public IExpression ExpressionToApply { get; private set; }
        internal Type EntityType { get; }

        public EntityField2 As(string alias)
        {
            Alias = alias;
            return this;
        }

        /// <summary>The name the field's value goes by in a query's result (as As()).</summary>
        public EntityField2 SetFieldAlias(string alias) => As(alias);

        public EntityField2 SetObjectAlias(string objectAlias)
        {
            ObjectAlias = objectAlias;
            return this;
        }

        /// <summary>The field computed by the expression rather than read (it keeps its name and entity).</summary>
        public EntityField2 SetExpression(IExpression expression)
        {
            ExpressionToApply = expression;
            return this;
        }

        public SortClause Ascending() => new SortClause(this, SortOperator.Ascending);
        public SortClause Descending() => new SortClause(this, SortOperator.Descending);
        public Predicate Equal(object value) => this == value;
        public Predicate NotEqual(object value) => this != value;
        public Predicate IsNull() => new FieldCompareNullPredicate(this);
        public Predicate IsNotNull() => new FieldCompareNullPredicate(this) { Negate = true };
        public Predicate Like(string pattern) => new FieldLikePredicate(this, pattern);

        /// <summary>The field equals one of the values; a single non-string sequence argument gives the values.</summary>
        public Predicate In(params object[] values) => new FieldCompareRangePredicate(this, values);

        public static Predicate operator ==(EntityField2 field, object value) => Compare(field, ComparisonOperator.Equal, value);
        public static Predicate operator !=(EntityField2 field, object value) => Compare(field, ComparisonOperator.NotEqual, value);
        public static Predicate operator <(EntityField2 field, object value) => Compare(field, ComparisonOperator.LesserThan, value);
        public static Predicate operator >(EntityField2 field, object value) => Compare(field, ComparisonOperator.GreaterThan, value);
        public static Predicate operator <=(EntityField2 field, object value) => Compare(field, ComparisonOperator.LessEqual, value);
        public static Predicate operator >=(EntityField2 field, object value) => Compare(field, ComparisonOperator.GreaterEqual, value);

        public static ArithmeticExpression operator +(EntityField2 left, object right) => new ArithmeticExpression(left, ArithmeticOperator.Add, right);
        public static ArithmeticExpression operator -(EntityField2 left, object right) => new ArithmeticExpression(left, ArithmeticOperator.Subtract, right);
        public static ArithmeticExpression operator *(EntityField2 left, object right) => new ArithmeticExpression(left, ArithmeticOperator.Multiply, right);
        public static ArithmeticExpression operator /(EntityField2 left, object right) => new ArithmeticExpression(left, ArithmeticOperator.Divide, right);

        private static Predicate Compare(EntityField2 field, ComparisonOperator op, object value)
        {
            if ((value == null || value is DBNull) && (op == ComparisonOperator.Equal || op == ComparisonOperator.NotEqual))
                return new FieldCompareNullPredicate(field) { Negate = op == ComparisonOperator.NotEqual };
            return new FieldCompareValuePredicate(field, op, value);
        }

        public override bool Equals(object obj) => ReferenceEquals(this, obj);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => (ObjectAlias ?? ContainingObjectName) + "." + Name;

        object IEvaluable.Evaluate(QueryRow row)
        {
            if (ExpressionToApply != null)
                return row.Evaluate(ExpressionToApply);
            var entity = row.Source(ObjectAlias ?? ContainingObjectName);
            if (entity == null)
                return null;
            // A row that holds no value for a field that cannot be null reads as the type's default, as its column would.
            var value = entity.GetCurrentFieldValue(Name);
            return value == null && DataType.IsValueType && Nullable.GetUnderlyingType(DataType) == null ? Activator.CreateInstance(DataType) : value;
        }

        IEnumerable<EntityField2> IEvaluable.Fields
            => ExpressionToApply != null ? QueryRow.FieldsOf(ExpressionToApply) : new[] { this };
    }

    public enum ArithmeticOperator
    {
        Add,
        Subtract,
        Multiply,
        Divide
    }

    /// <summary>Two values (fields, expressions or constants) added, subtracted, multiplied or divided; null when either is null.</summary>
    public sealed class ArithmeticExpression : IExpression, IEvaluable
    {
        private readonly object _left;
        private readonly object _right;

        public ArithmeticExpression(object left, ArithmeticOperator op, object right)
        {
            _left = left;
            Operator = op;
            _right = right;
        }

        public ArithmeticOperator Operator { get; }

        public static ArithmeticExpression operator +(ArithmeticExpression left, object right) => new ArithmeticExpression(left, ArithmeticOperator.Add, right);
        public static ArithmeticExpression operator -(ArithmeticExpression left, object right) => new ArithmeticExpression(left, ArithmeticOperator.Subtract, right);
        public static ArithmeticExpression operator *(ArithmeticExpression left, object right) => new ArithmeticExpression(left, ArithmeticOperator.Multiply, right);
        public static ArithmeticExpression operator /(ArithmeticExpression left, object right) => new ArithmeticExpression(left, ArithmeticOperator.Divide, right);

        object IEvaluable.Evaluate(QueryRow row)
            => Compute(Operator, _left is IExpression l ? row.Evaluate(l) : _left, _right is IExpression r ? row.Evaluate(r) : _right);

        IEnumerable<EntityField2> IEvaluable.Fields
            => new[] { _left, _right }.OfType<IExpression>().SelectMany(QueryRow.FieldsOf);

        /// <summary>Numbers as decimals; '+' of text joins the text.</summary>
        internal static object Compute(ArithmeticOperator op, object leftValue, object rightValue)
        {
            var a = ValueComparer.Normalize(leftValue);
            var b = ValueComparer.Normalize(rightValue);
            if (a == null || b == null)
                return null;
            if (op == ArithmeticOperator.Add && (a is string || b is string))
                return Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture) + Convert.ToString(b, System.Globalization.CultureInfo.InvariantCulture);
            var x = Convert.ToDecimal(a, System.Globalization.CultureInfo.InvariantCulture);
            var y = Convert.ToDecimal(b, System.Globalization.CultureInfo.InvariantCulture);
            switch (op)
            {
                case ArithmeticOperator.Add: return x + y;
                case ArithmeticOperator.Subtract: return x - y;
                case ArithmeticOperator.Multiply: return x * y;
                default: return y == 0 ? throw new DivideByZeroException("Division by zero in a query expression") : x / y;
            }
        }
    }

    public interface ISortClause
    {
    }

    /// <summary>Where a field is stored in the database; there is no database here, callers pass null.</summary>
    public interface IFieldPersistenceInfo
    {
    }

    public enum SortOperator
    {
        Ascending,
        Descending
    }

    public class SortClause : ISortClause
    {
        public SortClause(IExpression field, SortOperator sortOperator)
        {
            Field = field;
            SortOperatorToUse = sortOperator;
        }

        public SortClause(IEntityFieldCore field, IFieldPersistenceInfo persistenceInfo, SortOperator sortOperator) : this(field, sortOperator)
        {
        }

        public IExpression Field { get; }
        public SortOperator SortOperatorToUse { get; }
    }

    /// <summary>
    /// One row of a query: the entity of each source (entity name or alias); null for an unmatched left join.
    /// The adapter runs the query's sub queries; an aggregated row also holds the rows it stands for.
    /// </summary>
    internal sealed class QueryRow
    {
        private readonly KeyValuePair<string, EntityBase2>[] _sources;

        public QueryRow(string key, EntityBase2 entity, DataAccessAdapterBase adapter)
            : this(new[] { new KeyValuePair<string, EntityBase2>(key, entity) }, adapter, null)
        {
        }

        private QueryRow(KeyValuePair<string, EntityBase2>[] sources, DataAccessAdapterBase adapter, IReadOnlyList<QueryRow> group)
        {
            _sources = sources;
            Adapter = adapter;
            Group = group;
        }

        public DataAccessAdapterBase Adapter { get; }

        /// <summary>The rows an aggregated row stands for; null for a plain row.</summary>
        public IReadOnlyList<QueryRow> Group { get; }

        /// <summary>The entities of the row, one per source (null for a left join that matched nothing).</summary>
        public IEnumerable<EntityBase2> Sources => _sources.Select(s => s.Value);

        public QueryRow With(string key, EntityBase2 entity)
            => new QueryRow(_sources.Concat(new[] { new KeyValuePair<string, EntityBase2>(key, entity) }).ToArray(), Adapter, null);

        /// <summary>One row standing for the rows (all of a query's rows when it aggregates without grouping); its own values are the first row's.</summary>
        public static QueryRow Aggregate(IReadOnlyList<QueryRow> rows, DataAccessAdapterBase adapter)
            => new QueryRow(rows.Count > 0 ? rows[0]._sources : new KeyValuePair<string, EntityBase2>[0], adapter, rows);

        /// <summary>The row of the source; of a source joined twice without an alias, the later join's (so each join's On() reads its own row).</summary>
        public EntityBase2 Source(string key)
        {
            foreach (var source in _sources.Reverse())
                if (string.Equals(source.Key, key, StringComparison.OrdinalIgnoreCase))
                    return source.Value;
            throw new InvalidOperationException(
                $"The query reads {key}, which is not among its sources ({string.Join(", ", _sources.Select(s => s.Key))})");
        }

        public object Evaluate(IExpression expression) => Evaluable(expression).Evaluate(this);

        public T Value<T>(IExpression expression) => ValueConverter.Convert<T>(Evaluate(expression));

        public static IEnumerable<EntityField2> FieldsOf(IExpression expression) => Evaluable(expression).Fields;

        private static IEvaluable Evaluable(IExpression expression)
            => expression as IEvaluable ?? throw new NotSupportedException($"Expression {expression?.GetType().Name} cannot be evaluated here");
    }
}

// Stand-in for LLBLGen Pro QuerySpec's queries: EntityQuery, DynamicQuery (Select projections, scalar sub queries), joins and QueryFactoryBase2.
// Built fluently as the adapter builds them and run in memory by QueryEngine over the company file's rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace SD.LLBLGen.Pro.QuerySpec
{
    /// <summary>What a query can select from: an entity query, or a join of them.</summary>
    public interface IJoinOperand
    {
    }

    /// <summary>One entity a query reads, under its alias or entity name.</summary>
    internal interface IEntitySource : IJoinOperand
    {
        Type EntityType { get; }
        string SourceKey { get; }
        Predicate Filter { get; }
    }

    /// <summary>The state every query has: filter, joins, order, distinct and paging.</summary>
    public abstract class QueryCore
    {
        internal Predicate Filter { get; set; }
        internal List<SortClause> Sorting { get; } = new List<SortClause>();
        internal int? RowsToSkip { get; set; }
        internal int? RowsToTake { get; set; }
        internal bool IsDistinct { get; set; }
        internal JoinOperand Source { get; set; }
        internal List<IExpression> Grouping { get; } = new List<IExpression>();

        /// <summary>A query read as the source of this one (a derived table): its rows are this one's.</summary>
        internal QueryCore DerivedTable { get; set; }

        /// <summary>The values a query projects (of a derived table: what its rows are made of).</summary>
        internal virtual IReadOnlyList<IExpression> ProjectedValues => new IExpression[0];

        internal void CopyFrom(QueryCore other)
        {
            Grouping.AddRange(other.Grouping);
            Filter = other.Filter;
            Sorting.AddRange(other.Sorting);
            RowsToSkip = other.RowsToSkip;
            RowsToTake = other.RowsToTake;
            IsDistinct = other.IsDistinct;
            Source = other.Source;
            DerivedTable = other.DerivedTable;
        }
    }

    public abstract class QueryBase<TSelf> : QueryCore where TSelf : QueryBase<TSelf>
    {
        /// <summary>Adds the predicate to the filter with AND.</summary>
        public TSelf Where(IPredicate predicate) => AndWhere(predicate);

        public TSelf AndWhere(IPredicate predicate)
        {
            if (predicate != null)
                Filter = Filter == null ? Predicate.Of(predicate) : new PredicateExpression(Filter).AddWithAnd(predicate);
            return (TSelf)this;
        }

        public TSelf OrWhere(IPredicate predicate)
        {
            if (predicate != null)
                Filter = Filter == null ? Predicate.Of(predicate) : new PredicateExpression(Filter).AddWithOr(predicate);
            return (TSelf)this;
        }

        public TSelf OrderBy(params ISortClause[] sortClauses)
        {
            Sorting.AddRange(sortClauses.Cast<SortClause>());
            return (TSelf)this;
        }

        /// <summary>One row per distinct value of the expressions; aggregates in the projection read each group's rows.</summary>
        public TSelf GroupBy(params IExpression[] expressions)
        {
            Grouping.AddRange(expressions);
            return (TSelf)this;
        }

        public TSelf Distinct()
        {
            IsDistinct = true;
            return (TSelf)this;
        }

        /// <summary>At most that many rows.</summary>
        public TSelf Limit(int rows)
        {
            RowsToTake = rows;
            return (TSelf)this;
        }

        /// <summary>Skips that many rows.</summary>
        public TSelf Offset(int rows)
        {
            RowsToSkip = rows;
            return (TSelf)this;
        }

        /// <summary>The page (1 for the first) of rows of that size.</summary>
        public TSelf Page(int pageNumber, int pageSize)
        {
            RowsToSkip = Math.Max(0, pageNumber - 1) * pageSize;
            RowsToTake = pageSize;
            return (TSelf)this;
        }

        public TSelf From(IJoinOperand source)
        {
            Source = source as JoinOperand ?? new JoinOperand(source);
            return (TSelf)this;
        }

        public TSelf From<TResult>(DynamicQuery<TResult> derivedTable)
        {
            DerivedTable = derivedTable;
            return (TSelf)this;
        }
    }

    /// <summary>A query whose rows are entities of one type, with the fields and related entities it asks for.</summary>
    public class EntityQuery<TEntity> : QueryBase<EntityQuery<TEntity>>, IEntitySource where TEntity : EntityBase2
    {
        Type IEntitySource.EntityType => typeof(TEntity);
        string IEntitySource.SourceKey => Alias ?? EntityInfo.Of(typeof(TEntity)).Name;
        Predicate IEntitySource.Filter => Filter;

        internal List<IEntityFieldCore> Inclusions { get; } = new List<IEntityFieldCore>();
        internal List<IEntityFieldCore> Exclusions { get; } = new List<IEntityFieldCore>();
        internal List<PrefetchPathElement2> Paths { get; } = new List<PrefetchPathElement2>();
        internal string Alias { get; private set; }

        /// <summary>Fetches only these fields (and the keys that relations need).</summary>
        public EntityQuery<TEntity> Include(params IEntityFieldCore[] fields)
        {
            Inclusions.AddRange(fields);
            return this;
        }

        public EntityQuery<TEntity> Exclude(params IEntityFieldCore[] fields)
        {
            Exclusions.AddRange(fields);
            return this;
        }

        public EntityQuery<TEntity> WithPath(params IPrefetchPathElement2[] elements)
        {
            Paths.AddRange(elements.Cast<PrefetchPathElement2>());
            return this;
        }

        public EntityQuery<TEntity> WithPath(IPrefetchPathElement2 element, Func<IPrefetchPathElement2, IPrefetchPathElement2> configure)
        {
            return WithPath(configure(element));
        }

        public EntityQuery<TEntity> As(string alias)
        {
            Alias = alias;
            return this;
        }

        /// <summary>A dynamic query of this entity (and its joins, filter and order) selecting the fields or expressions.</summary>
        public DynamicQuery Select(params object[] projections)
        {
            var query = new DynamicQuery();
            query.CopyFrom(this);
            var self = new SingleSource(typeof(TEntity), ((IEntitySource)this).SourceKey);
            query.Source = Source == null ? new JoinOperand(self) : Source.Left == null ? Source.WithLeft(self) : Source;
            return query.Select(projections);
        }

        public JoinOperand InnerJoin(IJoinOperand right) => new JoinOperand(this).InnerJoin(right);
        public JoinOperand LeftJoin(IJoinOperand right) => new JoinOperand(this).LeftJoin(right);

        /// <summary>This entity as the right side of a join, with its condition: LeftJoin(factory.X.As("x").On(...)).</summary>
        public IJoinOperand On(IPredicate condition) => new ConditionedOperand(this, condition);
    }

    /// <summary>A join's right side given together with the join's condition.</summary>
    internal sealed class ConditionedOperand : IJoinOperand
    {
        public ConditionedOperand(IJoinOperand operand, IPredicate condition)
        {
            Operand = operand;
            Condition = condition;
        }

        public IJoinOperand Operand { get; }
        public IPredicate Condition { get; }
    }

    /// <summary>
    /// A query not yet projected: Select(lambda) gives the typed query, Select(fields) rows of values. Used as a value (a sub
    /// query), it is the first value of its first row, or null.
    /// </summary>
    public class DynamicQuery : QueryBase<DynamicQuery>, IExpression, IEvaluable
    {
        internal List<IExpression> SelectedFields { get; } = new List<IExpression>();

        public DynamicQuery Select(params object[] projections)
        {
            SelectedFields.Clear();
            SelectedFields.AddRange(projections.Select(p => p as IExpression ?? throw new NotSupportedException($"Cannot select {p?.GetType().Name} here")));
            return this;
        }

        object IEvaluable.Evaluate(QueryRow row)
            => QueryEngine.Scalar(row.Adapter ?? throw new InvalidOperationException("A sub query needs the adapter of its query"), this);

        /// <summary>A sub query reads its own sources, none of the outer query's.</summary>
        IEnumerable<EntityField2> IEvaluable.Fields => Enumerable.Empty<EntityField2>();

        /// <summary>Rows projected with the expression; fields are read inside it with XxxFields.Yyy.ToValue&lt;T&gt;().</summary>
        public DynamicQuery<TResult> Select<TResult>(Expression<Func<TResult>> projection)
        {
            var query = new DynamicQuery<TResult>(Projection.Compile(projection, out var fields), fields);
            query.CopyFrom(this);
            return query;
        }
    }

    public class DynamicQuery<TResult> : QueryBase<DynamicQuery<TResult>>
    {
        internal DynamicQuery(Func<QueryRow, TResult> projector, IReadOnlyList<IExpression> projectedFields)
        {
            Projector = projector;
            ProjectedFields = projectedFields;
        }

        internal Func<QueryRow, TResult> Projector { get; }
        internal IReadOnlyList<IExpression> ProjectedFields { get; }
        internal override IReadOnlyList<IExpression> ProjectedValues => ProjectedFields;
    }

    public enum JoinHint
    {
        Inner,
        Left
    }

    /// <summary>A source with joins (the type JoinOperand is known by where a join chain is handed on).</summary>
    public abstract class InnerOuterJoin : IJoinOperand
    {
    }

    /// <summary>A source joined with further sources, each on its own condition.</summary>
    public sealed class JoinOperand : InnerOuterJoin
    {
        internal JoinOperand(IJoinOperand left)
        {
            Left = left;
        }

        /// <summary>The same joins from another first source.</summary>
        internal JoinOperand WithLeft(IJoinOperand left)
        {
            var copy = new JoinOperand(left);
            copy.Parts.AddRange(Parts);
            return copy;
        }

        /// <summary>The first source; null for QueryTarget, the entity of the query itself.</summary>
        internal IJoinOperand Left { get; }
        internal List<JoinPart> Parts { get; } = new List<JoinPart>();

        public JoinOperand InnerJoin(IJoinOperand right) => Add(JoinHint.Inner, right);
        public JoinOperand LeftJoin(IJoinOperand right) => Add(JoinHint.Left, right);

        public JoinOperand On(IPredicate condition)
        {
            if (Parts.Count == 0)
                throw new InvalidOperationException("On() must follow InnerJoin() or LeftJoin()");
            Parts[Parts.Count - 1].Condition = Predicate.Of(condition);
            return this;
        }

        private JoinOperand Add(JoinHint hint, IJoinOperand right)
        {
            Parts.Add(right is ConditionedOperand conditioned
                ? new JoinPart { Hint = hint, Right = conditioned.Operand, Condition = Predicate.Of(conditioned.Condition) }
                : new JoinPart { Hint = hint, Right = right });
            return this;
        }

        internal sealed class JoinPart
        {
            public JoinHint Hint;
            public IJoinOperand Right;
            public Predicate Condition;
        }
    }

    /// <summary>The entity of the entity query that From() is called on.</summary>
    public static class QueryTarget
    {
        public static JoinOperand InnerJoin(IJoinOperand right) => new JoinOperand(null).InnerJoin(right);
        public static JoinOperand LeftJoin(IJoinOperand right) => new JoinOperand(null).LeftJoin(right);
    }

    public abstract class QueryFactoryBase2
    {
        public DynamicQuery Create() => new DynamicQuery();

        protected static EntityQuery<TEntity> Query<TEntity>() where TEntity : EntityBase2 => new EntityQuery<TEntity>();
    }

    /// <summary>One entity read under a key, with no filter of its own.</summary>
    internal sealed class SingleSource : IEntitySource
    {
        public SingleSource(Type entityType, string sourceKey)
        {
            EntityType = entityType;
            SourceKey = sourceKey;
        }

        public Type EntityType { get; }
        public string SourceKey { get; }
        public Predicate Filter => null;
    }

    public static class QuerySpecExtensionMethods
    {
        public static PredicateExpression And(this IPredicate left, IPredicate right) => new PredicateExpression(left).AddWithAnd(right);
        public static PredicateExpression Or(this IPredicate left, IPredicate right) => new PredicateExpression(left).AddWithOr(right);

        /// <summary>The field of the entity aliased so in the query (as SetObjectAlias).</summary>
        public static EntityField2 Source(this EntityField2 field, string objectAlias) => field.SetObjectAlias(objectAlias);

        /// <summary>The field's text starts with the value (LIKE 'value%', the value's own wildcards taken literally).</summary>
        public static Predicate StartsWith(this IEntityFieldCore field, string value) => new FieldLikePredicate(field, LikeLiteral(value) + "%");

        public static Predicate EndsWith(this IEntityFieldCore field, string value) => new FieldLikePredicate(field, "%" + LikeLiteral(value));

        /// <summary>Joins to any join operand (an entity query or a join already built).</summary>
        public static JoinOperand InnerJoin(this IJoinOperand left, IJoinOperand right) => AsJoin(left).InnerJoin(right);
        public static JoinOperand LeftJoin(this IJoinOperand left, IJoinOperand right) => AsJoin(left).LeftJoin(right);

        private static JoinOperand AsJoin(IJoinOperand operand) => operand as JoinOperand ?? new JoinOperand(operand);

        private static string LikeLiteral(string value)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var ch in value ?? string.Empty)
                sb.Append(ch == '%' || ch == '_' || ch == '[' ? "[" + ch + "]" : ch.ToString());
            return sb.ToString();
        }

        /// <summary>Marks the value of a field inside a Select projection; the query engine reads it from each row.</summary>
        public static T ToValue<T>(this IExpression expression)
        {
            throw new InvalidOperationException("ToValue<T>() reads a field only inside a DynamicQuery Select projection");
        }
    }

    /// <summary>Compiles a Select projection: each XxxFields.Yyy.ToValue&lt;T&gt;() becomes a read of the row.</summary>
    internal static class Projection
    {
        public static Func<QueryRow, T> Compile<T>(Expression<Func<T>> projection, out IReadOnlyList<IExpression> fields)
        {
            var row = Expression.Parameter(typeof(QueryRow), "row");
            var rewriter = new ToValueRewriter(row);
            var body = rewriter.Visit(projection.Body);
            fields = rewriter.Fields;
            return Expression.Lambda<Func<QueryRow, T>>(body, row).Compile();
        }

        private sealed class ToValueRewriter : ExpressionVisitor
        {
            private readonly ParameterExpression _row;

            public ToValueRewriter(ParameterExpression row)
            {
                _row = row;
            }

            public List<IExpression> Fields { get; } = new List<IExpression>();

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                if (node.Method.DeclaringType != typeof(QuerySpecExtensionMethods) || node.Method.Name != nameof(QuerySpecExtensionMethods.ToValue))
                    return base.VisitMethodCall(node);
                // The field is fixed when the query is built (XxxFields.Yyy, possibly aliased): evaluate it once now.
                var getField = Expression.Lambda<Func<IExpression>>(
                    Expression.Convert(node.Arguments[0], typeof(IExpression)));
                var field = getField.Compile()();
                Fields.Add(field);
                return Expression.Call(_row, nameof(QueryRow.Value), new[] { node.Method.ReturnType },
                    Expression.Constant(field, typeof(IExpression)));
            }
        }
    }
}

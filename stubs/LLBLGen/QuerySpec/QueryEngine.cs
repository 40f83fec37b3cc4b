// Stand-in for LLBLGen Pro's query execution, in memory.
// Join, filter, order, group or aggregate or distinct, and page the rows the adapter reads, then select fields and follow prefetch paths, or project.
using System;
using System.Collections.Generic;
using System.Linq;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec.Expressions;

namespace SD.LLBLGen.Pro.QuerySpec
{
    internal static class QueryEngine
    {
        public static EntityCollection<TEntity> Fetch<TEntity>(DataAccessAdapterBase adapter, EntityQuery<TEntity> query) where TEntity : EntityBase2
        {
            var key = KeyOf(query);
            var rows = Filtered(adapter, query, query.Source ?? new JoinOperand(query), query);
            var entities = rows.Select(r => WithJoinedRelated(r.Source(key), r)).Distinct(ReferenceComparer.Instance);
            var page = Page(query, entities).Cast<TEntity>().ToList();

            SelectFields(page, typeof(TEntity), query.Inclusions, query.Exclusions, query.Paths.Select(p => p.Relation.StartField));
            foreach (var path in query.Paths)
                Prefetch(adapter, page, path);
            return new EntityCollection<TEntity>(page);
        }

        public static List<TResult> Fetch<TResult>(DataAccessAdapterBase adapter, DynamicQuery<TResult> query)
            => Projected(adapter, query, query.ProjectedFields).Select(query.Projector).ToList();

        /// <summary>The rows of a query that selects fields: the values of each, in the order selected.</summary>
        public static List<object[]> Fetch(DataAccessAdapterBase adapter, DynamicQuery query)
        {
            if (query.SelectedFields.Count == 0)
                throw new InvalidOperationException("The query selects nothing: call Select() with the fields to read");
            return Projected(adapter, query, query.SelectedFields).Select(r => query.SelectedFields.Select(r.Evaluate).ToArray()).ToList();
        }

        /// <summary>The first value of the query's first row; null when there is no row.</summary>
        public static object Scalar(DataAccessAdapterBase adapter, DynamicQuery query) => Fetch(adapter, query).FirstOrDefault()?[0];

        /// <summary>The aggregate of the field (or expression) over the field's entity's rows that pass the filter.</summary>
        public static object GetScalar(DataAccessAdapterBase adapter, EntityField2 field, IExpression expression, AggregateFunction function, IPredicate filter)
        {
            if (field.EntityType == null)
                throw new NotSupportedException("GetScalar needs an entity field");
            var query = new DynamicQuery { Source = new JoinOperand(new SingleSource(field.EntityType, field.ObjectAlias ?? field.ContainingObjectName)) };
            query.Where(filter);
            var value = expression ?? field;
            return Scalar(adapter, query.Select(function == AggregateFunction.None ? value : new AggregateExpression(function, value)));
        }

        /// <summary>An entity of the query's target, with the single related entity of each other source of its row (one its
        /// type has a navigator for) set on that navigator, as the join read it.</summary>
        private static EntityBase2 WithJoinedRelated(EntityBase2 entity, QueryRow row)
        {
            foreach (var joined in row.Sources.Where(e => e != null && !ReferenceEquals(e, entity)))
            {
                var navigator = entity.GetType().GetProperties().SingleOrDefault(p => p.PropertyType == joined.GetType());
                if (navigator != null)
                    entity.AddRelated(navigator.Name, joined, false);
            }
            return entity;
        }

        /// <summary>
        /// The rows a dynamic query projects: filtered and ordered, then one aggregated row when it selects an aggregate,
        /// else distinct when asked, then paged.
        /// </summary>
        private static IEnumerable<QueryRow> Projected(DataAccessAdapterBase adapter, QueryCore query, IReadOnlyList<IExpression> projected)
        {
            var rows = query.DerivedTable != null
                ? Ordered(query, Projected(adapter, query.DerivedTable, query.DerivedTable.ProjectedValues).Where(r => query.Filter == null || query.Filter.Matches(r) == true))
                : Filtered(adapter, query, query.Source ?? ImpliedSource(query, projected), null);
            if (query.Grouping.Count > 0)
                rows = Ordered(query, rows.GroupBy(r => string.Join("\u001f", query.Grouping.Select(g => GroupKey(r.Evaluate(g)))))
                    .Select(g => QueryRow.Aggregate(g.ToList(), adapter)).ToList());
            else if (projected.Any(IsAggregate))
                rows = new[] { QueryRow.Aggregate(rows.ToList(), adapter) };
            else if (query.IsDistinct)
                rows = rows.GroupBy(r => string.Join("\u001f", projected.Select(f => ValueComparer.Key(r.Evaluate(f)) ?? "\0"))).Select(g => g.First());
            return Page(query, rows);
        }

        private static string GroupKey(object value)
        {
            switch (ValueComparer.Key(value))
            {
                case null: return "\0";
                case decimal d: return d.ToString("G29", System.Globalization.CultureInfo.InvariantCulture);
                case DateTime t: return t.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                case object k: return Convert.ToString(k, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>An expression that aggregates rows: CountRow(), an aggregating DbFunctionCall, or a field made of one.</summary>
        private static bool IsAggregate(IExpression expression)
            => expression is AggregateExpression || (expression is DbFunctionCall call && call.IsAggregate)
               || (expression is EntityField2 field && field.ExpressionToApply != null && IsAggregate(field.ExpressionToApply));

        /// <summary>The joined rows that pass the filter, in the query's order.</summary>
        private static IEnumerable<QueryRow> Filtered(DataAccessAdapterBase adapter, QueryCore query, JoinOperand source, IJoinOperand target)
        {
            var first = source.Left ?? target ?? throw new NotSupportedException("QueryTarget is only for entity queries");
            var rows = Read(adapter, first, first == target).Select(e => new QueryRow(KeyOf(first), e, adapter));
            foreach (var part in source.Parts)
            {
                var right = Read(adapter, part.Right, false);
                var rightKey = KeyOf(part.Right);
                var condition = part.Condition ?? throw new InvalidOperationException("A join has no On() condition");
                rows = rows.SelectMany(row =>
                {
                    var matches = right.Select(e => row.With(rightKey, e)).Where(r => condition.Matches(r) == true).ToList();
                    return matches.Count == 0 && part.Hint == JoinHint.Left ? new[] { row.With(rightKey, null) } : (IEnumerable<QueryRow>)matches;
                });
            }
            if (query.Filter != null)
                rows = rows.Where(r => query.Filter.Matches(r) == true);

            // A grouped query is ordered after grouping (see Projected), as ORDER BY follows GROUP BY.
            return query.Grouping.Count > 0 ? rows : Ordered(query, rows);
        }

        private static IEnumerable<QueryRow> Ordered(QueryCore query, IEnumerable<QueryRow> rows)
        {
            IOrderedEnumerable<QueryRow> ordered = null;
            foreach (var sort in query.Sorting)
            {
                var comparer = Comparer<object>.Create(sort.SortOperatorToUse == SortOperator.Ascending
                    ? (Comparison<object>)ValueComparer.SortCompare
                    : (a, b) => ValueComparer.SortCompare(b, a));
                Func<QueryRow, object> value = r => r.Evaluate(sort.Field);
                ordered = ordered == null ? rows.OrderBy(value, comparer) : ordered.ThenBy(value, comparer);
            }
            return ordered ?? rows;
        }

        private static IEnumerable<T> Page<T>(QueryCore query, IEnumerable<T> rows)
        {
            if (query.RowsToSkip.HasValue)
                rows = rows.Skip(query.RowsToSkip.Value);
            if (query.RowsToTake.HasValue)
                rows = rows.Take(query.RowsToTake.Value);
            return rows;
        }

        /// <summary>The entities of a source; a joined entity query's own filter limits them (a derived table).</summary>
        private static List<EntityBase2> Read(DataAccessAdapterBase adapter, IJoinOperand operand, bool isTarget)
        {
            var source = SourceOf(operand);
            var entities = adapter.ReadEntities(source.EntityType);
            var filter = isTarget ? null : source.Filter;
            return filter == null ? entities : entities.Where(e => filter.Matches(new QueryRow(source.SourceKey, e, adapter)) == true).ToList();
        }

        /// <summary>A dynamic query without From() reads the one entity its fields belong to.</summary>
        private static JoinOperand ImpliedSource(QueryCore query, IEnumerable<IExpression> projected)
        {
            var fields = projected.SelectMany(QueryRow.FieldsOf)
                .Concat(query.Filter?.Fields ?? Enumerable.Empty<EntityField2>())
                .Concat(query.Sorting.SelectMany(s => QueryRow.FieldsOf(s.Field)))
                .Where(f => f.EntityType != null)
                .GroupBy(f => f.ObjectAlias ?? f.ContainingObjectName, StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (fields.Count != 1)
                throw new NotSupportedException($"A query without From() must read one entity; this one reads {(fields.Count == 0 ? "none" : string.Join(", ", fields.Select(g => g.Key)))}");
            var field = fields[0].First();
            return new JoinOperand(new SingleSource(field.EntityType, field.ObjectAlias ?? field.ContainingObjectName));
        }

        /// <summary>Fills the navigator of each parent with the related entities, then follows the sub paths.</summary>
        private static void Prefetch(DataAccessAdapterBase adapter, IReadOnlyCollection<EntityBase2> parents, PrefetchPathElement2 element)
        {
            var relation = element.Relation;
            if (parents.Count == 0)
                return;
            var byKey = adapter.ReadEntities(relation.EndEntity)
                .Where(e => ValueComparer.Key(e.GetCurrentFieldValue(relation.EndField)) != null)
                .ToLookup(e => ValueComparer.Key(e.GetCurrentFieldValue(relation.EndField)));
            var fetched = new List<EntityBase2>();
            var seen = new HashSet<EntityBase2>(ReferenceComparer.Instance);
            foreach (var parent in parents)
            {
                var key = ValueComparer.Key(parent.GetCurrentFieldValue(relation.StartField));
                if (key == null)
                    continue;
                var related = relation.IsCollection ? byKey[key].ToList() : byKey[key].Take(1).ToList();
                foreach (var entity in related)
                {
                    parent.AddRelated(relation.Navigator, entity, relation.IsCollection);
                    if (seen.Add(entity))
                        fetched.Add(entity);
                }
            }
            var keys = element.SubPaths.Select(p => p.Relation.StartField).Concat(new[] { relation.EndField });
            SelectFields(fetched, relation.EndEntity, element.Inclusions, element.Exclusions, keys);
            foreach (var subPath in element.SubPaths)
                Prefetch(adapter, fetched, subPath);
        }

        /// <summary>
        /// Keeps only the included fields (or drops the excluded ones) of the entity's own fields; the primary key and the
        /// keys the relations need are always kept. Fields of other entities in the lists are ignored.
        /// </summary>
        private static void SelectFields(IEnumerable<EntityBase2> entities, Type entityType, IEnumerable<IEntityFieldCore> inclusions,
            IEnumerable<IEntityFieldCore> exclusions, IEnumerable<string> keys)
        {
            var info = EntityInfo.Of(entityType);
            Func<IEnumerable<IEntityFieldCore>, HashSet<string>> own = fields => new HashSet<string>(
                fields.Where(f => string.Equals(f.ContainingObjectName, info.Name, StringComparison.Ordinal)).Select(f => f.Name));
            var included = own(inclusions);
            var excluded = own(exclusions);
            if (included.Count == 0 && excluded.Count == 0)
                return;
            var kept = new HashSet<string>(keys) { info.PrimaryKey };
            foreach (var entity in entities)
                foreach (var name in entity.Values.Keys.ToList())
                    if (!kept.Contains(name) && (excluded.Contains(name) || (included.Count > 0 && !included.Contains(name))))
                        entity.RemoveValue(name);
        }

        private static IEntitySource SourceOf(IJoinOperand operand)
            => operand as IEntitySource ?? throw new NotSupportedException("Only entity queries can be joined here");

        private static string KeyOf(IJoinOperand operand) => SourceOf(operand).SourceKey;

        private sealed class ReferenceComparer : IEqualityComparer<EntityBase2>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public bool Equals(EntityBase2 x, EntityBase2 y) => ReferenceEquals(x, y);
            public int GetHashCode(EntityBase2 obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}

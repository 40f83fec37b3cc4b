// Stand-in for LLBLGen Pro QuerySpec's adapter extension methods: fetch a query through an adapter, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace SD.LLBLGen.Pro.QuerySpec.Adapter
{
    public static class AdapterExtensionMethods
    {
        /// <summary>The projected rows of the dynamic query.</summary>
        public static List<TElement> FetchQuery<TElement>(this IDataAccessAdapter adapter, DynamicQuery<TElement> query)
            => QueryEngine.Fetch(Base(adapter), query);

        /// <summary>The rows of the dynamic query: the values it selects, in the order selected.</summary>
        public static List<object[]> FetchQuery(this DynamicQuery query, IDataAccessAdapter adapter)
            => QueryEngine.Fetch(Base(adapter), query);

        /// <summary>The entities of the entity query, with their prefetch paths filled.</summary>
        public static EntityCollection<TEntity> FetchQuery<TEntity>(this IDataAccessAdapter adapter, EntityQuery<TEntity> query) where TEntity : EntityBase2
            => QueryEngine.Fetch(Base(adapter), query);

        /// <summary>The first entity of the entity query (in its order), or null.</summary>
        public static TEntity FetchFirst<TEntity>(this IDataAccessAdapter adapter, EntityQuery<TEntity> query) where TEntity : EntityBase2
            => QueryEngine.Fetch(Base(adapter), query.Limit(1)).FirstOrDefault();

        /// <summary>The first value of the query's first row, as T (the type's default when there is no row or it is null).</summary>
        public static T FetchScalar<T>(this IDataAccessAdapter adapter, DynamicQuery query)
            => ValueConverter.Convert<T>(QueryEngine.Scalar(Base(adapter), query));

        private static DataAccessAdapterBase Base(IDataAccessAdapter adapter)
            => adapter as DataAccessAdapterBase ?? throw new NotSupportedException($"{adapter?.GetType().Name} cannot run queries here");
    }
}

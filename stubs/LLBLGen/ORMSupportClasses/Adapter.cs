// Stand-in for the LLBLGen Pro runtime's relations, prefetch path elements and adapter base.
// The adapter reads the rows of an entity from its store (the generated DataAccessAdapter says which); QueryEngine does the rest.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    public interface IEntityRelation
    {
    }

    /// <summary>StartEntity.Navigator holds the EndEntity rows whose EndField equals the StartEntity's StartField.</summary>
    public class EntityRelation : IEntityRelation
    {
        public EntityRelation(Type startEntity, string navigator, Type endEntity, string startField, string endField, bool isCollection)
        {
            StartEntity = startEntity;
            Navigator = navigator;
            EndEntity = endEntity;
            StartField = startField;
            EndField = endField;
            IsCollection = isCollection;
        }

        public Type StartEntity { get; }
        public string Navigator { get; }
        public Type EndEntity { get; }
        public string StartField { get; }
        public string EndField { get; }
        public bool IsCollection { get; }
    }

    public interface IPrefetchPathElement2
    {
        IEntityRelation Relation { get; }
        IPrefetchPathElement2 WithInclusions(params IEntityFieldCore[] fields);
        IPrefetchPathElement2 WithExclusions(params IEntityFieldCore[] fields);
        IPrefetchPathElement2 WithSubPath(params IPrefetchPathElement2[] subPaths);
        IPrefetchPathElement2 WithSubPath(IPrefetchPathElement2 subPath, Func<IPrefetchPathElement2, IPrefetchPathElement2> configure);
    }

    public class PrefetchPathElement2 : IPrefetchPathElement2
    {
        public PrefetchPathElement2(EntityRelation relation)
        {
            Relation = relation;
        }

        public EntityRelation Relation { get; }
        IEntityRelation IPrefetchPathElement2.Relation => Relation;
        internal List<IEntityFieldCore> Inclusions { get; } = new List<IEntityFieldCore>();
        internal List<IEntityFieldCore> Exclusions { get; } = new List<IEntityFieldCore>();
        internal List<PrefetchPathElement2> SubPaths { get; } = new List<PrefetchPathElement2>();

        public IPrefetchPathElement2 WithInclusions(params IEntityFieldCore[] fields)
        {
            Inclusions.AddRange(fields);
            return this;
        }

        public IPrefetchPathElement2 WithExclusions(params IEntityFieldCore[] fields)
        {
            Exclusions.AddRange(fields);
            return this;
        }

        public IPrefetchPathElement2 WithSubPath(params IPrefetchPathElement2[] subPaths)
        {
            SubPaths.AddRange(subPaths.Cast<PrefetchPathElement2>());
            return this;
        }

        public IPrefetchPathElement2 WithSubPath(IPrefetchPathElement2 subPath, Func<IPrefetchPathElement2, IPrefetchPathElement2> configure)
        {
            return WithSubPath(configure(subPath));
        }
    }

    public interface IDataAccessCore
    {
    }

    public interface ITransactionController
    {
    }

    public interface IDataAccessAdapter : IDataAccessCore, ITransactionController, IDisposable
    {
    }

    /// <summary>An aggregate over a query's rows: none (the first row's value), the count of non-null values, or of rows.</summary>
    public enum AggregateFunction
    {
        None,
        Count,
        CountRow
    }

    public enum SqlServerCompatibilityLevel
    {
        SqlServer2005,
        SqlServer2008,
        SqlServer2012
    }

    public abstract class DataAccessAdapterBase : IDataAccessAdapter
    {
        protected DataAccessAdapterBase(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }

        /// <summary>Kept for the callers that set it; prefetch paths here are always merged in memory.</summary>
        public int ParameterisedPrefetchPathThreshold { get; set; }

        /// <summary>The rows of the entity, as stored.</summary>
        protected internal abstract IList<JObject> ReadRows(string entityName);

        /// <summary>
        /// The aggregate of the field (or of the expression, when given) over the rows of the field's entity that pass the
        /// filter; the filter reads that entity only.
        /// </summary>
        public object GetScalar(IEntityField2 field, IExpression expressionToApply, AggregateFunction aggregateFunctionToApply, IPredicate filter)
            => SD.LLBLGen.Pro.QuerySpec.QueryEngine.GetScalar(this, (EntityField2)field, expressionToApply, aggregateFunctionToApply, filter);

        /// <summary>New entities for every row of the entity class.</summary>
        internal List<EntityBase2> ReadEntities(Type entityType)
        {
            var info = EntityInfo.Of(entityType);
            return ReadRows(info.Name).Select(info.Materialize).ToList();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

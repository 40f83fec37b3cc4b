/*
 * Reads stored entities for one company file and turns each fetched row into an API object through
 * the subclass's mapping delegate. GetApiEntity and GetApiEntities both run the subclass's base
 * query, narrowed by an optional predicate, through an ApiAdapter opened on the company file, and
 * time the work through the request log writer given to the constructor. Each row passes through
 * TryMapHuxleyEntityToApiEntity, which rewraps any mapping exception with the entity type and the
 * row's identifier. GetPrimaryKeyValue runs a separate dynamic query that returns only the
 * RecordId for a surrogate key.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Utilities.Reflection;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public abstract class QueryHelperBase2<THuxleyLLBLEntity, TApiEntity> : IRepositoryQueryHelper2<THuxleyLLBLEntity, TApiEntity>, IRepositoryQueryHelper
        where THuxleyLLBLEntity : EntityBase2 where TApiEntity : class, IEntityUid
    {
        /// <summary>
        /// Builds the key-lookup query from the same predicate that selects one item, so
        /// GetPrimaryKeyValue and GetApiEntity match rows by the same rule.
        /// </summary>
        public virtual DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Extensions.PrimaryKeyQuery<THuxleyLLBLEntity>(GetSelectedItemPredicate(surrogateKey));
        }
        /// <summary>
        /// Used only to label mapping failures in the exception message.
        /// </summary>
        protected abstract Guid GetEntityIdentifier(THuxleyLLBLEntity huxleyEntity);
        public abstract Func<THuxleyLLBLEntity, ApiCompanyFile, TApiEntity> MapHuxleyLLBLEntityToApiEntity { get; }
        public abstract EntityQuery<THuxleyLLBLEntity> GetApiEntityQuery();
        public abstract IPredicate GetSelectedItemPredicate(string id);
        protected IApiRequestLogWriter RequestLogWriter { get; set; }

        protected QueryHelperBase2(IApiRequestLogWriter requestLogWriter)
        {
            RequestLogWriter = requestLogWriter;
        }

        /// <summary>
        /// With a null filter, the base query is run unchanged and returns every row it selects.
        /// </summary>
        public virtual IQueryable<TApiEntity> GetApiEntities(ApiCompanyFile accountRightCompanyFile, IPredicate entityFilter = null)
        {
            var query = GetApiEntityQuery();
            if (entityFilter != null)
            {
                query = query.Where(entityFilter);
            }

            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                using (new StopwatchProfiling(RequestLogWriter, $"QueryHelperBase2::GetApiEntities({typeof(TApiEntity).Name})"))
                    return GetApiEntities(adapter, accountRightCompanyFile, query);
            }
        }

        /// <summary>
        /// Select is deferred, so each row is mapped when the caller enumerates the result, and a
        /// mapping failure surfaces then rather than inside this call.
        /// </summary>
        protected virtual IQueryable<TApiEntity> GetApiEntities(ApiAdapter adapter, ApiCompanyFile accountRightCompanyFile, EntityQuery<THuxleyLLBLEntity> query)
        {
            return adapter.FetchQueryEntity(query).Select(huxleyEntity => TryMapHuxleyEntityToApiEntity(huxleyEntity, accountRightCompanyFile)).AsQueryable();
        }

        public TApiEntity GetApiEntity(ApiCompanyFile accountRightCompanyFile, string id = null)
        {
            using (new StopwatchProfiling(RequestLogWriter, $"QueryHelperBase2::GetApiEntity({typeof(TApiEntity).Name}, {id})"))
            {
                // A null id adds no predicate, so GetSingleEntity receives the whole set instead
                // of a single match.
                var apiEntities = GetApiEntities(accountRightCompanyFile, id is null ? null : GetSelectedItemPredicate(id));
                // The UID property name is taken from the expression and given to GetSingleEntity,
                // which uses it to describe the entity it is looking for.
                return apiEntities.GetSingleEntity(ObjectDescriber.GetName<TApiEntity, Guid>(e => e.UID));
            }
        }

        /// <summary>
        /// Returns the RecordId found for the surrogate key, or null; RepositoryEx treats null or 0
        /// as "insert".
        /// </summary>
        public virtual int? GetPrimaryKeyValue(ApiCompanyFile accountRightCompanyFile, string surrogateKey)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                DynamicQuery<QueryEntity> DynamicQuery =
                    GetPrimaryKeyQuery(surrogateKey);
                var getOptionalPrimaryKeyValue =
                    adapter.FetchQuery(DynamicQuery).Select(a => a.RecordId);

                return getOptionalPrimaryKeyValue.GetSingleEntity(ObjectDescriber.GetName<TApiEntity, Guid>(e => e.UID));
            }
        }

        /// <summary>
        /// Each read of this property builds a new delegate; the original exception is kept as the
        /// inner exception.
        /// </summary>
        protected Func<THuxleyLLBLEntity, ApiCompanyFile, TApiEntity> TryMapHuxleyEntityToApiEntity =>
            (huxleyEntity, companyFile) =>
            {
                try
                {
                    return MapHuxleyLLBLEntityToApiEntity(huxleyEntity, companyFile);
                }
                catch (Exception ex)
                {
                    throw new InvalidDataMappingException(
                        $"A mapping error occurred with {typeof(TApiEntity)}:{GetEntityIdentifier(huxleyEntity)}", ex);
                }
            };
    }
}

/*
 * Base for query helpers whose subclasses produce API objects directly, given a filter predicate.
 * Both public readers first call the inherited BuildODataQueryMapping with the OData options. They
 * then call the subclass's GetEntities, with no predicate for a list or with the predicate for one
 * Guid. ApiRequestContext is settable from outside, and ReadableRepositoryEx sets it.
 * GetPrimaryKeyValue looks up the RecordId for a surrogate key in the same way as
 * QueryHelperBase2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Utilities.Reflection;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using VALNEVIK.AccountRight.API.Core.Utilities;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public abstract class QueryHelperEx<T> : ODataQueryHelper<T>, IQueryHelperEx<T>, IRepositoryQueryHelper where T : IEntityUid
    {
        protected abstract DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey);
        protected abstract IEnumerable<T> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate);
        protected abstract IPredicate GetSingleEntityPredicate(Guid id);
        protected IApiRequestLogWriter RequestLogWriter { get; private set; }

        protected QueryHelperEx(IApiRequestLogWriter requestLogWriter)
        {
            RequestLogWriter = requestLogWriter;
        }

        /// <summary>
        /// The (IPredicate)null cast selects the abstract overload; an untyped null would be
        /// ambiguous between it and this ODataQueryOptions overload. ToList materialises the rows
        /// inside the profiling scope, so the timing covers the fetch.
        /// </summary>
        public System.Linq.IQueryable<T> GetEntities(ApiCompanyFile apiCompanyFile, ODataQueryOptions options = null)
        {
            using (new StopwatchProfiling(RequestLogWriter, $"QueryHelperEx::GetEntities({typeof(T).Name})"))
            {
                BuildODataQueryMapping(options);

                return GetEntities(apiCompanyFile, (IPredicate)null).ToList().AsQueryable();
            }
        }
        
        /// <summary>
        /// Yields default(T) when the id predicate matches nothing, and the first match when
        /// several rows match.
        /// </summary>
        public T GetEntity(ApiCompanyFile apiCompanyFile, Guid id, ODataQueryOptions options = null)
        {
            using (new StopwatchProfiling(RequestLogWriter, $"QueryHelperEx::GetEntity({typeof(T).Name})"))
            {
                BuildODataQueryMapping(options);
                return GetEntities(apiCompanyFile, GetSingleEntityPredicate(id)).FirstOrDefault();
            }
        }
        
        public Core.Interfaces.DTOs.IApiRequestContext ApiRequestContext { get; set; }

        /// <summary>
        /// Key lookup for saves: yields null when no row has the surrogate key, and the UID
        /// property name labels the entity for GetSingleEntity.
        /// </summary>
        public int? GetPrimaryKeyValue(ApiCompanyFile accountRightCompanyFile, string surrogateKey)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                DynamicQuery<QueryEntity> DynamicQuery =
                    GetPrimaryKeyQuery(surrogateKey);
                var getOptionalPrimaryKeyValue =
                    adapter.FetchQuery(DynamicQuery).Select(a => a.RecordId);

                return getOptionalPrimaryKeyValue.GetSingleEntity(ObjectDescriber.GetName<T, Guid>(_ => _.UID));
            }
        }
    }
}

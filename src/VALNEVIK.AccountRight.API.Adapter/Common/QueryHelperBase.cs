/*
 * Reads API entities from LLBLGen entities. Subclasses supply the base entity query, a predicate
 * selecting one item by id, and a mapper to the API entity. GetApiEntities fetches through
 * ApiAdapter inside a profiling scope and maps each row. GetApiEntity and GetPrimaryKeyValue
 * narrow the fetch with the selection predicate and use GetSingleEntity, which turns more than one
 * match into a ValidationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Utilities.Reflection;
using SD.LLBLGen.Pro.ORMSupportClasses;
using System.Web.Http.OData.Query;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    internal static class Extensions
    {
        /// <summary>
        /// The query for the primary key of the entity that the predicate selects.
        /// </summary>
        public static DynamicQuery<QueryEntity> PrimaryKeyQuery<THuxleyLLBLEntity>(IPredicate selectedItem) where THuxleyLLBLEntity : EntityBase2
        {
            // A throwaway instance is created only to read its primary key fields, so the entity
            // type needs a parameterless constructor; only the first key field is selected.
            var primaryKey = Activator.CreateInstance<THuxleyLLBLEntity>().PrimaryKeyFields[0];
            return new QueryFactory().Create().Select(() => new QueryEntity { RecordId = primaryKey.ToValue<int?>() }).Where(selectedItem);
        }

        /// <summary>
        /// Returns the single entity, raising a validation error naming the property if more than one is found.
        /// </summary>
        public static T GetSingleEntity<T>(this IEnumerable<T> result, string propertyName)
        {
            try
            {
                // SingleOrDefault returns the default value when empty and throws
                // InvalidOperationException for two or more matches. That exception becomes a
                // validation error naming the property, or "<< Unknown Property Name >>" when the
                // name is null.
                return result.SingleOrDefault();
            }
            catch (InvalidOperationException)
            {
                throw new ValidationException(new[]
                {
                    new ValidationResult(ValidationErrorCodes.E1000PropertyNotSortableFilterable,
                        propertyName ?? "<< Unknown Property Name >>")
                });
            }
        }
    }

    public abstract class QueryHelperBase<THuxleyLLBLEntity, TApiEntity> : IRepositoryQueryHelper<THuxleyLLBLEntity, TApiEntity>
        where THuxleyLLBLEntity : EntityBase2
        where TApiEntity : class, IEntity<string>
    {
        public virtual DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Extensions.PrimaryKeyQuery<THuxleyLLBLEntity>(GetSelectedItemPredicate(surrogateKey));
        }
        public abstract Func<THuxleyLLBLEntity, ApiCompanyFile, TApiEntity> MapHuxleyLLBLEntityToApiEntity { get; }
        public abstract EntityQuery<THuxleyLLBLEntity> GetApiEntityQuery();
        public abstract IPredicate GetSelectedItemPredicate(string id);

        protected IApiRequestLogWriter RequestLogWriter { get; set; }

        protected QueryHelperBase(IApiRequestLogWriter requestLogWriter)
        {
            RequestLogWriter = requestLogWriter;
        }

        /// <summary>
        /// entityFilter, when given, is combined with the base query before the fetch. Each row is
        /// mapped with the company file passed in.
        /// </summary>
        public virtual IQueryable<TApiEntity> GetApiEntities(ApiCompanyFile accountRightCompanyFile, ODataQueryOptions options, IPredicate entityFilter = null)
        {
            var query = GetApiEntityQuery();

            if (entityFilter != null)
            {
                query = query.Where(entityFilter);
            }

            using (var dataAccessAdapter = new ApiAdapter(accountRightCompanyFile))
            {
                using (new StopwatchProfiling(RequestLogWriter, $"QueryHelperBase::GetApiEntities({typeof(TApiEntity).Name})"))
                {
                    return dataAccessAdapter.FetchQueryEntity(query).Select(a => MapHuxleyLLBLEntityToApiEntity(a, accountRightCompanyFile)).AsQueryable();
                }
            }
        }

        public TApiEntity GetApiEntity(ApiCompanyFile accountRightCompanyFile, string id)
        {
            // Passes null options and selects by id; the Id property name is used in the error
            // raised when several rows match.
            var apiEntity = GetApiEntities(accountRightCompanyFile, null, GetSelectedItemPredicate(id));
            return apiEntity.GetSingleEntity(ObjectDescriber.GetName<TApiEntity, string>(a => a.Id));
        }

        /// <summary>
        /// Runs the key query from GetPrimaryKeyQuery and returns null when no row matches, because
        /// RecordId is int?.
        /// </summary>
        public virtual int? GetPrimaryKeyValue(ApiCompanyFile accountRightCompanyFile, string surrogateKey)
        {
            using (var dataAccessAdapter = new ApiAdapter(accountRightCompanyFile))
            {
                var query = GetPrimaryKeyQuery(surrogateKey);
                var r = dataAccessAdapter.FetchQuery(query).Select(a => a.RecordId);
                return r.GetSingleEntity(ObjectDescriber.GetName<TApiEntity, string>(a => a.Id));
            }
        }
    }
}

/*
 * Generic write pipeline that maps API entities onto Huxley aggregates and persists them through a
 * Huxley business-object service. Insert, Update, UpdateByUid and Delete resolve the concrete
 * ApiCompanyFile. The Internal methods then create the service, load or create the aggregate, call
 * the subclass's MapApiEntityToHuxleyAggregate, and run the persisting call inside DoHuxleyCall.
 * After an insert or update, the saved entity is re-read through the caller-supplied lookup by
 * surrogate key. Steps are timed through StopwatchProfiling with the request log writer.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using Severity = VALNEVIK.Huxley.API.Core.Validation.Severity;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public abstract partial class CommandHelperBase<THuxleyAggregate, TApiEntity, TIHuxleyAggregateService> : IRepositoryCommandHelper<THuxleyAggregate, TApiEntity, TIHuxleyAggregateService>
        where THuxleyAggregate : class, IAggregateRoot
        where TApiEntity : class, IEntity<string>
        where TIHuxleyAggregateService : IBusinessObjectService<THuxleyAggregate>
    {
        protected IApiRequestLogWriter RequestLogWriter { get; set; }

        protected CommandHelperBase(IApiRequestLogWriter requestLogWriter)
        {
            RequestLogWriter = requestLogWriter;
        }

        public virtual TApiEntity Update(IApiCompanyFile companyFile, TApiEntity apiEntity, int primaryKey, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            return companyFile.ExecuteOperation(accountRightCompanyFile => UpdateInternal(companyFile, accountRightCompanyFile, apiEntity, primaryKey, getEntityFromSurrogateKeyFunc, args));
        }

        public virtual void Delete(IApiCompanyFile companyFile, string surrogateKey, IRepositoryQueryHelper queryHelper)
        {
            companyFile.ExecuteOperation(accountRightCompanyFile => DeleteInternal(accountRightCompanyFile, surrogateKey, queryHelper));
        }

        /// <summary>
        /// Times the delegate under the label "TypeName::message", using the concrete type's name;
        /// disposing the profiler ends the timing even when the delegate throws.
        /// </summary>
        private void ProfileOperation(Action profile, string message)
        {
            using (new StopwatchProfiling(RequestLogWriter, $"{GetType().Name}::{message}"))
            {
                profile.Invoke();
            }
        }

        private TX ProfileOperation<TX>(Func<TX> profile, string message)
        {
            using (new StopwatchProfiling(RequestLogWriter, $"{GetType().Name}::{message}"))
            {
                return profile.Invoke();
            }
        }

        public virtual TApiEntity UpdateInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TApiEntity apiEntity, int primaryKey, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            // 1. get Huxley service and aggregate
            var huxleyAggregateService = apiCompanyFile.CreateService<TIHuxleyAggregateService>();
            // Loading and mapping run outside DoHuxleyCall, so Huxley exceptions raised in these
            // steps reach the caller untranslated.
            var existingAggregate = ProfileOperation(() => huxleyAggregateService.GetItemById(primaryKey),
                "UpdateInternal=>GetItemById");

            // A primary key with no matching aggregate is reported as an invalid entity id.
            if (existingAggregate == null)
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.EntityIdInvalid);

            // 2. map to Huxley aggregate
            var huxleyAggregate = ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, existingAggregate, args),
                "UpdateInternal=>MapApiEntityToHuxleyAggregate");

            // 3. update
            return DoHuxleyCall(() =>
            {
                ProfileOperation(() => huxleyAggregateService.UpdateItem(huxleyAggregate),
                    "UpdateInternal=>UpdateItem");
                
                // The re-read uses the incoming entity's Id as the surrogate key, so the caller
                // gets the stored state after the update. Because it sits inside DoHuxleyCall, its
                // failures are translated too.
                return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, apiEntity.Id),
                    "UpdateInternal=>getEntityFromSurrogateKeyFunc");
            });
        }

        public virtual void DeleteInternal(ApiCompanyFile apiCompanyFile, string surrogateKey, IRepositoryQueryHelper queryHelper)
        {
            // 1. convert surrogate key to primary key
            var primaryKey = queryHelper.GetPrimaryKeyValue(apiCompanyFile, surrogateKey);
            // A surrogate key that does not resolve to a primary key is reported as not found
            // before any service is created.
            if(primaryKey == null)
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.EntityIdInvalid);

            // 2. get Huxley service and delete the aggregate
            var service = apiCompanyFile.CreateService<TIHuxleyAggregateService>();
            DoHuxleyCall(() => ProfileOperation(() => service.DeleteItem(primaryKey.Value),
				"DeleteInternal=>DeleteItem"));
        }

        public virtual TApiEntity Insert(IApiCompanyFile companyFile, TApiEntity apiEntity, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, Func<TIHuxleyAggregateService, THuxleyAggregate> newItemFactory = null, params object[] args)
        {
            return companyFile.ExecuteOperation(accountRightCompanyFile => InsertInternal(companyFile, accountRightCompanyFile, apiEntity, getEntityFromSurrogateKeyFunc, newItemFactory, args));
        }

        public virtual TApiEntity InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TApiEntity apiEntity, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, Func<TIHuxleyAggregateService, THuxleyAggregate> newItemFactory = null, params object[] args)
        {
            // 1. get Huxley service and new aggregate
            var huxleyAggregateService = apiCompanyFile.CreateService<TIHuxleyAggregateService>();
            // Without a factory, the service's GetNewItem supplies the blank aggregate that
            // mapping fills in.
            var newAggregate = (newItemFactory ?? (a => a.GetNewItem())).Invoke(huxleyAggregateService);

            // 2. map to Huxley aggregate
            var huxleyAggregate = ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, newAggregate, args),
				"UpdateInternal=>MapApiEntityToHuxleyAggregate");

            // 3. insert            
            return DoHuxleyCall(() =>
            {
                var item = ProfileOperation(() => huxleyAggregateService.InsertItem(huxleyAggregate),
					"UpdateInternal=>InsertItem");
                // The surrogate key is taken from the aggregate that InsertItem returns, not from
                // the incoming entity.
                var surrogateKey = GetIdFromAggregate(item);
                return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, surrogateKey),
					"UpdateInternal=>getEntityFromSurrogateKeyFunc");
            });
        }

        /// <summary>
        /// Same path as Update: both resolve the company file and call UpdateInternal with the
        /// given primary key.
        /// </summary>
        public virtual TApiEntity UpdateByUid(IApiCompanyFile companyFile, TApiEntity apiEntity, int primaryKey, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            return companyFile.ExecuteOperation(accountRightCompanyFile => UpdateInternal(companyFile, accountRightCompanyFile, apiEntity, primaryKey, getEntityFromSurrogateKeyFunc, args));
        }

        /// <summary>
        /// Subclasses return the surrogate key string for an aggregate, and InsertInternal passes
        /// it to the lookup function.
        /// </summary>
        protected abstract string GetIdFromAggregate(THuxleyAggregate huxleyAggregate);

        /// <summary>
        /// Translates Huxley exceptions into API exceptions. A validation failure keeps only the
        /// Error-severity results and turns each into an Error built from the numeric code, the
        /// code's name and the property name; for example, one error plus one warning give a
        /// ValidationException with one result. A data-changed conflict becomes
        /// DataChangedConflictException only for the ValidationErrorDataChanged code. Other codes
        /// and all other exceptions are rethrown unchanged.
        /// </summary>
        public static T DoHuxleyCall<T>(Func<T> func)
        {
            try
            {
                return func.Invoke();
            }
            catch (HuxleyValidationException ex)
            {
                throw new ValidationException(           
                    ex.ValidationResults.Where(t => t.Severity == Severity.Error)
                        .Select(result => Error.CreateError((int)result.Code, result.Code.ToString(), result.PropertyName))
                        .Select(e => new ValidationResult(e))
                        .ToArray());
            }
            catch (HuxleyDataChangedConflictException ex)
            {
                if (ex.ExceptionCode == HuxleyApplicationExceptionCode.ValidationErrorDataChanged)
                    throw new DataChangedConflictException(ex.Message);
                throw;
            }
        }

        public static void DoHuxleyCall(Action action)
        {
            // Adapts the action to the generic overload with a dummy result, so both overloads
            // share one translation path.
            DoHuxleyCall(() =>
            {
                action.Invoke();
                return true;
            });
        }


        /// <summary>
        /// Copies the API entity's values onto the given aggregate, an existing one for update or a
        /// new one for insert, and returns the aggregate to persist; args arrive unchanged from the
        /// public methods.
        /// </summary>
        public abstract THuxleyAggregate MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, TApiEntity apiEntity, THuxleyAggregate huxleyAggregate, params object[] args);
    }
}

/*
 * Base class for insert, update and delete of one aggregate type through a service created per
 * company file, mapping an API entity onto the aggregate and reading the saved result back as an
 * API entity. Each public operation first stores its OperationContext, then runs its protected
 * Internal method inside companyFile.ExecuteOperation and DoHuxleyCall. DoHuxleyCall hands the
 * work to HuxleyCallHelper.Call with AggregateTranslateHuxleyValidation as the translator.
 * Subclasses supply the mapping, the UID lookup and specific validation translation; the general
 * translator covers any result the override leaves null. ProcessHuxleyValidationErrors reads the
 * stored OperationContext, so it relies on a public operation having set it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;
using VALNEVIK.Huxley.API.Services.Core;
using Severity = VALNEVIK.Huxley.API.Core.Validation.Severity;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public abstract class CommandHelperBase2<THuxleyAggregate, TApiEntity, TIHuxleyAggregateService, TICommandContext> :
        IRepositoryCommandHelper2<THuxleyAggregate, TApiEntity, TIHuxleyAggregateService>
        where THuxleyAggregate : class, IAggregateRoot
        where TApiEntity : class, IEntityUid
        where TIHuxleyAggregateService : IBusinessObjectService<THuxleyAggregate>
        where TICommandContext : ICommandContext
    {
        protected readonly TICommandContext CommandContext;

        protected IApiRequestLogWriter RequestLogWriter { get; set; }

        /// <summary>
        /// Holds the context of the most recent Delete, Insert or Update call and is null until one
        /// runs; ProcessHuxleyValidationErrors reads its WarningsAsErrors flag.
        /// </summary>
        protected OperationContext OperationContext { get; private set; }

        protected CommandHelperBase2(IApiRequestLogWriter requestLogWriter, TICommandContext commandContext)
        {
            CommandContext = commandContext;
            RequestLogWriter = requestLogWriter;
        }

        /// <summary>
        /// Times the action with a StopwatchProfiling scope labelled "&lt;runtime type
        /// name&gt;::&lt;message&gt;"; the scope is disposed whether the action returns or throws.
        /// </summary>
        protected void ProfileOperation(Action profile, string message)
        {
            using (
                new StopwatchProfiling(RequestLogWriter, string.Format("{0}::{1}", GetType().Name, message)))
            {
                profile();
            }
        }

        /// <summary>
        /// Same as the void overload but returns the function's value; the value is computed before
        /// the profiling scope is disposed.
        /// </summary>
        protected T ProfileOperation<T>(Func<T> profile, string message)
        {
            using (
                new StopwatchProfiling(RequestLogWriter, string.Format("{0}::{1}", GetType().Name, message)))
            {
                return profile();
            }
        }

        #region " MapApiEntityToHuxleyAggregate "

        /// <summary>
        /// Used to map an api entity to a huxley aggregate
        /// </summary>
        /// <param name="apiCompanyFile"></param>
        /// <param name="apiEntity"></param>
        /// <param name="huxleyAggregate"></param>
        /// <param name="args"></param>
        /// <returns>Returns a huxley aggregate</returns>
        public virtual THuxleyAggregate MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, TApiEntity apiEntity, THuxleyAggregate huxleyAggregate, params object[] args)
        {
            // The default returns the given aggregate unchanged, so without an override Insert
            // saves a blank new item and Update saves the existing one untouched.
            return huxleyAggregate;
        }

        #endregion

        #region " GetUidFromAggregate  "

        /// <summary>
        /// InsertInternal calls this to find the new item's UID, so subclasses that rely on the
        /// default Insert must override it; a null result becomes Guid.Empty there.
        /// </summary>
        [ExcludeFromCoverage("No longer always required if using container services")]
        protected virtual Guid? GetUidFromAggregate(THuxleyAggregate huxleyAggregate)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region " Delete "

        /// <summary>
        /// Uses the surrogate key to delete an entity
        /// </summary>
        /// <param name="companyFile"></param>
        /// <param name="operationContext"></param>
        /// <param name="surrogateKey"></param>
        /// <param name="queryHelper"></param>
        public void Delete(IApiCompanyFile companyFile, OperationContext operationContext, string surrogateKey, IRepositoryQueryHelper queryHelper)
        {
            OperationContext = operationContext;
            // ExecuteOperation supplies the concrete ApiCompanyFile; the delete goes through the
            // Action overload of DoHuxleyCall, so validation is translated with a default entity.
            companyFile.ExecuteOperation(accountRightCompanyFile => DoHuxleyCall(() =>
            {
                DeleteInternal(accountRightCompanyFile, operationContext, surrogateKey, queryHelper);
            }));
        }


        protected virtual void DeleteInternal(ApiCompanyFile apiCompanyFile, OperationContext operationContext, string surrogateKey, IRepositoryQueryHelper queryHelper)
        {
            // The surrogate key is resolved to the integer primary key the service deletes by; an
            // unresolved key is reported as not found before any service is created.
            var primaryKeyValue = queryHelper.GetPrimaryKeyValue(apiCompanyFile,surrogateKey);
            if (!primaryKeyValue.HasValue)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.GeneralInvalidUid);
            }

            var service = apiCompanyFile.CreateService<TIHuxleyAggregateService>();

            // WarningsAsErrors is passed through so the service can treat warnings as failures for
            // this request.
            ProfileOperation(() => service.DeleteItem(primaryKeyValue.Value, operationContext.WarningsAsErrors), "DeleteInternal=>DeleteItem");
        }

        #endregion

        #region " Insert "

        /// <summary>
        /// Used to create a new item attached to the ACCOUNT RIGHT (V2) object model
        /// </summary>
        /// <typeparam name="TApiEntity"></typeparam>
        /// <param name="companyFile"></param>
        /// <param name="apiEntity"></param>
        /// <param name="context"></param>
        /// <param name="getEntityFromSurrogateKeyFunc"></param>
        /// <param name="newItemFactory">This creates a new item of the specific type</param>
        /// <param name="args">Any extra objects required.</param>
        /// <returns>Returns the item that was just created.</returns>
        public TApiEntity Insert(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, Func<TIHuxleyAggregateService, THuxleyAggregate> newItemFactory = null, params object[] args)
        {
            OperationContext = context;
            // Both company file forms are passed: the concrete one creates the service, the
            // interface one is handed to getEntityFromSurrogateKeyFunc to read the created entity
            // back.
            return companyFile.ExecuteOperation(accountRightCompanyFile => DoHuxleyCall(() => InsertInternal(companyFile, accountRightCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, newItemFactory, args), apiEntity));
        }


        protected virtual TApiEntity InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TApiEntity apiEntity, OperationContext context, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, Func<TIHuxleyAggregateService, THuxleyAggregate> newItemFactory = null, params object[] args)
        {
            var huxleyAggregateService = apiCompanyFile.CreateService<TIHuxleyAggregateService>();

            // A null factory falls back to the service's GetNewItem, so the mapping always starts
            // from an item the service created.
            var newAggregate = (newItemFactory ?? (a => a.GetNewItem()))(huxleyAggregateService);

            var huxleyAggregate = ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, newAggregate, args), "InsertInternal=>MapApiEntityToHuxleyAggregate");

            var hueli = ProfileOperation(() => huxleyAggregateService.InsertItem(huxleyAggregate, context.WarningsAsErrors), "InsertInternal=>InsertItem");
            // If the UID override returns null, the read-back is done with Guid.Empty's string
            // form, so the lookup function must cope with a key that matches nothing.
            var surrogateKey = GetUidFromAggregate(hueli) ?? Guid.Empty;

            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, surrogateKey.ToString()), "InsertInternal=>getEntityFromSurrogateKeyFunc");
        }

        #endregion

        #region " Update "

        /// <summary>
        /// Used to create/update an item attached to the ACCOUNT RIGHT (V2) object model
        /// </summary>
        /// <typeparam name="TApiEntity"></typeparam>
        /// <param name="companyFile"></param>
        /// <param name="apiEntity"></param>
        /// <param name="context"></param>
        /// <param name="primaryKey"></param>
        /// <param name="getEntityFromSurrogateKeyFunc"></param>
        /// <param name="args"></param>
        /// <returns>Returns the item that was created/updated</returns>
        public TApiEntity Update(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context, int primaryKey, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            OperationContext = context;
            return companyFile.ExecuteOperation(accountRightCompanyFile => DoHuxleyCall(() => UpdateInternal(companyFile, accountRightCompanyFile, apiEntity, context, primaryKey, getEntityFromSurrogateKeyFunc, args), apiEntity));
        }


        protected virtual TApiEntity UpdateInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TApiEntity apiEntity, OperationContext context, int primaryKey, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            var huxleyAggregateService = apiCompanyFile.CreateService<TIHuxleyAggregateService>();

            // Update loads by the integer primary key, not by the entity's UID; a null result
            // stops the update before any mapping.
            var existingAggregate = ProfileOperation(() => huxleyAggregateService.GetItemById(primaryKey), "UpdateInternal=>GetItemById");

            if (existingAggregate == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.GeneralInvalidUid);
            }

            var huxleyAggregate = ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, existingAggregate, args), "UpdateInternal=>MapApiEntityToHuxleyAggregate");

            ProfileOperation(() => huxleyAggregateService.UpdateItem(huxleyAggregate, context.WarningsAsErrors), "UpdateInternal=>UpdateItem");
            // The read-back uses the UID from the incoming API entity, not one taken from the
            // saved aggregate.
            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, apiEntity.UID.ToString()), "UpdateInternal=>getEntityFromSurrogateKeyFunc");
        }

        #endregion

       
        private void DoHuxleyCall(Action action)
        {
            // Adapts a void action to the function overload, returning a default entity so both
            // paths share the same call and translation handling.
            DoHuxleyCall(() =>
                             {
                                 action();
                                 return default(TApiEntity);
                             }, default(TApiEntity));
        }

        private TApiEntity DoHuxleyCall(Func<TApiEntity> func, TApiEntity apiEntity)
        {
            // Passes the work, the translator delegate, the entity used as translation context and
            // the log writer to HuxleyCallHelper.Call, which produces the result.
            return HuxleyCallHelper.Call(func, AggregateTranslateHuxleyValidation, apiEntity, RequestLogWriter );
        }

        private ValidationResult AggregateTranslateHuxleyValidation(IValidationResult result, TApiEntity apiEntity)
        {
            var validationResult = TranslateHuxleyValidation(result, apiEntity);
            // The subclass override is tried first; only when it returns null does the general
            // translator handle the result, so overrides only need to cover the cases they care
            // about.
            return validationResult ?? GeneralHuxleyValidationTranslator.Translate(result, apiEntity);
        }

        public virtual ValidationResult TranslateHuxleyValidation(IValidationResult result, TApiEntity entity)
        {
            return null;
        }

        protected void ProcessHuxleyValidationErrors(IEnumerable<IValidationResult> errors)
        {

            // Keeps errors, and also warnings when the current context has WarningsAsErrors set,
            // translates each with a default entity, and drops any that translate to
            // ValidationResult.Suppressed; ToArray avoids translating twice when the list is
            // logged and then tested.
            var listOfTranslatedExceptions = errors.Where(t => t.Severity == Severity.Error || (OperationContext.WarningsAsErrors && t.Severity == Severity.Warning)
                )
                            .Select(x => AggregateTranslateHuxleyValidation(x, default(TApiEntity)))
                            .Where(e => e != ValidationResult.Suppressed)
                            .ToArray();

            //Log Huxley Validation errors for Splunk
            if (RequestLogWriter != null)
            {
                // Only results named by the general translator are logged, joined with commas, so
                // results from an override are not logged here.
                var huxleyErrorDetails = string.Join(",", listOfTranslatedExceptions.Where(t => t.Name == GeneralHuxleyValidationTranslator.HuxleyValidationErrorName).Select(t => t.Message));

                if (!string.IsNullOrWhiteSpace(huxleyErrorDetails))
                {
                    RequestLogWriter.LogInformation(SplunkFormatHelper.FormatKeyValuePair(LogItem.Validation, huxleyErrorDetails));
                }
            }

            // All remaining translated results are thrown together in one ValidationException; an
            // empty list returns normally.
            if (listOfTranslatedExceptions.Any())
            {
                throw new ValidationException(listOfTranslatedExceptions);
            }
        }

        protected void HandleAssignmentError(Action action, ValidationErrorCodes error, string propertyName)
        {
            try
            {
                action();
            }
            catch (HuxleyDataException ex)
            {
                // Only exception code 10012 is turned into a validation error carrying the given
                // code and property name; any other HuxleyDataException is rethrown with its
                // original stack.
                if ((int)ex.ExceptionCode == 10012)
                {
                    throw new ValidationException(new[] { error.AsError().AndDetails(propertyName).AsResult() });
                }
                throw;
            }
        }
    }
}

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
using System;
using System.Collections.Generic;
using System.Linq;
using ValidationResult = VALNEVIK.AccountRight.API.Core.Base.ValidationResult;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;
using Severity = VALNEVIK.Huxley.API.Core.Validation.Severity;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <summary>
    ///  AccountRight command helper base.
    /// </summary>
    /// <typeparam name="THuxleyAggregate">The Huxley Aggregate</typeparam>
    /// <typeparam name="TApiEntity">The AccountRight entity</typeparam>
    /// <typeparam name="TIHuxleyAggregateService">The Huxley service type</typeparam>
    /// <typeparam name="TICommandContext">The Huxley Command Context</typeparam>
    public abstract class CommandHelperBase4<THuxleyAggregate, TApiEntity, TIHuxleyAggregateService, TICommandContext> :
        IRepositoryCommandHelper4<THuxleyAggregate, TApiEntity, TIHuxleyAggregateService> where THuxleyAggregate : class, IAggregateRoot
        where TIHuxleyAggregateService : IBusinessObjectService<THuxleyAggregate>
        where TApiEntity : class, IEntityUid
        where TICommandContext : ICommandContext
    {
        /// <summary>
        /// The Huxley command context
        /// </summary>
        protected readonly TICommandContext CommandContext;

        /// <summary>
        /// Stopwatch logger
        /// </summary>
        protected IApiRequestLogWriter RequestLogWriter { get; set; }

        /// <summary>
        /// The operation context
        /// </summary>
        protected OperationContext OperationContext { get; private set; }

        /// <summary>
        /// Neither argument is checked for null. A null log writer only makes
        /// ProcessHuxleyValidationErrors skip its logging step.
        /// </summary>
        protected CommandHelperBase4(IApiRequestLogWriter requestLogWriter, TICommandContext commandContext)
        {
            CommandContext = commandContext;
            RequestLogWriter = requestLogWriter;
        }

        /// <summary>
        /// Runs the action inside a StopwatchProfiling scope named "&lt;derived type
        /// name&gt;::&lt;message&gt;". The scope is disposed even when the action throws.
        /// </summary>
        protected void ProfileOperation(Action profile, string message)
        {
            using (new StopwatchProfiling(RequestLogWriter, GetType().Name + "::" + message))
            {
                profile();
            }
        }

        protected TX ProfileOperation<TX>(Func<TX> profile, string message)
        {
            using (new StopwatchProfiling(RequestLogWriter, GetType().Name + "::" + message))
            {
                return profile();
            }
        }

        /// <summary>
        /// The default returns the aggregate unchanged. Overrides must return the aggregate to
        /// persist, because insert and update save the returned object, not the argument.
        /// </summary>
        public virtual THuxleyAggregate MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, TApiEntity apiEntity,
            THuxleyAggregate huxleyAggregate, params object[] args)
            => huxleyAggregate;


        /// <summary>
        /// Gets the Uid from the Huxley aggregate
        /// </summary>
        /// <param name="huxleyAggregate">The huxley aggregate</param>
        /// <returns>The Uid</returns>
        [ExcludeFromCoverage("No longer always required if using container services")]
        protected virtual Guid? GetUidFromAggregate(THuxleyAggregate huxleyAggregate) => throw new NotImplementedException();

        /// <summary>
        /// Deletes the specified surrogate key.
        /// </summary>
        /// <param name="companyFile" >The company file.</param>
        ///  <param name="operationContext">The operation Context</param>
        /// <param name="surrogateKey">The surrogate key.</param>
        /// <param name="queryHelper">The query helper.</param>
        public void Delete(IApiCompanyFile companyFile, OperationContext operationContext, string surrogateKey,
            IRepositoryQueryHelper queryHelper)
        {
            // This must be set before ExecuteOperation so that validation handling inside the call
            // sees this request's WarningsAsErrors.
            OperationContext = operationContext;

            // There is no entity to delete, so the translators receive a null entity.
            companyFile.ExecuteOperation(accountRightCompanyFile => DoHuxleyCall(() =>
            {
                DeleteInternal(accountRightCompanyFile, operationContext, surrogateKey, queryHelper);
            }));
        }

        /// <summary>
        /// Deletes internally
        /// </summary>
        /// <param name="apiCompanyFile" >The AccountRight company file.</param>
        ///  <param name="operationContext">The operation Context</param>
        /// <param name="surrogateKey">The surrogate key.</param>
        /// <param name="queryHelper">The query helper.</param>
        protected virtual void DeleteInternal(ApiCompanyFile apiCompanyFile, OperationContext operationContext,
            string surrogateKey, IRepositoryQueryHelper queryHelper)
        {
            // An unknown surrogate key fails with FoundNoResults before any service is created.
            var primaryKey = queryHelper.GetPrimaryKeyValue(apiCompanyFile, surrogateKey);
            if (!primaryKey.HasValue)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.FoundNoResults);
            }

            var service = apiCompanyFile.CreateService<TIHuxleyAggregateService>();
            ProfileOperation(() => service.DeleteItem(primaryKey.Value, operationContext.WarningsAsErrors), "DeleteInternal=>DeleteItem");
        }

        /// <summary>
        /// Inserts API entity
        /// </summary>
        /// <param name="companyFile">The company file</param>
        /// <param name="apiEntity">The api entity</param>
        /// <param name="context">the company context</param>
        /// <param name="getEntityFromSurrogateKeyFunc">the function to get an entity by surrogate key</param>
        /// <param name="newItemFactory">A custom delegate to create a new item</param>
        /// <param name="args">the additional params to pass to the mapper</param>
        /// <returns>The entity</returns>
        public TApiEntity Insert(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context,
            Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc,
            Func<TIHuxleyAggregateService, THuxleyAggregate> newItemFactory = null, params object[] args)
        {
            // This must be set before ExecuteOperation so that validation handling sees this
            // request's WarningsAsErrors.
            OperationContext = context;

            return companyFile.ExecuteOperation(accountRightCompanyFile =>
                DoHuxleyCall(() =>
                        InsertInternal(companyFile, accountRightCompanyFile, apiEntity, context,
                            getEntityFromSurrogateKeyFunc, newItemFactory, args),
                    apiEntity));
        }

        /// <summary>
        /// Inserts API entity - when no return is required
        /// </summary>
        /// <param name="companyFile">The company file</param>
        /// <param name="apiEntity">The api entity</param>
        /// <param name="context">the company context</param>
        /// <param name="newItemFactory">A custom delegate to create a new item</param>
        /// <param name="args">the additional params to pass to the mapper</param>
        /// <returns>The GUID (the unique identifier)</returns>
        public Guid Insert(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context,
            Func<TIHuxleyAggregateService, THuxleyAggregate> newItemFactory = null, params object[] args)
        {
            // This must be set before ExecuteOperation so that validation handling sees this
            // request's WarningsAsErrors.
            OperationContext = context;

            // This resolves to the Func<Guid> overload of DoHuxleyCall. Only the uid comes back
            // and the entity is not read again, but validation translation still applies.
            return companyFile.ExecuteOperation(accountRightCompanyFile =>
                DoHuxleyCall(() =>
                        InsertInternal(accountRightCompanyFile, apiEntity, context,
                            newItemFactory, args),
                    apiEntity));
        }

        /// <summary>
        /// Inserts API entity internally - when no return is required
        /// </summary>
        /// <param name="apiCompanyFile">The AccountRight company file.</param>
        /// <param name="apiEntity">The api entity</param>
        /// <param name="context">the company context</param>
        /// <param name="newItemFactory">A custom delegate to create a new item</param>
        /// <param name="args">the additional params to pass to the mapper</param>
        /// <returns>The GUID (the unique identifier)</returns>
        protected virtual Guid InsertInternal(ApiCompanyFile apiCompanyFile, TApiEntity apiEntity,
            OperationContext context, Func<TIHuxleyAggregateService, THuxleyAggregate> newItemFactory = null, params object[] args)
        {
            var huxleyAggregateService = apiCompanyFile.CreateService<TIHuxleyAggregateService>();

            // A factory supplied by the caller replaces the service's GetNewItem.
            var newAggregate = (newItemFactory ?? (a => a.GetNewItem()))(huxleyAggregateService);

            var huxleyAggregate = ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, newAggregate, args), "InsertInternal=>MapApiEntityToHuxleyAggregate");

            // The uid comes from the aggregate returned by InsertItem. GetUidFromAggregate throws
            // by default, so derived helpers that insert must override it. A null uid becomes
            // Guid.Empty through GetValueOrDefault.
            return GetUidFromAggregate(ProfileOperation(() => huxleyAggregateService.InsertItem(huxleyAggregate, context.WarningsAsErrors), "InsertInternal=>InsertItem")).GetValueOrDefault();
        }

        /// <summary>
        /// Inserts the  API entity internally
        /// </summary>
        /// <param name="companyFile">The ApiCompanyFile</param>
        /// <param name="apiCompanyFile">The ValnevikAccountRight company file.</param>
        /// <param name="apiEntity">The api entity</param>
        /// <param name="getEntityFromSurrogateKeyFunc">the function to get an entity by surrogate key</param>
        /// <param name="context">The operation context</param>
        /// <param name="newItemFactory">A custom delegate to create a new item</param>
        /// <param name="args">the additional params to pass to the mapper</param>
        /// <returns>The new entity</returns>
        protected virtual TApiEntity InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile,
            TApiEntity apiEntity, OperationContext context, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc,
            Func<TIHuxleyAggregateService, THuxleyAggregate> newItemFactory = null, params object[] args)
        {
            // The entity-returning insert is built on the Guid one, so overriding the Guid
            // InsertInternal changes both Insert overloads.
            var surrogateKey = InsertInternal(apiCompanyFile, apiEntity, context, newItemFactory, args);

            // The entity is read back by the new key, so the result reflects what was stored
            // rather than the request body.
            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, surrogateKey.ToString()), "InsertInternal=>getEntityFromSurrogateKeyFunc");
        }

        /// <summary>
        /// Executes Agregate updates
        /// </summary>
        /// <param name="companyFile">The company file</param>
        /// <param name="apiEntity">The api entity</param>
        /// <param name="context">The command context</param>
        /// <param name="primaryKey">The primary key</param>
        /// <param name="getEntityFromSurrogateKeyFunc">the function to get an entity by surrogate key</param>
        /// <param name="args">The additional</param>
        /// <returns>A new entity</returns>
        public TApiEntity Update(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context,
             int primaryKey, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            // This must be set before ExecuteOperation so that validation handling sees this
            // request's WarningsAsErrors.
            OperationContext = context;

            return companyFile.ExecuteOperation(accountRightCompanyFile =>
                DoHuxleyCall(() => UpdateInternal(companyFile, accountRightCompanyFile, apiEntity, context,
                        primaryKey, getEntityFromSurrogateKeyFunc, args)
                    , apiEntity));
        }

        /// <summary>"
        /// Executes Agregate updates
        /// </summary>
        /// <param name="companyFile">The API company file</param>
        /// <param name="apiEntity">The api entity</param>
        /// <param name="context">The company context</param>
        /// <param name="primaryKey">The primary key</param>
        /// <param name="args">The extra paramters to be passed to the mapper</param>
        /// <returns>The surrogate key</returns>
        public Guid Update(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context,
             int primaryKey,  params object[] args)
        {
            // This must be set before ExecuteOperation so that validation handling sees this
            // request's WarningsAsErrors.
            OperationContext = context;

            // This resolves to the Func<Guid> overload, so the entity is not read back.
            return companyFile.ExecuteOperation(accountRightCompanyFile =>
                DoHuxleyCall(() => UpdateInternal(accountRightCompanyFile, apiEntity, context,
                        primaryKey, args)
                    , apiEntity));
        }

        /// <summary>
        /// Updates internally
        /// </summary>
        /// <param name="apiCompanyFile">The api company file</param>
        /// <param name="apiEntity">The api entity</param>
        /// <param name="context">The company context</param>
        /// <param name="primaryKey">The primary key</param>
        /// <param name="args">The extra param to be passed to the mapper</param>
        /// <returns>The surrogate key</returns>
        protected virtual Guid UpdateInternal(ApiCompanyFile apiCompanyFile, TApiEntity apiEntity, OperationContext context,
             int primaryKey, params object[] args)
        {
            var huxleyAggregateService = apiCompanyFile.CreateService<TIHuxleyAggregateService>();

            // A missing primary key fails with FoundNoResults before any mapping runs.
            var existingAggregate = ProfileOperation(() => huxleyAggregateService.GetItemById(primaryKey), "UpdateInternal=>GetItemById");

            if (existingAggregate == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.FoundNoResults);
            }

            // Mapping is applied onto the loaded aggregate, so fields the mapper leaves alone keep
            // their stored values.
            var huxleyAggregate = ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, existingAggregate, args), "UpdateInternal=>MapApiEntityToHuxleyAggregate");

            ProfileOperation(() => huxleyAggregateService.UpdateItem(huxleyAggregate, context.WarningsAsErrors), "UpdateInternal=>UpdateItem");

            // The returned key is the uid the caller sent in apiEntity, not one read from the
            // saved aggregate.
            return apiEntity.UID;
        }

        /// <summary>
        /// Updates internally
        /// </summary>
        /// <param name="companyFile">The company file</param>
        /// <param name="apiCompanyFile">The api company file</param>
        /// <param name="apiEntity">The api entity</param>
        /// <param name="context">The company context</param>
        /// <param name="primaryKey">The primary key</param>
        /// <param name="getEntityFromSurrogateKeyFunc">the function to get an entity by surrogate key</param>
        /// <param name="args">The aditional paramaters</param>
        /// <returns>The updated entity</returns>
        protected virtual TApiEntity UpdateInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TApiEntity apiEntity, OperationContext context,
             int primaryKey, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            // The Guid UpdateInternal runs inside this profiling scope, so the
            // "getEntityFromSurrogateKeyFunc" timing covers the load, mapping, update and
            // read-back together. Overriding the Guid UpdateInternal changes both Update
            // overloads.
            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, UpdateInternal(apiCompanyFile, apiEntity, context, primaryKey, args).ToString()), "UpdateInternal=>getEntityFromSurrogateKeyFunc");
        }

        /// <summary>
        /// This adapts void work to the entity overload so that Delete shares the same translation.
        /// Both the result and the entity are null.
        /// </summary>
        private void DoHuxleyCall(Action action) => DoHuxleyCall(() =>
        {
            action();
            return (TApiEntity)null;
        }, (TApiEntity)null);

        private TApiEntity DoHuxleyCall(Func<TApiEntity> func, TApiEntity apiEntity) => HuxleyCallHelper
            .Call(func, AggregateTranslateHuxleyValidation, apiEntity, RequestLogWriter);

        /// <summary>
        /// Operations that return only a key take the same translation and logging path as those
        /// returning an entity.
        /// </summary>
        private Guid DoHuxleyCall(Func<Guid> func, TApiEntity apiEntity) => HuxleyCallHelper
            .Call(func, AggregateTranslateHuxleyValidation, apiEntity, RequestLogWriter);

        /// <summary>
        /// A derived translator is asked first. A null result falls back to the general translator.
        /// </summary>
        private ValidationResult AggregateTranslateHuxleyValidation(IValidationResult result, TApiEntity apiEntity)
            => TranslateHuxleyValidation(result, apiEntity)
               ?? GeneralHuxleyValidationTranslator.Translate(result, apiEntity);

        /// <summary>
        /// Override this to map specific validation results. Returning null defers to
        /// GeneralHuxleyValidationTranslator.
        /// </summary>
        public virtual ValidationResult TranslateHuxleyValidation(IValidationResult result, TApiEntity entity)
            => (ValidationResult)null;

        /// <summary>
        /// Proceses Huxley Validation
        /// </summary>
        /// <param name="errors">The errors to process</param>
        protected void ProcessHuxleyValidationErrors(IEnumerable<IValidationResult> errors)
        {
            // Errors always count. Warnings count only when WarningsAsErrors is set. Translators
            // receive a null entity here. Suppressed results are dropped, so an empty or fully
            // suppressed input throws nothing.
            var validationErrors = errors
                .Where(t => t.Severity == Severity.Error || (OperationContext.WarningsAsErrors && t.Severity == Severity.Warning))
                .Select(x => AggregateTranslateHuxleyValidation(x, null))
                .Where(e => e != ValidationResult.Suppressed).ToArray();

            if (RequestLogWriter != null)
            {
                // Only results named by the general translator are logged, with their messages
                // joined by commas.
                var validationMessages = string.Join(",", validationErrors.Where(t => t.Name == GeneralHuxleyValidationTranslator.HuxleyValidationErrorName).Select(t => t.Message));

                if (!string.IsNullOrWhiteSpace(validationMessages))
                {
                    RequestLogWriter.LogInformation(SplunkFormatHelper.FormatKeyValuePair(LogItem.HuxleyValidationError, validationMessages));
                }
            }

            // All remaining results are thrown together in one ValidationException.
            if (validationErrors.Any())
            {
                throw new ValidationException(validationErrors);
            }
        }

        /// <summary>
        /// Handles the assignment in several places that resulted it an error while saving
        /// </summary>
        /// <param name="action">The action to perform</param>
        /// <param name="error">The error from the AccountRight Code</param>
        /// <param name="propertyName">The propert name used to show where the error was thrown</param>
        protected void HandleAssignmentError(Action action, ValidationErrorCodes error, string propertyName)
        {
            try
            {
                action();
            }
            catch (HuxleyDataException e)
            {
                // Only this exception code becomes a validation error naming propertyName. Any
                // other HuxleyDataException is rethrown with its stack trace intact.
                if (e.ExceptionCode == ExceptionCode.huxleyError_NotValidLayoutAmount)
                {
                    throw new ValidationException(error.AsError().AndDetails(propertyName).AsResult());
                }

                throw;
            }
        }
    }
}

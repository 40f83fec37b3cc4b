/*
 * Wraps the base command helper's Insert and Update with multi-currency checks that run before any
 * write. When validations are enabled and the API entity implements IMultiCurrencyEvent, each
 * method first checks company-file currency compatibility and then the exchange rate. Either check
 * throws ValidationException on failure, so the base write never runs. Entities that are not
 * multi-currency events, or a helper built with validations off, go straight to the base methods.
 * Insert and Update hide the base methods with new rather than overriding them, so the checks
 * apply only when the call is made through this type or a subclass.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Services.Core;
using IAggregateRoot=VALNEVIK.Huxley.API.Core.IAggregateRoot;

namespace VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency
{
    public abstract class MultiCurrencyCommandHelperBase<THuxleyAggregate, TApiEntity, TIHuxleyAggregateService, TICommandContext> :
        CommandHelperBase2<THuxleyAggregate, TApiEntity, TIHuxleyAggregateService, TICommandContext>
        where THuxleyAggregate : class, IAggregateRoot
        where TApiEntity : class, IEntityUid
        where TIHuxleyAggregateService : IBusinessObjectService<THuxleyAggregate>
        where TICommandContext : ICommandContext
    {

        /// <summary>
        /// Supplies both the multi-currency detection and the validation rules; protected so
        /// subclasses can reuse it.
        /// </summary>
        protected IMultiCurrencyHelper MultiCurrencyHelper;


        /// <summary>
        /// Fixed at construction; false skips both checks in Insert and Update.
        /// </summary>
        private bool _enableMultiCurrencyValidations;

        public MultiCurrencyCommandHelperBase(IApiRequestLogWriter requestLogWriter, TICommandContext commandContext, IMultiCurrencyHelper multiCurrencyHelper, bool enableMultiCurrencyValidations = true) : base(requestLogWriter, commandContext)
        {
            this.MultiCurrencyHelper = multiCurrencyHelper;
            _enableMultiCurrencyValidations = enableMultiCurrencyValidations;
        }

        public new TApiEntity Insert(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, Func<TIHuxleyAggregateService, THuxleyAggregate> newItemFactory = null, params object[] args)
        {
            if (_enableMultiCurrencyValidations)
            {
                if (apiEntity is IMultiCurrencyEvent multiCurrencyEvent)
                {
                    // Precondition: companyFile must be an ApiCompanyFile, otherwise this cast
                    // throws InvalidCastException before any validation runs.
                    var apiCompanyFile = (ApiCompanyFile)companyFile;
                    ValidateCurrencyCompatibility(apiCompanyFile, multiCurrencyEvent);
                    // false tells the exchange-rate validation that this is an insert.
                    ValidateCurrencyExchangeRate(apiCompanyFile, multiCurrencyEvent, false);
                }

            }
            return base.Insert(companyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, newItemFactory, args);
        }

        public new TApiEntity Update(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context, int primaryKey, Func<IApiCompanyFile, string, TApiEntity> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            if (_enableMultiCurrencyValidations)
            {
                if (apiEntity is IMultiCurrencyEvent multiCurrencyEvent)
                {
                    var apiCompanyFile = (ApiCompanyFile)companyFile;
                    ValidateCurrencyCompatibility(apiCompanyFile, multiCurrencyEvent);
                    // true tells the exchange-rate validation that this is an update of an
                    // existing record.
                    ValidateCurrencyExchangeRate(apiCompanyFile, multiCurrencyEvent, true);
                }
            }
            return base.Update(companyFile, apiEntity, context, primaryKey, getEntityFromSurrogateKeyFunc, args);
        }

        /// <summary>
        /// Compatibility is checked only when the helper classifies the event as multi-currency; a
        /// null or empty result list lets the call continue.
        /// </summary>
        private void ValidateCurrencyCompatibility(ApiCompanyFile apiCompanyFile, IMultiCurrencyEvent multiCurrencyEvent)
        {
            if (MultiCurrencyHelper.IsMultiCurrencyBusinessEvent(apiCompanyFile, multiCurrencyEvent))
            {
                var apiValidationResults = MultiCurrencyHelper.ValidateCompanyFileForCurrencyCompatibility(apiCompanyFile, multiCurrencyEvent);

                if (apiValidationResults != null && apiValidationResults.Any())
                {
                    throw new ValidationException(apiValidationResults);
                }
            }
        }

        /// <summary>
        /// Unlike the compatibility check, this runs for every IMultiCurrencyEvent, not only those
        /// classified as multi-currency; a null or empty result list passes.
        /// </summary>
        private void ValidateCurrencyExchangeRate(
            ApiCompanyFile apiCompanyFile,
            IMultiCurrencyEvent multiCurrencyEvent,
            bool isUpdate)
        {
            var apiValidationResults = MultiCurrencyHelper.ValidateCurrencyExchangeRate(
                apiCompanyFile,
                multiCurrencyEvent,
                isUpdate);

            if (apiValidationResults != null && apiValidationResults.Any())
            {
                throw new ValidationException(apiValidationResults);
            }
        }
    }
}

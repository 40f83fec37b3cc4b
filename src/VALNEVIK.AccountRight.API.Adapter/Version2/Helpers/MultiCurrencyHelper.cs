/*
 * Resolves the foreign currency named on a business event, copies its code, record id and exchange
 * rate onto the domain aggregate, and builds validation results for currency fields, exchange
 * rates and currency UIDs. Currency lookups go through the injected surrogate key helper. The
 * event's foreign currency is cached in an instance field after the first successful lookup. From
 * then on, HydrateForeignCurrencyDetails, IsMultiCurrencyBusinessEvent and later calls on the same
 * instance all see that first currency, whatever event is passed. Validation methods return an
 * empty sequence rather than null when nothing is wrong.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.Huxley.API.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessError = VALNEVIK.AccountRight.API.Core.Base.Error;
using ValidationCode = VALNEVIK.AccountRight.API.Core.Base.ValidationCodeExtension;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    using Version2 = VALNEVIK.AccountRight.API.Version2;
    public class MultiCurrencyHelper : IMultiCurrencyHelper
    {
        /// <summary>
        /// Source of currency records by UID or by code for a given company file.
        /// </summary>
        private readonly ISurrogateKeyHelper _surrogateKeyHelper;

        /// <summary>
        /// Holds the result of the first successful foreign-currency lookup; it stays null while
        /// lookups find nothing, so those lookups are retried on the next call.
        /// </summary>
        private CurrencyDto _foreignCurrencyDetailsOfEvent;
        /// <summary>
        /// Caches the company file's local currency once it has been requested.
        /// </summary>
        private CurrencyDto _localCurrencyDetailsOfCompanyFile;

        public MultiCurrencyHelper(ISurrogateKeyHelper surrogateKeyHelper)
        {
            _surrogateKeyHelper = surrogateKeyHelper;
        }
        public void HydrateForeignCurrencyDetails(ApiCompanyFile apiCompanyFile, IForeignCurrencyDetails huxleyAggregate,
            Version2.Contracts.Interfaces.IMultiCurrencyEvent apiEvent)
        {

            // Nothing is written when either check fails, so the aggregate keeps any earlier
            // currency values; ClearForeignCurrencyDetails is the separate way to reset them.
            if (apiCompanyFile.IsMultiCurrencyFile && IsMultiCurrencyBusinessEvent(apiCompanyFile, apiEvent))
            {
                var foreignCurrencyDetails = GetForeignCurrencyDetails(apiCompanyFile, apiEvent);
                huxleyAggregate.ForeignCurrencyCode = foreignCurrencyDetails.Code;
                huxleyAggregate.ForeignCurrencyId = foreignCurrencyDetails.RecordId;
                // Rate precedence: the event's own rate, else the currency's global exchange rate,
                // else 1.
                huxleyAggregate.CurrencyExchangeRate = apiEvent.CurrencyExchangeRate ??
                    ((decimal?)foreignCurrencyDetails?.GlobalExchangeRate ?? 1);
            }
        }

        public void ClearForeignCurrencyDetails(IForeignCurrencyDetails huxleyAggregate)
        {
            huxleyAggregate.ForeignCurrencyCode = null;
            huxleyAggregate.ForeignCurrencyId = null;
            huxleyAggregate.CurrencyExchangeRate = null;

        }

        /// <summary>
        /// A resolved currency counts as foreign only when its code differs from the file's local
        /// code, so an AUD event on an AUD file is not multi-currency; if no currency resolves, any
        /// non-null foreign currency link counts.
        /// </summary>
        public bool IsMultiCurrencyBusinessEvent(ApiCompanyFile apiCompanyFile, Version2.Contracts.Interfaces.IMultiCurrencyEvent apiEvent)
        {
            var foreignCurrencyDetails = GetForeignCurrencyDetails(apiCompanyFile, apiEvent);
            if (foreignCurrencyDetails != null)
            {
                return apiCompanyFile.LocalCurrencyCode != foreignCurrencyDetails.Code;
            }

            return apiEvent.ForeignCurrency != null;
        }

        /// <summary>
        /// Looks the currency up directly on each call, bypassing the cache, and returns null when
        /// the link or its UID is null.
        /// </summary>
        public CurrencyDto GetCurrencyDetailsByCurrencyLink(ApiCompanyFile apiCompanyFile, Version2.Contracts.CurrencyLink currencyLink)
        {
            if (currencyLink?.UID != null)
            {
                return _surrogateKeyHelper.GetCurrencyByUid(apiCompanyFile, currencyLink.UID);
            }

            return null;
        }

        /// <summary>
        /// This method checks that a company file without multi-currency is not given foreign currency fields
        /// </summary>
        /// <param name="apiCompanyFile"></param>
        /// <param name="multiCurrencyEvent"></param>
        /// <returns>List of validation results</returns>
        public IEnumerable<ValidationResult> ValidateCompanyFileForCurrencyCompatibility(ApiCompanyFile apiCompanyFile, Version2.Contracts.Interfaces.IMultiCurrencyEvent multiCurrencyEvent)
        {
            // Multi-currency files pass this check without looking at the event.
            if (!apiCompanyFile.IsMultiCurrencyFile)
            {
                if (multiCurrencyEvent.ForeignCurrency != null)
                {
                    return new List<ValidationResult>
                    {
                        new ValidationResult(BusinessError.CreateError((int)ValidationErrorCodes.FOREIGN_CURRENCY_FIELDS_INVALID,
                            message: "Cannot update or insert non-multi-currency file with foreign fields",
                            technicalMessage: "Cannot update or insert non-multi-currency file with foreign fields",
                            errorCode: ValidationErrorCodes.FOREIGN_CURRENCY_FIELDS_INVALID.ToString()))
                    };
                }
            }

            return Enumerable.Empty<ValidationResult>();
        }

        public IEnumerable<ValidationResult> ValidateCurrencyExchangeRate(ApiCompanyFile apiCompanyFile, Version2.Contracts.Interfaces.IMultiCurrencyEvent multiCurrencyEvent, bool isUpdate)
        {
            // Both checks below can add an error, but the first needs a missing rate and the
            // second a present one, so at most one result comes back.
            var validationResult = Enumerable.Empty<ValidationResult>();

            if (isUpdate)
            {
                // On update, a foreign-currency event must restate its rate; on insert a missing
                // rate is allowed, and HydrateForeignCurrencyDetails then falls back to the global
                // rate or 1.
                if (IsMultiCurrencyBusinessEvent(apiCompanyFile, multiCurrencyEvent))
                {
                    if (!multiCurrencyEvent.CurrencyExchangeRate.HasValue)
                    {
                        validationResult = validationResult.Concat(new[]
                        {
                            new ValidationResult(BusinessError.CreateError((int)ValidationErrorCodes.FIELD_REQUIRED_FOR_UPDATE, message:
                            ValidationErrorCodes.FIELD_REQUIRED_FOR_UPDATE.ToMessage(JSonPath.PathFor<Version2.Contracts.Interfaces.IMultiCurrencyEvent, decimal?>(m => m.CurrencyExchangeRate)),
                            errorCode: ((int)ValidationErrorCodes.FIELD_REQUIRED_FOR_UPDATE).ToString(),
                            technicalMessage: "CurrencyExchangeRate is required in a PUT request"))
                        });
                    }
                }
            }

            if (multiCurrencyEvent.CurrencyExchangeRate.HasValue)
            {
                // Zero is rejected along with negative rates.
                if (multiCurrencyEvent.CurrencyExchangeRate.Value <= 0)
                {
                    validationResult = validationResult.Concat(new[]
                    {
                        new ValidationResult(BusinessError.CreateError((int)ValidationErrorCodes.VALUE_NOT_POSITIVE, message: "CurrencyExchangeRate is not a positive numeric value", errorCode: ((int)ValidationErrorCodes.VALUE_NOT_POSITIVE).ToString()))
                    });
                }
            }

            return validationResult;
        }

        /// <summary>
        /// Once a currency is cached, the event argument is ignored; a lookup only runs when the
        /// event's foreign currency link has a UID.
        /// </summary>
        private CurrencyDto GetForeignCurrencyDetails(ApiCompanyFile apiCompanyFile, Version2.Contracts.Interfaces.IMultiCurrencyEvent foreignCurrencyEvent)
        {
            if (_foreignCurrencyDetailsOfEvent == null)
            {
                if (foreignCurrencyEvent.ForeignCurrency?.UID != null)
                {
                    _foreignCurrencyDetailsOfEvent = _surrogateKeyHelper.GetCurrencyByUid(apiCompanyFile, foreignCurrencyEvent.ForeignCurrency.UID);
                }
            }

            return _foreignCurrencyDetailsOfEvent;
        }

        /// <summary>
        /// Looks up the file's local currency by its code once per instance and returns the cached
        /// record after that.
        /// </summary>
        private CurrencyDto GetLocalCurrencyDetails(ApiCompanyFile apiCompanyFile, Version2.Contracts.CurrencyLink currencyLink)
        {
            if (_localCurrencyDetailsOfCompanyFile == null)
            {
                _localCurrencyDetailsOfCompanyFile = _surrogateKeyHelper.GetCurrencyByCode(apiCompanyFile, apiCompanyFile.LocalCurrencyCode);
            }

            return _localCurrencyDetailsOfCompanyFile;
        }

        public IEnumerable<ValidationResult> ValidateCurrencyUid(ApiCompanyFile apiCompanyFile, Guid currencyUid)
        {
            // Checks against the surrogate key helper directly, without touching the cached event
            // currency.
            var currency = _surrogateKeyHelper.GetCurrencyByUid(apiCompanyFile, currencyUid);

            // An unknown UID yields a single INVALID_CURRENCY result.
            if (currency == null)
            {
                return new[]
                {
                    new ValidationResult(BusinessError.CreateError((int)ValidationErrorCodes.INVALID_CURRENCY, message:
                    ValidationErrorCodes.INVALID_CURRENCY.ToMessage(),
                    errorCode: ((int)ValidationErrorCodes.INVALID_CURRENCY).ToString(),
                    technicalMessage: "Foreign Currency UID provided is invalid"))
                };
            }

            return Enumerable.Empty<ValidationResult>();
        }
    }
}

/*
 * Declares the multi-currency operations used around business events: copying foreign currency
 * details onto an aggregate or clearing them, finding currencies, and validating the currency, the
 * exchange rate and the company file's compatibility.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Entities;
using ValidationResult = VALNEVIK.AccountRight.API.Core.Base.ValidationResult;

namespace VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency
{
    public interface IMultiCurrencyHelper
    {
        /// <summary>
        /// Takes the company file, the aggregate to fill, and the API event the details come from.
        /// </summary>
        void HydrateForeignCurrencyDetails(ApiCompanyFile apiCompanyFile, IForeignCurrencyDetails huxleyAggregate, IMultiCurrencyEvent apiEvent);

        void ClearForeignCurrencyDetails(IForeignCurrencyDetails huxleyAggregate);

        bool IsMultiCurrencyBusinessEvent(ApiCompanyFile apiCompanyFile, IMultiCurrencyEvent apiEvent);

        CurrencyDto GetCurrencyDetailsByCurrencyLink(ApiCompanyFile apiCompanyFile, CurrencyLink currencyLink);

        IEnumerable<ValidationResult> ValidateCompanyFileForCurrencyCompatibility(ApiCompanyFile apiCompanyFile, IMultiCurrencyEvent multiCurrencyEvent);

        /// <summary>
        /// isUpdate tells the check whether the event is being updated rather than inserted.
        /// </summary>
        IEnumerable<ValidationResult> ValidateCurrencyExchangeRate(ApiCompanyFile apiCompanyFile, IMultiCurrencyEvent multiCurrencyEvent, bool isUpdate);

        IEnumerable<ValidationResult> ValidateCurrencyUid(ApiCompanyFile apiCompanyFile, Guid currencyUid);
    }
}

/*
 * Runs multi-currency validation before an operation helper's Execute, for requests typed as
 * IMultiCurrencyEvent. With validations enabled, the compatibility and exchange-rate results are
 * combined, and any result aborts with a single ValidationException before the base Execute runs.
 * With validations disabled, the request goes straight to the base.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency
{
    public abstract class MultiCurrencyOperationHelperBase<TRequest, TResponse>:OperationHelper<TRequest,TResponse>
        where TRequest:IMultiCurrencyEvent
        
    {
        protected IMultiCurrencyHelper MultiCurrencyHelper;
        private bool _enableMultiCurrencyValidations;

        public MultiCurrencyOperationHelperBase(IMultiCurrencyHelper multiCurrencyHelper, bool enableMultiCurrencyValidations = true)
        {
            this.MultiCurrencyHelper = multiCurrencyHelper;
            _enableMultiCurrencyValidations = enableMultiCurrencyValidations;
        }

        public override TResponse Execute(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TRequest request)
        {
            if (_enableMultiCurrencyValidations)
            {

                IEnumerable<ValidationResult> apiValidationResults = Enumerable.Empty<ValidationResult>();
                // Unlike the command helper, compatibility is checked for every request without
                // asking IsMultiCurrencyBusinessEvent, and both result sets feed one exception;
                // Concat requires both helper calls to return non-null sequences or it throws
                // ArgumentNullException.
                apiValidationResults = apiValidationResults
                    .Concat(MultiCurrencyHelper.ValidateCompanyFileForCurrencyCompatibility(apiCompanyFile, request))
                    .Concat(MultiCurrencyHelper.ValidateCurrencyExchangeRate(apiCompanyFile, request, false));

                if (apiValidationResults != null && apiValidationResults.Any())
                {
                    throw new ValidationException(apiValidationResults);
                }
            }

            return base.Execute(companyFile, apiCompanyFile,  request);
        }
    }

}

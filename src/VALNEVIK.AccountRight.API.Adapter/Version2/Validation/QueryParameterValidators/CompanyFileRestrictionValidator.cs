/*
 * Restricts a request to company files whose product profile has ProductCode ARP or ER. Initialize
 * must store the ApiCompanyFile before Validate runs, because Validate reads its CompanyFile
 * without a null check.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class CompanyFileRestrictionValidator : IQueryParameterWithCompanyFileValidator
    {
        private ApiCompanyFile _apiCompanyFile;

        public ValidationResult Validate(Uri originalRequestUri)
        {
            var productProfile = _apiCompanyFile.CompanyFile.ProductProfile;

            var isAccountingRight = productProfile.ProductCode == ProductCode.ARP;
            var isCommunicationAddOn = productProfile.ProductCode == ProductCode.ER;
            // Any other product code aborts by throwing ResourceNotSupportedException instead of
            // returning a ValidationResult, so the caller sees an exception rather than a
            // validation error.
            if (!isAccountingRight && !isCommunicationAddOn) throw new ResourceNotSupportedException();

            return null;
        }

        public bool IsFailFast => true;
        public void Initialize(ApiCompanyFile apiCompanyFile)
        {
            _apiCompanyFile = apiCompanyFile;
        }
    }
}

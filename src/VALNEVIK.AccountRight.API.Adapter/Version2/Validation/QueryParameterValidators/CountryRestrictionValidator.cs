/*
 * Restricts a request to company files whose compliance region equals the one given to the
 * constructor. Initialize must be called with the ApiCompanyFile first. Validate then reads the
 * file's product profile and either returns null or throws.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class CountryRestrictionValidator : IQueryParameterWithCompanyFileValidator
    {
        private ApiCompanyFile _apiCompanyFile;
        private readonly ComplianceRegion _complianceRegion;

        public CountryRestrictionValidator(ComplianceRegion complianceRegion)
        {
            _complianceRegion = complianceRegion;
        }

        public ValidationResult Validate(Uri originalRequestUri)
        {
            // A mismatch is signalled by throwing ResourceNotSupportedException, not by returning
            // a result.
            if (_apiCompanyFile.CompanyFile.ProductProfile.ComplianceRegion != _complianceRegion)
                throw new ResourceNotSupportedException();

            return null;
        }

        public bool IsFailFast => true;

        public void Initialize(ApiCompanyFile apiCompanyFile)
        {
            _apiCompanyFile = apiCompanyFile;
        }
    }
}

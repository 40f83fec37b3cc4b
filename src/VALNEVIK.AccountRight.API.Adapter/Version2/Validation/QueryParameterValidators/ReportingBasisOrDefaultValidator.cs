/*
 * Validates ReportingBasis only when the query string contains it. A present key is handed to a
 * new ReportingBasisValidator built on the same extractor, and its result is returned. An absent
 * key passes with null.
 */
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using System;
using System.Collections.Specialized;
using System.Net.Http;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class ReportingBasisOrDefaultValidator : IQueryParameterValidator
    {
        private readonly IQueryParameterExtractor _queryParameterExtractor;

        public ReportingBasisOrDefaultValidator(IQueryParameterExtractor queryParameterExtractor)
        {
            _queryParameterExtractor = queryParameterExtractor;
        }

        public ValidationResult Validate(Uri originalRequestUri)
        {
            var uri = originalRequestUri.Maybe(x => x.ParseQueryString(), new NameValueCollection());

            // The NameValueCollection indexer yields null for a missing key. A key given with an
            // empty value is non-null, so it still goes through ReportingBasisValidator.
            if (uri["ReportingBasis"] != null)
            {
                return new ReportingBasisValidator(_queryParameterExtractor).Validate(originalRequestUri);
            }
            return null;
        }

        public bool IsFailFast => false;
    }
}

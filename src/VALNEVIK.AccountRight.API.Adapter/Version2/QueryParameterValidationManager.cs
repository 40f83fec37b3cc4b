/*
 * Runs a list of query parameter validators over a request URI and reports failures as a
 * ValidationException. Validators that also need the company file get it through Initialize just
 * before their own check. A null result means the check passed. A failure from a fail-fast
 * validator throws at once. Other failures are collected and thrown together after the loop.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators;
using VALNEVIK.AccountRight.API.Core.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class QueryParameterValidationManager : IQueryParameterValidationManager
    {
        private readonly List<IQueryParameterValidator> _queryParameterValidators;
        
        public QueryParameterValidationManager(List<IQueryParameterValidator> queryParameterValidators)
        {
            // The list is kept as given, so validators run in the caller's order. That order
            // decides which fail-fast failure is reported.
            _queryParameterValidators = queryParameterValidators;
        }

        public void Validate(Uri originalRequestUri, ApiCompanyFile apiCompanyFile)
        {
            var validationResults = new List<ValidationResult>();

            foreach (var validator in _queryParameterValidators)
            {
                if (validator is IQueryParameterWithCompanyFileValidator)
                {
                    (validator as IQueryParameterWithCompanyFileValidator)?.Initialize(apiCompanyFile);
                }

                var validationResult = validator.Validate(originalRequestUri);
                if (validationResult == null)
                {
                    continue;
                }

                // Failures already gathered from earlier validators are discarded when a fail-fast
                // validator throws here.
                if (validator.IsFailFast)
                {
                    throw new ValidationException(new List<ValidationResult> { validationResult });
                }

                validationResults.Add(validationResult);
            }

            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }
        }
    }
}

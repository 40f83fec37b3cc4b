using VALNEVIK.AccountRight.API.Core.Base;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    /// <summary>
    /// Query parameter validator interface for validating multiple query parameters on a URI
    /// </summary>
    public interface IQueryParameterValidator
    {
        /// <summary>
        /// Validates multiple query parameters on a URI.
        /// </summary>
        /// <param name="originalRequestUri">URI from the API request with all query parameters.</param>
        /// <returns>Validation results for the request.</returns>
        ValidationResult Validate(Uri originalRequestUri);

        /// <summary>
        /// Gets a value indicating whether indicates if validation should fail fast. When true the value reduces the number
        /// of validation processes by exiting the loop if a invalid value is presented.
        /// </summary>
        /// <value>
        ///   <c>true</c> if exit is failed fast; otherwise, <c>false</c>.
        /// </value>
        bool IsFailFast { get; }
    }
}

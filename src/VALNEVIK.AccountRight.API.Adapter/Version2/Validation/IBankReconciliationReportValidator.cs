using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    /// <summary>
    /// Defines a validator for the Bank Reconciliation Report.
    /// </summary>
    /// <remarks>
    /// I created this interface rather as an extension to IQueryParameterValidator as the current inheritance structure not support the multiple query parameters being validated.
    /// When looking at the Nzgst report validator, there are also multiple query parameters being validated, so it could also be a use case.
    /// The using of the multiple validators for the report make it cleaner for me to understand.
    /// </remarks>
    public interface IBankReconciliationReportValidator
    {
        /// <summary>
        /// Validates the query parameters.
        /// </summary>
        /// <param name="asOfDate">The query parameter as of date.</param>
        /// <param name="accountId">The account Id.</param>
        /// <returns>Collection contains the invalid query parameters.</returns>
        IEnumerable<ValidationResult> ValidateQueryParameters(string asOfDate, string accountId);

        /// <summary>
        /// Validates the account Id.
        /// </summary>
        /// <param name="accountId">The account Id.</param>
        /// <returns>The validation result.</returns>
        ValidationResult ValidateAccountId(int accountId);
    }
}

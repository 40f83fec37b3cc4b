using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    /// <summary>
    /// Defines a validator for the Nzgst Report.
    /// </summary>
    /// <remarks>
    /// I created this interface rather as an extension to IQueryParameterValidator as the current inheritance structure not support the multiple query parameters being validated.
    /// When looking at the Bank Reconciliation report validator, there are also multiple query parameters being validated, so it could also be a use case.
    /// The using of the multiple validators for the report make it cleaner for me to understand.
    /// </remarks>
    public interface INzgstReportValidator
    {
        /// <summary>
        /// Validates the query parameters.
        /// </summary>
        /// <param name="endDate">The report end date.</param>
        /// <param name="yearEndAdjust">Whether need to do year end adjust.</param>
        /// <param name="reportingPeriod">The reporting period.</param>
        /// <param name="reportingBasis">The reporting basis.</param>
        /// <param name="gstInputAccountGuid">The GST input account identifier.</param>
        /// <param name="gstOutputAccountGuid">The GST output account identifier.</param>
        /// <returns>Collection of the invalid query parameters.</returns>
        IEnumerable<ValidationResult> ValidateQueryParameters(string endDate, string yearEndAdjust, string reportingPeriod, string reportingBasis, string gstInputAccountGuid, string gstOutputAccountGuid);

        /// <summary>
        /// Validates the GST account identifier.
        /// </summary>
        /// <param name="accountId">The GST account identifier.</param>
        /// <returns>The validation result.</returns>
        ValidationResult ValidateGstAccountId(int accountId);
    }
}

using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    /// <summary>
    /// Query parameter extractor interface for extracting multiple query parameters from a URI
    /// </summary>
    public interface IQueryParameterExtractor
    {
        /// <summary>
        /// Gets the as of date.
        /// </summary>
        /// <returns>The value of the as of date query parameter as a DateTime.</returns>
        DateTime GetAsOfDate();

        /// <summary>
        /// Gets the start date.
        /// </summary>
        /// <returns>The value of the start date query parameter as a DateTime.</returns>
        DateTime GetStartDate();

        /// <summary>
        /// Gets the end date.
        /// </summary>
        /// <returns>The value of the end date query parameter as a DateTime.</returns>
        DateTime GetEndDate();

        /// <summary>
        /// Gets the reporting basis.
        /// </summary>
        /// <returns>The value of the reporting basis query parameter.</returns>
        ReportingBasis GetReportingBasis();

        /// <summary>
        /// Checks if the Uri contains the Reporting Basis parameter.
        /// </summary>
        /// <returns>A boolean value indicating if the uri Contains Reporting Basis qeery parameter or not</returns>
        bool HasReportingBasis();

        /// <summary>
        /// Gets the value of the year end adjust query parameter.
        /// </summary>
        /// <returns>The value of the year end adjust query parameter as a bool. False if the parameter doesn't exist or is invalid.</returns>
        bool GetYearEndAdjust();

        /// <summary>
        /// Uri to extract from.
        /// </summary>
        /// <param name="url">url to add in.</param>
        /// <exception cref="UriFormatException">This exception is thrown if the parameter url is null.</exception>
        void SetUri(Uri url);
    }
}

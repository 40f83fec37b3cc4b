/*
 * Reads report query options from a request URI: SetUri parses the query string once into a
 * name-value collection, and each getter reads one named key from it. Until SetUri is called the
 * collection is empty, so the date getters return DateTime.MinValue and GetYearEndAdjust returns
 * false. The date getters never throw and use DateTime.MinValue to mean missing or malformed.
 * GetReportingBasis throws on a missing or unknown value, so HasReportingBasis should be checked
 * first.
 */
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net.Http;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    /// <summary>
    ///   Implementation of <see cref="IQueryParameterExtractor"/>
    /// </summary>
    public class QueryParameterExtractor : IQueryParameterExtractor
    {
        /// <summary>
        /// The collection starts empty so that getters called before SetUri find no keys instead of
        /// hitting a null collection.
        /// </summary>
        private NameValueCollection _queryParams = new NameValueCollection();

        public const string AsOfDate = "AsOfDate";
        public const string StartDate = "StartDate";
        public const string EndDate = "EndDate";
        public const string ReportingBasis = "ReportingBasis";
        public const string YearEndAdjust = "YearEndAdjust";

        /// <inheritdoc cref="IQueryParameterExtractor"/>
        public void SetUri(Uri url)
        {
            // A new empty collection is passed to Maybe as the fallback, and each call to SetUri
            // replaces every value read from an earlier URI.
            _queryParams = url.Maybe(
                x => x.ParseQueryString(),
                new NameValueCollection());
        }

        /// <inheritdoc cref="IQueryParameterExtractor"/>
        public DateTime GetAsOfDate()
        {
            // The parse result is ignored. A missing key, a value not in strict yyyy-MM-dd form,
            // or a repeated key (which the collection returns comma-joined, such as "a,b") leaves
            // result as DateTime.MinValue. GetStartDate below behaves the same way.
            DateTime.TryParseExact(
                _queryParams[AsOfDate],
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var result);
            return result;
        }

        /// <inheritdoc cref="IQueryParameterExtractor"/>
        public DateTime GetStartDate()
        {
            DateTime.TryParseExact(
                _queryParams[StartDate],
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var result);
            return result;
        }

        /// <inheritdoc cref="IQueryParameterExtractor"/>
        public DateTime GetEndDate()
        {
            DateTime.TryParseExact(
                _queryParams[EndDate],
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var result);
            // A parsed date D at midnight becomes D at 23:59:59, so an end date covers its whole
            // day. The check keeps the MinValue marker for a missing or bad value unchanged.
            if (!result.Equals(DateTime.MinValue.Date))
            {
                result = result.AddDays(1).AddSeconds(-1);
            }
            return result;
        }

        /// <inheritdoc cref="IQueryParameterExtractor"/>
        public ReportingBasis GetReportingBasis()
        {
            // Inside the indexer ReportingBasis is the string constant, while in the cast and in
            // typeof it is the enum type. Matching ignores case. A missing key throws
            // ArgumentNullException, and an empty or unknown name throws ArgumentException.
            return (ReportingBasis)Enum.Parse(typeof(ReportingBasis), _queryParams[ReportingBasis], true);
        }

        /// <inheritdoc cref="IQueryParameterExtractor"/>
        public bool HasReportingBasis()
        {
            // This only tests whether the key is present, so "ReportingBasis=" gives true with an
            // empty value that GetReportingBasis then rejects.
            return _queryParams[ReportingBasis] != null;
        }

        /// <inheritdoc cref="IQueryParameterExtractor"/>
        public bool GetYearEndAdjust()
        {
            // A missing key gives false. "true" or "false" in any case, with surrounding spaces
            // allowed, are accepted, and any other text such as "1" throws FormatException.
            return Convert.ToBoolean(_queryParams[YearEndAdjust]);
        }
    }
}

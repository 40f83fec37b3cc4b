/*
 * Holds the NZGST string codes for reporting periods and reporting bases. It also holds the key
 * names under which the period, end date, basis, year-end adjustment and adjustment accounts are
 * passed.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Shared NZGST constants.
    /// </summary>
    public class NZGSTConstants
    {
        /// <summary>
        /// Period codes pair a month count with the letter m: one, two or six months.
        /// </summary>
        public const string ReportingPeriodOneMonth = "1m";
        public const string ReportingPeriodTwoMonth = "2m";
        public const string ReportingPeriodSixMonth = "6m";
        public const string ReportingBasisInvoice = "invoice";
        public const string ReportingBasisCash = "cash";
        public const string ReportingBasisHybrid = "hybrid";
        public const string ReportingPeriodKey = "reportingPeriod";
        public const string EndDateKey = "endDate";
        public const string ReportingBasisKey = "reportingBasis";
        public const string YearEndAdjustKey = "yearEndAdjust";
        public const string OutputAdjAccountKey = "outputAdjAccount";
        public const string InputAdjAccountKey = "inputAdjAccount";
    }
}

/*
 * Holds a New Zealand GST return as one record. It carries the filing company's name, address,
 * phone and IRD number, the period from StartDate to EndDate with its basis and period described
 * as text, and then the return's amounts. Those amounts run from sales through adjustments and
 * purchases to the payment.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A New Zealand GST return: the company's details and the boxes of the return for a reporting period.
    /// </summary>
    public class NZGSTReport : BaseEntity2, IEntityUid
    {
        /// <summary>
        /// Unlike the other entities in this document, the report has a UID but no RowVersion.
        /// </summary>
        public Guid UID { get; set; }

        public string CompanyName { get; set; }

        public string Address { get; set; }

        public string PhoneNumber { get; set; }

        public string IrdNumber { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// ReportingBasis and ReportingPeriod are plain strings rather than enums, so any value
        /// passes through unchecked here.
        /// </summary>
        public string ReportingBasis { get; set; }

        public string ReportingPeriod { get; set; }

        /// <summary>
        /// From here on every box is a decimal: the sales-side boxes come first, then the
        /// purchase-side ones, and PaymentAmount closes the return.
        /// </summary>
        public decimal TotalSales { get; set; }

        public decimal ZeroRatedSupplies { get; set; }

        public decimal NetGSTSales { get; set; }

        public decimal TotalGSTCollectedOnSales { get; set; }

        public decimal DebitAdjustments { get; set; }

        public decimal TotalGSTCollected { get; set; }

        public decimal TotalPurchases { get; set; }

        public decimal TotalGSTCollectedOnPurchases { get; set; }

        public decimal CreditAdjustments { get; set; }

        public decimal TotalGSTCredit { get; set; }

        public decimal PaymentAmount { get; set; }
    }
}

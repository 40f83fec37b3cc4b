using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Interface for the statement xps creator.
    /// </summary>
    public interface IStatementXpsCreator : IXpsCreator
    {
        /// <summary>
        /// Gets or sets a value indicating whether include invoices up to statement date.
        /// </summary>
        bool IncludeInvoicesUpToStatementDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to add finance charges to amount due.
        /// </summary>
        bool AddFinanceChargesToAmountDue { get; set; }

        /// <summary>
        /// Gets a value indicating whether include all the payment details in the statement.
        /// </summary>
        bool ItemizedPaymentDetailsForEachInvoice { get; set; }

        /// <summary>
        /// Last date of the statement's date range. Nothing here checks it against FromDate.
        /// </summary>
        System.DateTime ToDate { get; set; }
        
        /// <summary>
        /// First date of the statement's date range, set alongside ToDate.
        /// </summary>
        System.DateTime FromDate { get; set; }
    }
}

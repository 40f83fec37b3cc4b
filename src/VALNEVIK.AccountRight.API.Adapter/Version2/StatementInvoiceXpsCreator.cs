using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.RF.API.Core.ViewModels;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Statements;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Creates XPS documents from RF forms - Statement Invoice
    /// </summary>
    public class StatementInvoiceXpsCreator : XpsCreator, IStatementXpsCreator
    {
        /// <summary>
        /// Initializes a new instance of the StatementInvoiceXpsCreator class.
        /// </summary>
        /// <param name="queryHelper">The data model RF Form factory helper</param>
        /// <param name="requestLogWriter">The object responsible for writing logs</param>
        public StatementInvoiceXpsCreator(IFormDataModelFactoryHelper queryHelper, IApiRequestLogWriter requestLogWriter) : base(queryHelper, requestLogWriter)
        { }

        /// <summary>
        /// Indicates whether or not to include invoices up to Statement up to date
        /// </summary>
        public Boolean IncludeInvoicesUpToStatementDate { get; set; }

        /// <summary>
        /// Indicates whether or not to add finance charges to the amount due
        /// </summary>
        public Boolean AddFinanceChargesToAmountDue { get; set; }
        
        /// <summary>
        /// Indicates whether or not to show itemized paymetn details for each invoice
        /// </summary>
        public Boolean ItemizedPaymentDetailsForEachInvoice { get; set; }

        /// <summary>
        /// Gets or sets the additional filter parameter To date
        /// </summary>
        public DateTime ToDate { get; set; }

        /// <summary>
        /// Gets or sets the additional filter parameter From date
        /// </summary>
        public DateTime FromDate { get; set; }

        /// <summary>
        /// Creates the form printing metadata.
        /// </summary>
        /// <param name="recordId">The record id to print.</param>
        /// <param name="copies">The number of copies to print (ignored).</param>
        /// <returns>The form printing parameters.</returns>
        protected override IEnumerable<FormPrintingParams> GetFormPrintingMetadata(Int32 recordId, Int32 copies)
        {
            // One parameter set is always returned, whatever copies is, so copy count plays no
            // part in what gets printed.
            return new List<FormPrintingParams>
            {
                new FormStatementParams(recordId)
                {
                    // The option properties are read here, when the metadata is built, so they
                    // must be set on this instance before printing starts; later changes do not
                    // affect parameters already built.
                    IncludeInvoicesUpToStatementDate = IncludeInvoicesUpToStatementDate,
                    AddFinanceChargesToAmountDue = AddFinanceChargesToAmountDue,
                    ItemizedPaymentDetailsForEachInvoice = ItemizedPaymentDetailsForEachInvoice,
                    FromDate = FromDate,
                    ToDate = ToDate
                }
            };
        }

    }
}

using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.CustomerRefund
{
    /// <summary>
    /// RefundContext class.
    /// </summary>
    public class RefundContext
    {
        /// <summary>
        /// Gets or sets the undeposited funds account identifier.
        /// </summary>
        /// <value>
        /// The undeposited funds account identifier.
        /// </value>
        public int? UndepositedFundsAccountId { get; set; }

        /// <summary>
        /// Gets or sets the merchant expense account identifier.
        /// </summary>
        /// <value>
        /// The Merchant Expense account identifier.
        /// </value>
        public int? MerchantExpenseAccountId { get; set; }

        /// <summary>
        /// Gets or sets the command context.
        /// </summary>
        /// <value>
        /// The command context.
        /// </value>
        public ICommandContext CommandContext { get; set; }

        /// <summary>
        /// Gets or sets the company file.
        /// </summary>
        /// <value>
        /// The company file.
        /// </value>
        public ApiCompanyFile CompanyFile { get; set; }

        /// <summary>
        /// Gets or sets the request.
        /// </summary>
        /// <value>
        /// The request to create a customer refund.
        /// </value>
        public CustomerPaymentRefundPayment Request { get; set; }
        /// <summary>
        /// Gets or sets the invoice.
        /// </summary>
        /// <value>
        /// The invoice.
        /// </value>
        public SaleEvent Invoice { get; set; }
        /// <summary>
        /// Gets or sets the online payments.
        /// </summary>
        /// <value>
        /// The online payments.
        /// </value>
        public IEnumerable<IReceivePaymentEvent> OnlinePayments { get; set; }
        /// <summary>
        /// Gets or sets the customer.
        /// </summary>
        /// <value>
        /// The customer.
        /// </value>
        public ICard Customer { get; set; }
        /// <summary>
        /// Gets or sets the original cash receipts.
        /// </summary>
        /// <value>
        /// The original cash receipts.
        /// </value>
        public IEnumerable<ICashReceiptEvent> OriginalCashReceipts { get; set; }
        /// <summary>
        /// Gets or sets the original cash payments.
        /// </summary>
        /// <value>
        /// The original cash payments.
        /// </value>
        public IEnumerable<ICashPaymentEvent> OriginalCashPayments { get; set; }

        /// <summary>
        /// Gets or sets the refund source.
        /// </summary>
        /// <value>
        /// The refund source.
        /// </value>
        public TransactionSourceOption? RefundSource { get; set; }
    }
}

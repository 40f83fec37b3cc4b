using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The credit of a sale in credit (a credit note) applied to the customer's invoices and orders.
    /// </summary>
    public class CreditSettlement : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public decimal CreditAmount { get; set; }

        public string Memo { get; set; }

        public CustomerLink Customer { get; set; }

        public InvoiceLink CreditFromInvoice { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public List<CreditSettlementLine> Lines { get; set; }
    }
}

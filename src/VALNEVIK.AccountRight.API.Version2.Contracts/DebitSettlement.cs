using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The debit of a bill in debit (a debit note) applied to the supplier's bills and purchase orders.
    /// </summary>
    public class DebitSettlement : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public decimal DebitAmount { get; set; }

        public string Memo { get; set; }

        public SupplierLink Supplier { get; set; }

        public BillLink DebitFromBill { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public List<DebitSettlementLine> Lines { get; set; }
    }
}

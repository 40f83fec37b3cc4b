using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The fields all bill layouts share; TLine is the layout's line. IsForeignBill is true when the bill is in a foreign currency.
    /// </summary>
    public abstract class BillWithLines<TLine> : BaseEntity2, IEntityUid, IMultiCurrencyEvent
        where TLine : BillLine
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public string SupplierInvoiceNumber { get; set; }

        public SupplierLink Supplier { get; set; }

        public DateTime? PromisedDate { get; set; }

        public BillTerms Terms { get; set; }

        public bool IsTaxInclusive { get; set; }

        public bool? IsReportable { get; set; }

        public IList<TLine> Lines { get; set; }

        public CategoryLink Category { get; set; }

        public string Comment { get; set; }

        public string JournalMemo { get; set; }

        public DocumentAction BillDeliveryStatus { get; set; }

        public PurchaseOrderLink Order { get; set; }

        public decimal AppliedToDate { get; set; }

        public decimal? AppliedToDateForeign { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public bool IsForeignBill { get; set; }
    }
}

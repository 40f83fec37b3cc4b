using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a customer payment: the amount applied to one sale (an invoice or an order). A payment read back names the
    /// sale by its UID, number and layout; a payment to record names it by Sale.
    /// </summary>
    public class CustomerPaymentLine
    {
        public int RowID { get; set; }

        public CustomerPaymentLineType Type { get; set; }

        public Guid UID { get; set; }

        public string Number { get; set; }

        public Uri Uri { get; set; }

        public InvoiceLayoutType InvoiceType { get; set; }

        public SaleLink Sale { get; set; }

        public decimal AmountApplied { get; set; }

        public decimal? AmountAppliedForeign { get; set; }

        public decimal? GainOrLoss { get; set; }
    }
}

/*
 * A mutable holder for a supplier id, an optional current balance, payment terms and the date
 * occurred, with no behavior of its own.
 */
using System;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class SupplierPurchaseDto
    {
        public int SupplierId { get; set; }
        public decimal? CurrentBalance { get; set; }
        public TermsPaymentType? PaymentType { get; set; }
        public int? NumberOfDaysForBalanceDue { get; set; }
        public DateTime DateOccurred { get; set; }
    }
}

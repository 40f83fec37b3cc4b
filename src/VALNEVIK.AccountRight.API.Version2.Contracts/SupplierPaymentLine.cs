namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a supplier payment: the amount applied to one purchase (a bill or a purchase order). RowId is RowID as the
    /// payment's checks name it.
    /// </summary>
    public class SupplierPaymentLine : LineRowVersion
    {
        public SupplierPaymentLineType Type { get; set; }

        public PurchaseLink Purchase { get; set; }

        public decimal AmountApplied { get; set; }

        public decimal? AmountAppliedForeign { get; set; }

        public decimal? GainOrLossAmount { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public int RowId
        {
            get => RowID;
            set => RowID = value;
        }
    }
}

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a debit settlement: the debit applied to one purchase (a bill or a purchase order).
    /// </summary>
    public class DebitSettlementLine
    {
        public DebitSettlementLineType Type { get; set; }

        public PurchaseLink Purchase { get; set; }

        public decimal AmountApplied { get; set; }
    }
}

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a credit settlement: the credit applied to one sale (an invoice or an order).
    /// </summary>
    public class CreditSettlementLine
    {
        public CreditSettlementLineType Type { get; set; }

        public SaleLink Sale { get; set; }

        public decimal AmountApplied { get; set; }
    }
}

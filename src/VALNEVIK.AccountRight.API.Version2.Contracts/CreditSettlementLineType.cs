namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum CreditSettlementLineType
    {
        CashPurchase,
        Item
    }
}

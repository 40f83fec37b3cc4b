namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum DebitSettlementLineType
    {
        DebitNote,
        PurchaseOrder
    }
}

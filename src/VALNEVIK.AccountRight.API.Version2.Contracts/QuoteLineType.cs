namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum QuoteLineType
    {
        None,
        Item,
        Professional,
        Miscellaneous
    }
}

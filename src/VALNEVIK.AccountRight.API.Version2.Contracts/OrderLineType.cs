namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum OrderLineType
    {
        None,
        Item,
        Professional,
        Miscellaneous
    }
}

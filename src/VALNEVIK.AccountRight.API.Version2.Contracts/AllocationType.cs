namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum AllocationType
    {
        None,
        Equally,
        Proportionally
    }
}

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of service a partner registers for.
    /// </summary>
    public enum PartnerServiceCategory
    {
        EInvoice
    }
}

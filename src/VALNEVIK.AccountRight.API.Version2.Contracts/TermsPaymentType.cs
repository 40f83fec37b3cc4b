namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// When payment is due under credit terms, carried as the company file's code.
    /// </summary>
    public enum TermsPaymentType
    {

    }
}

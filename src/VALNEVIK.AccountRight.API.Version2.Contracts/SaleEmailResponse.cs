namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The answer to a sale email request once the email is queued.
    /// </summary>
    public class SaleEmailResponse
    {

    }
}

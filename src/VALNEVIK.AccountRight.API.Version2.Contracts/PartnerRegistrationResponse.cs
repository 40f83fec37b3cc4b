namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The answer to a partner registration: it carries nothing but its success.
    /// </summary>
    public class PartnerRegistrationResponse
    {
    }
}

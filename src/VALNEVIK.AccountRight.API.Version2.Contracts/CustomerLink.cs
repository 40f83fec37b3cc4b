namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a customer card.
    /// </summary>
    public class CustomerLink : CardLink
    {

    }
}

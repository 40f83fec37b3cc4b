namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale quote of the service layout: its lines charge to accounts, with units, unit price and discount.
    /// </summary>
    public class QuoteService : QuoteWithLines<QuoteServiceLine>
    {
    }
}

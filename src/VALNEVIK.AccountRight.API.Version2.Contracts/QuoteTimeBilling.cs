namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale quote of the time billing layout: its lines bill hours of activities or units of items.
    /// </summary>
    public class QuoteTimeBilling : QuoteWithLines<QuoteTimeBillingLine>
    {
    }
}

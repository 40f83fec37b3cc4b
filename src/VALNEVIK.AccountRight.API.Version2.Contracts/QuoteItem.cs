namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale quote of the item layout: its lines sell items or, as HybridType says, services.
    /// </summary>
    public class QuoteItem : QuoteWithLines<QuoteItemLine>
    {
    }
}

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale quote of the miscellaneous layout: its lines are charges to accounts.
    /// </summary>
    public class QuoteMiscellaneous : QuoteWithLines<QuoteMiscellaneousLine>
    {
    }
}

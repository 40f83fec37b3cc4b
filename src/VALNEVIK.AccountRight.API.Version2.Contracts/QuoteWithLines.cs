namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale quote with the lines of its layout; TLine is the layout's line.
    /// </summary>
    public abstract class QuoteWithLines<TLine> : Quote
        where TLine : QuoteLine
    {
        public TLine[] Lines { get; set; }
    }
}

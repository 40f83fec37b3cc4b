namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale order with the lines of its layout; TLine is the layout's line.
    /// </summary>
    public abstract class OrderWithLines<TLine> : Order
        where TLine : OrderLine
    {
        public TLine[] Lines { get; set; }
    }
}

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase order of one layout with its lines; TLine is the layout's line.
    /// </summary>
    public abstract class PurchaseOrderWithLines<TLine> : PurchaseOrder
        where TLine : OrderLine
    {
        public TLine[] Lines { get; set; }
    }
}

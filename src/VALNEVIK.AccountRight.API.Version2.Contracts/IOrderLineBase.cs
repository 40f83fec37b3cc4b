namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What every line of a sale order has: its kind, description, total and tax code.
    /// </summary>
    public interface IOrderLineBase
    {
        OrderLineType Type { get; }

        string Description { get; }

        decimal Total { get; }

        TaxCodeLink TaxCode { get; }
    }
}

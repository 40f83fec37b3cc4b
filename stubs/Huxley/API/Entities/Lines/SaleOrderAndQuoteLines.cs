// Stand-in for Huxley's lines of a sale order and of a sale quote: the same kinds as the lines of a sale event (an
// invoice), each also known by the order's or the quote's name (SaleOrderLine and SaleQuoteLine rows).
namespace VALNEVIK.Huxley.API.Entities.Lines
{
    public interface ISaleOrderLineBase : ISaleEventLineBase
    {
        /// <summary>True until the line is saved.</summary>
        bool IsNew { get; }
    }

    public interface ISaleOrderFinancialLine : ISaleOrderLineBase, ISaleEventFinancialLine
    {
    }

    /// <summary>A service line of an order.</summary>
    public interface ISaleOrderLine : ISaleOrderFinancialLine, ISaleEventLine
    {
    }

    public interface ISaleOrderItemLine : ISaleOrderFinancialLine, ISaleEventItemLine
    {
    }

    public interface ISaleOrderProfessionalLine : ISaleOrderFinancialLine, ISaleEventProfessionalLine
    {
    }

    public interface ISaleOrderMiscellaneousLine : ISaleOrderFinancialLine, ISaleEventMiscellaneousLine
    {
    }

    public interface ISaleOrderTimeBillingLine : ISaleOrderFinancialLine, ISaleEventTimeBillingLine
    {
    }

    public interface ISaleOrderFreightLine : ISaleOrderFinancialLine, ISaleEventFreightLine
    {
    }

    public interface ISaleOrderHeaderLine : ISaleOrderLineBase, ISaleEventHeaderLine
    {
    }

    public interface ISaleOrderSubTotalLine : ISaleOrderLineBase, ISaleEventSubTotalLine
    {
    }

    public interface ISaleQuoteLineBase : ISaleEventLineBase
    {
        /// <summary>True until the line is saved.</summary>
        bool IsNew { get; }
    }

    public interface ISaleQuoteFinancialLine : ISaleQuoteLineBase, ISaleEventFinancialLine
    {
    }

    /// <summary>A service line of a quote.</summary>
    public interface ISaleQuoteLine : ISaleQuoteFinancialLine, ISaleEventLine
    {
    }

    public interface ISaleQuoteItemLine : ISaleQuoteFinancialLine, ISaleEventItemLine
    {
    }

    public interface ISaleQuoteProfessionalLine : ISaleQuoteFinancialLine, ISaleEventProfessionalLine
    {
    }

    public interface ISaleQuoteMiscellaneousLine : ISaleQuoteFinancialLine, ISaleEventMiscellaneousLine
    {
    }

    public interface ISaleQuoteTimeBillingLine : ISaleQuoteFinancialLine, ISaleEventTimeBillingLine
    {
    }

    public interface ISaleQuoteFreightLine : ISaleQuoteFinancialLine, ISaleEventFreightLine
    {
    }

    public interface ISaleQuoteHeaderLine : ISaleQuoteLineBase, ISaleEventHeaderLine
    {
    }

    public interface ISaleQuoteSubTotalLine : ISaleQuoteLineBase, ISaleEventSubTotalLine
    {
    }
}

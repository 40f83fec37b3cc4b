// Stand-in for Huxley's sale order and sale quote services: create, load, save and delete orders and quotes with their
// lines, and work out the tax of a line locally (as the sale event service does for an invoice).
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface ISaleOrderService : IBusinessObjectService<ISaleOrder>
    {
        /// <summary>A new, empty service line.</summary>
        ISaleOrderLine GetNewLine();

        ISaleOrderItemLine GetNewItemLine();

        ISaleOrderProfessionalLine GetNewProfessionalLine();

        ISaleOrderMiscellaneousLine GetNewMiscellaneousLine();

        ISaleOrderTimeBillingLine GetNewTimeBillingLine();

        ISaleOrderFreightLine GetNewFreightLine();

        ISaleOrderHeaderLine GetNewHeaderLine();

        ISaleOrderSubTotalLine GetNewSubTotalLine();
    }

    public interface ISaleOrderServiceLocalTax : ISaleOrderService, ITaxLocalOnlyService<ISaleOrder>
    {
    }

    public interface ISaleQuoteService : IBusinessObjectService<ISaleQuote>
    {
        /// <summary>A new, empty service line.</summary>
        ISaleQuoteLine GetNewLine();

        ISaleQuoteItemLine GetNewItemLine();

        ISaleQuoteProfessionalLine GetNewProfessionalLine();

        ISaleQuoteMiscellaneousLine GetNewMiscellaneousLine();

        ISaleQuoteTimeBillingLine GetNewTimeBillingLine();

        ISaleQuoteFreightLine GetNewFreightLine();

        ISaleQuoteHeaderLine GetNewHeaderLine();

        ISaleQuoteSubTotalLine GetNewSubTotalLine();
    }

    public interface ISaleQuoteServiceLocalTax : ISaleQuoteService, ITaxLocalOnlyService<ISaleQuote>
    {
    }
}

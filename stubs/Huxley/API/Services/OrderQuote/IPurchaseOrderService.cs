// Stand-in for Huxley's purchase order services: the purchase order service, with the tax of a line worked out locally.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.OrderQuote
{
    public interface IPurchaseOrderService : IBusinessObjectService<IPurchaseOrder>
    {
        /// <summary>A new, empty service line.</summary>
        IPurchaseOrderLine GetNewLine();

        IPurchaseOrderItemLine GetNewItemLine();

        IPurchaseOrderProfessionalLine GetNewProfessionalLine();

        IPurchaseOrderMiscellaneousLine GetNewMiscellaneousLine();

        IPurchaseOrderFreightLine GetNewFreightLine();

        IPurchaseOrderHeaderLine GetNewHeaderLine();

        IPurchaseOrderSubTotalLine GetNewSubTotalLine();
    }

    public interface IPurchaseOrderServiceLocalTax : IPurchaseOrderService, ITaxLocalOnlyService<IPurchaseOrder>
    {
    }
}

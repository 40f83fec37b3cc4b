// Stand-in for Huxley's services of customer payments: receive payments, settle sale returns (credit settlements) and
// pay refunds (credit refunds).
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IReceivePaymentEventService : IBusinessObjectService<IReceivePaymentEvent>
    {
        IReceivePaymentToSaleEventLine GetNewSaleEventLine();

        IReceivePaymentToSaleOrderLine GetNewSaleOrderLine();

        /// <summary>The receipt number the next payment gets.</summary>
        string GetNextEventId();
    }

    public interface ISettleSaleReturnEventService : IBusinessObjectService<ISettleSaleReturnEvent>
    {
        /// <summary>A new settlement of the credit of the credit sale, dated today, for its customer.</summary>
        ISettleSaleReturnEvent GetNewItem(ISaleEvent creditSale);

        ISettleSaleReturnToSaleEventLine GetNewSaleEventLine();

        ISettleSaleReturnToSaleOrderLine GetNewSaleOrderLine();

        /// <summary>The number the next settlement gets.</summary>
        string GetNextEventId();
    }

    public interface IPayRefundEventService : IBusinessObjectService<IPayRefundEvent>
    {
        IPayRefundForSaleEventLine GetNewLine();
    }
}

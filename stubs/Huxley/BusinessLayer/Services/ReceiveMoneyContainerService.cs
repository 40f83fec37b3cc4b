// Stand-in for Huxley's receive money container service: saves a cash receipt through the cash receipt service
// (the rows are those of TransferEventServices.cs).
using System;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class ReceiveMoneyContainerService : IReceiveMoneyContainerService
    {
        private readonly CashReceiptService _cashReceiptService;

        public ReceiveMoneyContainerService(CompanyFile companyFile)
        {
            _cashReceiptService = new CashReceiptService(companyFile);
        }

        public void ProcessContainer(ReceiveMoneyContainer container, bool warningsAsErrors, out int? updatedId, out string eventId)
        {
            var receipt = container?.CashReceiptEvent ?? throw new ArgumentException("The container has no cash receipt.", nameof(container));
            if (receipt.Id == 0)
                receipt = _cashReceiptService.InsertItem(receipt, warningsAsErrors);
            else
                _cashReceiptService.UpdateItem(receipt, warningsAsErrors);
            var saved = _cashReceiptService.GetItemById(receipt.Id);
            updatedId = saved.Id;
            eventId = saved.EventId;
        }
    }
}

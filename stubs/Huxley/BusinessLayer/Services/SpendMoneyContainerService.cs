// Stand-in for Huxley's spend money container service: saves a cash payment through the cash payment service.
using System;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class SpendMoneyContainerService : ISpendMoneyContainerService
    {
        private readonly CashPaymentService _cashPaymentService;

        public SpendMoneyContainerService(CompanyFile companyFile)
        {
            _cashPaymentService = new CashPaymentService(companyFile);
        }

        public void ProcessContainer(SpendMoneyContainer container, bool warningsAsErrors, out int? updatedId, out string eventId, out Guid? updateUid, out Guid savedLifecycleUid)
        {
            var payment = container?.CashPaymentEvent ?? throw new ArgumentException("The container has no cash payment.", nameof(container));
            if (payment.Id == 0)
                payment = _cashPaymentService.InsertItem(payment, warningsAsErrors);
            else
                _cashPaymentService.UpdateItem(payment, warningsAsErrors);
            var saved = _cashPaymentService.GetItemById(payment.Id);
            updatedId = saved.Id;
            eventId = saved.EventId;
            updateUid = saved.UID;
            savedLifecycleUid = saved.UID ?? Guid.Empty;
        }
    }
}

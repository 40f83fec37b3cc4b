/*
 * Turns a customer refund request into a refund container, processes that container through a
 * company-file service, and maps the records it produced into a response of links. ExecuteInternal
 * builds the container, with validation requested, before entering DoHuxleyCall. Inside that call
 * it creates the container service, processes the container and reads UIDs and event ids back off
 * it. The response always carries the pay-refund link, while spend-money and receive-money links
 * are added only when the container holds such records.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.CustomerRefund;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using System;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomerPaymentRefundPaymentOperationHelper : OperationHelper<CustomerPaymentRefundPayment, CustomerPaymentRefundPaymentResponse>
    {
        private readonly ICommandContext _commandContext;

        public CustomerPaymentRefundPaymentOperationHelper(ICommandContext commandContext)
        {
            _commandContext = commandContext;
        }

        public override CustomerPaymentRefundPaymentResponse ExecuteInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, CustomerPaymentRefundPayment apiEntity)
        {
            // A fresh refund service is created per call, so no builder state carries over between
            // requests.
            var customerRefundService = new CustomerRefundService();

            ICustomerRefundContainer refundContainer = customerRefundService
                .AddRefundContext(
                    context =>
                    {
                        context.CommandContext = _commandContext;
                        context.CompanyFile = apiCompanyFile;
                        context.Request = apiEntity;
                    })
                .WithValidation()
                .BuildRefundContainer();

            // Building the container happens before this call, so that work sits outside the
            // wrapped delegate and only processing and response mapping run inside it.
            return DoHuxleyCall(() =>
            {
                var containerService = apiCompanyFile.CreateService<ICustomerRefundContainerService>();
                containerService.ProcessContainer(refundContainer);

                // GetValueOrDefault yields 0 for a record that has no UID after processing, rather
                // than throwing.
                var response = new CustomerPaymentRefundPaymentResponse()
                {
                    PayRefund = new CreditRefundLink()
                    {
                        UID = refundContainer.PayRefund.UID.GetValueOrDefault(),
                        RefundNumber = refundContainer.PayRefund.EventId
                    },
                };

                // Select is deferred, so the response holds a query over the container's records,
                // not a materialised list.
                if (refundContainer.CashPayments.Any())
                    response.SpendMoney = refundContainer.CashPayments.Select(x => new MerchantFeesLink() { UID = x.UID.GetValueOrDefault(), Number = x.EventId });

                // The "is object" test is a null check, so ReceiveMoney stays unset for a null or
                // empty receipt sequence.
                if (refundContainer.CashReceipts is object && refundContainer.CashReceipts.Count() > 0)
                    response.ReceiveMoney = refundContainer.CashReceipts.Select(x => new ReceiveMoneyTxnLink() { UID = x.UID.GetValueOrDefault(), Number = x.EventId });

                return response;
            });
        }
    }
}

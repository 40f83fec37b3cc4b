/*
 * Passes invoice online payment method update requests to an injected operation helper and returns
 * that helper's response, including its affected count.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InvoiceOnlinePaymentMethodRepository : OperationRepository<InvoiceOnlinePaymentMethodUpdate, InvoiceOnlinePaymentMethodUpdateResponse>
    {
        /// <summary>
        /// Held for the repository's lifetime and shared by every request it executes.
        /// </summary>
        private readonly IOperationHelper<InvoiceOnlinePaymentMethodUpdate, InvoiceOnlinePaymentMethodUpdateResponse> _operationHelper;

        public InvoiceOnlinePaymentMethodRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext,
            IOperationHelper<InvoiceOnlinePaymentMethodUpdate, InvoiceOnlinePaymentMethodUpdateResponse> operationHelper)
            : base(requestLogWriter, commandContext)
        {
            _operationHelper = operationHelper;
        }

        protected override InvoiceOnlinePaymentMethodUpdateResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, InvoiceOnlinePaymentMethodUpdate request)
        {
            // Both company-file arguments receive the same object.
            return _operationHelper.Execute(apiCompanyFile, apiCompanyFile, request);
        }
    }
}

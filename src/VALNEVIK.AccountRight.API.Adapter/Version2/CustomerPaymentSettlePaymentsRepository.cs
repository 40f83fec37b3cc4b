/*
 * Routes customer payment settlement requests to an injected operation helper and returns its
 * response unchanged.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomerPaymentSettlePaymentsRepository : OperationRepository<CustomerPaymentSettlePayments, CustomerPaymentSettlePaymentsResponse>
    {
        /// <summary>
        /// Set once in the constructor and not checked for null, so a null helper fails only when
        /// an operation runs.
        /// </summary>
        private readonly IOperationHelper<CustomerPaymentSettlePayments, CustomerPaymentSettlePaymentsResponse> _operationHelper;

        public CustomerPaymentSettlePaymentsRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext,
            IOperationHelper<CustomerPaymentSettlePayments, CustomerPaymentSettlePaymentsResponse> operationHelper)
            : base(requestLogWriter, commandContext)
        {
            _operationHelper = operationHelper;
        }

        protected override CustomerPaymentSettlePaymentsResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, CustomerPaymentSettlePayments request)
        {
            // The company file fills both company-file arguments of Execute.
            return _operationHelper.Execute(apiCompanyFile, apiCompanyFile, request);
        }
    }
}

/*
 * Hooks the refund operation into the shared OperationRepository pipeline. The request log writer
 * and command context go to the base class, and the actual work is handed to an injected operation
 * helper.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomerPaymentRefundPaymentRepository : OperationRepository<CustomerPaymentRefundPayment, CustomerPaymentRefundPaymentResponse>
    {
        private readonly IOperationHelper<CustomerPaymentRefundPayment, CustomerPaymentRefundPaymentResponse> _operationHelper;

        public CustomerPaymentRefundPaymentRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext, IOperationHelper<CustomerPaymentRefundPayment, CustomerPaymentRefundPaymentResponse> operationHelper) : base(requestLogWriter, commandContext)
        {
            _operationHelper = operationHelper;
        }

        /// <summary>
        /// The same ApiCompanyFile object fills both company-file parameters of Execute, once as
        /// the IApiCompanyFile interface and once as the concrete type.
        /// </summary>
        protected override CustomerPaymentRefundPaymentResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, CustomerPaymentRefundPayment request)
        {
            return _operationHelper.Execute(apiCompanyFile, apiCompanyFile, request);
        }
    }
}

/*
 * Runs the customer payment discount and fee calculation by handing each request to an injected
 * operation helper and returning that helper's response.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomerPaymentCalculateDiscountsFeesRepository : OperationRepository<CustomerPaymentCalculateDiscountsFees, CustomerPaymentCalculateDiscountsFeesResponse>
    {
        /// <summary>
        /// Supplied by the caller, so the calculation itself lives in the helper and this
        /// repository only routes requests to it.
        /// </summary>
        private readonly IOperationHelper<CustomerPaymentCalculateDiscountsFees, CustomerPaymentCalculateDiscountsFeesResponse> _operationHelper;

        public CustomerPaymentCalculateDiscountsFeesRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext,
            IOperationHelper<CustomerPaymentCalculateDiscountsFees, CustomerPaymentCalculateDiscountsFeesResponse> operationHelper)
            : base(requestLogWriter, commandContext)
        {
            _operationHelper = operationHelper;
        }

        protected override CustomerPaymentCalculateDiscountsFeesResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, CustomerPaymentCalculateDiscountsFees request)
        {
            // The same company file is passed for both company-file parameters of Execute.
            return _operationHelper.Execute(apiCompanyFile, apiCompanyFile, request);
        }
    }
}

/*
 * Runs a customer payment operation with discounts and fees against a company file. The base class
 * gets the log writer and command context, while an injected operation helper does the actual
 * work.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomerPaymentRecordWithDiscountsAndFeesRepository : OperationRepository<CustomerPaymentRecordWithDiscountsAndFees, CustomerPaymentRecordWithDiscountsAndFeesResponse>
    {
        /// <summary>
        /// Set once in the constructor and used for every execution; the repository keeps no other
        /// state of its own.
        /// </summary>
        private readonly IOperationHelper<CustomerPaymentRecordWithDiscountsAndFees, CustomerPaymentRecordWithDiscountsAndFeesResponse> _operationHelper;

        public CustomerPaymentRecordWithDiscountsAndFeesRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext,
            IOperationHelper<CustomerPaymentRecordWithDiscountsAndFees, CustomerPaymentRecordWithDiscountsAndFeesResponse> operationHelper)
            : base(requestLogWriter, commandContext)
        {
            _operationHelper = operationHelper;
        }

        /// <summary>
        /// Fills in the base class's operation step by passing the request unchanged to the helper
        /// and returning the helper's response as is.
        /// </summary>
        protected override CustomerPaymentRecordWithDiscountsAndFeesResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, CustomerPaymentRecordWithDiscountsAndFees request)
        {
            return _operationHelper.Execute(apiCompanyFile, apiCompanyFile, request);
        }
    }
}

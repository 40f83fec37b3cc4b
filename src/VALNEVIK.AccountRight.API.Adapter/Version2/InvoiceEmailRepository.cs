/*
 * Carries out the invoice email operation for the generic operation repository by passing each
 * request to an injected operation helper.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InvoiceEmailRepository: OperationRepository<SaleEmail, SaleEmailResponse>
    {
        private readonly IOperationHelper<SaleEmail, SaleEmailResponse> _operationHelper;

        public InvoiceEmailRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext, IOperationHelper<SaleEmail, SaleEmailResponse> operationHelper)
            : base(requestLogWriter, commandContext)
        {
            _operationHelper = operationHelper;
        }

        protected override SaleEmailResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, SaleEmail request)
        {
            // The same company file fills both company file arguments of the helper's Execute.
            return _operationHelper.Execute(apiCompanyFile, apiCompanyFile, request);
        }
    }
}

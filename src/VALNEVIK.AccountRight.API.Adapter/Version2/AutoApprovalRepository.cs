/*
 * Exposes bank-feed auto approval as an operation repository by delegating each request to an
 * AutoApprovalCommandHelper built once with the same log writer.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class AutoApprovalRepository : OperationRepository<AutoApproval, AutoApprovalResponse>
    {
        private readonly IOperationHelper<AutoApproval, AutoApprovalResponse> _operationHelper;

        public AutoApprovalRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
            _operationHelper = new AutoApprovalCommandHelper(requestLogWriter);
        }

        protected override AutoApprovalResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, AutoApproval request)
        {
            // The same ApiCompanyFile fills both the IApiCompanyFile and the ApiCompanyFile
            // parameters of Execute.
            return _operationHelper.Execute(apiCompanyFile, apiCompanyFile, request);
        }
    }
}

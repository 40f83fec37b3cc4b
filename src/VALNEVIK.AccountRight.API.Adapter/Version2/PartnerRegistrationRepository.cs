/*
 * Runs partner registration requests as repository operations. The base class receives the log
 * writer and command context, and each request is handed to an injected operation helper together
 * with the company file.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PartnerRegistrationRepository : OperationRepository<PartnerRegistration, PartnerRegistrationResponse>
    {
        private readonly IOperationHelper<PartnerRegistration, PartnerRegistrationResponse> _operationHelper;

        public PartnerRegistrationRepository(IApiRequestLogWriter requestLogWriter,
            ICommandContext commandContext,
            IOperationHelper<PartnerRegistration, PartnerRegistrationResponse> operationHelper) : base(requestLogWriter, commandContext)
        {
            _operationHelper = operationHelper;
        }

        protected override PartnerRegistrationResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, PartnerRegistration request)
        {
            // The same company file fills both helper parameters, serving as both the
            // interface-typed and the concrete argument.
            return _operationHelper.Execute(apiCompanyFile, apiCompanyFile, request);
        }
    }
}

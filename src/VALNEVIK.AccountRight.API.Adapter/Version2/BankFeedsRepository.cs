/*
 * Entry point for the bank feeds operation: logs a summary of the incoming request, then hands the
 * request to the injected operation helper and returns the helper's response.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class BankFeedsRepository : OperationRepository<BankFeeds, BankFeedsResponse>
    {
        private readonly IOperationHelper<BankFeeds, BankFeedsResponse> _operationHelper;

        public BankFeedsRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext,
            IOperationHelper<BankFeeds, BankFeedsResponse> operationHelper) : base(requestLogWriter, commandContext)
        {
            _operationHelper = operationHelper;
        }

        protected override BankFeedsResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, BankFeeds request)
        {
            // Null-conditionals let a request with no account or no transactions log a count of 0
            // instead of throwing during logging.
            var transactionsCount = request.Account?.Transactions?.Count() ?? 0;
            RequestLogWriter.LogInformation($"Processing Bank feeds request:\nMsgId: {request.MessageId} CfId: {request.ConsumptionId} FeedId: {request.FeedId} Transaction count: {transactionsCount}");
            
            // The same company-file object is passed as both of Execute's company-file arguments.
            return _operationHelper.Execute(apiCompanyFile, apiCompanyFile, request);
        }
    }
}

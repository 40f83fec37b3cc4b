/*
 * Acts as the repository entry point for recording e-invoice events. It hands each request to the
 * injected operation helper and, on failure, logs the exception before rethrowing it unchanged to
 * the base repository.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using NLog;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class EInvoiceEventRepository : OperationRepository<EInvoiceEventEntity, EInvoiceEventResponse>
    {
        private readonly IOperationHelper<EInvoiceEventEntity, EInvoiceEventResponse> _operationHelper;
        
        public EInvoiceEventRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext,
            IOperationHelper<EInvoiceEventEntity, EInvoiceEventResponse> operationHelper)
            : base(requestLogWriter, commandContext)
        {
            _operationHelper = operationHelper;
        }

        /// <summary>
        /// Execute the request
        /// </summary>
        protected override EInvoiceEventResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, EInvoiceEventEntity request)
        {
            try
            {
                // The same company file is passed for both company-file parameters of the helper.
                return _operationHelper.Execute(apiCompanyFile, apiCompanyFile, request);
            }
            catch (Exception ex)
            {
                RequestLogWriter?.LogError(LogLevel.Error, $"Exception doing the thing: '{ex.Message}'", ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}

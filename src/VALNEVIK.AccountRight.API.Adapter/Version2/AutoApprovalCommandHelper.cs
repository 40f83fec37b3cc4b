/*
 * Runs bank-feed auto approval for each requested feed account and reports per-account timing,
 * approved counts and errors. ExecuteInternal creates one matching service for the company file.
 * For every account id it calls MatchAndApproveTransactions through DoHuxleyCall, logs a breakdown
 * by matching type and records the elapsed milliseconds. An exception from one account is caught,
 * logged and stored on that account's result, and the loop moves on. A null approval stops the
 * loop and returns a response flagged as preference-disabled.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using System;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class AutoApprovalCommandHelper : OperationHelper<AutoApproval, AutoApprovalResponse>
    {
        /// <summary>
        /// May be null; every use goes through ?. so logging is skipped rather than failing.
        /// </summary>
        private readonly IApiRequestLogWriter _requestLogWriter;

        public AutoApprovalCommandHelper(IApiRequestLogWriter requestLogWriter)
        {
            _requestLogWriter = requestLogWriter;
        }

        public override AutoApprovalResponse ExecuteInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile,
            AutoApproval request)
        {
            var service = apiCompanyFile.CreateService<IBankFeedsMatchTransactionContainerService>();
            var response = new AutoApprovalResponse();

            var responseInfos = new List<AutoApprovalResponseInfo>();

            foreach (var bankFeedTranslatorAccountId in request.BankFeedTranslatorAccountIds)
            {
                var responseInfo = new AutoApprovalResponseInfo()
                {
                    BankFeedTranslatorAccountId = bankFeedTranslatorAccountId
                };

                // Added before the call so an account whose call throws still appears in the
                // results with its exception info.
                responseInfos.Add(responseInfo);

                // Taken before the call so the elapsed time covers the Huxley call on success and
                // in both catch paths.
                var timeStarted = DateTime.Now;
                try
                {
                    var approval = DoHuxleyCall(() =>
                        service.MatchAndApproveTransactions(null, bankFeedTranslatorAccountId));

                    responseInfo.TimeElapsedInMs = GetMillisecondsElapsed(timeStarted);

                    // We want to consume the underlying huxley exception, rather than throw it, so we can collect
                    // metrics later down the stack.  If response is null then an error of some sort has occurred, that
                    // should have been consumed by the huxley exception that was thrown and processed.
                    if (approval == null)
                    {
                        // Returns at once, so accounts later in the list are not processed.
                        // AutoApprovalResponseInfos is left unassigned on this response, so infos
                        // gathered so far are not returned.
                        response.IsBankFeedsAutoApprovalPreferenceDisabled = true;
                        return response;
                    }

                    responseInfo.NumberOfApprovedTransactions = approval.ObjectContainer.BankFeedJournalLines.Count();

                    var cfId = apiCompanyFile.CompanyFile.Licence.DataFileGuid.GetValueOrDefault();
                    var lines = approval.ObjectContainer.BankFeedJournalLines.ToList();
                    // Grouping uses null-safe access, so null lines and lines without a type fall
                    // into a null-key group that none of the three counts reads.
                    var groupedByMatchingType = lines
                        .GroupBy(line => line?.MatchingType)
                        .ToList();

                    // Each count is null, not zero, when no line has that key; lines typed 1, 1, 3
                    // log AutoMatched 2, AutoCreateMatch 1 and an empty Custom.
                    var autoMatchedCount = groupedByMatchingType.FirstOrDefault(item => item.Key == 1)?.Count();
                    var autoCreateMatchCount = groupedByMatchingType.FirstOrDefault(item => item.Key == 3)?.Count();
                    var customCount = groupedByMatchingType.FirstOrDefault(item => item.Key == 2)?.Count();

                    _requestLogWriter?.LogInformation(
                        $"Processed bank feeds auto approval request:" +
                        $"\nCfId: {cfId} FeedId: {bankFeedTranslatorAccountId} Approved count: {lines.Count} AutoMatched: {autoMatchedCount} AutoCreateMatch: {autoCreateMatchCount} Custom: {customCount}");
                }
                catch (HuxleyApplicationException hae)
                {
                    // Huxley application errors are logged as warnings and keep their
                    // ExceptionCode as text.
                    _requestLogWriter?.LogError(NLog.LogLevel.Warn,
                        "Unhandled HuxleyApplicationException in AutoApprovalCommandHelper.ExecuteInternal", hae);
                    responseInfo.TimeElapsedInMs = GetMillisecondsElapsed(timeStarted);
                    responseInfo.AutoApprovalExceptionInfo =
                        new AutoApprovalResponseExceptionInfo(hae.Message, hae.ExceptionCode.ToString());
                }
                catch (Exception e)
                {
                    // Any other failure is logged at Error level and recorded with the code
                    // "Unknown".
                    _requestLogWriter?.LogError(NLog.LogLevel.Error,
                        "Unhandled Exception in AutoApprovalCommandHelper.ExecuteInternal", e);
                    responseInfo.TimeElapsedInMs = GetMillisecondsElapsed(timeStarted);
                    responseInfo.AutoApprovalExceptionInfo =
                        new AutoApprovalResponseExceptionInfo(e.Message, "Unknown");
                }
            }

            response.AutoApprovalResponseInfos = responseInfos;
            return response;
        }
        
        /// <summary>
        /// Wall-clock difference in fractional milliseconds; a start at 10:00:00.000 read at
        /// 10:00:01.250 gives 1250.
        /// </summary>
        private double GetMillisecondsElapsed(DateTime startTime)
        {
            return (DateTime.Now - startTime).TotalMilliseconds;
        }
    }
}

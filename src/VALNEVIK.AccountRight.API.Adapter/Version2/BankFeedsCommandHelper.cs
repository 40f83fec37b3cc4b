/*
 * Converts a bank feed request into an import object, inserts its transactions into the company
 * file and returns how many were inserted. ExecuteInternal first gets the insert service from the
 * company file. It then checks that the request's ConsumptionId matches the licence's data file
 * Guid, maps the account and its transactions, and calls the insert service. A Huxley validation
 * failure carrying code 6130 is replaced by the API's own invalid-institution-name error, and any
 * other failure is rethrown unchanged.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class BankFeedsCommandHelper : OperationHelper<BankFeeds, BankFeedsResponse>
    {
        /// <summary>
        /// The numeric code the Huxley layer reports for a bad institution name, matched by integer
        /// value in the catch block below.
        /// </summary>
        private const int InvalidInstitutionNameErrorCode = 6130;

        private readonly ICommandContext _commandContext;
        private readonly IApiRequestLogWriter _logWriter;
        /// <summary>
        /// Not readonly: each ExecuteInternal call reassigns it, because the service is created
        /// from that call's company file.
        /// </summary>
        private IBankFeedsInsertTransactionContainerService _bankFeedsInsertTransactionContainerService;

        public BankFeedsCommandHelper(ICommandContext commandContext, IApiRequestLogWriter logWriter)
        {
            _commandContext = commandContext;
            _logWriter = logWriter;
        }

        public override BankFeedsResponse ExecuteInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, BankFeeds request)
        {
            _bankFeedsInsertTransactionContainerService = apiCompanyFile.CreateService<IBankFeedsInsertTransactionContainerService>();

            //Perform validation by Guid
            var dataFileGuid = apiCompanyFile.CompanyFile.Licence.DataFileGuid.GetValueOrDefault();
            // Validate throws straight away on a Guid mismatch and otherwise returns an empty
            // sequence, so this check only matters if Validate later yields results.
            var validationResults = Validate(dataFileGuid, request).ToList();
            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }

            // Sign moves from Amount into IsCredit, e.g. -25.50 becomes Amount 25.50 with IsCredit
            // false, and zero counts as a debit. An empty BalanceDate becomes null, but ValueDate
            // and TranCode are converted directly, so unparsable text throws here before anything
            // is inserted.
            var bankFeedImportObject = new BankFeedImportObject
            {
                FeedId = request.FeedId,
                ConsumerId = request.ConsumerId,
                MessageId = request.MessageId,
                Account = new BankFeedImportAccount
                {
                    Number = request.Account.Number,
                    Name = request.Account.Name,
                    BSB = request.Account.BSB,
                    Type = request.Account.Type,
                    InstitutionName = request.Account.InstitutionName,
                    Currency = request.Account.Currency,
                    Country = request.Account.Country,
                    BalanceDate = !string.IsNullOrEmpty(request.Account.BalanceDate) ? Convert.ToDateTime(request.Account.BalanceDate) : (DateTime?)null,
                    Balance = request.Account.Balance,
                    Transactions = request.Account.Transactions.Select(transaction => new BankFeedImportTransaction
                    {
                        TransactionId = transaction.TransactionId,
                        Date = Convert.ToDateTime(transaction.ValueDate),
                        Amount = Math.Abs(transaction.Amount),
                        IsCredit = transaction.Amount > 0,
                        Description = transaction.Narration,
                        TransactionCode = Convert.ToInt32(transaction.TranCode),
                        Reference = transaction.RefNo,
                    }).ToList<IBankFeedImportTransaction>(),
                },
            };

            var insertedTransactionCount = 0;
            try
            {
                // Logging happens only after the insert returns, so the success line never appears
                // for a failed insert.
                insertedTransactionCount = _bankFeedsInsertTransactionContainerService.InsertBankFeedTransactions(bankFeedImportObject);
                _logWriter.LogInformation($"Successfully inserted bankfeeds: MsgId: {bankFeedImportObject.MessageId} CfId: {dataFileGuid} FeedId: {bankFeedImportObject.FeedId} InsertedCount: {insertedTransactionCount}");
            }
            catch (HuxleyValidationException hex)
            {
                // The Huxley code is cast to int because it is a different type from this API's
                // ValidationErrorCodes.
                if (hex.ValidationResults.Any(x => (int)x.Code == InvalidInstitutionNameErrorCode))
                {
                    const ValidationErrorCodes code = ValidationErrorCodes.InvalidInstitutionName;

                    throw new ValidationException(new[]
                    {
                        new ValidationResult(Error.CreateError(
                            (int)code,
                            message: code.ToMessage(),
                            propertyName: "InstitutionName",
                            code: ((int)code).ToString(),
                            httpStatus: "400")),
                    });
                }

                // A bare throw keeps the original Huxley exception and its stack trace for every
                // other validation failure.
                throw;
            }

            return new BankFeedsResponse { NoOfTransactions = insertedTransactionCount };
        }

        /// <summary>
        /// A mismatch throws a ConsumptionId error at once instead of being collected, so the
        /// returned sequence is always empty.
        /// </summary>
        private IEnumerable<ValidationResult> Validate(Guid companyfileGuid, BankFeeds request)
        {
            var openApiValidationResults = Enumerable.Empty<ValidationResult>(); 

            if (companyfileGuid != request.ConsumptionId)
            {
                const ValidationErrorCodes code = ValidationErrorCodes.InvalidCompanyFilePath;
                
                throw new ValidationException(new[]
                {
                    new ValidationResult(Error.CreateError((int)code,
                        message: code.ToMessage(), propertyName: "ConsumptionId",
                        code: ((int)code).ToString(), httpStatus: "400")),
                });
            }

            return openApiValidationResults;
        }
    }
}

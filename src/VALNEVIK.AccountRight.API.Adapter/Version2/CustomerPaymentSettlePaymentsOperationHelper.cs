/*
 * Builds one bank deposit that settles a batch of online customer payments for a company file. It
 * finds the payment, refund, surcharge and merchant-fee events that belong to the request's
 * invoice lines, either by transaction UID or by sale, and against the undeposited-funds account.
 * It turns them into signed, two-decimal deposit lines and checks that they add up to the stated
 * settlement amount. It then records the deposit in the auto-deposit account through the
 * prepare-bank-deposit container service. Validation failures are thrown as ValidationException
 * before any deposit is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities;

using ValidationResult = VALNEVIK.AccountRight.API.Core.Base.ValidationResult;
using ValidationException = VALNEVIK.AccountRight.API.Core.Base.ValidationException;
using DefaultAccountSettingType = VALNEVIK.Huxley.API.Entities.DefaultAccountSettingType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Request handler for a settle-payments call; one instance keeps no state between calls apart
    /// from the injected command context.
    /// </summary>
    public class CustomerPaymentSettlePaymentsOperationHelper : OperationHelper<CustomerPaymentSettlePayments, CustomerPaymentSettlePaymentsResponse>
    {
        /// <summary>
        /// Supplies the helpers for looking up events, surrogate keys and default accounts.
        /// </summary>
        private readonly ICommandContext _commandContext;
        /// <summary>
        /// Shared prefix for the deposit memo fallback and every line description, followed by the
        /// settlement id.
        /// </summary>
        private const string SETTLEMENT_MEMO_PREIX = "Online Payments";

        public CustomerPaymentSettlePaymentsOperationHelper(ICommandContext commandContext)
        {
            _commandContext = commandContext;
        }

        /// <summary>
        /// Runs in a fixed order: check the linked accounts, pick the lookup mode, load events,
        /// build lines, validate, and only then open the service and write the deposit.
        /// </summary>
        public override CustomerPaymentSettlePaymentsResponse ExecuteInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, CustomerPaymentSettlePayments apiEntity)
        {
            var response = new CustomerPaymentSettlePaymentsResponse();
            var undepositedLinkedAccountId = GetUndepositedLinkedAccountId(apiCompanyFile);
            var bankDepositAccountId = GetAutoBankDepositAccountId(apiCompanyFile);
            // Throws if either default account is missing, so both ids are non-null from here on.
            ValidateNetFlowLinkedAccount(bankDepositAccountId, undepositedLinkedAccountId);

            // Only invoice-type lines drive the event lookup; other line types in the request are
            // ignored.
            var invoiceLines = apiEntity.Lines.Where(l => l.Type == CustomerPaymentLineType.Invoice).ToList();
            // Throws when some invoice lines carry a transaction UID and others do not, so the
            // next line picks one mode for the whole batch.
            ValidateMutualExclusivePaymentLookupMethod(invoiceLines);

            // Because mixed input was rejected above, true here means every invoice line has a
            // non-empty UID; an empty Lines list gives false and falls back to sale lookup.
            var usingTransactionUidLookup = invoiceLines.Any(l => IsValidTransactionUid(l.TransactionUID));

            // Calling .Value is safe because ValidateNetFlowLinkedAccount has already rejected a
            // null undeposited-funds id.
            var (receivePayments, payRefunds, surcharges, merchantFees) = GetAllPaymentRelatedEvents(apiCompanyFile, apiEntity, invoiceLines, usingTransactionUidLookup, undepositedLinkedAccountId.Value);

            if (usingTransactionUidLookup)
            {
                // The uniqueness check only applies in UID mode, where one UID mapping to several
                // events would make the settlement ambiguous.
                ValidateUniqueTransactionUids(receivePayments.ToList(), payRefunds.ToList());
            }

            var (paymentLines, payRefundLines) = GetDepositLines(receivePayments, payRefunds, apiEntity);

            var (surchargeLines, merchantFeeLines) = GetSurchargeAndMerchantFeeLines(surcharges, merchantFees, apiEntity);

            // ToList forces every validator in the lazy chain to run, so the caller receives all
            // settlement errors together rather than only the first.
            var validation = Validate(apiEntity, paymentLines, payRefundLines, surchargeLines, merchantFeeLines)
                .ToList();
            if (validation.Any())
            {
                throw new ValidationException(validation);
            }

            // The container is created, filled and processed inside DoHuxleyCall, after all
            // validation has passed.
            return DoHuxleyCall(() =>
            {
                IPrepareBankDepositContainerService prepareBankDepositContainerService = apiCompanyFile.CreateService<IPrepareBankDepositContainerService>();
                var prepareBankDepositContainer = prepareBankDepositContainerService.GetCompositeObjectNewContainer()
                    .ObjectContainer;

                prepareBankDepositContainer.CashReceipt.AccountId = bankDepositAccountId;
                prepareBankDepositContainer.CashReceipt.Memo = GetSettlementMemo(apiEntity);
                prepareBankDepositContainer.CashReceipt.CashReceiptEventSource = GetTransactionSource(receivePayments, payRefunds);
                // Takes today's date from the local clock with the time part cleared to midnight.
                prepareBankDepositContainer.CashReceipt.DateOccurred = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

                prepareBankDepositContainer.CashReceipt.Lines.AddRange(paymentLines);
                prepareBankDepositContainer.CashReceipt.Lines.AddRange(payRefundLines);
                prepareBankDepositContainer.CashReceipt.Lines.AddRange(surchargeLines);
                prepareBankDepositContainer.CashReceipt.Lines.AddRange(merchantFeeLines);

                // The deposit's UID and EventId are read only after processing, so they are
                // expected to be assigned by ProcessContainer.
                prepareBankDepositContainerService.ProcessContainer(prepareBankDepositContainer);
                response.BankDeposit = new BankDeposit
                {
                    UID = prepareBankDepositContainer.CashReceipt.UID,
                    EventId = prepareBankDepositContainer.CashReceipt.EventId,
                    Memo = prepareBankDepositContainer.CashReceipt.Memo
                };

                return response;
            });
        }

        /// <summary>
        /// Returns payments, refunds, surcharges and fees for the given account. In UID mode it
        /// queries by the distinct non-empty UIDs; otherwise it queries by the internal ids of the
        /// invoices named in the request.
        /// </summary>
        private (IEnumerable<ReceivePaymentEvent>, IEnumerable<PayRefundEvent>, IList<CashReceiptEvent>, IList<CashPaymentEvent>) GetAllPaymentRelatedEvents(ApiCompanyFile apiCompanyFile, CustomerPaymentSettlePayments apiEntity,
            List<CustomerPaymentSettlePaymentsLine> invoiceLines, bool useTransactionUidLookup, int accountId)
        {
            if (useTransactionUidLookup)
            {
                // Distinct stops two lines that share a UID from asking for the same events twice.
                var transactionUids = invoiceLines
                    .Where(l => IsValidTransactionUid(l.TransactionUID))
                    .Select(l => l.TransactionUID)
                    .Distinct()
                    .ToArray();

                return _commandContext.CustomerPaymentHelper.GetAllPaymentRelatedEventsByTransactionUids(apiCompanyFile,
                    accountId, transactionUids);
            }

            var paymentInvoiceIds = GetInvoiceIds(apiCompanyFile, apiEntity);
            return _commandContext.CustomerPaymentHelper.GetAllPaymentRelatedEventsBySales(apiCompanyFile, accountId, paymentInvoiceIds);
        }

        /// <summary>
        /// Turns surcharge receipts into positive lines and merchant-fee payments into negative
        /// lines. Each amount is CachedAmount plus CachedTaxAmount, rounded to two places with
        /// Math.Round's default banker's rounding. For example, a fee of 1.50 plus 0.15 tax becomes
        /// -1.65.
        /// </summary>
        private (IList<CashReceiptEventBankDepositFromCashReceiptLine>, IList<CashReceiptEventBankDepositFromCashPaymentLine>) GetSurchargeAndMerchantFeeLines(IList<CashReceiptEvent> surcharges, IList<CashPaymentEvent> merchantFees, CustomerPaymentSettlePayments apiEntity)
        {
            var surchargeLines = surcharges.Select(collectedSurcharge => new CashReceiptEventBankDepositFromCashReceiptLine
            {
                CashReceiptEventId = collectedSurcharge.RecordID,
                AccountId = collectedSurcharge.AccountId,
                Amount = Math.Round(collectedSurcharge.CachedAmount + collectedSurcharge.CachedTaxAmount, 2),
                Description = $"{SETTLEMENT_MEMO_PREIX} {apiEntity.SettlementId} for {collectedSurcharge.EventId}"
            }).ToList();

            var merchantFeeLines = merchantFees.Select(deductedMerchantFee => new CashReceiptEventBankDepositFromCashPaymentLine
            {
                CashPaymentEventId = deductedMerchantFee.RecordID,
                AccountId = deductedMerchantFee.AccountId,
                Amount = -Math.Round(deductedMerchantFee.CachedAmount + deductedMerchantFee.CachedTaxAmount, 2),
                Description = $"{SETTLEMENT_MEMO_PREIX} {apiEntity.SettlementId} for {deductedMerchantFee.EventId}"
            }).Where(x => x.Amount != 0m).ToList();

            return (surchargeLines, merchantFeeLines);
        }

        /// <summary>
        /// The auto-deposit account is checked first, so if both are missing only that message is
        /// reported. Both checks use the same error code and differ only in their message.
        /// </summary>
        private void ValidateNetFlowLinkedAccount(int? depositToNetAccountId, int? undepositedFundsAccountId)
        {
            if (depositToNetAccountId == null)
            {
                throw new ValidationException(new List<ValidationResult>
                {
                    ValidationErrorCodes.BankAccount_LinkedAccountAutoDepositNotSet
                        .AsError()
                        .WithMessage("Linked account for Auto Deposit is not set")
                        .WithSeverity(Severity.Error)
                        .AsResult()
                });
            }

            if (undepositedFundsAccountId == null)
            {
                throw new ValidationException(new List<ValidationResult>
                {
                    ValidationErrorCodes.BankAccount_LinkedAccountAutoDepositNotSet
                        .AsError()
                        .WithMessage("Linked account for Undeposited Funds is not set")
                        .WithSeverity(Severity.Error)
                        .AsResult()
                });
            }
        }

        private string GetSettlementMemo(CustomerPaymentSettlePayments apiEntity)
        {
            // Only a null Description falls back to the generated memo; an empty string is kept as
            // given.
            return apiEntity.Description ?? $"{SETTLEMENT_MEMO_PREIX} {apiEntity.SettlementId}";
        }

        /// <summary>
        /// Joins the three validators lazily; each yields at most one result.
        /// </summary>
        private IEnumerable<ValidationResult> Validate(CustomerPaymentSettlePayments apiEntity,
            IEnumerable<ICashReceiptEventBankDepositFromReceivePaymentLine> paymentsLines, List<ICashReceiptEventBankDepositFromPayRefundLine> payRefundLines,
            IEnumerable<ICashReceiptEventBankDepositFromCashReceiptLine> surchargeLines, IEnumerable<ICashReceiptEventBankDepositFromCashPaymentLine> merchantFeeLines)
        {
            return ValidateSettlementId(apiEntity)
                .Concat(ValidateAtLeastOneDepositLine(paymentsLines, payRefundLines))
                .Concat(ValidateSettlementAmount(apiEntity, paymentsLines, payRefundLines, surchargeLines, merchantFeeLines));
        }

        private IEnumerable<ValidationResult> ValidateSettlementId(CustomerPaymentSettlePayments apiEntity)
        {
            // Null and empty settlement ids are both reported as mandatory-field errors. Lines
            // built earlier will already contain the missing id in their descriptions, but the
            // deposit is not written.
            if (string.IsNullOrEmpty(apiEntity.SettlementId))
            {
                yield return new ValidationResult
                    (ValidationErrorCodes.Mandatory, JSonPath.PathFor<CustomerPaymentSettlePayments>((c) => c.SettlementId));
            }
        }

        /// <summary>
        /// Compares decimals for exact equality after each line was rounded on its own. For
        /// example, payments 100.00 and 50.00, a refund of -20.00, a surcharge of 2.00 and a fee of
        /// -1.65 require a SettlementAmount of exactly 130.35.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateSettlementAmount(CustomerPaymentSettlePayments apiEntity,
            IEnumerable<ICashReceiptEventBankDepositFromReceivePaymentLine> paymentsLines, List<ICashReceiptEventBankDepositFromPayRefundLine> payRefundLines,
            IEnumerable<ICashReceiptEventBankDepositFromCashReceiptLine> surchargeLines, IEnumerable<ICashReceiptEventBankDepositFromCashPaymentLine> merchantFeeLines)
        {
            // Amount.Value is safe because every line built in this class sets Amount.
            decimal depositTotal = paymentsLines.Sum(l => l.Amount.Value);
            decimal refundTotal = payRefundLines.Sum(l => l.Amount.Value);
            decimal surchargeTotal = surchargeLines.Sum(l => l.Amount.Value);
            decimal merchantFeeTotal = merchantFeeLines.Sum(l => l.Amount.Value);

            if (apiEntity.SettlementAmount != depositTotal + refundTotal + surchargeTotal + merchantFeeTotal)
            {
                yield return new ValidationResult(ValidationErrorCodes.CustomerPaymentSettlePayments_SettlementAmountNotMatched,
                    JSonPath.PathFor<CustomerPaymentSettlePayments>(c => c.SettlementAmount));
            }
        }

        private IEnumerable<ValidationResult> ValidateAtLeastOneDepositLine(IEnumerable<ICashReceiptEventBankDepositFromReceivePaymentLine> paymentsLines, List<ICashReceiptEventBankDepositFromPayRefundLine> payRefundLines)
        {
            // Surcharge and fee lines on their own do not count; the batch must contain at least
            // one payment or refund line.
            if (!paymentsLines.Any() && !payRefundLines.Any())
            {
                yield return new ValidationResult(ValidationErrorCodes.CustomerPaymentSettlePayments_NoLineToBeProcessed);
            }
        }

        /// <summary>
        /// Resolves the distinct sale UIDs of invoice lines to internal business-event ids, keeping
        /// Item1 of each looked-up tuple and discarding the foreign-currency part.
        /// </summary>
        private int[] GetInvoiceIds(ApiCompanyFile apiCompanyFile, CustomerPaymentSettlePayments apiEntity)
        {
            var invoiceGuids = apiEntity.Lines
                .Where(i => i.Type == CustomerPaymentLineType.Invoice)
                .Select(i => i.Sale.UID)
                .Distinct()
                .ToArray();

            return _commandContext.SurrogateKeyHelper.GetBusinessEventIdsWithForeignCurrencyId(apiCompanyFile, invoiceGuids)
                .Values
                .Select(x => x.Item1)
                .ToArray();
        }

        /// <summary>
        /// Returns null when the company file has no auto-deposit default account configured.
        /// </summary>
        private int? GetAutoBankDepositAccountId(ApiCompanyFile apiCompanyFile)
        {
            return _commandContext.DefaultAccountHelper.GetDefaultAccountId(apiCompanyFile, DefaultAccountSettingType.AutoDepositAccount);
        }

        /// <summary>
        /// Returns null when no undeposited-funds default account is configured; the events are
        /// looked up against this account.
        /// </summary>
        private int? GetUndepositedLinkedAccountId(ApiCompanyFile apiCompanyFile)
        {
            return _commandContext.DefaultAccountHelper.GetDefaultAccountId(apiCompanyFile, DefaultAccountSettingType.UndepositedFunds);
        }

        /// <summary>
        /// Payments become positive lines and refunds negative ones, using the same rounding as the
        /// surcharge and fee lines, so the deposit nets to what was actually banked. Unlike
        /// merchant fees, zero amounts are not filtered out.
        /// </summary>
        private (List<ICashReceiptEventBankDepositFromReceivePaymentLine>, List<ICashReceiptEventBankDepositFromPayRefundLine>) GetDepositLines(
            IEnumerable<ReceivePaymentEvent> payments, IEnumerable<PayRefundEvent> refunds, CustomerPaymentSettlePayments apiEntity)
        {
            var paymentLines = payments
                .Select(payment => new CashReceiptEventBankDepositFromReceivePaymentLine
                {
                    ReceivePaymentEventId = payment.RecordID,
                    AccountId = payment.AccountId,
                    Amount = Math.Round(payment.CachedAmount + payment.CachedTaxAmount, 2),
                    Description = $"{SETTLEMENT_MEMO_PREIX} {apiEntity.SettlementId} for {payment.EventId}"
                })
                .Cast<ICashReceiptEventBankDepositFromReceivePaymentLine>()
                .ToList();

            var payRefundLines = refunds
                .Select(refund => new CashReceiptEventBankDepositFromPayRefundLine
                {
                    PayRefundEventId = refund.RecordID,
                    AccountId = refund.AccountId,
                    Amount = -Math.Round(refund.CachedAmount + refund.CachedTaxAmount, 2),
                    Description = $"{SETTLEMENT_MEMO_PREIX} {apiEntity.SettlementId} for {refund.EventId}"
                })
                .Cast<ICashReceiptEventBankDepositFromPayRefundLine>()
                .ToList();

            return (paymentLines, payRefundLines);
        }

        /// <summary>
        /// Chooses the deposit's source from all events: any TransferReceipt wins, then any Cheque;
        /// otherwise null, leaving the source unset.
        /// </summary>
        private TransactionSourceOption? GetTransactionSource(IEnumerable<ReceivePaymentEvent> receivePayments, IEnumerable<PayRefundEvent> payRefunds)
        {
            if (receivePayments.Any(x => x.PaymentSource == TransactionSourceOption.TransferReceipt) ||
                payRefunds.Any(x => x.RefundSource == TransactionSourceOption.TransferReceipt))
            {
                return TransactionSourceOption.TransferReceipt;
            }

            if (receivePayments.Any(x => x.PaymentSource == TransactionSourceOption.Cheque) ||
                payRefunds.Any(x => x.RefundSource == TransactionSourceOption.Cheque))
            {
                return TransactionSourceOption.Cheque;
            }

            return null;
        }

        private bool IsValidTransactionUid(Guid transactionUid)
        {
            // Guid.Empty marks a line with no transaction UID, which is why it decides the lookup
            // mode.
            return transactionUid != Guid.Empty;
        }

        /// <summary>
        /// Lines are split into two groups so the check can tell whether both kinds are present; a
        /// list where every line falls in one group passes.
        /// </summary>
        private void ValidateMutualExclusivePaymentLookupMethod(List<CustomerPaymentSettlePaymentsLine> invoiceLines)
        {
            var linesWithTransactionUid = invoiceLines.Where(l => IsValidTransactionUid(l.TransactionUID)).ToList();
            var linesWithoutTransactionUid = invoiceLines.Where(l => !IsValidTransactionUid(l.TransactionUID)).ToList();

            if (linesWithTransactionUid.Any() && linesWithoutTransactionUid.Any())
            {
                throw new ValidationException(new List<ValidationResult>
                {
                    ValidationErrorCodes.CustomerPaymentSettlePayments_MixedPaymentLookupFields
                        .AsError()
                        .WithSeverity(Severity.Error)
                        .AsResult()
                });
            }
        }

        /// <summary>
        /// Payments and refunds are checked separately, so a payment and a refund that share one
        /// UID are allowed. Both checks run before throwing, so a single exception can report both
        /// kinds of duplicates.
        /// </summary>
        private void ValidateUniqueTransactionUids(IEnumerable<ReceivePaymentEvent> payments, IEnumerable<PayRefundEvent> refunds)
        {
            var validationErrors = new List<ValidationResult>();

            // Check for duplicate transactionUids within payments
            var paymentsWithTransactionUid = payments.Where(p => p.TransactionUID != null);
            // Events with a null UID are left out and never count as duplicates.
            var refundsWithTransactionUid = refunds.Where(r => r.TransactionUID != null);

            var duplicateTransactionUids = FindDuplicateTransactionUids(paymentsWithTransactionUid,
                p => p.TransactionUID.Value,
                p => p.RecordID);

            if (duplicateTransactionUids.Any())
            {
                var duplicateUidsString = string.Join(", ", duplicateTransactionUids);
                validationErrors.Add(ValidationErrorCodes.TransactionUidUniquenessViolation
                    .AsError()
                    .WithMessage($"Multiple payments found for the same TransactionUID(s): {duplicateUidsString}")
                    .WithSeverity(Severity.Error)
                    .AsResult());
            }

            // Check for duplicate transactionUids within refunds
            var duplicateRefundTransactionUids = FindDuplicateTransactionUids(refundsWithTransactionUid,
                r => r.TransactionUID.Value,
                r => r.RecordID);

            if (duplicateRefundTransactionUids.Any())
            {
                var duplicateUidsString = string.Join(", ", duplicateRefundTransactionUids);
                validationErrors.Add(ValidationErrorCodes.TransactionUidUniquenessViolation
                    .AsError()
                    .WithMessage($"Multiple refunds found for the same TransactionUID(s): {duplicateUidsString}")
                    .WithSeverity(Severity.Error)
                    .AsResult());
            }

            if (validationErrors.Any())
            {
                throw new ValidationException(validationErrors);
            }
        }

        /// <summary>
        /// Groups the items by UID and reports a UID only when its group holds more than one
        /// distinct RecordID. For example, records 7 and 7 under one UID pass, while records 7 and
        /// 9 under one UID are reported.
        /// </summary>
        private List<Guid> FindDuplicateTransactionUids<T>(IEnumerable<T> items, Func<T, Guid> getTransactionUid, Func<T, int> getRecordId)
        {
            return items
                .GroupBy(getTransactionUid)
                .Where(g => g.Select(getRecordId).Distinct().Count() > 1)
                .Select(g => g.Key)
                .ToList();
        }
    }
}

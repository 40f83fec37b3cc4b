/*
 * Validates a customer refund request against a RefundContext that holds the invoice, linked
 * account ids, online payments and the command context. GetValidationResults runs a fixed chain of
 * private checks, each appending to the shared list and returning this. Errors are collected
 * rather than stopping at the first one. Because the list is an instance field, calling
 * GetValidationResults twice on one validator appends every error again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.CustomerRefund;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class CustomerRefundValidator
    {
        private readonly RefundContext _refundContext;
        /// <summary>
        /// Shared accumulator written by every check and returned as-is to the caller.
        /// </summary>
        private readonly IList<ValidationResult> _validationResults = new List<ValidationResult>();

        public CustomerRefundValidator(RefundContext refundContext)
        {
            this._refundContext = refundContext;
        }

        public IList<ValidationResult> GetValidationResults()
        {
            // Every check runs even after earlier failures; those reading the invoice guard
            // against null themselves, and ValidateRefundAmount skips when there are no online
            // payments.
            this.ValidateSaleIsExisting().ValidateIsNotForeignBusinessEvent().ValidateInvoiceIsCreditNote().ValidateUndepositedFundsAccount().ValidateMerchantExpenseAccount().ValidateDuplicateRefund().ValidateHasOnlinePaymentForASale().ValidateRefundAmount().ValidateManualRefundNotAllowed();
            return this._validationResults;
        }

        private CustomerRefundValidator ValidateManualRefundNotAllowed()
        {
            Nullable<TransactionSource> refundSource = this._refundContext.Request.RefundSource;
            TransactionSource transactionSource = TransactionSource.Manual;
            // Only an explicit Manual source fails; a null source passes.
            if (refundSource.GetValueOrDefault() == transactionSource && refundSource.HasValue)
            {
                ValidationResult validationResult = new ValidationResult(ValidationErrorCodes.CustomerRefund_ManualRefundNotAllowed, JSonPath.PathFor<CustomerPaymentRefundPayment, Nullable<TransactionSource>>(c => c.RefundSource), Severity.Auto);
                this._validationResults.Add(validationResult);
            }
            return this;
        }

        private CustomerRefundValidator ValidateInvoiceIsCreditNote()
        {
            if (this._refundContext.Invoice == null)
                return this;
            var saleEvent = this._refundContext.Invoice;
            // Outstanding balance = amount + tax - applied - allocated and must be negative. For
            // example, 100 + 10 - 0 - 150 = -40 passes, while 100 + 10 - 0 - 110 = 0 fails.
            if ((saleEvent.CachedAmount + saleEvent.CachedTaxAmount - saleEvent.AppliedAmount - saleEvent.AllocatedAmount) >= 0)
            {
                this._validationResults.Add(ValidationErrorCodes.InvoiceNotInCreditStatusFirst.AsError().WithMessage("Invoice used on credit refund must be in credit status").AndDetails(JSonPath.PathFor<CustomerPaymentRefundPayment, Guid>(refund => refund.Sale.UID)).WithSeverity(Severity.Auto).AsResult());
            }

            return this;
        }

        private CustomerRefundValidator ValidateDuplicateRefund()
        {
            // Any CustomerRefund business event already recorded for this TransactionUID in the
            // company file counts as a duplicate.
            if (this._refundContext.CommandContext.SurrogateKeyHelper.GetBusinessEventUidByTransactionUid(this._refundContext.CompanyFile, this._refundContext.Request.TransactionUID, BusinessEventOfType.CustomerRefund).HasValue)
            {
                ValidationResult validationResult = new ValidationResult(ValidationErrorCodes.DuplicateData, JSonPath.PathFor<CustomerPaymentRefundPayment, Nullable<Guid>>(c => c.TransactionUID), Severity.Auto);
                this._validationResults.Add(validationResult);
            }
            return this;
        }

        private CustomerRefundValidator ValidateMerchantExpenseAccount()
        {
            if (!this._refundContext.MerchantExpenseAccountId.HasValue)
            {
                Nullable<Decimal> merchantFeesAmount = this._refundContext.Request.MerchantFeesAmount;
                Decimal num = 0M;
                // A null fee counts as 0, so only a non-zero fee without a merchant expense
                // account fails; this error carries no path.
                if (merchantFeesAmount.GetValueOrDefault() != num)
                {
                    ValidationResult validationResult = new ValidationResult(ValidationErrorCodes.MerchantExpenseAccountUidNotSet, null, Severity.Auto);
                    this._validationResults.Add(validationResult);
                }
            }
            return this;
        }

        private CustomerRefundValidator ValidateUndepositedFundsAccount()
        {
            // Raised whenever the linked account is absent, whatever the request contains.
            if (!this._refundContext.UndepositedFundsAccountId.HasValue)
                this._validationResults.Add(ValidationErrorCodes.UndepositedFundsAccountNotSet.AsError().WithMessage("Linked account for Undeposited Funds Account is not set").WithSeverity(Severity.Auto).AsResult());
            return this;
        }

        private CustomerRefundValidator ValidateRefundAmount()
        {
            // Without payments there is nothing to compare against;
            // ValidateHasOnlinePaymentForASale reports that case.
            if (this._refundContext.OnlinePayments == null)
            {
                return this;
            }

            Nullable<Decimal> refundedAmount = this._refundContext.Request.RefundedAmount;
            if (!refundedAmount.HasValue)
            {
                // A missing amount also reaches the sum comparison below, so it gets a second
                // error there.
                this._validationResults.Add(new ValidationResult(ValidationErrorCodes.RefundAmountInvalid, JSonPath.PathFor<CustomerPaymentRefundPayment, Nullable<Decimal>>(c => c.RefundedAmount), Severity.Auto));
            }
            refundedAmount = this._refundContext.Request.RefundedAmount;
            if (refundedAmount.GetValueOrDefault() == 0M && refundedAmount.HasValue)
            {
                this._validationResults.Add(new ValidationResult(ValidationErrorCodes.RefundAmountZero, JSonPath.PathFor<CustomerPaymentRefundPayment, Nullable<Decimal>>(c => c.RefundedAmount), Severity.Auto));
            }

            // The refund must equal the payment total exactly. With payments of 40 and 60, only
            // 100 passes; 80, 120 or null add RefundAmountExceedsPaymentAmount.
            Decimal sum = this._refundContext.OnlinePayments.Sum(x => x.Amount.Value);
            refundedAmount = this._refundContext.Request.RefundedAmount;
            if (!(refundedAmount.GetValueOrDefault() == sum && refundedAmount.HasValue))
            {
                this._validationResults.Add(new ValidationResult(ValidationErrorCodes.RefundAmountExceedsPaymentAmount, JSonPath.PathFor<CustomerPaymentRefundPayment, Nullable<Decimal>>(c => c.RefundedAmount), Severity.Auto));
            }
            return this;
        }

        private CustomerRefundValidator ValidateHasOnlinePaymentForASale()
        {
            IEnumerable<IReceivePaymentEvent> onlinePayments = this._refundContext.OnlinePayments;
            // Null and empty are treated alike.
            var isNotEmpty = !(onlinePayments == null || onlinePayments.Count() == 0);
            if (!isNotEmpty)
            {
                ValidationResult validationResult = new ValidationResult(ValidationErrorCodes.XBRLValueNotFoundInSourceSystem, JSonPath.PathFor<CustomerPaymentRefundPayment, Guid>(c => c.Sale.UID), Severity.Auto, "No online payments found for the sale");
                this._validationResults.Add(validationResult);
            }
            return this;
        }

        private CustomerRefundValidator ValidateIsNotForeignBusinessEvent()
        {
            // A null invoice is skipped here because ValidateSaleIsExisting reports it.
            if (this._refundContext.Invoice != null && this._refundContext.Invoice.IsForeignSale)
                this._validationResults.Add(new ValidationResult(ValidationErrorCodes.ForeignInvoicesCannotBeProcessed, JSonPath.PathFor<CustomerPaymentRefundPayment, Guid>(cs => cs.Sale.UID), Severity.Auto));
            return this;
        }

        private CustomerRefundValidator ValidateSaleIsExisting()
        {
            if (this._refundContext.Invoice == null)
            {
                ValidationResult validationResult = new ValidationResult(ValidationErrorCodes.XBRLValueNotFoundInSourceSystem, JSonPath.PathFor<CustomerPaymentRefundPayment, Guid>(c => c.Sale.UID), Severity.Auto);
                this._validationResults.Add(validationResult);
            }
            return this;
        }
    }
}

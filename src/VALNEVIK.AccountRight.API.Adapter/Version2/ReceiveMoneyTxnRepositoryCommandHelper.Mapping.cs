using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class ReceiveMoneyTxnRepositoryCommandHelper
    {
        /// <summary>
        /// Checks the receive money transaction against the company file, then maps it onto the cash receipt: the
        /// account it is deposited to (the undeposited funds account when it says so), the payer, category and payment
        /// method, and the lines with their tax.
        /// </summary>
        public override ICashReceiptEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, ReceiveMoneyTxn apiEntity,
            ICashReceiptEvent huxleyAggregate, params object[] args)
        {
            // A new context per call, so cached lookups last only for this mapping.
            var context = new ReceiveMoneyTxnDataContext(apiCompanyFile, CommandContext, apiEntity);

            // Validation runs before any field is written. When it fails, the aggregate is left
            // unchanged.
            var validationResults = Validate(context, apiEntity, huxleyAggregate);
            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }

            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            // The receipt number is trimmed. A null, empty or whitespace-only number becomes null.
            huxleyAggregate.EventId = apiEntity.ReceiptNumber.Maybe(a => a.Trim().NullIfWhiteSpace(), null);
            huxleyAggregate.DateOccurred = apiEntity.Date;
            huxleyAggregate.Memo = apiEntity.Memo;
            huxleyAggregate.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(apiEntity.IsTaxInclusive);
            // With UndepositedFunds, the company's default cash-receipt deposit account is used
            // instead of the account link.
            huxleyAggregate.AccountId = apiEntity.DepositTo == DepositTo.UndepositedFunds
                ? context.GetDefaultAccountId(DefaultAccountSettingType.CashReceiptsUseToDepositIn)
                : apiEntity.GetAccountId(context.GetAccountId);
            huxleyAggregate.CategoryId = apiEntity.GetCategoryId(context.GetCategoryId);
            huxleyAggregate.CardId = context.GetCardId();
            huxleyAggregate.PaymentBankingDetails = apiEntity.GetPaymentBankingDetails(context.GetPaymentMethodId);

            var cashReceiptService = apiCompanyFile.CreateService<ICashReceiptServiceLocalTax>();
            // The order matters. PrepareForMapLines clears the aggregate's lines and pairs each
            // request line with a line object. MapLines adds them back in request order.
            // SetTaxOnLine addresses lines by that index, so it must run last.
            var linesMap = PrepareForMapLines(apiEntity, cashReceiptService, huxleyAggregate);
            MapLines(context, linesMap, huxleyAggregate);
            SetTaxOnLine(apiEntity, cashReceiptService, linesMap, huxleyAggregate, context);

            return huxleyAggregate;
        }

        /// <summary>
        /// The rules of a line: it names an existing account, and the job and tax code it names exist. They are the same
        /// whether the company file accounts on an accrual basis or not.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateCashPaymentLine(ReceiveMoneyTxnLine line, int index,
            IReceiveMoneyTxnDataContext context, bool accrualSwitchedOn)
        {
            var linePath = string.Format("{0}[{1}]", JSonPath.PathFor<ReceiveMoneyTxn, IEnumerable<ReceiveMoneyTxnLine>>(r => r.Lines), index);
            var accountPath = linePath.PathCombine(JSonPath.PathFor<ReceiveMoneyTxnLine, AccountLink>(l => l.Account));

            // With no account, this single result is returned, and the line's job and tax code are
            // not checked.
            if (line.Account == null)
            {
                return new[] { new ValidationResult(ValidationErrorCodes.CommonAccountLinkIsMandatory, accountPath) };
            }

            return (context.GetAccountId(line.Account.UID) == null
                    ? new[] { new ValidationResult(ValidationErrorCodes.AccountNotFound, accountPath) }
                    : Enumerable.Empty<ValidationResult>())
                .Concat(LineWithJobValidator.ValidateExistingJobLink(line.Job, context.GetJobId,
                    linePath.PathCombine(JSonPath.PathFor<ReceiveMoneyTxnLine, JobLink>(l => l.Job))))
                .Concat(TaxCodeValidator.ValidateNonNullTaxCodeExists(line.TaxCode, context.GetTaxCodes(),
                    linePath.PathCombine(JSonPath.PathFor<ReceiveMoneyTxnLine, TaxCodeLink>(l => l.TaxCode))));
        }
    }
}

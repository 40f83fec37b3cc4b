/*
 * Turns a credit refund request into the pay-refund event aggregate. It first requires an invoice.
 * It then collects every failure from the sale-event checks, the customer match and the account
 * lookup into one list and throws them together, so the client sees all problems at once. Only
 * after that does it fill the aggregate's header and replace its lines with a single line against
 * the trade debtor account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class CreditRefundRepositoryCommandHelper
    {
        /// <summary>
        /// A credit refund pays the customer back the credit of a sale in credit (a credit note) from the account: the sale
        /// must be a local one of the customer in credit and the amount no more than its credit. The refund's line takes the
        /// amount from the sale (in the receivables); the payee is the customer's name and first address unless given.
        /// </summary>
        public override IPayRefundEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, CreditRefund apiEntity, IPayRefundEvent huxleyAggregate, params object[] args)
        {
            // A missing invoice stops the mapping at once with a single error, before any lookup
            // runs.
            if (apiEntity.Invoice == null)
            {
                throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.DependantObjectMissing, "Invoice") });
            }

            var saleEvent = GetAndValidateSaleEvent(apiCompanyFile, apiEntity, CommandContext.SurrogateKeyHelper);
            var data = new DependantData(apiCompanyFile, CommandContext, apiEntity);
            // The account is looked up only when one is given. A missing account and an unmatched
            // one both leave accountId null, which adds AccountNotFound to the results below.
            var accountId = apiEntity.Account == null ? null : data.GetAccountId();
            var results = ValidateInvoiceIsCreditNote(saleEvent, apiEntity)
                .Concat(ValidateInvoiceIsForeign(saleEvent, apiEntity))
                .Concat(ValidateAmount(apiCompanyFile, apiEntity, saleEvent, CommandContext.SurrogateKeyHelper))
                .Concat(ValidateCustomerAndInvoiceCustomerMismatch(apiEntity, saleEvent, data))
                .Concat(accountId == null ? new[] { new ValidationResult(ValidationErrorCodes.AccountNotFound, "Account") } : Enumerable.Empty<ValidationResult>())
                .ToList();
            if (results.Any())
            {
                throw new ValidationException(results);
            }

            var customer = apiCompanyFile.CreateService<ICardService>().GetItemById(saleEvent.CardId.Value);
            // The refund is booked to the sale event's card.
            huxleyAggregate.CardId = saleEvent.CardId;
            huxleyAggregate.AccountId = accountId;
            // A blank Number leaves EventId null. Otherwise surrounding spaces are trimmed, so "
            // R1 " is stored as "R1".
            huxleyAggregate.EventId = string.IsNullOrWhiteSpace(apiEntity.Number) ? null : apiEntity.Number.Trim();
            // Only the date part is kept, so a time of 14:30 becomes midnight of the same day.
            huxleyAggregate.DateOccurred = apiEntity.Date.Date;
            huxleyAggregate.ChequeAlreadyPrinted = apiEntity.ChequePrinted;
            // DeliveryStatus is cast through its integer value, so the two enums must keep
            // matching numbers.
            huxleyAggregate.DocumentActionIntended = (Huxley.API.Enums.DocumentAction)(int)apiEntity.DeliveryStatus;
            if (string.IsNullOrWhiteSpace(apiEntity.Payee))
            {
                SetAddress(apiCompanyFile, huxleyAggregate, saleEvent);
            }
            else
            {
                huxleyAggregate.Address = apiEntity.Payee;
            }
            SetMemo(customer, apiEntity, huxleyAggregate, saleEvent);

            var line = apiCompanyFile.CreateService<IPayRefundEventService>().GetNewLine();
            line.AccountId = CommandContext.DefaultAccountHelper.GetTradeDebtorAccountId(apiCompanyFile);
            line.SaleEventId = saleEvent.RecordId;
            // The description is the customer's Name, the last name, for an individual, and the
            // company name otherwise.
            line.Description = customer.IsIndividual ? customer.Name : customer.CompanyName;
            line.Amount.Value = apiEntity.Amount;
            // Clearing first means the aggregate always ends with exactly this one line, even when
            // it is mapped again.
            huxleyAggregate.Lines.Clear();
            huxleyAggregate.Lines.Add(line);
            return huxleyAggregate;
        }

        protected override Guid? GetUidFromAggregate(IPayRefundEvent huxleyAggregate) => huxleyAggregate.UID;
    }
}

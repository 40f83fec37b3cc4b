/*
 * Validates an API customer payment and turns it into a receive-payment aggregate, then saves it
 * or deletes an existing one through the receive-payment services. On insert,
 * MapApiEntityToHuxleyAggregateContainer loads currencies, card, accounts and the ids of the
 * referenced sales and orders. It validates everything before setting any field on the aggregate,
 * and throws a ValidationException if there are errors. It then builds one line per distinct sale
 * and wraps the aggregate in a container for the container service. The saved record's id is
 * turned back into a business-event UID. Deletes look up the primary key, refuse converted-order
 * or transfer payments, and then call the event service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Utilities;
using DepositTo = VALNEVIK.AccountRight.API.Version2.Contracts.DepositTo;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;
using Severity = VALNEVIK.AccountRight.API.Core.Base.Severity;
using EventPropertyKeys = VALNEVIK.Huxley.API.Core.EventPropertyKeys;
using AccountType = VALNEVIK.Huxley.API.AccountType;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class CustomerPaymentRepositoryCommandHelper : CommandHelperBase4<IReceivePaymentEvent, CustomerPayment, IReceivePaymentEventService, ICommandContext>
    {
        public CustomerPaymentRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) :
            base(requestLogWriter, commandContext)
        {
        }

        protected override CustomerPayment InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile,
            CustomerPayment apiEntity, OperationContext context,
            Func<IApiCompanyFile ,string, CustomerPayment> getEntityFromSurrogateKeyFunc,
            Func<IReceivePaymentEventService,IReceivePaymentEvent> newItemFactory = null,
            params object[] args)
        {
            // Inserts through the Guid overload below, then reloads the saved payment by its new
            // UID so the caller gets the stored state rather than the request body.
            var uid = this.InsertInternal(apiCompanyFile, apiEntity, context, newItemFactory, args);

            return this.ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, uid.ToString()), "InsertInternal=>getEntityFromSurrogateKeyFunc");
        }

        /// <summary>
        /// Creates the aggregate, maps and validates the request into it, and processes the
        /// container. It returns the business-event UID of the saved receive-payment record.
        /// </summary>
        protected override Guid InsertInternal(ApiCompanyFile apiCompanyFile, CustomerPayment apiEntity, OperationContext context, Func<IReceivePaymentEventService,IReceivePaymentEvent> newItemFactory = null,
            params object[] args)
        {
            var service = apiCompanyFile.CreateService<IReceivePaymentEventService>();
            // Without a factory, a blank aggregate comes from the service's GetNewItem.
            var newAggregate = (newItemFactory ?? (s => s.GetNewItem()))(service);

            // Mapping throws a ValidationException on bad input, so the container service is never
            // reached with an invalid request.
            var container = this.ProfileOperation(() => this.MapApiEntityToHuxleyAggregateContainer(apiCompanyFile, apiEntity, newAggregate),"InsertInternal=>MapApiEntityToHuxleyAggregateContainer");
            var containerService = apiCompanyFile.CreateService<IReceivePaymentContainerService>();

            IReceivePaymentContainerResult result = null;

            // The result is assigned through the out parameter inside the profiled lambda and is
            // read on the next statement. If SavedReceivePaymentId is null, GetValueOrDefault
            // passes 0 to the UID lookup.
            ProfileOperation(() => containerService.ProcessContainerRecPayment(container, out result), "InsertInternal=>ProcessContainerRecPayment");

            return this.CommandContext.SurrogateKeyHelper.GetBusinessEventUid(apiCompanyFile, result.SavedReceivePaymentId.GetValueOrDefault());
        }

        /// <summary>
        /// Maps the codes of date, customer-match and lock-period validation to API error codes and
        /// JSON paths. The empty date is Fatal, while an invalid date is only NonFatal. Any other
        /// code falls back to the base translation.
        /// </summary>
        public override ValidationResult TranslateHuxleyValidation(IValidationResult result, CustomerPayment entity)
        {
            switch (result.Code)
            {
                case ValidationCodes.VALIDATION_INVOICE_DATE_NOT_VALID:
                    return new ValidationResult(ValidationErrorCodes.CUSTOMER_PAYMENT_INVALID_DATE, JSonPath.PathFor<CustomerPayment, DateTime>(sm => sm.Date), Severity.NonFatal);
                case ValidationCodes.VALIDATION_INVOICE_DATE_CANNOT_BE_EMPTY:
                    return new ValidationResult(ValidationErrorCodes.REQUIRED, JSonPath.PathFor<CustomerPayment, DateTime>(sm => sm.Date), Severity.Fatal);
                case ValidationCodes.RECEIVEPAYMENT_CUSTOMER_PAYMENT_MUST_MATCH_ORDER_INVOICE_CUSTOMER:
                    return new ValidationResult(ValidationErrorCodes.CUSTOMER_PAYMENT_CUSTOMER_NOT_MATCHING,
                        JSonPath.PathFor<CustomerPayment, Guid>(sm => sm.Customer.UID),
                        Severity.Fatal,
                        "Customer on payment must match customer on Order/Invoice");
                case ValidationCodes.VALIDATION_INVOICE_C_ATTEMPT_ON_LOCK_PREIOD:
                    return new ValidationResult(ValidationErrorCodes.LOCK_PERIOD_INVALID_DATE, JSonPath.PathFor<CustomerPayment, string>(sm => sm.ForeignCurrency.Code), Severity.Fatal);

                default:
                    return base.TranslateHuxleyValidation(result, entity);
            }
        }

        protected override void DeleteInternal(ApiCompanyFile apiCompanyFile, OperationContext operationContext, string surrogateKey, IRepositoryQueryHelper queryHelper)
        {
            // The surrogate key is resolved to the internal primary key; an unknown key gives
            // null.
            var primaryKey = queryHelper.GetPrimaryKeyValue(apiCompanyFile, surrogateKey);

            if (primaryKey == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFound);
            }

            // Business-rule checks run before any service call, so a rejected delete leaves the
            // record untouched.
            var results = this.ValidateDelete(apiCompanyFile, primaryKey.Value);

            if (results.Any())
            {
                throw new ValidationException(results);
            }

            var service = apiCompanyFile.CreateService<IReceivePaymentEventService>();

            // WarningsAsErrors from the operation context decides whether service warnings stop
            // the delete.
            this.ProfileOperation(() => service.DeleteItem(primaryKey.Value, operationContext.WarningsAsErrors), "DeleteInternal=>DeleteItem");
        }

        /// <summary>
        /// Collects every reason the payment cannot be deleted rather than stopping at the first. A
        /// payment that is both on a converted order and a transfer yields two Fatal results.
        /// </summary>
        private List<ValidationResult> ValidateDelete(ApiCompanyFile apiCompanyFile, int primaryKey)
        {
            var status = GetDeletableStatus(apiCompanyFile, primaryKey);
            var results  = new List<ValidationResult>();

            if (status.IsConvertedOrder)
            {
                results.Add(new ValidationResult(ValidationErrorCodes.CUSTOMER_PAYMENT_CANNOT_BE_DELETED_ON_A_CONVERTED_SALE, string.Empty, Severity.Fatal, "Cannot delete payment on an order that has been converted to an invoice"));
            }

            if (status.IsTransfer)
            {
                results.Add(new ValidationResult(ValidationErrorCodes.BANK_TRANSFER_CANNOT_BE_MODIFIED, string.Empty, Severity.Fatal, "System created transaction cannot be changed or deleted"));
            }

            return results;
        }

        /// <summary>
        /// Builds one receive-payment line per distinct sale. Lines are grouped by UID and type, so
        /// repeated entries for the same invoice are merged and their amounts summed. For example,
        /// two entries of 30 and 20 for one invoice give a single line of 50. Order groups post to
        /// the deposits-collected account; every other type posts to trade debtors. The maps give
        /// the internal id in Item1 and are expected to hold every UID, which the validation step
        /// has checked.
        /// </summary>
        public IEnumerable<IReceivePaymentEventLineBase> GetReceivePaymentLines(ApiCompanyFile apiCompanyFile, CustomerPayment apiEntity, IDictionary<Guid, Tuple<int, int?>> invoicesMap, IDictionary<Guid, Tuple<int, int?>> orderMap, IReceivePaymentEventService receivePaymentEventService)
        {
            // These locals are captured by the lambda, so each default account is looked up once,
            // on the first group that needs it, and reused for later groups.
            int ? depositsCollectedAccountId = null;
            int ? tradeDebtorId = null;

            return apiEntity.Invoices
               .GroupBy(line => new
                                {
                                    UID = line.UID,
                                    Type = line.Type
                                })
               .Select(grouped =>
                       {
                           IReceivePaymentEventLineBase newLine;
                           if (grouped.Key.Type == CustomerPaymentLineType.Order)
                           {
                               newLine = receivePaymentEventService.GetNewSaleOrderLine();

                               ((IReceivePaymentToSaleOrderLine)newLine).SaleOrderId = orderMap[grouped.Key.UID].Item1;

                               // The assignment inside ?? stores the looked-up id, so later order
                               // lines skip the lookup.
                               newLine.AccountId = depositsCollectedAccountId ?? (depositsCollectedAccountId = this.CommandContext.DefaultAccountHelper.GetDepositsCollectedAccountId(apiCompanyFile));

                           }
                           else
                           {
                               newLine = receivePaymentEventService.GetNewSaleEventLine();
                               ((IReceivePaymentToSaleEventLine)newLine).SaleEventId = invoicesMap[grouped.Key.UID].Item1;

                               // Any type other than Order is treated as an invoice and is looked
                               // up in invoicesMap.
                               newLine.AccountId = tradeDebtorId ?? (tradeDebtorId = this.CommandContext.DefaultAccountHelper.GetTradeDebtorAccountId(apiCompanyFile));

                           }
                           ((IAmountsLine)newLine).Amount.Value = grouped.Sum(i=>i.AmountApplied);
                           ((IAmountsLine)newLine).AmountForeign = grouped.Sum(i=>i.AmountAppliedForeign);


                           // The lines are produced lazily; the caller materializes them with
                           // ToList before adding them to the aggregate.
                           return newLine;
                       });
        }

        #region Validation

        /// <summary>
        /// Yields one error when the request's TransactionUID already belongs to a receive-payment
        /// business event, which prevents the same transaction from being recorded twice.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateUniqueCustomerPayment(ApiCompanyFile apiCompanyFile, CustomerPayment apiEntity)
        {
            var existing = this.CommandContext.SurrogateKeyHelper.GetBusinessEventUidByTransactionUid(apiCompanyFile, apiEntity.TransactionUID, BusinessEventOfType.ReceivePayment);

            if (existing != null)
            {
                yield return
                    new ValidationResult(ValidationErrorCodes.CUSTOMER_PAYMENT_TRANSACTIONUID_ALREADY_EXISTS,
                                         JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees, Guid?>(c => c.TransactionUID));
            }
        }

        /// <summary>
        /// Fills the aggregate from the request and wraps it in a container. The referenced sales
        /// and orders are resolved into the maps used both by validation and by line building.
        /// </summary>
        private IReceivePaymentContainer MapApiEntityToHuxleyAggregateContainer(ApiCompanyFile apiCompanyFile, CustomerPayment apiEntity,
            IReceivePaymentEvent huxleyAggregate)
        {
            // Load the data needed for translation and validation
            var context = new CustomerPaymentDataContext(apiCompanyFile, this.CommandContext, apiEntity);
            // The company file's local currency is needed to decide whether the payment is local
            // or foreign.
            var localCurrencyOfCompanyFile = context.GetCurrencyByCode(apiCompanyFile.LocalCurrencyCode);
            // Null when the request names no foreign currency, which IsLocalPayment treats as
            // local.
            var foreignCurrency = this.LoadForeignCurrencyDetails(context, apiEntity.ForeignCurrency);

            #region Validation
            // A null Invoices collection becomes empty here. The UIDs are split by type and
            // de-duplicated before lookup, so each sale or order is fetched once.
            var orderOrInvoiceLines = apiEntity.Invoices.GetValueOrEmpty().ToArray();
            var normalOrderOrInvoiceLinesDictionary = context.GetBusinessEventIdsWithForeignCurrency(orderOrInvoiceLines.Where(t => t.Type != CustomerPaymentLineType.Order).Select(t => t.UID).Distinct().ToArray());
            var orderLinesDictionary = context.GetSaleOrderIdsWithForeignCurrency(orderOrInvoiceLines.Where(t => t.Type == CustomerPaymentLineType.Order).Select(t => t.UID).Distinct().ToArray());

			// Validate the input
			var validationResults = Validate(context, apiCompanyFile, apiEntity, localCurrencyOfCompanyFile, foreignCurrency, normalOrderOrInvoiceLinesDictionary, orderLinesDictionary);

            // We need to validate the input before we try to resolve any links
		    if (validationResults.Any())
		    {
			    // Thrown before any field is set on the aggregate, so a failing request leaves it
			    // as it was created.
			    throw new ValidationException(validationResults);
		    }
            #endregion

            #region Foreign Currency

            // Currency fields are set only for a foreign payment; a local payment leaves the
            // aggregate's currency defaults in place.
            if (!this.IsLocalPayment(localCurrencyOfCompanyFile, foreignCurrency))
            {
                huxleyAggregate.ForeignCurrencyId = foreignCurrency.RecordId;
                huxleyAggregate.ForeignCurrencyCode = foreignCurrency.Code;
                // An exchange rate supplied in the request wins; otherwise the currency's global
                // rate is used.
                huxleyAggregate.CurrencyExchangeRate = apiEntity.CurrencyExchangeRate ?? foreignCurrency.GlobalExchangeRate;
            }
            #endregion

            huxleyAggregate.TransactionUID = apiEntity.TransactionUID;
            // The row version is passed as the change counter, which the service can use to detect
            // concurrent edits.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.UID = apiEntity.UID;
            huxleyAggregate.Memo = apiEntity.Memo;

            // The customer card id is resolved once and used both for the aggregate and to load
            // the card for its display name.
            var cardId = context.GetCardId();
            var card = this.CommandContext.SurrogateKeyHelper.GetCard(apiCompanyFile, cardId.GetValueOrDefault());
            huxleyAggregate.CardId = cardId;

            if (string.IsNullOrEmpty(huxleyAggregate.Memo))
            {
                // A missing memo becomes "Payment; " followed by the card's name.
                huxleyAggregate.Memo = string.Format("Payment; {0}", card.GetCardName());
            }
            
            // Undeposited payments go to the file's undeposited-funds account, and Account
            // payments go to the linked account. Any other value leaves AccountId as the aggregate
            // had it.
            if (apiEntity.DepositTo == DepositTo.Undeposited)
            {
                huxleyAggregate.AccountId = this.CommandContext.DefaultAccountHelper.GetUndepositedFundsAccountId(apiCompanyFile);
            } else if (apiEntity.DepositTo == DepositTo.Account) {
                huxleyAggregate.AccountId = context.GetAccountId(apiEntity.Account.UID);
            }

            // The receipt number is trimmed, and a blank result becomes null. For example, "  R-1
            // " becomes "R-1" and "   " becomes null.
            var trimmedReceiptNumber = apiEntity.ReceiptNumber.Maybe(a => a.Trim().NullIfWhiteSpace(), null);
            huxleyAggregate.EventId = trimmedReceiptNumber;
            huxleyAggregate.DateOccurred = apiEntity.Date;

            var paymentMethodId = this.CommandContext.SurrogateKeyHelper.GetPaymentMethodId(apiCompanyFile, apiEntity.PaymentMethod);
            // Banking details are created only when a payment method resolves, so an unknown
            // method leaves them unset.
            if (paymentMethodId.HasValue)
            {
                if (huxleyAggregate.PaymentBankingDetails == null)
                {
                    huxleyAggregate.PaymentBankingDetails = new PaymentDetailsVO();
                }

                huxleyAggregate.PaymentBankingDetails.PaymentMethodId = paymentMethodId.Value;
            }
            var receivePaymentEventService = apiCompanyFile.CreateService<IReceivePaymentEventService>();
            // The lazily built lines are materialized first and then added one by one to the
            // aggregate's Lines collection.
            this.GetReceivePaymentLines(apiCompanyFile, apiEntity, normalOrderOrInvoiceLinesDictionary, orderLinesDictionary, receivePaymentEventService).ToList().ForEach(huxleyAggregate.Lines.Add);

            // The settle memo keeps its two format placeholders for the container service to fill.
            return new ReceivePaymentContainer
            {
                ReceivePayment = huxleyAggregate,
                SaleDiscount = null,
                SettleMemoText = "{0}: Credit from {1}",
                CardName = card.GetCardName(),
                BUSINESSEVENTPROPERTY_CREATEDBYSCREEN = EventPropertyKeys.CreatedByScreen
            };
        }

        /// <summary>
        /// Returns every validation error for an insert. A foreign currency on a single-currency
        /// file returns that one error at once and skips all other checks. Otherwise the card,
        /// uniqueness and per-line link checks run together. The account checks run only for
        /// DepositTo.Account, followed by either the local or the foreign currency checks.
        /// </summary>
        private IEnumerable<ValidationResult> Validate(CustomerPaymentDataContext context, ApiCompanyFile apiCompanyFile, CustomerPayment apiEntity,
            CurrencyDto localCurrencyOfCompanyFile,
            CurrencyDto foreignCurrencyOfPayment, IDictionary<Guid, Tuple<int, int?>> invoicesMap, IDictionary<Guid, Tuple<int, int?>> ordersMap)
        {
            if (!apiCompanyFile.IsMultiCurrencyFile && apiEntity.ForeignCurrency != null)
            {
                return new List<ValidationResult> { new ValidationResult(Error.CreateError((int)ValidationErrorCodes.CUSTOMER_PAYMENT_HAS_FOREIGN_CURRENCY_BUT_COMPANYFILE_HAS_ONLY_ONE_CURRENCY, null, "A customer payment with a foreign currency is not supported", "A customer payment with a foreign currency is not supported by this company file", Severity.Fatal, ValidationErrorCodes.FOREIGN_CURRENCY_NOT_SUPPORTED_BY_COMPANY_FILE.ToString())) };
            }
            var validationResult = new List<ValidationResult>();

            // The concatenated sequences are lazy and are enumerated here, so the uniqueness
            // lookup and the link checks run at this point. Each line's link check gets its
            // zero-based index.
            validationResult.AddRange(
                ContactValidator.ValidateNonNullCardExists(apiEntity.Customer, g => context.GetCardId(), JSonPath.PathFor<CustomerPayment, Guid>(cp => cp.Customer.UID))
                                .Concat(ValidateUniqueCustomerPayment(apiCompanyFile, apiEntity))
                                .Concat(apiEntity.Invoices.Maybe(t =>
                                                                 t.SelectMany(
                                                                              (line,
                                                                               index) =>
                                                                              ValidateLinkExist(invoicesMap,
                                                                                                ordersMap, line,
                                                                                                index)))));

            if (apiEntity.DepositTo == DepositTo.Account)
            {
                ValidateAccountExistsAndIsBankOrCreditCard(apiCompanyFile, apiEntity.Account, g => context.GetAccountId(g), validationResult);
            }

            // Because of the early return above, the foreign branch is reached only in a
            // multi-currency file.
            if (this.IsLocalPayment(localCurrencyOfCompanyFile, foreignCurrencyOfPayment))
            {
                validationResult.AddRange(this.ValidateLocalPayment(apiEntity, localCurrencyOfCompanyFile, invoicesMap, ordersMap));
            }
            else if (apiCompanyFile.IsMultiCurrencyFile)
            {
                validationResult.AddRange(this.ValidateForeignPayment(apiEntity, foreignCurrencyOfPayment, invoicesMap, ordersMap));
            }

            return validationResult;
        }

        /// <summary>
        /// Appends at most one error to the given list and stops at the first failed check. The
        /// checks are: a link with a non-empty UID, an account that resolves, a type of Asset or
        /// Liability, and a subtype of Bank or CreditCard.
        /// </summary>
        private static void ValidateAccountExistsAndIsBankOrCreditCard(ApiCompanyFile apiCompanyFile, AccountLink link, Func<Guid, int?> getAccountId, List<ValidationResult> validationResults)
        {
            var service = apiCompanyFile.CreateService<IAccountService>();

            // Validate that the account exists
            if (link == null || link.UID == Guid.Empty)
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.CUSTOMER_PAYMENT_EXPECT_AN_ACCOUNT, "", Severity.Fatal));
                return;
            }

            var accountId = getAccountId(link.UID);
            if (!accountId.HasValue)
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.RESOURCE_NOT_FOUND, "", Severity.Fatal));
                return;
            }

            // Reached only when the UID resolved to an internal id, so the account is looked up by
            // that id.
            var account = service.GetItemById(accountId.Value);

            if (account.AccountType != AccountType.Asset && account.AccountType != AccountType.Liability)
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.CUSTOMER_PAYMENT_EXPECT_BANK_OR_CREDIT_CARD_ACCOUNT, "", Severity.Fatal));
                return;
            }

            if (account.SubType != SubAccountType.Bank && account.SubType != SubAccountType.CreditCard)
            {
                validationResults.Add(new ValidationResult(ValidationErrorCodes.CUSTOMER_PAYMENT_EXPECT_BANK_OR_CREDIT_CARD_ACCOUNT, "", Severity.Fatal));
                return;
            }
        }

        /// <summary>
        /// Returns null for a missing link or an empty UID, meaning the payment has no foreign
        /// currency. Otherwise the currency is loaded from the data context.
        /// </summary>
        private CurrencyDto LoadForeignCurrencyDetails(CustomerPaymentDataContext context, CurrencyLink currencyLink)
        {
            if (currencyLink == null || currencyLink.UID == Guid.Empty)
            {
                return null;
            }

            return context.GetCurrencyByUid(currencyLink.UID);
        }

        /// <summary>
        /// A payment is local when no foreign currency was given or when its code equals the
        /// company file's. For example, a file in AUD with an AUD payment currency counts as local.
        /// </summary>
        private bool IsLocalPayment(CurrencyDto localCurrencyOfCompanyFile, CurrencyDto foreignCurrency)
        {
            return foreignCurrency == null || localCurrencyOfCompanyFile.Code == foreignCurrency.Code;
        }

        /// <summary>
        /// Every referenced sale or order must carry the payment's currency id in Item2. A local
        /// sale, with a null Item2, also fails this check. Mismatch errors are returned alone; only
        /// when there are none is each line checked for AmountAppliedForeign.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateForeignPayment(CustomerPayment apiEntity, CurrencyDto foreignCurrencyOfPayment, IDictionary<Guid, Tuple<int, int?>> invoicesMap, IDictionary<Guid, Tuple<int, int?>> ordersMap)
        {
            // The payment's currency must match the sale's currency
            var lineCurrentcyMisMatch = invoicesMap.Concat(ordersMap).Where(item => item.Value.Item2 != foreignCurrencyOfPayment.RecordId);

            // Each error names the position in the request of the first line with the mismatched
            // UID.
            var results = lineCurrentcyMisMatch.Select(item => new ValidationResult(Error.CreateError((int)ValidationErrorCodes.CUSTOMER_PAYMENT_FOREIGN_PAYMENT_FOR_LOCAL_SALE, null, "Cannot create a foreign payment for a local sale", string.Format("Line[{0}] is a local sale", GetLineIndexByUID(apiEntity, item.Key)), Severity.Fatal, ValidationErrorCodes.CUSTOMER_PAYMENT_FOREIGN_PAYMENT_FOR_LOCAL_SALE.ToString())));
            if (results.Any()) {
                return results;
            }

            var validationResults = new List<ValidationResult>();
            apiEntity.Invoices.ForEach(line =>
                                       {
                                           int index = GetLineIndexByUID(apiEntity, line.UID);
                                           // Foreign payments need the foreign amount; a null here
                                           // is Fatal.
                                           if (line.AmountAppliedForeign == null)
                                           {
                                               validationResults.Add(new ValidationResult(Error.CreateError((int)ValidationErrorCodes.REQUIRED, null, ValidationErrorCodes.REQUIRED.ToMessage(JSonPath.PathFor<CustomerPaymentLine, decimal?>(l => l.AmountAppliedForeign)), string.Format("{0} of Line[{1}] is required for a foreign payment", "AmountAppliedForeign", index), Severity.Fatal, ValidationErrorCodes.REQUIRED.ToString())));
                                           }
                                       });
            return validationResults;
        }

        /// <summary>
        /// Mirrors the foreign check. Any referenced sale or order with a currency id is a foreign
        /// sale and is rejected. Only when none are rejected is each line checked for a non-zero
        /// AmountApplied.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLocalPayment(CustomerPayment apiEntity, CurrencyDto localCurrencyOfCompanyFile,
                    IDictionary<Guid, Tuple<int, int?>> invoicesMap, IDictionary<Guid, Tuple<int, int?>> ordersMap)
        {
            // The payment's currency must match the sale's currency
            var lineCurrentcyMisMatch = invoicesMap.Concat(ordersMap).Where(item => item.Value.Item2.HasValue);

            var results = lineCurrentcyMisMatch.Select(item => new ValidationResult(Error.CreateError((int)ValidationErrorCodes.CUSTOMER_PAYMENT_CURRENCY_OF_LINES_DIFFER_FROM_HEADER, null, "Cannot create a local payment for a foreign sale", string.Format("Line[{0}] is a foreign sale", GetLineIndexByUID(apiEntity, item.Key)), Severity.Fatal, ValidationErrorCodes.CUSTOMER_PAYMENT_CURRENCY_OF_LINES_DIFFER_FROM_HEADER.ToString())));
            if (results.Any())
            {
                return results;
            }

            var validationResults = new List<ValidationResult>();
            apiEntity.Invoices.ForEach(line =>
                                       {
                                           int index = GetLineIndexByUID(apiEntity, line.UID);
                                           // A zero amount counts as missing, so a local line must
                                           // apply some amount.
                                           if (line.AmountApplied == decimal.Zero)
                                           {
                                               validationResults.Add(new ValidationResult(Error.CreateError((int)ValidationErrorCodes.REQUIRED, null, ValidationErrorCodes.REQUIRED.ToMessage(JSonPath.PathFor<CustomerPaymentLine, decimal>(l => l.AmountApplied)), string.Format("{0} of Line[{1}] is required for a local payment", "AmountApplied", index), Severity.Fatal, ValidationErrorCodes.REQUIRED.ToString())));
                                           }
                                       });
            return validationResults;
        }

        /// <summary>
        /// Returns the index of the first line with this UID, or -1 if there is none. With lines
        /// [A, B, A], both A entries report index 0.
        /// </summary>
        private int GetLineIndexByUID(CustomerPayment apiEntity, Guid guid)
        {
            return apiEntity.Invoices.ToList().FindIndex(invoice => invoice.UID == guid);
        }

		#endregion

        /// <summary>
        /// Flags read by ValidateDelete; either flag being true blocks a delete.
        /// </summary>
        class DeletableStatus
        {
            public bool IsConvertedOrder { get; set; }

            public bool IsTransfer { get; set; }
        }
    }
}

/*
 * Turns a credit-settlement API request, which applies credit from a credit invoice to sales
 * invoices or sales orders, into a settle-sale-return event and saves it. On insert,
 * MapApiEntityToContainer first runs Validate and throws if anything is reported. It then builds
 * the event from the source invoice, and the apply-to-sale container service processes the result.
 * The new event's id is converted to a business-event UID, which the second InsertInternal uses to
 * read the saved entity back. Delete resolves the surrogate key and refuses when converted sale
 * orders are involved, and two engine validation codes are remapped to API codes and paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;

using ContractCreditSettlementLine = VALNEVIK.AccountRight.API.Version2.Contracts.CreditSettlementLine;
using ContractCreditSettlementLineType = VALNEVIK.AccountRight.API.Version2.Contracts.CreditSettlementLineType;
using ApplyToSaleContainer = VALNEVIK.Huxley.ApplicationServices.Container.ApplyToSaleContainer;
using CreditSettlementContracts = VALNEVIK.AccountRight.API.Version2.Contracts.CreditSettlement;
using CreditSettlementLineType = VALNEVIK.AccountRight.API.Version2.Contracts.CreditSettlementLineType;

using ISettleSaleReturnEventService = VALNEVIK.Huxley.API.Services.Accounting.ISettleSaleReturnEventService;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;
using Severity = VALNEVIK.AccountRight.API.Core.Base.Severity;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class CreditSettlementRepositoryCommandHelper :
        CommandHelperBase4<
            Huxley.API.Entities.ISettleSaleReturnEvent,
            CreditSettlementContracts,
            ISettleSaleReturnEventService,
            ICommandContext>
    {
        public CreditSettlementRepositoryCommandHelper(
            IApiRequestLogWriter requestLogWriter,
            ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Every step runs inside ProfileOperation under a named label, so timing covers mapping
        /// and processing separately; validation failures surface from the mapping step as
        /// ValidationException before anything is processed.
        /// </summary>
        protected override Guid InsertInternal
        (
            ApiCompanyFile apiCompanyFile,
            CreditSettlementContracts apiEntity,
            OperationContext context,
            Func<ISettleSaleReturnEventService, Huxley.API.Entities.ISettleSaleReturnEvent> newItemFactory = null,
            params object[] args)
        {
            var container = ProfileOperation(() => MapApiEntityToContainer(apiCompanyFile, apiEntity),
                "InsertInternal=>MapApiEntityToContainer");

            // The container service is what persists the event; MapApiEntityToContainer only
            // builds it in memory.
            var containerService = apiCompanyFile.CreateService<IApplyToSaleContainerService>();

            ProfileOperation(() => containerService.ProcessContainer(container),
                "InsertInternal=>ProcessContainer");

            // Reads container.SettleSaleReturnEvent.Id after ProcessContainer, so it depends on
            // processing having assigned the stored id to the same event object.
            return CommandContext.SurrogateKeyHelper.GetBusinessEventUid(apiCompanyFile, container.SettleSaleReturnEvent.Id);
        }

        protected override CreditSettlementContracts InsertInternal
        (
            IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile,
            CreditSettlementContracts apiEntity,
            OperationContext context,
            Func<IApiCompanyFile, string, CreditSettlementContracts> getEntityFromSurrogateKeyFunc,
            Func<ISettleSaleReturnEventService, Huxley.API.Entities.ISettleSaleReturnEvent> newItemFactory = null,
            params object[] args)
        {
            // Delegates the write to the overload above and then re-reads the entity, so the
            // caller gets the stored state (including a generated Number) rather than the request
            // echoed back.
            var surrogateKey = InsertInternal(apiCompanyFile, apiEntity, context, newItemFactory, args);

            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, surrogateKey.ToString()),
                "InsertInternal=>getEntityFromSurrogateKeyFunc");
        }

        protected override void DeleteInternal
        (
            ApiCompanyFile apiCompanyFile,
            OperationContext operationContext,
            string surrogateKey, IRepositoryQueryHelper queryHelper)
        {
            // A null result means the surrogate key does not match any stored settlement, which is
            // reported as not found rather than as a validation error.
            var primaryKey = queryHelper.GetPrimaryKeyValue(apiCompanyFile, surrogateKey);

            if (primaryKey == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFound);
            }

            // Checked before any deletion so a settlement linked to an order already converted to
            // an invoice is left untouched and the caller gets a validation error instead.
            if (HasConvertedSaleOrders(apiCompanyFile, primaryKey.Value))
            {
                throw new ValidationException(
                    new[]
                    {
                        new ValidationResult(
                            ValidationErrorCodes.CanNotDeleteCreditSettlementOnOrderHasBeenConvertedToInvoice,
                            string.Empty, Severity.Error, "Cannot delete credit settlement on an order that has been converted to an invoice")
                    });
            }

            var service = apiCompanyFile.CreateService<ISettleSaleReturnEventService>();

            // WarningsAsErrors from the operation context is passed through, so engine warnings
            // can block the delete when the caller asked for that.
            ProfileOperation(() => service.DeleteItem(primaryKey.Value, operationContext.WarningsAsErrors), "DeleteInternal=>DeleteItem");
        }

        public override ValidationResult TranslateHuxleyValidation(IValidationResult result, CreditSettlementContracts entity)
        {
            // The engine's over-applied source-invoice code is reported as a warning against the
            // Date field rather than an error, so it does not by itself stop the request.
            if (result.Code == SettleSaleReturnEventValidationErrorCode.MaxSourceInvoiceAmountExceeded)
            {
                return new ValidationResult(
                    ValidationErrorCodes.BalanceHasBeenUsedOtherCreditsInvoice,
                    JSonPath.PathFor<CreditSettlement, DateTime>(sm => sm.Date),
                    Severity.Warning);
            }

            if (result.Code == SettleSaleReturnEventValidationErrorCode.CannotSettleForeignInvoicesInCurrenciesDifferentToCreditInvoice)
            {
                // I'm deliberately ignoring the Huxley paths here because the API path is what we want to validate against here
                return new ValidationResult(
                    ValidationErrorCodes.DepositForeignExchangeRatesMustBeEntered,
                    JSonPath.PathFor<CreditSettlement, DateTime>(sm => sm.Date),
                    Severity.Error);
            }

            // Any other code falls back to the base translation.
            return base.TranslateHuxleyValidation(result, entity);
        }

        internal IApplyToSaleContainer MapApiEntityToContainer(ApiCompanyFile apiCompanyFile,
            CreditSettlementContracts apiEntity)
        {
            var context = new CreditSettlementDataContext(apiCompanyFile, CommandContext, apiEntity);

            // Validate returns a lazy sequence; ToArray forces every check to run once here so the
            // Any test and the exception see the same results.
            var validationResults = Validate(context, apiEntity, apiCompanyFile).ToArray();

            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }

            // Calling Value on the looked-up id relies on the invoice-exists check in Validate
            // having passed; a missing invoice would otherwise throw here.
            var invoiceId = context.GetInvoiceId(((BaseLink)apiEntity.CreditFromInvoice).UID).Value;

            var invoiceEvent = apiCompanyFile
                .CreateService<ISaleEventService>()
                .GetItemById(invoiceId);

            var settleSaleReturnEventService = apiCompanyFile.CreateService<ISettleSaleReturnEventService>();
            // GetNewItem is seeded from the source invoice, and the fields below copy card,
            // category, account and currency settings from that invoice so the settlement matches
            // it.
            var settleEvent = settleSaleReturnEventService
                .GetNewItem(invoiceEvent);

            settleEvent.DateOccurred = apiEntity.Date;
            var customerCard = context.GetCardByBusinessEventUid(((BaseLink)apiEntity.CreditFromInvoice).UID);

            // A blank or whitespace-only Memo becomes null and falls back to a generated text,
            // e.g. a customer named Jo Bloggs and invoice 00012 give "Jo Bloggs: Credit from
            // 00012".
            settleEvent.Memo = apiEntity.Memo.Maybe(s => s.Trim().NullIfWhiteSpace(), null)
                ?? $"{customerCard.FullName}: Credit from {invoiceEvent.EventId}";
            // Same rule for Number: a supplied value is trimmed, and only a missing or blank one
            // takes the service's next event id.
            settleEvent.EventId = apiEntity.Number.Maybe(s => s.Trim().NullIfWhiteSpace(), null)
                ?? settleSaleReturnEventService.GetNextEventId();

            settleEvent.CardId = invoiceEvent.CardId;
            settleEvent.CategoryId = invoiceEvent.CategoryId;
            settleEvent.AccountId = invoiceEvent.AccountId;

            // The currency id, code and exchange rate all come from the invoice, so a settlement
            // never carries a rate that differs from the invoice it credits.
            settleEvent.ForeignCurrencyId = invoiceEvent.ForeignCurrencyId;
            settleEvent.ForeignCurrencyCode = invoiceEvent.ForeignCurrencyCode;
            settleEvent.CurrencyExchangeRate = invoiceEvent.CurrencyExchangeRate;

            // These hold the default account ids for the whole call, so each lookup happens at
            // most once no matter how many lines use it.
            int? depositsCollectedAccountId = default(int?), tradeDebtorId = default(int?);
            apiEntity.Lines.ForEach(line =>
            {
                ISettleSaleReturnEventLineBase lineBase;
                switch (line.Type)
                {
                    case CreditSettlementLineType.SalesInvoice:
                        lineBase = settleSaleReturnEventService.GetNewSaleEventLine();
                        var saleLine = (ISettleSaleReturnToSaleEventLine)lineBase;
                        saleLine.SaleEventId = context.GetInvoiceId(((BaseLink)line.Sale).UID).Value;

                        // The first invoice line fetches the trade debtors account and stores it;
                        // with three invoice lines the helper is called once. Each invoice line is
                        // posted to that account.
                        lineBase.AccountId = tradeDebtorId ?? (tradeDebtorId = CommandContext.DefaultAccountHelper
                            .GetTradeDebtorAccountId(apiCompanyFile));

                        break;
                    case CreditSettlementLineType.SalesOrder:
                        lineBase = settleSaleReturnEventService.GetNewSaleOrderLine();
                        var orderLine = (ISettleSaleReturnToSaleOrderLine)lineBase;
                        orderLine.SaleOrderId = context.GetSaleOrderDto(((BaseLink)line.Sale).UID).RecordId;

                        // Order lines post to the deposits-collected account, which is looked up
                        // and cached on first use in the same way; Validate checks beforehand that
                        // this linked account is set when orders are present.
                        lineBase.AccountId = depositsCollectedAccountId ?? (depositsCollectedAccountId = CommandContext.DefaultAccountHelper
                            .GetDepositsCollectedAccountId(apiCompanyFile));
                        break;
                    default:
                        // Unknown line types are rejected in Validate first, so this only guards
                        // against a type the mapper was never taught.
                        throw new NotSupportedException(line.Type.ToString());
                }

                // Amount is written through its Value property on the line object the service
                // created, and lines are added in request order.
                lineBase.Amount.Value = line.AmountApplied;
                settleEvent.Lines.Add(lineBase);

            });

            // Only the event is set on the container; the container service is left to work out
            // the related postings.
            return new ApplyToSaleContainer { SettleSaleReturnEvent = settleEvent };
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first, so one response can report
        /// errors on several fields and on several lines.
        /// </summary>
        private IEnumerable<ValidationResult> Validate(CreditSettlementDataContext context, CreditSettlementContracts apiEntity, 
            ApiCompanyFile companyFile)
        {
            // The checks cover header-level rules: the customer exists, the invoice exists, the
            // deposits account is set when orders are present, the total applied is positive, the
            // invoice can cover the total and is in credit, the customer matches the invoice's
            // card, and the settlement is not foreign.
            var validationResults = Enumerable.Empty<ValidationResult>()
                .Concat(ContactValidator.ValidateNonNullCardExists(apiEntity.Customer,
                    guid => context.GetCardId(),
                    JSonPath.PathFor<CreditSettlement, Guid>(cs => cs.Customer.UID)))
                .Concat(InvoiceValidator.NonNullInvoiceExists(apiEntity.CreditFromInvoice,
                    context.GetInvoiceId,
                    JSonPath.PathFor<CreditSettlement, Guid>(cs => cs.CreditFromInvoice.UID)))
                .Concat(CreditSettlementValidator.WhenOrdersThenDepositCollectedLinkedAccountIsSet(context, apiEntity))
                .Concat(CreditSettlementValidator.TotalAppliedAmountMustGreaterThanZero(apiEntity,
                    JSonPath.PathFor<CreditSettlement, IEnumerable<ContractCreditSettlementLine>>(cs =>  cs.Lines)))
                .Concat(CreditSettlementValidator.SufficientInvoiceAmountToSettleTotalAppliedAmount(apiEntity,
                    context.GetInvoiceBalance, 
                    JSonPath.PathFor<CreditSettlement, InvoiceLink>(cs => cs.CreditFromInvoice)))
                .Concat(CreditSettlementValidator.SourceBillIsInCreditStatus(apiEntity,
                    context.GetInvoiceBalance,
                    JSonPath.PathFor<CreditSettlement, InvoiceLink>(cs => cs.CreditFromInvoice)))
                .Concat(InvoiceValidator.NonNullContactMatchInvoiceContact(apiEntity.Customer,
                    apiEntity.CreditFromInvoice,
                    context.GetCardByBusinessEventUid,
                    context.GetCardId(),
                    JSonPath.PathFor<CreditSettlement, InvoiceLink>(cs => cs.CreditFromInvoice)))
                .Concat(CreditSettlementValidator.CreditSettlementIsNotForeign(context,
                    JSonPath.PathFor<CreditSettlement, InvoiceLink>(cs => cs.CreditFromInvoice)));

            // Per-line checks are added only when there are lines; each uses the lambda's index i
            // so a fault is reported at a path such as Lines[2].Sale.UID.
            return apiEntity.Lines.IsEmpty() ? validationResults :
                validationResults.Concat(apiEntity.Lines.SelectMany((l, i) =>
                {
                    switch (l.Type)
                    {
                        case ContractCreditSettlementLineType.SalesInvoice:
                            // For an invoice line the generic exists-check is given the invoice
                            // lookup, so an unknown sale UID is reported against that line.
                            return ContactValidator.ValidateNonNullCardExists(l.Sale,
                                g => context.GetInvoiceId(g),
                                JSonPath.PathFor<CreditSettlement, Guid>(cs => cs.Lines[i].Sale.UID));

                        case ContractCreditSettlementLineType.SalesOrder:
                            return ContactValidator.ValidateNonNullCardExists(l.Sale,
                                g =>
                                {
                                    var dto = context.GetSaleOrderDto(g);
                                    // The order lookup yields a DTO, so the check gets its
                                    // RecordId when found and null when not, which the validator
                                    // then reports as missing.
                                    return dto.Maybe(t => (int?)t.RecordId, default(int?));
                                },
                                JSonPath.PathFor<CreditSettlement, Guid>(cs => cs.Lines[i].Sale.UID));

                        default:
                            // Repeat with a count of 1 wraps the single error in a sequence so it
                            // fits the SelectMany that flattens all line results.
                            return Enumerable.Repeat(new ValidationResult(ValidationErrorCodes.InvalidPropertyValue,
                                JSonPath.PathFor<CreditSettlement, CreditSettlementLineType>(cs => cs.Lines[i].Type),
                                Severity.Error, "Invalid line type: " + l.Type.ToString()), 1);
                    }
                }));
        }
    }
}

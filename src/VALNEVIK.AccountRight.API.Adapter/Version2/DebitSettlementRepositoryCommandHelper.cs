/*
 * Turns an API debit settlement into a settle-purchase-return event that applies money from a
 * supplier bill against bills or purchase orders, and saves it through the apply-to-purchase
 * container service. Both insert paths first call MapApiEntityToContainer, which validates the
 * request and throws before building anything. It then copies the source bill's card, category,
 * account and currency onto the new event and adds one line per request line. After processing,
 * the saved event's UID is read from the returned container; one overload returns that Guid, the
 * other reloads the entity through a caller-supplied lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class DebitSettlementRepositoryCommandHelper : CommandHelperBase4<ISettlePurchaseReturnEvent, DebitSettlement, IIntSettlePurchaseReturnEventService, ICommandContext>
    {
        public DebitSettlementRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Returns whatever getEntityFromSurrogateKeyFunc yields for the new event's UID, not
        /// apiEntity itself; newItemFactory and args are not used here.
        /// </summary>
        protected override DebitSettlement InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, DebitSettlement apiEntity, OperationContext context, Func<IApiCompanyFile, string, DebitSettlement> getEntityFromSurrogateKeyFunc, Func<IIntSettlePurchaseReturnEventService, ISettlePurchaseReturnEvent> newItemFactory = null, params object[] args)
        {
            var container = ProfileOperation(() => MapApiEntityToContainer(apiCompanyFile, apiEntity), "InsertInternal=>MapApiEntityToContainer");
            var containerService = apiCompanyFile.CreateService<IApplyToPurchaseContainerService>();
            IApplyToPurchaseContainer result = null;
            // The out parameter assigns result inside the lambda, so result stays null until
            // ProcessContainerApplyToPurchase has run; the next step reads SettleEvent from it.
            ProfileOperation(() => containerService.ProcessContainerApplyToPurchase(container, out result), "InsertInternal=>ProcessContainerApplyToPurchase");
            var surrogateKey = GetUidFromAggregate(result.SettleEvent);
            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, surrogateKey.ToString()), "InsertInternal=>getEntityFromSurrogateKeyFunc");
        }

        /// <summary>
        /// Same flow as the other overload, but returns only the UID; reading Value on the nullable
        /// Guid throws InvalidOperationException if the processed event carries no UID.
        /// </summary>
        protected override Guid InsertInternal(ApiCompanyFile apiCompanyFile, DebitSettlement apiEntity, OperationContext context, Func<IIntSettlePurchaseReturnEventService, ISettlePurchaseReturnEvent> newItemFactory = null, params object[] args)
        {
            var container = ProfileOperation(() => MapApiEntityToContainer(apiCompanyFile, apiEntity), "InsertInternal=>MapApiEntityToContainer");
            var containerService = apiCompanyFile.CreateService<IApplyToPurchaseContainerService>();
            IApplyToPurchaseContainer result = null;
            ProfileOperation(() => containerService.ProcessContainerApplyToPurchase(container, out result), "InsertInternal=>ProcessContainerApplyToPurchase");
            return GetUidFromAggregate(result.SettleEvent).Value;
        }

        internal IApplyToPurchaseContainer MapApiEntityToContainer(ApiCompanyFile apiCompanyFile, DebitSettlement apiEntity)
        {
            // The data context supplies the lookups (card, bill id, bill balance, order id) that
            // both validation and mapping use.
            var context = new DebitSettlementDataContext(apiCompanyFile, CommandContext, apiEntity);
            // ToArray runs the lazy validator chain once, so Any and the exception see the same
            // results without evaluating the validators twice.
            var validationResults = Validate(context, apiEntity).ToArray();
            if (validationResults.Any())
            {
                // All failures are thrown together, so the caller gets every header and line
                // problem in one exception.
                throw new ValidationException(validationResults);
            }
            // Value is read without a check because the NonNullBillExists validation has already
            // rejected a bill UID that does not resolve.
            var bill = apiCompanyFile.CreateService<IPurchaseEventService>().GetItemById(context.GetBillId(apiEntity.DebitFromBill.UID).Value);
            var settlePurchasedReturnEventService = apiCompanyFile.CreateService<ISAPISettlePurchaseReturnEventService>();
            // The new event is created from the bill, which becomes the source of the debit being
            // applied.
            var settlePurchasedReturn = settlePurchasedReturnEventService.GetNewItem(bill);
            settlePurchasedReturn.DateOccurred = apiEntity.Date;
            var card = context.GetCardByBusinessEventUid(apiEntity.DebitFromBill.UID);
            // A memo that is null or only whitespace falls back to the card name and bill number;
            // for example, memo "  " with card "X" and bill "00012" gives "X: Debit from 00012".
            settlePurchasedReturn.Memo = apiEntity.Memo
                .Maybe(a => a.Trim().NullIfWhiteSpace(), (string)null)
                ?? card.FullName + ": Debit from " + bill.EventId;
            // Number follows the same trim-and-blank rule; when it is blank, the service's next
            // event id is used instead.
            settlePurchasedReturn.EventId = apiEntity.Number
                .Maybe(a => a.Trim().NullIfWhiteSpace(), (string)null)
                ?? settlePurchasedReturnEventService.GetNextEventId();
            // The header fields are copied from the bill so the settlement carries the bill's
            // supplier, account and currency rate.
            settlePurchasedReturn.CardId = bill.CardId;
            settlePurchasedReturn.CategoryId = bill.CategoryId;
            settlePurchasedReturn.AccountId = bill.AccountId;
            settlePurchasedReturn.ForeignCurrencyId = bill.ForeignCurrencyId;
            settlePurchasedReturn.ForeignCurrencyCode = bill.ForeignCurrencyCode;
            settlePurchasedReturn.CurrencyExchangeRate = bill.CurrencyExchangeRate;

            // Looked up once and put on every line; it is an int?, so a null id is passed through
            // to the lines unchanged.
            var accountId = CommandContext.DefaultAccountHelper.GetTradeCreditorsAccountId(apiCompanyFile);
            var lines = new List<ISettlePurchaseReturnEventLineBase>();
            apiEntity.Lines.ForEach(line =>
            {
                // Only the two listed line types produce a line; any other type adds nothing.
                switch (line.Type)
                {
                    case DebitSettlementLineType.PurchasedItem:
                        lines.Add(GetPurchaseEventLine(context, settlePurchasedReturnEventService, line, accountId));
                        break;
                    case DebitSettlementLineType.PurchaseOrder:
                        lines.Add(GetPurchaseOrderLine(context, settlePurchasedReturnEventService, line, accountId));
                        break;
                }
            });
            lines.ForEach(settlePurchasedReturn.Lines.Add);

            return new ApplyToPurchaseContainer
            {
                SettleEvent = settlePurchasedReturn
            };
        }

        /// <summary>
        /// Builds a line that applies AmountApplied to a bill, resolving the purchase event id from
        /// the line's UID; Value throws if that UID does not resolve to a bill.
        /// </summary>
        private static ISettlePurchaseReturnToPurchaseEventLine GetPurchaseEventLine(DebitSettlementDataContext context, ISAPISettlePurchaseReturnEventService settleReturnService, DebitSettlementLine line, int? tradeCreditorAccountId)
        {
            var settlePurchasedReturnToPurchasedEventLine = settleReturnService.GetNewPurchaseEventLine();
            settlePurchasedReturnToPurchasedEventLine.AccountId = tradeCreditorAccountId;
            settlePurchasedReturnToPurchasedEventLine.Amount.Value = line.AmountApplied;
            settlePurchasedReturnToPurchasedEventLine.PurchaseEventId = context.GetBillId(line.Purchase.UID).Value;
            return settlePurchasedReturnToPurchasedEventLine;
        }

        /// <summary>
        /// Same as GetPurchaseEventLine but for purchase orders, resolving the id through
        /// GetOrderId.
        /// </summary>
        private static ISettlePurchaseReturnToPurchaseOrderLine GetPurchaseOrderLine(DebitSettlementDataContext context, ISAPISettlePurchaseReturnEventService settleReturnService, DebitSettlementLine line, int? tradeCreditorAccountId)
        {
            var settlePurchasedReturnToPurchaseOrderLine = settleReturnService.GetNewPurchaseOrderLine();
            settlePurchasedReturnToPurchaseOrderLine.AccountId = tradeCreditorAccountId;
            settlePurchasedReturnToPurchaseOrderLine.Amount.Value = line.AmountApplied;
            settlePurchasedReturnToPurchaseOrderLine.PurchaseOrderId = context.GetOrderId(line.Purchase.UID).Value;
            return settlePurchasedReturnToPurchaseOrderLine;
        }

        /// <summary>
        /// Concat keeps the whole chain lazy, so no validator runs until the caller enumerates the
        /// result. Each result is tagged with a JSON path to the request field at fault. The
        /// supplier check's lookup ignores its guid argument and always uses context.GetCardId().
        /// </summary>
        private static IEnumerable<ValidationResult> Validate(DebitSettlementDataContext context, DebitSettlement apiEntity)
        {
            var result = Enumerable.Empty<ValidationResult>()
                .Concat(ContactValidator.ValidateNonNullCardExists(apiEntity.Supplier,
                    guid => context.GetCardId(), JSonPath.PathFor<DebitSettlement, Guid>(ds => ds.Supplier.UID)))
                .Concat(BillValidator.NonNullBillExists(apiEntity.DebitFromBill, 
                    context.GetBillId, JSonPath.PathFor<DebitSettlement, Guid>(ds => ds.DebitFromBill.UID)))
                .Concat(DebitSettlementValidator.NonZeroTotalAmountApplied(apiEntity,
                    JSonPath.PathFor<DebitSettlement, IEnumerable<DebitSettlementLine>>(ds => ds.Lines)))
                .Concat(DebitSettlementValidator.SufficientBillAmountToSettleTotalAppliedAmount(apiEntity,
                    context.GetBillBalance, JSonPath.PathFor<DebitSettlement, IEnumerable<DebitSettlementLine>>(ds => ds.Lines)))
                .Concat(DebitSettlementValidator.SourceBillIsInDebitStatus(apiEntity, 
                    context.GetBillBalance, JSonPath.PathFor<DebitSettlement, BillLink>(ds => ds.DebitFromBill)))
                .Concat(BillValidator.NonNullContactMatchBillContact(context.GetCardId(), apiEntity.DebitFromBill, context.GetCardByBusinessEventUid,
                    JSonPath.PathFor<DebitSettlement, SupplierLink>(ds => ds.Supplier), "Supplier on debit settlement must match supplier on Bill"))
                .Concat(DebitSettlementValidator.ForeignDebitNote(apiEntity, 
                    context.IsForeignDebitNote, JSonPath.PathFor<DebitSettlement, BillLink>(ds => ds.DebitFromBill)))
                ;

            // With no lines, only header results are returned; the NonZeroTotalAmountApplied check
            // is the one that can flag an empty request.
            var enumerable = apiEntity.Lines.ToArray();
            if (enumerable.IsEmpty())
            {
                return result;
            }

            // The index goes into each line's JSON path, so a fault on the third line is reported
            // at Lines index 2.
            var lineResults = enumerable.SelectMany((line, index) => ValidateLine(line, context, JSonPath.PathFor<DebitSettlement, DebitSettlementLine>(ds => ds.Lines, index, li => li)));
            return result.Concat(lineResults);
        }
    }
}

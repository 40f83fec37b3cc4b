/*
 * Turns a V2 debit refund request into a Huxley receive-refund event that pays out the debit
 * balance left on a supplier bill. MapApiEntityToHuxleyAggregate builds one DependantData of
 * lookup delegates for the company file and request, runs Validate over it, and throws before
 * touching the aggregate if any result is returned. The validators and the mapping code share that
 * same DependantData, so the bill's business event, supplier card and linked accounts all come
 * from one set of functions. Checks that read the bill's business event run only once it has been
 * found.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using V2 = VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using HuxleyEntity = VALNEVIK.Huxley.API.Entities.IReceiveRefundEvent;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;
    public partial class DebitRefundRepositoryCommandHelper :
        CommandHelperBase4<HuxleyEntity, V2.DebitRefund, IReceiveRefundEventService, ICommandContext>
    {
        public DebitRefundRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Validation happens before the base mapping, so an invalid request never reaches the
        /// aggregate.
        /// </summary>
        public override HuxleyEntity MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, V2.DebitRefund apiEntity,
            HuxleyEntity huxleyAggregate, params object[] args)
        {
            var context = new DependantData(apiCompanyFile, CommandContext, apiEntity);

            var errors = Validate(apiEntity, context).ToList();
            if (errors.Any())
            {
                // Every collected result is thrown together, not just the first, so the caller
                // sees all problems at once.
                throw new ValidationException(errors);
            }

            huxleyAggregate = base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
            // When the request gives no Account, the refund goes to the company's Undeposited
            // Funds default account.
            huxleyAggregate.AccountId = apiEntity.Account.Maybe(a => context.GetAccountId(a.UID), context.GetDefaultAccountId(DefaultAccountSettingType.UndepositedFunds));

            // The bill's card is used only to build the default memo below.
            var controlCard = CommandContext.SurrogateKeyHelper.GetBusinessEventCard(apiCompanyFile, apiEntity.Bill.UID);
            // The card comes from the bill's business event, not from the request's Supplier.
            // Validation has already rejected a supplier that differs from the bill's supplier.
            huxleyAggregate.CardId = context.GetBusinessEvent().CardId;
            huxleyAggregate.DateOccurred = apiEntity.Date;
            huxleyAggregate.EventId = apiEntity.Number.Maybe(a => a.Trim().NullIfWhiteSpace());
            // A blank or whitespace memo falls back to a generated text made from the bill card's
            // full name and the bill's event id.
            huxleyAggregate.Memo = apiEntity.Memo.Maybe(a => a.Trim().NullIfWhiteSpace()) ?? $"{controlCard.FullName}: Debit from {context.GetBusinessEvent().EventId}";
            var service = apiCompanyFile.CreateService<IReceiveRefundEventService>();
            // Payment details are set only when a payment method is given. If the method cannot be
            // resolved, PaymentMethodId becomes 0.
            if (apiEntity.PaymentMethod != null)
            {
                var paymentMethodSetting = service.GetNewPaymentDetails();
                paymentMethodSetting.PaymentMethodId = context.GetPaymentMethodId(apiEntity.PaymentMethod) ?? default(int);
                huxleyAggregate.PaymentBankingDetails = paymentMethodSetting;
            }
            // The single event line ties the refund to the bill's record and posts the amount
            // against the Liability Account Tracking Payables linked account.
            var eventAllocation = service.GetNewEventLine();
            eventAllocation.PurchaseEventId = context.GetBusinessEvent().RecordId;
            eventAllocation.AccountId = context.GetTrackingPayablesAccountId();
            eventAllocation.Amount.Value = apiEntity.Amount;
            // Existing lines are cleared so the aggregate ends up with exactly this one allocation
            // line.
            huxleyAggregate.Lines.Clear();
            huxleyAggregate.Lines.Add(eventAllocation);
            return huxleyAggregate;
        }

        /// <summary>
        /// The first group of checks does not read the bill's business event. If no event is found,
        /// the method returns early, because every later check dereferences it.
        /// GetAndValidatePurchaseEvent has already reported that case.
        /// </summary>
        private static IEnumerable<ValidationResult> Validate(V2.DebitRefund apiEntity, DependantData context)
        {
            var resultEntity = Enumerable.Empty<ValidationResult>()
                .Concat(ContactValidator.ValidateNonNullCardExists(apiEntity.Supplier, g => context.GetCardId(), JSonPath.PathFor<V2.DebitRefund,Guid>(r => r.Supplier.UID)))
                .Concat(PaymentMethodValidator.ValidatePaymentMethod(apiEntity.PaymentMethod, context.GetPaymentMethodId, JSonPath.PathFor<V2.DebitRefund, string>(r => r.PaymentMethod)))
                .Concat(DepositToAccountValidator.Validate(apiEntity, () => context.GetDefaultAccountId(DefaultAccountSettingType.UndepositedFunds), context.GetAccountId, JSonPath.PathFor<V2.DebitRefund, V2.AccountLink>(r=>r.Account)))
                .Concat(GetAndValidateLiabilityAccountTrackingPayables(context))
                .Concat(GetAndValidatePurchaseEvent(context))
             .ToList();

            if (context.GetBusinessEvent() == null)
            {
                return resultEntity.ToArray();
            }

            resultEntity = resultEntity
                .Concat(ValidateBillIsDebitNote(context))
                .Concat(ValidateBillIsNotForeign(context))
                .Concat(ValidateOverRefund(apiEntity, context))
                .Concat(ValidateSupplierAndBillSupplierMismatch(apiEntity, context))
                .ToList();
            return resultEntity.ToArray();
        }

        private static IEnumerable<ValidationResult> ValidateBillIsDebitNote(DependantData context)
        {
            // A bill in debit has a negative balance due. For example, -150 passes, while 0 or 25
            // is rejected.
            if (context.GetBusinessEvent().BalanceDue >= 0.0M)
            {
                yield return ValidationErrorCodes.DebitRefundBillNotInDebit
                                                .AsError()
                                                .WithMessage("Bill used on debit refund must be in debit status")
                                                .AndDetails(JSonPath.PathFor<V2.DebitRefund, V2.BillLink>(r => r.Bill))
                                                .WithSeverity(Severity.Error)
                                                .AsResult();
            }
        }
        private static IEnumerable<ValidationResult> ValidateBillIsNotForeign(DependantData context)
        {
            // Any bill with a foreign currency id is rejected.
            if (context.GetBusinessEvent().ForeignCurrencyId != null)
            {
                var errorCode = ValidationErrorCodes.DebitRefundCannotAcceptForeignBillOnARegion;
                yield return new ValidationResult(Error.CreateError((int)errorCode, null, errorCode.ToMessage(), "ForeignBill", Severity.Error, ((int)errorCode).ToString(), "400"));
            }
        }

        private static IEnumerable<ValidationResult> ValidateOverRefund(V2.DebitRefund apiEntity, DependantData context)
        {
            // The refund is compared with the size of the debit. With BalanceDue -150, an Amount
            // of 150 passes and 200 is rejected.
            if (apiEntity.Amount > Math.Abs(context.GetBusinessEvent().BalanceDue))
            {
                yield return ValidationErrorCodes.CreateCreditRefundBalanceDueExceeds
                                                .AsError()
                                                .WithMessage("Debit Refund amount must be less than or equal to the debit on the Bill")
                                                .AndDetails(JSonPath.PathFor<V2.DebitRefund, decimal>(r=>r.Amount))
                                                .WithSeverity(Severity.Error)
                                                .AsResult();
            }
        }

        private static IEnumerable<ValidationResult> ValidateSupplierAndBillSupplierMismatch(V2.DebitRefund apiEntity, DependantData context)
        {
            // This check is skipped when the supplier card could not be resolved, because the
            // contact validator reports that case.
            if (context.GetCardId() != null && context.GetBusinessEvent().CardId != context.GetCardId())
            {
                yield return ValidationErrorCodes.DebitRefundSupplierNotForBill
                                                .AsError()
                                                .WithMessage("Supplier on debit refund must match supplier on Bill")
                                                .AndDetails(JSonPath.PathFor<V2.DebitRefund, V2.SupplierLink>(r => r.Supplier))
                                                .WithSeverity(Severity.Error)
                                                .AsResult();
            }
        }

        private static IEnumerable<ValidationResult> GetAndValidatePurchaseEvent(DependantData context)
        {
            if (context.GetBusinessEvent() == null)
            {
                // A bill UID that yields no business event is reported against Bill.UID.
                yield return new ValidationResult(ValidationErrorCodes.DebitRefundBillIsWrongType, JSonPath.PathFor<V2.DebitRefund, Guid>(r => r.Bill.UID), Severity.Error);
            }
        }

        private static IEnumerable<ValidationResult> GetAndValidateLiabilityAccountTrackingPayables(DependantData context)
        {
            // Mapping needs this linked account for the event line, so a missing setting is
            // reported as an error here.
            if (context.GetTrackingPayablesAccountId() == null)
            {
                yield return
                    ValidationErrorCodes
                        .LiabilityAccountTrackingPayablesNotSet
                        .AsError()
                        .WithMessage("The Liability Account Tracking Payables linked account has not been set.")
                        .WithSeverity(Severity.Error)
                        .AsResult();
            }
        }

        /// <summary>
        /// Holds the lookups for one request as delegates wrapped in Extensions.Memoize, so the
        /// validators and the mapping call the same functions.
        /// </summary>
        private class DependantData
        {
            public Func<int?> GetCardId { get; private set; }
            public Func<string, int?> GetPaymentMethodId { get; private set; }
            public Func<Guid, int?> GetAccountId { get; private set; }
            public Func<DefaultAccountSettingType, int?> GetDefaultAccountId { get; private set; }
            public Func<int?> GetTrackingPayablesAccountId { get; private set; }

            public Func<BusinessEventDto> GetBusinessEvent { get; private set; }

            public DependantData(ApiCompanyFile companyFile, ICommandContext commandContext, V2.DebitRefund entity)
            {
                // Resolves the supplier card by UID and DisplayID, limited to supplier cards.
                GetCardId = Extensions.Memoize(() => commandContext.SurrogateKeyHelper.GetCardId(companyFile, entity.Supplier.UID, entity.Supplier.DisplayID, CardType.eSupplier));
                GetPaymentMethodId = Extensions.Memoize((string a) => commandContext.SurrogateKeyHelper.GetPaymentMethodId(companyFile, a));
                // Fetches the key map for the request's Account UID, or the default Guid when
                // Account is null, and then maps the Guid passed in.
                GetAccountId = Extensions.Memoize((Guid a) => commandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile, new[] { entity.Account.Maybe(b => b.UID, default(Guid)) }).Map(a));
                GetDefaultAccountId = Extensions.Memoize((DefaultAccountSettingType a) => commandContext.DefaultAccountHelper.GetDefaultAccountId(companyFile, a));
                // Built on GetDefaultAccountId, so it goes through the same delegate as the
                // Undeposited Funds lookup.
                GetTrackingPayablesAccountId = Extensions.Memoize(() => GetDefaultAccountId(DefaultAccountSettingType.LiabilityAccountTrackingPayables));
                // Takes the first business event returned for the bill UID, or null when none is
                // found.
                GetBusinessEvent = Extensions.Memoize(() => commandContext.SurrogateKeyHelper.GetBusinessEventDtos(companyFile, new[] { entity.Bill.UID }).Select(k => k.Value).FirstOrDefault());
            }
        }
    }
}

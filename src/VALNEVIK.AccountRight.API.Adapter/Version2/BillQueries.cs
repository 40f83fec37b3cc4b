/*
 * Builds LLBLGen QuerySpec queries for bills, each starting from the PurchaseBill filter and
 * narrowed by the caller's predicates, ANDed on in order. The odataJoins delegate receives the
 * factory and the join built so far and returns the operand to continue with, so the caller's
 * joins land in the same FROM clause as the fixed ones. Balance due and status are computed in SQL
 * from the cached, applied and allocated amounts. Event properties are left-joined once per
 * property name, with that name as alias, which is how PropertyValue reaches them. All three
 * methods return queries without running them.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The queries of bills (BusinessEvent rows of type Bill) that the bill query helpers read: the bills, their lines with
    /// their tax, and their last payment dates.
    /// </summary>
    internal static class BillQueries
    {
        /// <summary>
        /// PurchaseOrder is joined under this alias, so each of its fields in the projection must
        /// carry SetObjectAlias with the same name.
        /// </summary>
        private const string AliasPurchaseOrder = "alias_purchaseOrder";

        /// <summary>
        /// Every query here applies this filter; in LastPaymentDates it constrains the unaliased
        /// BusinessEvent, which is the bill, not the payment.
        /// </summary>
        public static readonly IPredicate PurchaseBill = BusinessEventFields.Type == (int)BusinessEventOfType.Bill;

        /// <summary>
        /// The bills that pass the predicates, with their supplier, terms, shipping method, the order they were made from
        /// and the properties kept as event properties (tax inclusive and layout); odataJoins adds the joins the OData
        /// filter needs.
        /// </summary>
        public static DynamicQuery<BillQueryDto> Bills(Func<QueryFactory, IJoinOperand, IJoinOperand> odataJoins, params IPredicate[] predicates)
        {
            var factory = new QueryFactory();
            // Balance due is (amount + tax) - (applied - allocated): 100 + 10 with 50 applied and
            // nothing allocated leaves 60. The same expression is repeated on foreign columns and
            // inside the status CASE, so the three must change together.
            var balanceDue = new DbFunctionCall("({0} + {1}) - ({2} - {3})", new object[]
            {
                BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount, BusinessEventFields.AppliedAmount, BusinessEventFields.AllocatedAmount
            });
            // The foreign balance uses the same formula on the foreign columns, while the status
            // below is worked out from the local amounts only.
            var balanceDueForeign = new DbFunctionCall("({0} + {1}) - ({2} - {3})", new object[]
            {
                BusinessEventFields.CachedAmountForeign, BusinessEventFields.CachedTaxAmountForeign, BusinessEventFields.AppliedAmountForeign, BusinessEventFields.AllocatedAmountForeign
            });
            // The status reads the same balance: 0 gives Closed, above 0 gives Open and below 0
            // gives Debit. Under SQL rules a NULL in any of the four terms makes both comparisons
            // unknown, so the row falls through to Debit.
            var status = new DbFunctionCall("CASE WHEN (({0} + {1}) - ({2} - {3})) = 0 THEN 'Closed' WHEN (({0} + {1}) - ({2} - {3})) > 0 THEN 'Open' ELSE 'Debit' END", new object[]
            {
                BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount, BusinessEventFields.AppliedAmount, BusinessEventFields.AllocatedAmount
            });

            // Every join is a left join, so a bill with no card, terms, shipping method, source
            // order or property row is still returned, with nulls in those columns. Each
            // JoinProperty call adds its own join, aliased by the property key.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .LeftJoin(factory.Card).On(BusinessEventFields.CardId == CardFields.RecordId)
                    .LeftJoin(factory.Term).On(BusinessEventFields.TermsId == TermFields.RecordId)
                    .LeftJoin(factory.ShippingMethod).On(BusinessEventFields.ShippingMethodId == ShippingMethodFields.RecordId)
                    .LeftJoin(factory.PurchaseOrder.As(AliasPurchaseOrder)).On(BusinessEventFields.SourcePurchaseOrderId == PurchaseOrderFields.RecordId.SetObjectAlias(AliasPurchaseOrder))
                    .Call(x => JoinProperty(factory, x, EventPropertyKeys.IsTaxInclusiveOnScreen))
                    .Call(x => JoinProperty(factory, x, EventPropertyKeys.Layout))
                    .Call(x => odataJoins(factory, x)))
                .Select(() => new BillQueryDto
                {
                    RecordId = BusinessEventFields.RecordId.ToValue<int>(),
                    UID = BusinessEventFields.Uid.ToValue<Guid>(),
                    Description = BusinessEventFields.Description.ToValue<string>(),
                    DateOccurred = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    ReferenceForCard = BusinessEventFields.ReferenceForCard.ToValue<string>(),
                    Address = BusinessEventFields.Address.ToValue<string>(),
                    ChangeCtr = BusinessEventFields.ChangeCtr.ToValue<byte[]>(),
                    Comment = BusinessEventFields.Comment.ToValue<string>(),
                    PromisedDate = BusinessEventFields.PromisedDate.ToValue<DateTime?>(),
                    Memo = BusinessEventFields.Memo.ToValue<string>(),
                    DeliveryIntention = BusinessEventFields.DeliveryIntention.ToValue<int>(),
                    CachedAmount = BusinessEventFields.CachedAmount.ToValue<decimal?>(),
                    CachedAmountForeign = BusinessEventFields.CachedAmountForeign.ToValue<decimal?>(),
                    CachedTaxAmount = BusinessEventFields.CachedTaxAmount.ToValue<decimal?>(),
                    CachedTaxAmountForeign = BusinessEventFields.CachedTaxAmountForeign.ToValue<decimal?>(),
                    AppliedAmount = BusinessEventFields.AppliedAmount.ToValue<decimal?>(),
                    AppliedAmountForeign = BusinessEventFields.AppliedAmountForeign.ToValue<decimal?>(),
                    AllocatedAmount = BusinessEventFields.AllocatedAmount.ToValue<decimal?>(),
                    AllocatedAmountForeign = BusinessEventFields.AllocatedAmountForeign.ToValue<decimal?>(),
                    BalanceDueAmount = new EntityField2("BalanceDue", balanceDue).ToValue<decimal?>(),
                    BalanceDueAmountForeign = new EntityField2("BalanceDueForeign", balanceDueForeign).ToValue<decimal?>(),
                    LayoutValue = PropertyValue(EventPropertyKeys.Layout).ToValue<int?>(),
                    ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                    ChargeForLatePayment = TermFields.ChargeForLatePayment.ToValue<double?>(),
                    DiscountForEarlyPayment = TermFields.DiscountForEarlyPayment.ToValue<double?>(),
                    NumberOfDaysForDiscount = TermFields.NumberOfDaysForDiscount.ToValue<int?>(),
                    NumberOfDaysForBalanceDue = TermFields.NumberOfDaysForBalanceDue.ToValue<int?>(),
                    PaymentType = TermFields.PaymentType.ToValue<short?>(),
                    IsTaxInclusive = PropertyValue(EventPropertyKeys.IsTaxInclusiveOnScreen).ToValue<bool?>(),
                    CategoryId = BusinessEventFields.CategoryId.ToValue<int?>(),
                    IsReportable = BusinessEventFields.TaxablePaymentsReporting.ToValue<bool?>(),
                    BillStatus = new EntityField2("BillStatus", status).ToValue<PurchaseStatus>(),
                    SourcePurchaseOrderUid = PurchaseOrderFields.Uid.SetObjectAlias(AliasPurchaseOrder).ToValue<Guid?>(),
                    SourcePurchaseOrderNumber = PurchaseOrderFields.Description.SetObjectAlias(AliasPurchaseOrder).ToValue<string>(),
                    SupplierLinkDto = new CardLinkDto
                    {
                        UID = CardFields.Uid.ToValue<Guid?>(),
                        Name = CardFields.Name.ToValue<string>(),
                        Name2 = CardFields.Name2.ToValue<string>(),
                        Company = CardFields.CompanyName.ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.ToValue<string>()
                    },
                    CurrencyId = BusinessEventFields.ForeignCurrencyId.ToValue<int?>(),
                    CurrencyExchangeRate = BusinessEventFields.CurrencyExchangeRate.ToValue<decimal?>()
                })
                .Where(PurchaseBill);
            // Extra predicates are ANDed after the bill filter in the order given; with none, the
            // query returns every bill.
            foreach (var predicate in predicates)
                query.AndWhere(predicate);
            return query;
        }

        /// <summary>The lines of the bills that pass the predicates, a row per tax component of each line.</summary>
        public static DynamicQuery<BillLineQueryDto> Lines(Func<QueryFactory, IJoinOperand, IJoinOperand> odataJoins, params IPredicate[] predicates)
        {
            var factory = new QueryFactory();
            // Lines reach their bill through ParentId. Tax transactions and their components are
            // left-joined, so a line without tax gives one row with null tax, and a line with two
            // components gives two rows repeating the line fields. Summing TaxAmount by
            // LineRecordId gives the line's tax, and ordering by bill then line number keeps each
            // line's rows together.
            var query = factory.Create()
                .From(factory.BusinessEventLine
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.TaxTransaction).On(TaxTransactionFields.BusinessEventLineId == BusinessEventLineFields.RecordId)
                    .LeftJoin(factory.TaxTransactionComponent).On(TaxTransactionComponentFields.TaxTransactionId == TaxTransactionFields.RecordId)
                    .Call(x => odataJoins(factory, x)))
                .Select(() => new BillLineQueryDto
                {
                    RecordId = BusinessEventFields.RecordId.ToValue<int>(),
                    LineRecordId = BusinessEventLineFields.RecordId.ToValue<int>(),
                    Type = BusinessEventLineFields.Type.ToValue<int>(),
                    Amount = BusinessEventLineFields.Amount.ToValue<decimal?>(),
                    AmountForeign = BusinessEventLineFields.AmountForeign.ToValue<decimal?>(),
                    TaxAmount = TaxTransactionComponentFields.Amount.ToValue<decimal?>(),
                    TaxAmountForeign = TaxTransactionComponentFields.AmountForeign.ToValue<decimal?>(),
                    TaxCodeId = TaxTransactionFields.TaxCodeId.ToValue<int?>(),
                    LineNumber = BusinessEventLineFields.LineNumber.ToValue<int>(),
                    ChangeCtr = BusinessEventLineFields.ChangeCtr.ToValue<byte[]>(),
                    Description = BusinessEventLineFields.Description.ToValue<string>(),
                    JobId = BusinessEventLineFields.JobId.ToValue<int?>(),
                    ItemId = BusinessEventLineFields.ItemId.ToValue<int?>(),
                    LocationId = BusinessEventLineFields.LocationId.ToValue<int?>(),
                    UnitAmount = BusinessEventLineFields.UnitAmount.ToValue<decimal?>(),
                    UnitAmountForeign = BusinessEventLineFields.UnitAmountForeign.ToValue<decimal?>(),
                    UnitAmountInclusive = BusinessEventLineFields.UnitAmountInclusive.ToValue<decimal?>(),
                    UnitAmountInclusiveForeign = BusinessEventLineFields.UnitAmountInclusiveForeign.ToValue<decimal?>(),
                    UnitOfMeasure = BusinessEventLineFields.UnitOfMeasure.ToValue<string>(),
                    UnitCount = BusinessEventLineFields.UnitCount.ToValue<decimal?>(),
                    DiscountPercent = BusinessEventLineFields.DiscountPercent.ToValue<decimal?>(),
                    AccountId = BusinessEventLineFields.AccountId.ToValue<int?>(),
                    Date = BusinessEventLineFields.Date.ToValue<DateTime?>()
                })
                .Where(PurchaseBill)
                .OrderBy(BusinessEventFields.RecordId.Ascending(), BusinessEventLineFields.LineNumber.Ascending());
            foreach (var predicate in predicates)
                query.AndWhere(predicate);
            return query;
        }

        /// <summary>The date of the last supplier payment of each bill that passes the predicates.</summary>
        public static DynamicQuery<KeyValuePair<int, DateTime>> LastPaymentDates(Func<QueryFactory, IJoinOperand, IJoinOperand> odataJoins, params IPredicate[] predicates)
        {
            // The bill is the unaliased BusinessEvent. The payment is a second BusinessEvent under
            // this alias, reached as the parent of lines whose PurchaseEventId points at the bill.
            const string payment = "alias_payment";
            var factory = new QueryFactory();
            // MAX over the payment's DateOccurred, grouped by the bill's RecordId, gives one row
            // per bill.
            var lastPayment = new DbFunctionCall("MAX({0})", BusinessEventFields.DateOccurred.SetObjectAlias(payment));
            // The inner joins drop bills that no PaySupplier line points at, so an unpaid bill has
            // no entry rather than a null date.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .InnerJoin(factory.BusinessEventLine).On(BusinessEventLineFields.PurchaseEventId == BusinessEventFields.RecordId)
                    .InnerJoin(factory.BusinessEvent.As(payment)).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId.SetObjectAlias(payment))
                    .Call(x => odataJoins(factory, x)))
                .Select(() => new KeyValuePair<int, DateTime>(BusinessEventFields.RecordId.ToValue<int>(), new EntityField2("LastPayment", lastPayment).ToValue<DateTime>()))
                .Where(PurchaseBill.And(BusinessEventFields.Type.SetObjectAlias(payment) == (int)BusinessEventOfType.PaySupplier))
                .GroupBy(BusinessEventFields.RecordId);
            // These predicates go into the WHERE clause, so they filter the rows being aggregated,
            // not the groups.
            foreach (var predicate in predicates)
                query.AndWhere(predicate);
            return query;
        }

        /// <summary>The value of the bill's event property of the name (the alias of its join is the name).</summary>
        internal static EntityField2 PropertyValue(string name) => EventPropertyFields.ValueInt.SetObjectAlias(name);

        /// <summary>
        /// The join condition matches both the bill id and the property name, so each alias sees
        /// only its own property's row, and the left join gives null when the bill lacks that
        /// property. PropertyValue reads ValueInt, so the IsTaxInclusiveOnScreen flag is converted
        /// to bool? from its integer value.
        /// </summary>
        private static IJoinOperand JoinProperty(QueryFactory factory, IJoinOperand operand, string name)
            => operand.LeftJoin(factory.EventProperty.As(name))
                .On(EventPropertyFields.BusinessEventId.SetObjectAlias(name) == BusinessEventFields.RecordId & EventPropertyFields.Name.SetObjectAlias(name) == name);
    }
}

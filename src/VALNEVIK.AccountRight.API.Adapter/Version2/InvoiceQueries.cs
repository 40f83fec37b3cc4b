/*
 * Builds LLBLGen QuerySpec queries over business events that are restricted to sale invoices, for
 * the invoice query helpers to run. Every public builder starts from a fresh QueryFactory, joins
 * the tables it needs, hands that join chain to the caller's odataJoins callback last, projects
 * rows into a DTO, filters on SaleInvoice and then ANDs each extra predicate in turn. The helpers
 * pass their filter predicate and, for some reads, a predicate on invoice ids, and they wrap the
 * returned query with their OData where filter. Event properties are read through one aliased left
 * join per property name, which JoinProperty builds and PropertyValue reads.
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
    /// The queries of sale invoices (BusinessEvent rows of type Invoice) that the invoice query helpers read: the invoices,
    /// their lines with their tax, their last payment dates, payment schedules and inventory transactions.
    /// </summary>
    internal static class InvoiceQueries
    {
        /// <summary>
        /// Card is already joined unaliased for the customer, so the salesperson's Card join needs
        /// a name of its own. Every salesperson field must carry this same alias to read that
        /// second join's columns.
        /// </summary>
        private const string AliasSalespersonLink = "alias_salespersonLink";
        /// <summary>
        /// Alias of the source sale order join; the SaleOrderFields projected for the invoice must
        /// carry the same alias.
        /// </summary>
        private const string AliasSaleOrder = "alias_saleOrder";
        /// <summary>
        /// These two names serve both as the event property names matched in JoinProperty and as
        /// the aliases of their joins. They must therefore differ from each other and from every
        /// other alias in the invoice query.
        /// </summary>
        private const string CanApplySurcharge = "CanApplySurcharge";
        private const string CanApplyBPay = "CanApplyBPay";

        /// <summary>
        /// Every builder here filters on this predicate. The metadata helper also ANDs it into its
        /// primary-key query, so a GUID of another event type finds nothing.
        /// </summary>
        public static readonly IPredicate SaleInvoice = BusinessEventFields.Type == (int)BusinessEventOfType.Invoice;

        /// <summary>
        /// The invoices that pass the predicates, with their customer, salesperson, terms, order and the properties kept as
        /// event properties (tax inclusive, layout, surcharge and BPAY); odataJoins adds the joins the OData filter needs.
        /// </summary>
        public static DynamicQuery<TDto> Invoices<TDto>(Func<QueryFactory, IJoinOperand, IJoinOperand> odataJoins, params IPredicate[] predicates)
            where TDto : InvoiceQueryDto, new()
        {
            var factory = new QueryFactory();
            // Balance due is (amount + tax) − (applied − allocated), computed in the database.
            // With CachedAmount 100, CachedTaxAmount 10, AppliedAmount 40 and AllocatedAmount 10,
            // it is 110 − 30 = 80.
            var balanceDue = new DbFunctionCall("({0} + {1}) - ({2} - {3})", new object[]
            {
                BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount, BusinessEventFields.AppliedAmount, BusinessEventFields.AllocatedAmount
            });
            // Applies the same formula to the foreign-currency columns, projected as a nullable
            // decimal.
            var balanceDueForeign = new DbFunctionCall("({0} + {1}) - ({2} - {3})", new object[]
            {
                BusinessEventFields.CachedAmountForeign, BusinessEventFields.CachedTaxAmountForeign, BusinessEventFields.AppliedAmountForeign, BusinessEventFields.AllocatedAmountForeign
            });
            // Status repeats the balance-due expression inline: 0 gives Closed, a positive balance
            // Open and a negative one Credit. With the numbers above (80) the invoice is Open;
            // with AppliedAmount 120 and AllocatedAmount 10 it is 110 − 110 = 0, so Closed. A
            // change to the balance formula has to be made here too, or the two disagree.
            var status = new DbFunctionCall("CASE WHEN (({0} + {1}) - ({2} - {3})) = 0 THEN 'Closed' WHEN (({0} + {1}) - ({2} - {3})) > 0 THEN 'Open' ELSE 'Credit' END", new object[]
            {
                BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount, BusinessEventFields.AppliedAmount, BusinessEventFields.AllocatedAmount
            });

            // All joins here are left joins, so an invoice without a customer, salesperson, terms,
            // shipping method, referral source, source order or any of the four properties still
            // returns, with those fields null. The CardLinkDto objects are built for every row,
            // with a null UID when there is no card. odataJoins receives the whole chain after the
            // property joins.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .LeftJoin(factory.Card).On(BusinessEventFields.CardId == CardFields.RecordId)
                    .LeftJoin(factory.Card.As(AliasSalespersonLink)).On(BusinessEventFields.SalesPersonId == CardFields.RecordId.SetObjectAlias(AliasSalespersonLink))
                    .LeftJoin(factory.Term).On(BusinessEventFields.TermsId == TermFields.RecordId)
                    .LeftJoin(factory.ShippingMethod).On(BusinessEventFields.ShippingMethodId == ShippingMethodFields.RecordId)
                    .LeftJoin(factory.ReferralSource).On(BusinessEventFields.ReferralSourceId == ReferralSourceFields.RecordId)
                    .LeftJoin(factory.SaleOrder.As(AliasSaleOrder)).On(BusinessEventFields.SourceSaleOrderId == SaleOrderFields.RecordId.SetObjectAlias(AliasSaleOrder))
                    .Call(x => JoinProperty(factory, x, EventPropertyKeys.IsTaxInclusiveOnScreen))
                    .Call(x => JoinProperty(factory, x, EventPropertyKeys.Layout))
                    .Call(x => JoinProperty(factory, x, CanApplySurcharge))
                    .Call(x => JoinProperty(factory, x, CanApplyBPay))
                    .Call(x => odataJoins(factory, x)))
                .Select(() => new TDto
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
                    AllocatedAmount = BusinessEventFields.AllocatedAmount.ToValue<decimal?>(),
                    LayoutValue = PropertyValue(EventPropertyKeys.Layout).ToValue<InvoiceLayoutType?>(),
                    ReferralSource = ReferralSourceFields.Description.ToValue<string>(),
                    ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                    ChargeForLatePayment = TermFields.ChargeForLatePayment.ToValue<double?>(),
                    DiscountForEarlyPayment = TermFields.DiscountForEarlyPayment.ToValue<double?>(),
                    NumberOfDaysForDiscount = TermFields.NumberOfDaysForDiscount.ToValue<int?>(),
                    NumberOfDaysForBalanceDue = TermFields.NumberOfDaysForBalanceDue.ToValue<int?>(),
                    PaymentType = TermFields.PaymentType.ToValue<short?>(),
                    IsTaxInclusive = PropertyValue(EventPropertyKeys.IsTaxInclusiveOnScreen).ToValue<bool?>(),
                    CanApplySurcharge = PropertyValue(CanApplySurcharge).ToValue<bool?>(),
                    CanApplyBPay = PropertyValue(CanApplyBPay).ToValue<bool?>(),
                    CategoryId = BusinessEventFields.CategoryId.ToValue<int?>(),
                    InvoiceStatus = new EntityField2("InvoiceStatus", status).ToValue<SaleStatus>(),
                    BalanceDue = new EntityField2("BalanceDue", balanceDue).ToValue<decimal>(),
                    BalanceDueForeign = new EntityField2("BalanceDueForeign", balanceDueForeign).ToValue<decimal?>(),
                    SourceSaleOrderUid = SaleOrderFields.Uid.SetObjectAlias(AliasSaleOrder).ToValue<Guid?>(),
                    SourceSaleOrderNumber = SaleOrderFields.Description.SetObjectAlias(AliasSaleOrder).ToValue<string>(),
                    CustomerLinkDto = new CardLinkDto
                    {
                        UID = CardFields.Uid.ToValue<Guid?>(),
                        Name = CardFields.Name.ToValue<string>(),
                        Name2 = CardFields.Name2.ToValue<string>(),
                        Company = CardFields.CompanyName.ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.ToValue<string>()
                    },
                    SalespersonLinkDto = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasSalespersonLink).ToValue<Guid?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasSalespersonLink).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasSalespersonLink).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasSalespersonLink).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasSalespersonLink).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasSalespersonLink).ToValue<string>()
                    },
                    OnlinePaymentMethod = BusinessEventFields.OnlinePaymentMethod.ToValue<OnlinePaymentOption?>(),
                    CurrencyId = BusinessEventFields.ForeignCurrencyId.ToValue<int?>(),
                    CurrencyExchangeRate = BusinessEventFields.CurrencyExchangeRate.ToValue<decimal?>(),
                    LastModified = BusinessEventFields.LastModified.ToValue<DateTime>()
                })
                .Where(SaleInvoice);
            // Each extra predicate is ANDed onto the SaleInvoice filter; with none, only
            // SaleInvoice and whatever the caller appends afterwards limit the rows.
            foreach (var predicate in predicates)
                query.AndWhere(predicate);
            // The query is returned unexecuted, so the caller can still add its OData where filter
            // before running it.
            return query;
        }

        /// <summary>The lines of the invoices that pass the predicates, a row per tax component of each line.</summary>
        public static DynamicQuery<InvoiceLineQueryDto> Lines(Func<QueryFactory, IJoinOperand, IJoinOperand> odataJoins, params IPredicate[] predicates)
        {
            var factory = new QueryFactory();
            // BusinessEvent is inner joined, so only lines with a parent event are read, and
            // SaleInvoice then applies to that parent. Tax transactions and their components are
            // left joined. A line with two tax components yields two rows sharing LineRecordId,
            // each with one component's TaxAmount. A line with no tax transaction yields one row
            // with null tax fields and a null TaxCodeId. Rows are ordered by invoice record id,
            // then line number, so each invoice's rows and each line's rows come together.
            var query = factory.Create()
                .From(factory.BusinessEventLine
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.TaxTransaction).On(TaxTransactionFields.BusinessEventLineId == BusinessEventLineFields.RecordId)
                    .LeftJoin(factory.TaxTransactionComponent).On(TaxTransactionComponentFields.TaxTransactionId == TaxTransactionFields.RecordId)
                    .Call(x => odataJoins(factory, x)))
                .Select(() => new InvoiceLineQueryDto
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
                    ShipQuantity = BusinessEventLineFields.ShipQuantity.ToValue<decimal?>(),
                    DiscountPercent = BusinessEventLineFields.DiscountPercent.ToValue<decimal?>(),
                    AccountId = BusinessEventLineFields.AccountId.ToValue<int?>(),
                    Date = BusinessEventLineFields.Date.ToValue<DateTime?>(),
                    ActivityId = BusinessEventLineFields.ActivityId.ToValue<int?>(),
                    UnitCount = BusinessEventLineFields.UnitCount.ToValue<decimal?>(),
                    UnitOfMeasure = BusinessEventLineFields.UnitOfMeasure.ToValue<string>()
                })
                .Where(SaleInvoice)
                .OrderBy(BusinessEventFields.RecordId.Ascending(), BusinessEventLineFields.LineNumber.Ascending());
            // Predicates are ANDed onto SaleInvoice as in Invoices; the ordering set above is
            // kept.
            foreach (var predicate in predicates)
                query.AndWhere(predicate);
            return query;
        }

        /// <summary>The date of the last customer payment of each invoice that passes the predicates.</summary>
        public static DynamicQuery<KeyValuePair<int, DateTime>> LastPaymentDates(Func<QueryFactory, IJoinOperand, IJoinOperand> odataJoins, params IPredicate[] predicates)
        {
            // Alias of the second BusinessEvent join, the payment; unaliased BusinessEventFields
            // refer to the invoice.
            const string payment = "alias_payment";
            var factory = new QueryFactory();
            // MAX over the payments' DateOccurred: for an invoice paid by an earlier and a later
            // payment, the row carries the later date.
            var lastPayment = new DbFunctionCall("MAX({0})", BusinessEventFields.DateOccurred.SetObjectAlias(payment));
            // Lines whose SaleEventId is the invoice are joined to the event that owns them, which
            // must be a ReceivePayment. The joins are inner, so an invoice with no payment gives
            // no row, and grouping by the invoice's record id gives one row per paid invoice. The
            // extra predicates go into the WHERE clause, so they filter rows before grouping.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .InnerJoin(factory.BusinessEventLine).On(BusinessEventLineFields.SaleEventId == BusinessEventFields.RecordId)
                    .InnerJoin(factory.BusinessEvent.As(payment)).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId.SetObjectAlias(payment))
                    .Call(x => odataJoins(factory, x)))
                .Select(() => new KeyValuePair<int, DateTime>(BusinessEventFields.RecordId.ToValue<int>(), new EntityField2("LastPayment", lastPayment).ToValue<DateTime>()))
                .Where(SaleInvoice.And(BusinessEventFields.Type.SetObjectAlias(payment) == (int)BusinessEventOfType.ReceivePayment))
                .GroupBy(BusinessEventFields.RecordId);
            // ANDed as in the other builders; an invoice ids predicate limits the groups to those
            // invoices.
            foreach (var predicate in predicates)
                query.AndWhere(predicate);
            return query;
        }

        /// <summary>The payment schedules of the invoices that pass the predicates.</summary>
        public static DynamicQuery<InvoicePaymentScheduleQueryDto> PaymentSchedules(Func<QueryFactory, IJoinOperand, IJoinOperand> odataJoins, params IPredicate[] predicates)
        {
            var factory = new QueryFactory();
            // Each schedule is inner joined to its invoice, so an invoice without a schedule gives
            // no rows. Ordering is by InstallmentNumber alone, so when several invoices are read
            // their rows interleave; InvoiceRecordId tells which invoice each row belongs to.
            var query = factory.Create()
                .From(factory.InvoicePaymentSchedule
                    .InnerJoin(factory.BusinessEvent).On(InvoicePaymentScheduleFields.BusinessEventId == BusinessEventFields.RecordId)
                    .Call(x => odataJoins(factory, x)))
                .Select(() => new InvoicePaymentScheduleQueryDto
                {
                    InvoiceRecordId = BusinessEventFields.RecordId.ToValue<int>(),
                    Description = InvoicePaymentScheduleFields.Description.ToValue<string>(),
                    DueDate = InvoicePaymentScheduleFields.DueDate.ToValue<DateTime?>(),
                    InstallmentNumber = InvoicePaymentScheduleFields.InstallmentNumber.ToValue<int>(),
                    PaymentType = InvoicePaymentScheduleFields.PaymentType.ToValue<int>(),
                    ReceivableAmount = InvoicePaymentScheduleFields.ReceivableAmount.ToValue<decimal>(),
                    ReceivedAmount = InvoicePaymentScheduleFields.ReceivedAmount.ToValue<decimal>(),
                    Status = InvoicePaymentScheduleFields.Status.ToValue<int>()
                })
                .Where(SaleInvoice)
                .OrderBy(InvoicePaymentScheduleFields.InstallmentNumber.Ascending());
            // Extra predicates, such as a predicate on invoice ids, narrow the schedules to those
            // invoices.
            foreach (var predicate in predicates)
                query.AndWhere(predicate);
            return query;
        }

        /// <summary>The inventory moved by the item lines of the invoices that pass the predicates.</summary>
        public static DynamicQuery<InventoryTransactionDto> InventoryTransactions(Func<QueryFactory, IJoinOperand, IJoinOperand> odataJoins, params IPredicate[] predicates)
        {
            var factory = new QueryFactory();
            // Each inventory transaction is traced through its line to the parent event, which
            // SaleInvoice then filters. The inner joins drop transactions with no line or no
            // parent. Item is left joined only to supply NumberItemsPerSellingUnit. RecordId is
            // the invoice's record id, so the rows can be grouped by invoice.
            var query = factory.Create()
                .From(factory.InventoryTransaction
                    .InnerJoin(factory.BusinessEventLine).On(InventoryTransactionFields.BusinessEventLineId == BusinessEventLineFields.RecordId)
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.Item).On(InventoryTransactionFields.ItemId == ItemFields.RecordId)
                    .Call(x => odataJoins(factory, x)))
                .Select(() => new InventoryTransactionDto
                {
                    RecordId = BusinessEventFields.RecordId.ToValue<int>(),
                    ItemId = InventoryTransactionFields.ItemId.ToValue<int>(),
                    Quantity = InventoryTransactionFields.Quantity.ToValue<double>(),
                    UnitAmount = InventoryTransactionFields.UnitCost.ToValue<decimal>(),
                    NumberItemsPerSellingUnit = ItemFields.NumberItemsPerSellingUnit.ToValue<decimal>()
                })
                .Where(SaleInvoice);
            // With no predicates, this reads the inventory moved by every sale invoice.
            foreach (var predicate in predicates)
                query.AndWhere(predicate);
            return query;
        }

        /// <summary>The value of the invoice's event property of the name (the alias of its join is the name).</summary>
        private static EntityField2 PropertyValue(string name) => EventPropertyFields.ValueInt.SetObjectAlias(name);

        /// <summary>
        /// Left joins EventProperty under the alias name, matching both the invoice's record id and
        /// the property name, so PropertyValue(name) reads ValueInt from this join. An invoice
        /// without the property keeps its row, with null there. Two property rows of the same name
        /// for one invoice would return that invoice twice.
        /// </summary>
        private static IJoinOperand JoinProperty(QueryFactory factory, IJoinOperand operand, string name)
            => operand.LeftJoin(factory.EventProperty.As(name))
                .On(EventPropertyFields.BusinessEventId.SetObjectAlias(name) == BusinessEventFields.RecordId & EventPropertyFields.Name.SetObjectAlias(name) == name);
    }
}

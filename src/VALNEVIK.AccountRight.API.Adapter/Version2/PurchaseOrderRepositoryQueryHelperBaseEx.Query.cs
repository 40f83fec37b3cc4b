/*
 * Builds the LLBLGen QuerySpec projections and queries behind the purchase order query helpers.
 * OrdersExpression and OrderLinesExpression give the columns every layout shares. The layout
 * classes below (service, item, professional, miscellaneous) each give only their own extra order
 * and line columns. FetchSubTotalLines returns one row per line and tax component, for the amounts
 * and tax. OrderLastPaymentDateQuery returns one (order record id, latest payment date) pair per
 * paid order. StatusPredicate is part of the primary-key lookup, so an override changes which UIDs
 * resolve.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using HuxleyPurchaseOrderStatus = VALNEVIK.Huxley.API.Entities.PurchaseOrderStatus;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The query parts of the purchase order query helpers: the orders (PurchaseOrder rows that pass StatusPredicate) with
    /// their supplier, terms and properties, their lines (PurchaseOrderLine rows), the amounts and tax of each line, and
    /// their last payment dates.
    /// </summary>
    internal partial class PurchaseOrderRepositoryQueryHelperBaseEx<T, TDto, TLineDto>
    {
        /// <summary>
        /// The PurchaseOrderProperty row whose ValueInt gives IsTaxInclusive must be joined under
        /// exactly this alias by any query that projects OrdersExpression, or the IsTaxInclusive
        /// field refers to no table.
        /// </summary>
        private const string AliasIsTaxInclusiveValue = "alias_taxIsInclusive";

        /// <summary>
        /// The PurchaseOrder rows read: the orders. A purchase quote is a PurchaseOrder row of status Quote, which the
        /// purchase quote query helper reads through the order query helper of its layout.
        /// </summary>
        protected virtual IPredicate StatusPredicate => PurchaseOrderFields.Status != (int)HuxleyPurchaseOrderStatus.Quote;

        /// <summary>
        /// The UID alone is not enough: the row must also pass StatusPredicate. With the default
        /// predicate, the UID of a Quote row finds no key here, even though the row exists.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Common.Extensions.PrimaryKeyQuery<PurchaseOrderEntity>(PurchaseOrderFields.Uid == Guid.Parse(surrogateKey) & StatusPredicate);
        }

        /// <summary>The order's record, which its form document is printed from.</summary>
        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            // The Guid goes back to its string form because the surrogate-key lookup takes a
            // string and parses it again.
            var recordId = GetPrimaryKeyValue((ApiCompanyFile)context, id.ToString());

            // No matching order gives null, and the caller gets no form info rather than a record
            // id of zero.
            return recordId.HasValue ? new CustomerFormInfo { RecordId = recordId.Value, PrintedForm = templateName } : null;
        }

        /// <summary>What every order reads: the PurchaseOrder row, its supplier (alias_supplier), terms and properties.</summary>
        protected static Expression<Func<TDto>> OrdersExpression()
        {
            // The balance is worked out in SQL as (CachedAmount + CachedTaxAmount) -
            // AllocatedAmount. For example, an order of 100 with tax 10 and 30 allocated gives
            // (100 + 10) - 30 = 80.
            var balanceDue = new DbFunctionCall("({0} + {1}) - ({2})", new object[] { PurchaseOrderFields.CachedAmount, PurchaseOrderFields.CachedTaxAmount, PurchaseOrderFields.AllocatedAmount });
            // The lambda is never run as code: QuerySpec turns each ToValue into a column of the
            // select list. IsTaxInclusive and LayoutValue both read
            // PurchaseOrderProperty.ValueInt, but through two aliases, so they come from two
            // different property rows. The supplier and terms columns are read as nullable types,
            // so a NULL column maps to null instead of failing.
            return () => new TDto
            {
                RecordId = PurchaseOrderFields.RecordId.ToValue<int>(),
                ChangeCtr = PurchaseOrderFields.ChangeCtr.ToValue<byte[]>(),
                UID = PurchaseOrderFields.Uid.ToValue<Guid>(),
                Description = PurchaseOrderFields.Description.ToValue<string>(),
                IsTaxInclusive = PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasIsTaxInclusiveValue).ToValue<bool?>(),
                IsReportable = PurchaseOrderFields.TaxablePaymentsReporting.ToValue<bool?>(),
                LayoutValue = PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout).ToValue<LayoutType?>(),
                Date = PurchaseOrderFields.DateOccurred.ToValue<DateTime>(),
                SupplierInvoiceNumber = PurchaseOrderFields.ReferenceForCard.ToValue<string>(),
                Supplier = new CardLinkDto
                {
                    UID = CardFields.Uid.SetObjectAlias(AliasSupplier).ToValue<Guid?>(),
                    Name = CardFields.Name.SetObjectAlias(AliasSupplier).ToValue<string>(),
                    Name2 = CardFields.Name2.SetObjectAlias(AliasSupplier).ToValue<string>(),
                    Company = CardFields.CompanyName.SetObjectAlias(AliasSupplier).ToValue<string>(),
                    IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasSupplier).ToValue<bool?>(),
                    DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasSupplier).ToValue<string>()
                },
                ChargeForLatePayment = TermFields.ChargeForLatePayment.ToValue<double?>(),
                DiscountForEarlyPayment = TermFields.DiscountForEarlyPayment.ToValue<double?>(),
                NumberOfDaysForDiscount = TermFields.NumberOfDaysForDiscount.ToValue<int?>(),
                NumberOfDaysForBalanceDue = TermFields.NumberOfDaysForBalanceDue.ToValue<int?>(),
                PaymentType = TermFields.PaymentType.ToValue<short?>(),
                CachedTaxAmount = PurchaseOrderFields.CachedTaxAmount.ToValue<decimal>(),
                CachedAmount = PurchaseOrderFields.CachedAmount.ToValue<decimal>(),
                CategoryId = PurchaseOrderFields.CategoryId.ToValue<int?>(),
                Memo = PurchaseOrderFields.Memo.ToValue<string>(),
                AppliedToDate = PurchaseOrderFields.AppliedAmount.ToValue<decimal>(),
                BalanceDue = new EntityField2("BalanceDue", balanceDue).ToValue<decimal>(),
                Status = PurchaseOrderFields.Status.ToValue<HuxleyPurchaseOrderStatus>(),
                Address = PurchaseOrderFields.Address.ToValue<string>(),
                CurrencyId = PurchaseOrderFields.ForeignCurrencyId.ToValue<int?>()
            };
        }

        /// <summary>What every order line reads: the PurchaseOrderLine row.</summary>
        protected static Expression<Func<TLineDto>> OrderLinesExpression()
        {
            // Only the columns every line layout shares are here. A line's amounts and tax are not
            // part of this projection and come from FetchSubTotalLines.
            return () => new TLineDto
            {
                RecordId = PurchaseOrderLineFields.RecordId.ToValue<int>(),
                ParentPurchaseOrderId = PurchaseOrderLineFields.ParentPurchaseOrderId.ToValue<int>(),
                Type = PurchaseOrderLineFields.Type.ToValue<PurchaseOrderLineTypes>(),
                Description = PurchaseOrderLineFields.Description.ToValue<string>(),
                ChangeCtr = PurchaseOrderLineFields.ChangeCtr.ToValue<byte[]>(),
                LineNumber = PurchaseOrderLineFields.LineNumber.ToValue<int>()
            };
        }

        /// <summary>
        /// The amount and tax of each line with an amount (not a header or subtotal) of the orders that pass the predicate,
        /// a row per tax component; the freight line is among them.
        /// </summary>
        private DynamicQuery<PurchaseOrderLineQueryDto> FetchSubTotalLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            // The adapter parameter is not used in building the query; the query is only returned
            // for the caller to fetch.
            var factory = new QueryFactory();
            // The inner join to PurchaseOrderLine drops orders that have no lines. The left joins
            // to TaxTransaction and TaxTransactionComponent keep untaxed lines, with null tax and
            // tax code. A line with two tax components gives two rows with the same RecordId and
            // Amount, for example (100, 5) and (100, 3). Summing Amount over these rows would
            // therefore count 100 twice.
            var query = factory.Create()
                .From(factory.PurchaseOrder.LeftJoin(factory.PurchaseOrderProperty.As(AliasLayout)).On(BuildLayoutJoin())
                    .InnerJoin(factory.PurchaseOrderLine).On(PurchaseOrderLineFields.ParentPurchaseOrderId == PurchaseOrderFields.RecordId)
                    .LeftJoin(factory.TaxTransaction).On(TaxTransactionFields.PurchaseOrderLineId == PurchaseOrderLineFields.RecordId)
                    .LeftJoin(factory.TaxTransactionComponent).On(TaxTransactionComponentFields.TaxTransactionId == TaxTransactionFields.RecordId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new PurchaseOrderLineQueryDto
                {
                    RecordId = PurchaseOrderLineFields.RecordId.ToValue<int>(),
                    ParentPurchaseOrderId = PurchaseOrderLineFields.ParentPurchaseOrderId.ToValue<int>(),
                    Type = PurchaseOrderLineFields.Type.ToValue<PurchaseOrderLineTypes>(),
                    Amount = PurchaseOrderLineFields.Amount.ToValue<decimal?>(),
                    AmountForeign = PurchaseOrderLineFields.AmountForeign.ToValue<decimal?>(),
                    TaxAmount = TaxTransactionComponentFields.Amount.ToValue<decimal?>(),
                    TaxAmountForeign = TaxTransactionComponentFields.AmountForeign.ToValue<decimal?>(),
                    TaxCodeId = TaxTransactionFields.TaxCodeId.ToValue<int?>()
                })
                .Where(PurchaseOrderLineFields.Type != (int)PurchaseOrderLineTypes.Header & PurchaseOrderLineFields.Type != (int)PurchaseOrderLineTypes.Subtotal);
            // AndWhere adds the layout condition to the Header and Subtotal exclusion rather than
            // replacing it. The condition relies on the AliasLayout property row joined above.
            query.AndWhere(ApplyLayoutFilter());
            // The caller's predicate narrows the orders further and is combined with AND.
            query.AndWhere(filterPredicate);
            // The OData filter goes on last, matching the OData-related joins appended in the FROM
            // clause.
            return AppendODataRelatedWhereFilter(query);
        }

        /// <summary>The date of the last payment (a supplier payment line naming the order) of each order that passes the predicate.</summary>
        private DynamicQuery<KeyValuePair<int, DateTime>> OrderLastPaymentDateQuery(IPredicate filterPredicate)
        {
            // The payment's BusinessEvent is joined under this alias, and its DateOccurred and
            // Type are read through the same alias so both refer to that joined row.
            const string payment = "alias_payment";
            var factory = new QueryFactory();
            // MAX is taken per group, so an order paid twice gets the later of the two payment
            // dates.
            var lastPayment = new DbFunctionCall("MAX({0})", BusinessEventFields.DateOccurred.SetObjectAlias(payment));
            // The inner joins keep only orders named by at least one business event line, and the
            // Where keeps only PaySupplier events. An order never paid therefore has no pair at
            // all, not a null date. Grouping by the order's RecordId gives one pair per order.
            var query = factory.Create()
                .From(factory.PurchaseOrder
                    .InnerJoin(factory.BusinessEventLine).On(BusinessEventLineFields.PurchaseOrderId == PurchaseOrderFields.RecordId)
                    .InnerJoin(factory.BusinessEvent.As(payment)).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId.SetObjectAlias(payment))
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new KeyValuePair<int, DateTime>(PurchaseOrderFields.RecordId.ToValue<int>(), new EntityField2("LastPayment", lastPayment).ToValue<DateTime>()))
                .Where(BusinessEventFields.Type.SetObjectAlias(payment) == (int)BusinessEventOfType.PaySupplier)
                .GroupBy(PurchaseOrderFields.RecordId);
            // The predicate goes into the WHERE clause, so it filters rows before grouping rather
            // than filtering groups.
            query.AndWhere(filterPredicate);
            // The OData filter is added last, after the payment-type condition and the caller's
            // predicate.
            return AppendODataRelatedWhereFilter(query);
        }
    }

    internal partial class PurchaseOrderRepositoryQueryHelperMultiCurrencyBaseEx<T, TLine, TDto, TLineDto>
    {
        /// <summary>The foreign currency amounts of an order.</summary>
        private static Expression<Func<TDto>> OrderMultiCurrencyExpression()
        {
            // The foreign currency columns are read as nullable decimals, so NULL values map to
            // null. The foreign balance due is projected from the BalanceDueForeign expression
            // under the field name "BalanceDueForeign".
            return () => new TDto
            {
                CachedTaxAmountForeign = PurchaseOrderFields.CachedTaxAmountForeign.ToValue<decimal?>(),
                CachedAmountForeign = PurchaseOrderFields.CachedAmountForeign.ToValue<decimal?>(),
                AppliedToDateForeign = PurchaseOrderFields.AppliedAmountForeign.ToValue<decimal?>(),
                BalanceDueForeign = new EntityField2("BalanceDueForeign", BalanceDueForeign).ToValue<decimal?>(),
                CurrencyExchangeRate = PurchaseOrderFields.CurrencyExchangeRate.ToValue<decimal?>()
            };
        }
    }

    internal partial class PurchaseOrderServiceRepositoryQueryHelperEx
    {
        /// <summary>
        /// These are the service layout's own order columns. RecordId, UID and amounts are not
        /// here; they come from OrdersExpression.
        /// </summary>
        private static Expression<Func<PurchaseOrderServiceDto>> ServiceOrdersExpression()
        {
            // ShippingMethod reads ShippingMethodFields.Description, so a query projecting this
            // needs the ShippingMethod table in its FROM clause.
            return () => new PurchaseOrderServiceDto
            {
                Comment = PurchaseOrderFields.Comment.ToValue<string>(),
                ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                PromisedDate = PurchaseOrderFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = PurchaseOrderFields.DeliveryIntention.ToValue<VALNEVIK.Huxley.API.Enums.DocumentAction>()
            };
        }

        /// <summary>
        /// These are the service layout's own line columns: the account and the job.
        /// </summary>
        private static Expression<Func<PurchaseOrderServiceLineDto>> ServiceOrdersLinesExpression()
        {
            // The job columns are nullable (Guid?), so a line with no job maps to null values.
            return () => new PurchaseOrderServiceLineDto
            {
                AccountId = PurchaseOrderLineFields.AccountId.ToValue<int?>(),
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>()
            };
        }
    }

    internal partial class PurchaseOrderItemRepositoryQueryHelperEx
    {
        /// <summary>
        /// These columns match the service layout's order columns, but this is an instance method,
        /// not a static one.
        /// </summary>
        private Expression<Func<PurchaseOrderItemDto>> ItemOrdersExpression()
        {
            // As for service orders, ShippingMethod needs the ShippingMethod table joined by the
            // query that uses it.
            return () => new PurchaseOrderItemDto
            {
                Comment = PurchaseOrderFields.Comment.ToValue<string>(),
                ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                PromisedDate = PurchaseOrderFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = PurchaseOrderFields.DeliveryIntention.ToValue<VALNEVIK.Huxley.API.Enums.DocumentAction>()
            };
        }

        /// <summary>
        /// The name is ServiceOrdersLinesExpression, but it builds PurchaseOrderItemLineDto, the
        /// item line columns.
        /// </summary>
        private Expression<Func<PurchaseOrderItemLineDto>> ServiceOrdersLinesExpression()
        {
            // Unit amounts come both tax-exclusive and inclusive, each in local and foreign
            // currency. Quantity, ReceivedQuantity and DiscountPercent are nullable, like the job,
            // item and location columns.
            return () => new PurchaseOrderItemLineDto
            {
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>(),
                ItemUid = ItemFields.Uid.ToValue<Guid?>(),
                ItemName = ItemFields.ItemName.ToValue<string>(),
                ItemNumber = ItemFields.ItemNumber.ToValue<string>(),
                LocationUid = LocationFields.Uid.ToValue<Guid?>(),
                LocationName = LocationFields.Name.ToValue<string>(),
                LocationIdentifier = LocationFields.Identifier.ToValue<string>(),
                UnitAmount = PurchaseOrderLineFields.UnitAmount.ToValue<decimal?>(),
                UnitAmountForeign = PurchaseOrderLineFields.UnitAmountForeign.ToValue<decimal?>(),
                UnitAmountInclusive = PurchaseOrderLineFields.UnitAmountInclusive.ToValue<decimal?>(),
                UnitAmountInclusiveForeign = PurchaseOrderLineFields.UnitAmountInclusiveForeign.ToValue<decimal?>(),
                Quantity = PurchaseOrderLineFields.Quantity.ToValue<decimal?>(),
                ReceivedQuantity = PurchaseOrderLineFields.ReceivedQuantity.ToValue<decimal?>(),
                DiscountPercent = PurchaseOrderLineFields.DiscountPercent.ToValue<decimal?>()
            };
        }
    }

    internal partial class PurchaseOrderProfessionalRepositoryQueryHelperEx
    {
        /// <summary>
        /// The professional order columns are like the service ones but without a shipping method.
        /// </summary>
        private static Expression<Func<PurchaseOrderProfessionalDto>> ServiceOrdersExpression()
        {
            // No ShippingMethod field is read here, so queries projecting this need no
            // ShippingMethod join.
            return () => new PurchaseOrderProfessionalDto
            {
                Comment = PurchaseOrderFields.Comment.ToValue<string>(),
                PromisedDate = PurchaseOrderFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = PurchaseOrderFields.DeliveryIntention.ToValue<VALNEVIK.Huxley.API.Enums.DocumentAction>()
            };
        }

        /// <summary>
        /// The professional line columns are the service line columns plus the line's own Date.
        /// </summary>
        private static Expression<Func<PurchaseOrderProfessionalLineDto>> ServiceOrdersLinesExpression()
        {
            // Date is nullable, so a professional line without a date maps to null.
            return () => new PurchaseOrderProfessionalLineDto
            {
                AccountId = PurchaseOrderLineFields.AccountId.ToValue<int?>(),
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>(),
                Date = PurchaseOrderLineFields.Date.ToValue<DateTime?>()
            };
        }
    }

    internal partial class PurchaseOrderMiscellaneousRepositoryQueryHelperEx
    {
        /// <summary>
        /// A miscellaneous line reads the account and job, as a service line does. No order-level
        /// expression for this layout appears here.
        /// </summary>
        private static Expression<Func<PurchaseOrderMiscellaneousLineDto>> ServiceOrdersLinesExpression()
        {
            // The job columns are nullable, so a line that names no job maps to nulls.
            return () => new PurchaseOrderMiscellaneousLineDto
            {
                AccountId = PurchaseOrderLineFields.AccountId.ToValue<int?>(),
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>()
            };
        }
    }
}

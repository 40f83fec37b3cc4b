/*
 * Builds the parts of sale order queries shared by every order layout. It covers a lookup of an
 * order's record id by UID, the header and line projections, a per-line amount-and-tax query, and
 * a last-payment-date query. The header projection and the subtotal query depend on
 * SaleOrderProperty being joined under the AliasLayout alias, and the projection also on
 * AliasIsTaxInclusive. The customer and salesperson both come from the Card table under
 * AliasCustomer and AliasSalesperson. Both fetch queries run the same sequence: build the From
 * with AppendODataRelatedJoins, AND in the caller's predicate, then pass the result through
 * AppendODataRelatedWhereFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class OrderRepositoryQueryHelperBaseEx<T, TDto, TLineDto>
    {
        /// <summary>
        /// Selects the SaleOrder whose Uid matches the surrogate key. Guid.Parse throws
        /// FormatException when the key is not a GUID string.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Common.Extensions.PrimaryKeyQuery<SaleOrderEntity>(SaleOrderFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The order's record, which its form document is printed from.
        /// </summary>
        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            // The context must be an ApiCompanyFile, because the cast throws InvalidCastException
            // for any other IApiCompanyFile.
            var recordId = GetPrimaryKeyValue((ApiCompanyFile)context, id.ToString());

            // When no record id comes back for the UID, the method returns null rather than a
            // CustomerFormInfo. Otherwise templateName is carried as the printed form.
            return recordId.HasValue ? new CustomerFormInfo { RecordId = recordId.Value, PrintedForm = templateName } : null;
        }

        /// <summary>
        /// The fields of an order of any layout: the order, its customer, salesperson, terms, referral source and the
        /// properties joined as AliasLayout and AliasIsTaxInclusive.
        /// </summary>
        private static Expression<Func<TDto>> OrdersExpression()
        {
            // IsTaxInclusive and LayoutValue both read SaleOrderProperty.ValueInt, told apart only
            // by their aliases. The customer and salesperson blocks read the same Card columns
            // under two aliases. Each alias must match a join alias in the query that selects with
            // this expression. BalanceDue is not a stored column: it wraps the BalanceDue
            // expression in a field named "BalanceDue", so it is computed in the query.
            return () => new TDto
            {
                RecordId = SaleOrderFields.RecordId.ToValue<int>(),
                ChangeCtr = SaleOrderFields.ChangeCtr.ToValue<byte[]>(),
                UID = SaleOrderFields.Uid.ToValue<Guid>(),
                Description = SaleOrderFields.Description.ToValue<string>(),
                IsTaxInclusive = SaleOrderPropertyFields.ValueInt.SetObjectAlias(AliasIsTaxInclusive).ToValue<bool?>(),
                LayoutValue = SaleOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout).ToValue<LayoutType?>(),
                Date = SaleOrderFields.DateOccurred.ToValue<DateTime>(),
                CustomerPurchaseOrderNumber = SaleOrderFields.ReferenceForCard.ToValue<string>(),
                Customer = new CardLinkDto
                {
                    UID = CardFields.Uid.SetObjectAlias(AliasCustomer).ToValue<Guid?>(),
                    Name = CardFields.Name.SetObjectAlias(AliasCustomer).ToValue<string>(),
                    Name2 = CardFields.Name2.SetObjectAlias(AliasCustomer).ToValue<string>(),
                    Company = CardFields.CompanyName.SetObjectAlias(AliasCustomer).ToValue<string>(),
                    IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasCustomer).ToValue<bool?>(),
                    DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasCustomer).ToValue<string>()
                },
                ChargeForLatePayment = TermFields.ChargeForLatePayment.ToValue<double?>(),
                DiscountForEarlyPayment = TermFields.DiscountForEarlyPayment.ToValue<double?>(),
                NumberOfDaysForDiscount = TermFields.NumberOfDaysForDiscount.ToValue<int?>(),
                NumberOfDaysForBalanceDue = TermFields.NumberOfDaysForBalanceDue.ToValue<int?>(),
                PaymentType = TermFields.PaymentType.ToValue<short?>(),
                CachedTaxAmount = SaleOrderFields.CachedTaxAmount.ToValue<decimal>(),
                CachedAmount = SaleOrderFields.CachedAmount.ToValue<decimal>(),
                CategoryId = SaleOrderFields.CategoryId.ToValue<int?>(),
                Salesperson = new CardLinkDto
                {
                    UID = CardFields.Uid.SetObjectAlias(AliasSalesperson).ToValue<Guid?>(),
                    Name = CardFields.Name.SetObjectAlias(AliasSalesperson).ToValue<string>(),
                    Name2 = CardFields.Name2.SetObjectAlias(AliasSalesperson).ToValue<string>(),
                    Company = CardFields.CompanyName.SetObjectAlias(AliasSalesperson).ToValue<string>(),
                    IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasSalesperson).ToValue<bool?>(),
                    DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasSalesperson).ToValue<string>()
                },
                Memo = SaleOrderFields.Memo.ToValue<string>(),
                ReferralSource = ReferralSourceFields.Description.ToValue<string>(),
                AppliedToDate = SaleOrderFields.AppliedAmount.ToValue<decimal>(),
                BalanceDue = new EntityField2("BalanceDue", BalanceDue).ToValue<decimal>(),
                Status = SaleOrderFields.Status.ToValue<SaleOrderStatus>(),
                CurrencyId = SaleOrderFields.ForeignCurrencyId.ToValue<int?>(),
                LastModified = SaleOrderFields.LastModified.ToValue<DateTime>()
            };
        }

        /// <summary>
        /// The fields every order line has.
        /// </summary>
        private static Expression<Func<TLineDto>> OrderLinesExpression()
        {
            // Line fields common to every layout. The layout projections add their own line
            // fields, and ParentSaleOrderId ties each line to its order's RecordId.
            return () => new TLineDto
            {
                RecordId = SaleOrderLineFields.RecordId.ToValue<int>(),
                ParentSaleOrderId = SaleOrderLineFields.ParentSaleOrderId.ToValue<int>(),
                Type = SaleOrderLineFields.Type.ToValue<SaleOrderLineTypes>(),
                Description = SaleOrderLineFields.Description.ToValue<string>(),
                ChangeCtr = SaleOrderLineFields.ChangeCtr.ToValue<byte[]>(),
                LineNumber = SaleOrderLineFields.LineNumber.ToValue<int>()
            };
        }

        /// <summary>
        /// The amount and tax of each line of the orders (of the helper's layout) that pass the predicate and the OData
        /// filter: a row per tax component of a line (one with no tax for a line without).
        /// </summary>
        private DynamicQuery<SubTotalQueryDto> FetchSubTotalLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            // The layout property is left-joined, so an order without one still reaches
            // ApplyLayoutFilter. The line join is inner, so orders with no lines give no rows. The
            // tax joins are left joins, so a line with two tax components yields two rows, each
            // repeating the line's Amount. A line with no tax transaction yields one row with null
            // tax values.
            var factory = new QueryFactory();
            // Call hands the join chain to AppendODataRelatedJoins, so any joins it adds sit in
            // the same From as the order, line and tax entities.
            var query = factory.Create()
                .From(factory.SaleOrder
                    .LeftJoin(factory.SaleOrderProperty.As(AliasLayout)).On(BuildLayoutJoin())
                    .InnerJoin(factory.SaleOrderLine).On(SaleOrderLineFields.ParentSaleOrderId == SaleOrderFields.RecordId)
                    .LeftJoin(factory.TaxTransaction).On(TaxTransactionFields.SaleOrderLineId == SaleOrderLineFields.RecordId)
                    .LeftJoin(factory.TaxTransactionComponent).On(TaxTransactionComponentFields.TaxTransactionId == TaxTransactionFields.RecordId)
                    .Call<InnerOuterJoin, IJoinOperand>(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new SubTotalQueryDto
                {
                    ParentSaleOrderId = SaleOrderLineFields.ParentSaleOrderId.ToValue<int>(),
                    RecordId = SaleOrderLineFields.RecordId.ToValue<int>(),
                    Type = SaleOrderLineFields.Type.ToValue<SaleOrderLineTypes>(),
                    Amount = SaleOrderLineFields.Amount.ToValue<decimal?>(),
                    AmountForeign = SaleOrderLineFields.AmountForeign.ToValue<decimal?>(),
                    TaxAmount = TaxTransactionComponentFields.Amount.ToValue<decimal?>(),
                    TaxAmountForeign = TaxTransactionComponentFields.AmountForeign.ToValue<decimal?>(),
                    TaxCodeId = TaxTransactionFields.TaxCodeId.ToValue<int?>()
                })
                .Where(ApplyLayoutFilter());
            // The caller's predicate is ANDed onto the layout filter, so both must hold for a row.
            query.AndWhere(filterPredicate);
            // The query passes through AppendODataRelatedWhereFilter, which pairs with the
            // AppendODataRelatedJoins call in the From, and its result is returned.
            return AppendODataRelatedWhereFilter(query);
        }

        /// <summary>
        /// The date of the last customer payment (a deposit) applied to each order that passes the predicate.
        /// </summary>
        private DynamicQuery<KeyValuePair<int, DateTime>> OrderLastPaymentDateQuery(IPredicate filterPredicate)
        {
            // BusinessEvent is aliased so its DateOccurred, RecordId and Type are told apart in
            // the join, MAX and Where.
            const string payment = "alias_payment";
            var factory = new QueryFactory();
            // MAX over the aliased DateOccurred gives the latest payment date within each group.
            var lastPayment = new DbFunctionCall("MAX({0})", BusinessEventFields.DateOccurred.SetObjectAlias(payment));
            // The inner joins keep only orders referenced by some business event line. The Where
            // keeps only ReceivePayment events, and the GroupBy gives one row per order. For
            // example, an order with payments on day 3 and day 10 yields (record id, day 10). An
            // order with no payment gets no row at all, rather than one with a null date.
            var query = factory.Create()
                .From(factory.SaleOrder
                    .InnerJoin(factory.BusinessEventLine).On(BusinessEventLineFields.SaleOrderId == SaleOrderFields.RecordId)
                    .InnerJoin(factory.BusinessEvent.As(payment)).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId.SetObjectAlias(payment))
                    .Call<InnerOuterJoin, IJoinOperand>(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new KeyValuePair<int, DateTime>(SaleOrderFields.RecordId.ToValue<int>(), new EntityField2("LastPayment", lastPayment).ToValue<DateTime>()))
                .Where(BusinessEventFields.Type.SetObjectAlias(payment) == (int)BusinessEventOfType.ReceivePayment)
                .GroupBy(SaleOrderFields.RecordId);
            // The predicate is ANDed after the ReceivePayment condition, narrowing which orders
            // get a row.
            query.AndWhere(filterPredicate);
            // As in the subtotal query, the OData where filter is applied last and its result
            // returned.
            return AppendODataRelatedWhereFilter(query);
        }
    }
}

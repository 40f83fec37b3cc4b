/*
 * Turns sale order records into API order resources. GetEntities runs the header query, the
 * subtotal-line query, the last-payment-date query, the item-line hook and three link lookups
 * inside one adapter. It then joins these results in memory by order record id, works out
 * subtotal, freight, totals, discount and finance charge, and passes each result to the virtual
 * MapEntity. Subclasses change the projection, extra joins, layout filter and line fetching
 * through virtual hooks. GetLineTotal reads the link dictionaries, so it only works once
 * GetEntities has filled them. The static constructor maps OData property paths to sale order or
 * card fields.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using EventPropertyKeys = VALNEVIK.Huxley.API.Core.EventPropertyKeys;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class OrderRepositoryQueryHelperBaseEx<T, TDto, TLineDto> : QueryHelperEx<T>, ICustomerFormQueryHelper<T>
        where T : Order, new()
        where TDto : OrderDto, new()
        where TLineDto : OrderLineDto, new()
    {
        /// <summary>
        /// Row shape of the subtotal-line query. GetEntities merges rows that share the same line
        /// key, sums their tax amounts, and groups the merged rows by ParentSaleOrderId.
        /// </summary>
        public class SubTotalQueryDto
        {
            public int ParentSaleOrderId { get; set; }
            public SaleOrderLineTypes Type { get; set; }
            public decimal? Amount { get; set; }
            public decimal? AmountForeign { get; set; }
            public decimal? TaxAmount { get; set; }
            public decimal? TaxAmountForeign { get; set; }
            public int? TaxCodeId { get; set; }
            public int RecordId { get; set; }
        }

        /// <summary>
        /// The query joins SaleOrderProperty twice and Card twice, so each join needs its own alias
        /// to keep their fields apart in the same query.
        /// </summary>
        private const string AliasIsTaxInclusive = "alias_taxIsInclusive";
        /// <summary>
        /// Protected so that subclasses can refer to the layout join, for example from an
        /// ApplyLayoutFilter override.
        /// </summary>
        protected const string AliasLayout = "alias_layout";
        private const string AliasCustomer = "alias_customer";
        private const string AliasSalesperson = "alias_salesperson";
        /// <summary>
        /// Computed in SQL as (cached amount + cached tax) minus allocated amount. For example, 100
        /// + 10 - 30 gives 80 still owing.
        /// </summary>
        private static readonly DbFunctionCall BalanceDue;

        public OrderRepositoryQueryHelperBaseEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// In a generic class this static constructor runs once for each closed combination of T,
        /// TDto and TLineDto.
        /// </summary>
        static OrderRepositoryQueryHelperBaseEx()
        {
            BalanceDue = new DbFunctionCall("({0} + {1}) - ({2})",
                    SaleOrderFields.CachedAmount,
                    SaleOrderFields.CachedTaxAmount,
                    SaleOrderFields.AllocatedAmount);

            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.UID)] = new PropertyMapEntry(
                    SaleOrderFields.Uid);

            PropertyMapCache[GetFullODataPropertyPathName<DateTime>(i => i.Date)] = new PropertyMapEntry(
                    SaleOrderFields.DateOccurred);

            // Customer paths resolve to the Card table under the customer alias. The join callback
            // supplies a left join, so orders without a matching card row stay in the result.
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Customer.UID)] = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasCustomer), (factory, query) => query.LeftJoin(factory.Card.As(AliasCustomer)).On(CardFields.RecordId.SetObjectAlias(AliasCustomer) == SaleOrderFields.CardId));

            PropertyMapCache[GetFullODataPropertyPathName<string>(i => i.Customer.DisplayID)] = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasCustomer), (factory, query) => query.LeftJoin(factory.Card.As(AliasCustomer)).On(CardFields.RecordId.SetObjectAlias(AliasCustomer) == SaleOrderFields.CardId));

            // The converter parses the incoming OData string into OrderStatus and then maps it to
            // the stored sale order status. Filters are therefore compared using database values
            // rather than API names.
            PropertyMapCache[GetFullODataPropertyPathName<OrderStatus>(i => i.Status)] = new PropertyMapEntry(SaleOrderFields.Status, o => ((OrderStatus)Converters.StringToEnum<OrderStatus>()(o)).MapToSaleOrderStatus());
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return SaleOrderFields.Uid == id;
        }

        /// <summary>
        /// Hook for subclass-specific fields. It runs last, after the common fields and the terms
        /// figures have been set on the entity.
        /// </summary>
        protected virtual void MapEntity(T entity, TDto order, IList<TLineDto> lines, IList<SubTotalQueryDto> subtotals, SubTotalQueryDto freightLine, DateTime currentRegionTime)
        {
        }

        /// <summary>
        /// Lookups keyed by record id and filled during GetEntities. They are indexed directly, so
        /// a missing key throws. A null id becomes key 0 through GetValueOrDefault.
        /// </summary>
        protected Dictionary<int, CategoryLink> CategoryLinks { get; set; }
        protected Dictionary<int, TaxCodeLinkAndType> TaxCodeLinks { get; set; }
        protected Dictionary<int, CurrencyLink> CurrencyLinks { get; private set; }

        protected override IEnumerable<T> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            Dictionary<int, TDto> orders;
            Dictionary<int, List<TLineDto>> orderLines;
            Dictionary<int, List<SubTotalQueryDto>> subTotalLines;
            Dictionary<int, DateTime?> lastPaymentDate;

            // Every fetch runs on this one adapter and is materialised before it is disposed. The
            // final Select is deferred, so MapEntity runs only when the caller enumerates, after
            // the adapter is gone.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // ToDictionary throws on a duplicate RecordId. The joins in OrdersQuery must
                // therefore return one row per order; for example, two "Layout" property rows for
                // one order would break this.
                orders = adapter.FetchQuery(OrdersQuery(filterPredicate)).ToDictionary(o => o.RecordId);

                // Rows for the same line that differ only in tax amounts are merged into one. A
                // line returned as two rows with tax 3 and 2 ends up with TaxAmount 5.
                subTotalLines = adapter.FetchQuery(FetchSubTotalLines(filterPredicate, adapter))
                                    .GroupBy(x => new
                                    {
                                        x.ParentSaleOrderId,
                                        x.RecordId,
                                        x.Type,
                                        x.Amount,
                                        x.AmountForeign,
                                        x.TaxCodeId,
                                    })
                                    .Select(x =>
                                    {
                                        // The first row of each group is changed in place and
                                        // reused as the merged line.
                                        var line = x.First();
                                        line.TaxAmount = x.Sum(y => y.TaxAmount);
                                        line.TaxAmountForeign = x.Sum(y => y.TaxAmountForeign);
                                        return line;
                                    })
                                    .GroupBy(l => l.ParentSaleOrderId)
                                    .ToDictionary(g => g.Key, g => g.ToList());

                // Values are cast to nullable so that an order with no payment row gets null
                // through GetValueElseDefault.
                lastPaymentDate = adapter.FetchQuery(OrderLastPaymentDateQuery(filterPredicate)).ToDictionary(p => p.Key, p => (DateTime?)p.Value);

                // The base FetchOrderLines returns an empty dictionary, so orders have no item
                // lines unless a subclass overrides it.
                orderLines = FetchOrderLines(filterPredicate, adapter);
                CategoryLinks = AdapterLinkHelpers.GetCategoryLinks(adapter);
                TaxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
                CurrencyLinks = AdapterLinkHelpers.GetCurrencyLinks(adapter);
            }

            // Orders that have no lines or no subtotal rows get empty lists instead of throwing on
            // the dictionary lookup.
            Func<int, List<TLineDto>> fetchLines = i => orderLines.ContainsKey(i) ? orderLines[i] : new List<TLineDto>();
            Func<int, List<SubTotalQueryDto>> fetchSubTotalLines = i => subTotalLines.ContainsKey(i) ? subTotalLines[i] : new List<SubTotalQueryDto>();

            var ordersWithLines = orders.Select(dto => new
            {
                Order = dto.Value,
                Lines = fetchLines(dto.Key),
                SubTotals = fetchSubTotalLines(dto.Key),
            });

            // The current time in the company file's compliance region. It decides whether the
            // discount still applies, drives the finance charge, and is passed to MapEntity.
            var currentDate = RegionUtility.GetCurrentRegionTime(apiCompanyFile.CompanyFile.ProductProfile.ComplianceRegion);

            return ordersWithLines.Select(x =>
            {
                var order = x.Order;
                // Freight lines are left out of the item lines. Freight comes only from the first
                // Freight row among the subtotals.
                var itemLines = x.Lines.Where(line => line.Type != SaleOrderLineTypes.Freight).ToList();
                var freightLine = x.SubTotals.FirstOrDefault(line => line.Type == SaleOrderLineTypes.Freight);
                // Rows of type SubTotal, Total and Freight are left out here, so they are not
                // counted again in Subtotal.
                var subTotalLinesExceptDescriptionAndTotalAndFreight = x.SubTotals.Where(line => line.Type != SaleOrderLineTypes.SubTotal
                                                                                        && line.Type != SaleOrderLineTypes.Total
                                                                                        && line.Type != SaleOrderLineTypes.Freight).ToList();

                // The tax-inclusive property comes from a left join, so a missing row reads as
                // null and is treated as false.
                var isTaxInclusive = order.IsTaxInclusive.GetValueOrDefault();

                // Terms are built from PaymentType through Maybe, with null as the fallback. Due
                // and discount expiry dates come from the payment type, the day counts and the
                // order date. TotalAmount adds cached tax to the cached amount.
                var newItem = new T
                {
                    UID = order.UID,
                    RowVersion = order.ChangeCtr.ToLong(),
                    Number = order.Description,
                    Date = order.Date,
                    CustomerPurchaseOrderNumber = order.CustomerPurchaseOrderNumber,
                    Customer = order.Customer.ConvertToCardLink<CustomerLink>(),
                    Terms = ((object)order.PaymentType).Maybe(_ => new OrderTerms
                    {
                        BalanceDueDate = order.NumberOfDaysForBalanceDue.GetValueOrDefault(),
                        DiscountDate = order.NumberOfDaysForDiscount.GetValueOrDefault(),
                        DiscountForEarlyPayment = order.DiscountForEarlyPayment.GetValueOrDefault(),
                        MonthlyChargeForLatePayment = order.ChargeForLatePayment.GetValueOrDefault(),
                        PaymentIsDue = (TermsPaymentType)order.PaymentType.GetValueOrDefault(),
                        DueDate = TermVO.GetTermsDate((VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType)order.PaymentType.GetValueOrDefault(), order.NumberOfDaysForBalanceDue.GetValueOrDefault(), order.Date),
                        DiscountExpiryDate = TermVO.GetTermsDate((VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType)order.PaymentType.GetValueOrDefault(), order.NumberOfDaysForDiscount.GetValueOrDefault(), order.Date)
                    }, null),
                    IsTaxInclusive = isTaxInclusive,
                    Subtotal = GetSubTotal(subTotalLinesExceptDescriptionAndTotalAndFreight, isTaxInclusive),
                    Freight = freightLine.Maybe(l => GetLineTotal(l, isTaxInclusive), decimal.Zero),
                    FreightTaxCode = freightLine.Maybe(l => TaxCodeLinks[l.TaxCodeId.GetValueOrDefault()].TaxCodeLink, null),
                    TotalTax = order.CachedTaxAmount,
                    TotalAmount = order.CachedAmount + order.CachedTaxAmount,
                    Category = CategoryLinks[order.CategoryId.GetValueOrDefault()],
                    Salesperson = order.Salesperson.ConvertToCardLink<EmployeeLink>(),
                    JournalMemo = order.Memo,
                    ReferralSource = order.ReferralSource,
                    AppliedToDate = order.AppliedToDate,
                    BalanceDueAmount = order.BalanceDue,
                    Status = order.Status.MapToOrderStatus(),
                    LastPaymentDate = lastPaymentDate.GetValueElseDefault(order.RecordId),
                    OrderType = order.LayoutValue.GetValueOrDefault().MapToOrderLayoutType(),
                    IsTimeBillingSupported = true,
                    ForeignCurrency = CurrencyLinks[order.CurrencyId.GetValueOrDefault()],
                    LastModified = order.LastModified
                };

                // Guards the calculations below, because Terms can be null.
                if (newItem.Terms != null)
                {
                    // The discount applies only while today is on or before the expiry date. With
                    // an expiry of the 10th, an order viewed on the 11th gets zero.
                    newItem.Terms.Discount = currentDate <= newItem.Terms.DiscountExpiryDate
                                                 ? DiscountCalculator.Calculate(newItem.TotalAmount, System.Convert.ToDecimal(newItem.Terms.DiscountForEarlyPayment))
                                                 : decimal.Zero;

                    // A null due date becomes DateTime's default value before it is passed to the
                    // finance charge calculation.
                    newItem.Terms.FinanceCharge = FinanceChargeCalculator.Calculate(currentDate, newItem.Terms.DueDate.GetValueOrDefault(), System.Convert.ToDecimal(newItem.Terms.MonthlyChargeForLatePayment), newItem.BalanceDueAmount);
                }

                MapEntity(newItem, order, itemLines, subTotalLinesExceptDescriptionAndTotalAndFreight, freightLine, currentDate);

                return newItem;
            });
        }

        /// <summary>
        /// Adds up the line totals. An empty sequence gives zero.
        /// </summary>
        private decimal GetSubTotal(IEnumerable<SubTotalQueryDto> lines, bool isTaxInclusive)
        {
            return lines.Sum(line => GetLineTotal(line, isTaxInclusive));
        }

        /// <summary>
        /// A null line gives zero. Otherwise the amount, the tax, the inclusive flag and the line's
        /// tax code type determine the total. A null TaxCodeId looks up key 0 in TaxCodeLinks.
        /// </summary>
        protected decimal GetLineTotal(SubTotalQueryDto lineEntity, bool isTaxInclusive) => lineEntity.Maybe(l =>
            LineCalculationHelper.CalculateLineTotal(l.Amount.GetValueOrDefault(),
                l.TaxAmount.GetValueOrDefault(),
                isTaxInclusive,
                TaxCodeLinks[l.TaxCodeId.GetValueOrDefault()].TaxCodeType), decimal.Zero);

        /// <summary>
        /// Base hook returns no lines. Overrides can use OrderLinesQuery with the same filter and
        /// group the results by order record id.
        /// </summary>
        protected virtual Dictionary<int, List<TLineDto>> FetchOrderLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            return new Dictionary<int, List<TLineDto>>();
        }

        /// <summary>
        /// Subclasses that widen the projection must add the joins it needs through
        /// CombinedExpressionRelatedJoins.
        /// </summary>
        protected virtual Expression<Func<TDto>> CombinedExpression()
        {
            return OrdersExpression();
        }

        /// <summary>
        /// Receives the join chain after the base joins and before the OData joins, and must return
        /// it, extended or not.
        /// </summary>
        protected virtual IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            return currentJoinOperand;
        }

        /// <summary>
        /// Left joins keep orders that lack a layout or tax property, a customer, a salesperson,
        /// terms or a referral source. The subclass joins are added before the OData-driven joins.
        /// </summary>
        private DynamicQuery<TDto> OrdersQuery(IPredicate filterPredicate)
        {
            var layout = BuildLayoutJoin();
            // Matches the property row whose name is the on-screen tax-inclusive key for the same
            // order.
            IPredicateExpression taxInclusive = new PredicateExpression(SaleOrderFields.RecordId == SaleOrderPropertyFields.SaleOrderId.SetObjectAlias(AliasIsTaxInclusive));
            taxInclusive = taxInclusive.AddWithAnd(SaleOrderPropertyFields.Name.SetObjectAlias(AliasIsTaxInclusive) == EventPropertyKeys.IsTaxInclusiveOnScreen);
            var factory = new QueryFactory();

            var q = factory.Create()
                .From(factory.SaleOrder
                    .LeftJoin(factory.SaleOrderProperty.As(AliasLayout)).On(layout)
                    .LeftJoin(factory.SaleOrderProperty.As(AliasIsTaxInclusive)).On(taxInclusive)
                    .LeftJoin(factory.Card.As(AliasCustomer)).On(CardFields.RecordId.SetObjectAlias(AliasCustomer) == SaleOrderFields.CardId)
                    .LeftJoin(factory.Card.As(AliasSalesperson)).On(CardFields.RecordId.SetObjectAlias(AliasSalesperson) == SaleOrderFields.SalesPersonId)
                    .LeftJoin(factory.Term).On(SaleOrderFields.TermsId == TermFields.RecordId)
                    .LeftJoin(factory.ReferralSource).On(SaleOrderFields.ReferralSourceId == ReferralSourceFields.RecordId)
                    .Call<InnerOuterJoin, IJoinOperand>(x => CombinedExpressionRelatedJoins(factory, x))
                    .Call<IJoinOperand, IJoinOperand>(x => AppendODataRelatedJoins(factory, x)))
                .Select(CombinedExpression())
                .Where(ApplyLayoutFilter());

            // The caller's filter is combined with AND after any layout filter.
            q.AndWhere(filterPredicate);

            // OData filters are applied last, on top of the layout and caller filters.
            return AppendODataRelatedWhereFilter<TDto>(q);
        }

        /// <summary>
        /// Shared by the header and line queries, so both join the same "Layout" property row.
        /// </summary>
        private static IPredicateExpression BuildLayoutJoin()
        {
            return new PredicateExpression(SaleOrderFields.RecordId == SaleOrderPropertyFields.SaleOrderId.SetObjectAlias(AliasLayout))
                                .AddWithAnd(SaleOrderPropertyFields.Name.SetObjectAlias(AliasLayout) == "Layout");
        }

        /// <summary>
        /// Null means no layout restriction. Subclasses can return a predicate here to limit
        /// results to a particular layout.
        /// </summary>
        protected virtual IPredicateExpression ApplyLayoutFilter()
        {
            return null;
        }

        protected virtual Expression<Func<TLineDto>> CombinedLinesExpression()
        {
            return OrderLinesExpression();
        }

        protected virtual IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            return currentJoinOperand;
        }

        /// <summary>
        /// An inner join to SaleOrderLine means orders without lines produce no rows. Each line row
        /// carries its parent order's columns for projection.
        /// </summary>
        protected DynamicQuery<TLineDto> OrderLinesQuery(IPredicate filterPredicate)
        {
            var layout = BuildLayoutJoin();

            var factory = new QueryFactory();

            var q = factory.Create()
                        .From(factory.SaleOrder
                            .LeftJoin(factory.SaleOrderProperty.As(AliasLayout)).On(layout)
                            .InnerJoin(factory.SaleOrderLine).On(SaleOrderLineFields.ParentSaleOrderId == SaleOrderFields.RecordId)
                            .Call<InnerOuterJoin, IJoinOperand>(x => CombinedLinesExpressionRelatedJoins(factory, x))
                            .Call<IJoinOperand, IJoinOperand>(x => AppendODataRelatedJoins(factory, x)))
                        .Select(CombinedLinesExpression())
                        .Where(ApplyLayoutFilter());

            // Uses the same caller filter as the header query, so lines match the orders that were
            // returned.
            q.AndWhere(filterPredicate);

            // Applies the same OData where-filter as the header query.
            return AppendODataRelatedWhereFilter<TLineDto>(q);
        }
    }
}

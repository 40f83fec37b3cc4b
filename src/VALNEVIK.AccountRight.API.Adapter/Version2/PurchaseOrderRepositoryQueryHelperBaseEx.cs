/*
 * Builds purchase order API objects from company file data for a query helper that derived types
 * specialise by order layout. GetEntities runs the order header, subtotal line, last payment date
 * and optional order line queries on one ApiAdapter, and loads the category, tax code and currency
 * lookup dictionaries. It then projects each order row into T lazily. Virtual hooks (MapEntity,
 * FetchOrderLines, CombinedExpression, the join hooks, ApplyLayoutFilter and PurchaseOrderType)
 * let subclasses add lines, columns, joins and layout filtering. The lookup dictionaries are
 * instance state set by GetEntities and read by GetLineTotal and the projection, so they must be
 * loaded before either runs.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;

    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;
    using SD.LLBLGen.Pro.QuerySpec.Adapter;

    using PaymentTermsVO = Huxley.BusinessLayer.ValueObjects.TermVO;
    using TermsPaymentType = Huxley.API.ValueObjects.TermsPaymentType;

    using Huxley.API.Entities;
    using Huxley.API.Enums;
    using Huxley.Domain.LLBLGen.EntityClasses;
    using Huxley.Domain.LLBLGen.FactoryClasses;
    using Huxley.Domain.LLBLGen.HelperClasses;
    using Huxley.Utilities;
    using EventPropertyKeys = VALNEVIK.Huxley.API.Core.EventPropertyKeys;

    internal partial class PurchaseOrderRepositoryQueryHelperBaseEx<T, TDto, TLineDto> : QueryHelperEx<T>, ICustomerFormQueryHelper<T>
        where T : PurchaseOrder, new()
        where TDto : PurchaseOrderDto, new()
        where TLineDto : PurchaseOrderLineDto, new()
    {
        /// <summary>
        /// Alias for the PurchaseOrderProperty row joined in OrdersQuery that holds the
        /// tax-inclusive-on-screen flag, kept apart from the layout alias so both property rows can
        /// be joined at once.
        /// </summary>
        private const string AliasIsTaxInclusive = "alias_taxIsInclusive";

        /// <summary>
        /// Alias for the PurchaseOrderProperty row named "Layout". It is protected so derived
        /// layout filters can refer to the same joined table that BuildLayoutJoin sets up.
        /// </summary>
        protected const string AliasLayout = "alias_layout";

        /// <summary>
        /// Alias for the supplier Card join. The OData Supplier mappings and OrdersQuery both use
        /// this name, so both refer to the same aliased table.
        /// </summary>
        private const string AliasSupplier = "alias_supplier";

        /// <summary>
        /// Database expression for the outstanding balance, (CachedAmount + CachedTaxAmount) -
        /// AllocatedAmount. For example, 100 + 10 - 30 gives 80.
        /// </summary>
        private static DbFunctionCall _balanceDue;

        public PurchaseOrderRepositoryQueryHelperBaseEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Runs once per closed generic type, so each T, TDto and TLineDto combination registers
        /// its OData mappings in ODataQueryHelper&lt;T&gt;.PropertyMapCache before any instance of
        /// that combination is used.
        /// </summary>
        static PurchaseOrderRepositoryQueryHelperBaseEx()
        {
            // PurchaseOrder.CachedAmount + PurchaseOrder.CachedTaxAmount - PurchaseOrder.AllocatedAmount
            _balanceDue = new DbFunctionCall("({0} + {1}) - ({2})", new object[] { PurchaseOrderFields.CachedAmount, PurchaseOrderFields.CachedTaxAmount, PurchaseOrderFields.AllocatedAmount });

            // Each entry maps an OData property path on T to the database field a $filter or
            // $orderby on that path is translated to. The later assignments overwrite any existing
            // entry for the same key.
            ODataQueryHelper<T>.PropertyMapCache[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.UID)] = new PropertyMapEntry(PurchaseOrderFields.Uid);
            ODataQueryHelper<T>.PropertyMapCache[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.Date)] = new PropertyMapEntry(PurchaseOrderFields.DateOccurred);
            // The API Number is stored in the Description column, so filtering on Number queries
            // Description.
            ODataQueryHelper<T>.PropertyMapCache[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.Number)] = new PropertyMapEntry(PurchaseOrderFields.Description);
            // Supplier paths need the aliased Card table. The entry therefore carries a join
            // callback that left-joins Card on CardId, so orders without a supplier card are not
            // dropped.
            ODataQueryHelper<T>.PropertyMapCache[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.Supplier.UID)] = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasSupplier), (factory, query) => query.LeftJoin(factory.Card.As(AliasSupplier)).On(CardFields.RecordId.SetObjectAlias(AliasSupplier) == PurchaseOrderFields.CardId));
            ODataQueryHelper<T>.PropertyMapCache[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.Supplier.DisplayID)] = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasSupplier), (factory, query) => query.LeftJoin(factory.Card.As(AliasSupplier)).On(CardFields.RecordId.SetObjectAlias(AliasSupplier) == PurchaseOrderFields.CardId));
            // The third argument converts the incoming string to the contract PurchaseOrderStatus
            // enum and then maps it to the stored status value, so the filter compares against the
            // database representation.
            ODataQueryHelper<T>.PropertyMapCache[ODataQueryHelper<T>.GetFullODataPropertyPathName(i => i.Status)] = new PropertyMapEntry(PurchaseOrderFields.Status, o => ((AccountRight.API.Version2.Contracts.PurchaseOrderStatus)Converters.StringToEnum<AccountRight.API.Version2.Contracts.PurchaseOrderStatus>().Invoke(o)).MapToPurchaseOrderStatus());
        }

        /// <summary>
        /// Identifies one order by its UID column for single-entity lookups.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return PurchaseOrderFields.Uid == id;
        }

        /// <summary>
        /// Hook for derived types to copy layout-specific data such as lines, subtotals and freight
        /// onto the built entity. It runs after the base fields are set.
        /// </summary>
        protected virtual void MapEntity(T entity, TDto order, IList<TLineDto> lines, IList<PurchaseOrderLineQueryDto> subtotals, PurchaseOrderLineQueryDto freightLine)
        {
        }

        /// <summary>
        /// Keyed by category record id. The projection looks up order.CategoryId, using 0 when it
        /// is null, so that key must be present whenever it is looked up.
        /// </summary>
        protected Dictionary<int, CategoryLink> CategoryLinks { get; set; }

        /// <summary>
        /// Keyed by tax code record id. It supplies both the link returned to callers and the tax
        /// code type used by line total calculation.
        /// </summary>
        protected Dictionary<int, TaxCodeLinkAndType> TaxCodeLinks { get; set; }

        protected Dictionary<int, CurrencyLink> CurrencyLinks { get; private set; }

        /// <summary>
        /// Layout the helper restricts results to. NotSpecified, returned here, keeps every order
        /// whatever its computed layout.
        /// </summary>
        protected virtual OrderLayoutType? PurchaseOrderType
        {
            get
            {
                return OrderLayoutType.NotSpecified;
            }
        }

        /// <summary>
        /// Loads all data inside one adapter scope and returns a deferred sequence, so the
        /// per-order projection runs each time the result is enumerated. It works from the
        /// dictionaries captured here and not from the database.
        /// </summary>
        protected override IEnumerable<T> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            Dictionary<int, TDto> orders;
            Dictionary<int, List<TLineDto>> orderLines;
            Dictionary<int, List<PurchaseOrderLineQueryDto>> subTotalLines;
            Dictionary<int, DateTime?> lastPaymentDate;

            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // Order headers keyed by RecordId. ToDictionary needs each RecordId to appear once
                // in the query result.
                orders = adapter.FetchQuery(this.OrdersQuery(filterPredicate)).ToDictionary(o => o.RecordId);

                // Subtotal query rows grouped by parent order id, so each order's rows are found
                // by dictionary lookup rather than by scanning.
                subTotalLines = adapter.FetchQuery(this.FetchSubTotalLines(filterPredicate, adapter))
                    .GroupBy(l => l.ParentPurchaseOrderId)
                    .ToDictionary(g => g.Key, g => g.ToList());

                // Wraps each date as a nullable value so that GetValueElseDefault can give null
                // for orders without a payment.
                lastPaymentDate = adapter.FetchQuery(OrderLastPaymentDateQuery(filterPredicate))
                    .ToDictionary(p => p.Key, p => new DateTime?(p.Value));

                // The base FetchOrderLines returns an empty dictionary, so only derived types that
                // override it produce detailed lines.
                orderLines = this.FetchOrderLines(filterPredicate, adapter);
                // The link dictionaries are fetched while the adapter is still open and are needed
                // later by the lazy projection and by GetLineTotal.
                CategoryLinks = AdapterLinkHelpers.GetCategoryLinks(adapter);
                TaxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
                CurrencyLinks = AdapterLinkHelpers.GetCurrencyLinks(adapter);
            }

            // Orders with no fetched lines or subtotal rows get an empty list instead of a failed
            // lookup.
            List<TLineDto> FetchLines(int i) => orderLines.ContainsKey(i) ? orderLines[i] : new List<TLineDto>();
            List<PurchaseOrderLineQueryDto> FetchSubTotalLines(int i) => subTotalLines.ContainsKey(i) ? subTotalLines[i] : new List<PurchaseOrderLineQueryDto>();

            var data = orders.Select(dto => new { Order = dto.Value, Lines = FetchLines(dto.Key), SubTotals = FetchSubTotalLines(dto.Key) });
            // Taken once when GetEntities is called. Discount expiry in the projection is compared
            // against this date, not against the time of enumeration.
            var currentDate = DateTime.Now.Date;
            var items = data.Select(x =>
            {
                var order = x.Order;
                // Freight is reported separately through Freight and FreightTaxCode, so it is
                // removed from the detail lines handed to MapEntity.
                var lines = x.Lines
                    .Where(line => line.Type != PurchaseOrderLineTypes.Freight)
                    .ToList();
                // Only the first freight row is used. If there is none, freightLine is null.
                var freightLine = x.SubTotals
                    .FirstOrDefault(line => line.Type == PurchaseOrderLineTypes.Freight);
                // Keeps the subtotal rows that are not account, item or freight types. They are
                // summed into Subtotal and also used to infer the order layout.
                var subTotals = x.SubTotals
                    .Where(line => line.Type != PurchaseOrderLineTypes.Account
                                   && line.Type != PurchaseOrderLineTypes.Item
                                   && line.Type != PurchaseOrderLineTypes.Freight)
                    .ToList();
                // The layout comes from the stored layout value together with the subtotal rows.
                // The final Where filter compares it with PurchaseOrderType.
                var orderType = new PurchaseOrderQueryDto { LayoutValue = order.LayoutValue }.GetPurchaseOrderLayoutType(subTotals).MapToOrderLayoutType();
                // A missing tax-inclusive property, for example when the left join found no row,
                // counts as tax exclusive.
                var isTaxInclusive = order.IsTaxInclusive.GetValueOrDefault();

                // Terms are built only when PaymentType has a value. DiscountExpiryDate and
                // DueDate come from the payment type, the day counts (0 if null) and the order
                // date. TotalAmount is the untaxed cached amount plus tax, for example 100 + 10 =
                // 110. A null IsReportable becomes false.
                var item = new T
                           {
                               UID = order.UID,
                               RowVersion = order.ChangeCtr.ToLong(),
                               Number = order.Description,
                               Date = order.Date,
                               SupplierInvoiceNumber = order.SupplierInvoiceNumber,
                               Supplier = order.Supplier.ConvertToCardLink<SupplierLink>(),
                               ShipToAddress = order.Address,
                               Terms = ((object)order.PaymentType).Maybe(
                                   _ => new PurchaseTerms
                                        {
                                            PaymentIsDue = (AccountRight.API.Version2.Contracts.TermsPaymentType)order.PaymentType.GetValueOrDefault(),
                                            DiscountDate = order.NumberOfDaysForDiscount.GetValueOrDefault(),
                                            BalanceDueDate = order.NumberOfDaysForBalanceDue.GetValueOrDefault(),
                                            DiscountExpiryDate = PaymentTermsVO.GetTermsDate((TermsPaymentType)order.PaymentType.GetValueOrDefault(), order.NumberOfDaysForDiscount.GetValueOrDefault(), order.Date),
                                            DueDate = PaymentTermsVO.GetTermsDate((TermsPaymentType)order.PaymentType.GetValueOrDefault(), order.NumberOfDaysForBalanceDue.GetValueOrDefault(), order.Date),
                                            DiscountForEarlyPayment = order.DiscountForEarlyPayment.GetValueOrDefault()
                                        },
                                   null),
                               IsTaxInclusive = isTaxInclusive,
                               IsReportable = (order.IsReportable.HasValue && order.IsReportable.Value),
                               ComplianceRegion = CompanyFileHelper.GetComplianceRegion(apiCompanyFile),
                               Subtotal = this.GetSubTotal(subTotals, isTaxInclusive),
                               Freight = freightLine.Maybe(l => (decimal?)this.GetLineTotal(l, isTaxInclusive), null),
                               FreightTaxCode = freightLine.Maybe(l => this.TaxCodeLinks[l.TaxCodeId.GetValueOrDefault()].TaxCodeLink, null),
                               TotalTax = order.CachedTaxAmount,
                               TotalAmount = order.CachedAmount + order.CachedTaxAmount,
                               Category = this.CategoryLinks[order.CategoryId.GetValueOrDefault()],
                               JournalMemo = order.Memo,
                               AppliedToDate = order.AppliedToDate,
                               BalanceDueAmount = order.BalanceDue,
                               Status = order.Status.MapToApiPurchaseOrderStatusOrderStatus(),
                               LastPaymentDate = lastPaymentDate.GetValueElseDefault(order.RecordId),
                               OrderType = orderType,
                               ForeignCurrency = this.CurrencyLinks[order.CurrencyId.GetValueOrDefault()],
                           };

                // When terms exist, the early payment discount applies only while the expiry date
                // is today or later. An expired discount is set to 0 rather than computed from
                // TotalAmount and the discount rate.
                item.Terms.Maybe(
                    p =>
                    {
                        p.Discount = (p.DiscountExpiryDate >= currentDate) 
                            ? DiscountCalculator.Calculate(item.TotalAmount, Convert.ToDecimal(item.Terms.DiscountForEarlyPayment))
                            : 0;
                        return p;
                    });

                // A Closed status is the only case shown that sets HasReversedReceivedItems. Other
                // statuses leave its default.
                if (order.Status == Huxley.API.Entities.PurchaseOrderStatus.Closed)
                {
                    item.HasReversedReceivedItems = true;
                }

                // Called last, so derived overrides can rely on every base field above already
                // being set.
                this.MapEntity(item, order, lines, subTotals, freightLine);

                return item;
            })
            .Where(x => this.PurchaseOrderType == OrderLayoutType.NotSpecified || x.OrderType == this.PurchaseOrderType);

            // Orders whose computed OrderType differs from PurchaseOrderType are dropped here,
            // after projection, and not in the SQL.
            return items;
        }

        /// <summary>
        /// Adds the line totals of the given subtotal rows. An empty set gives 0.
        /// </summary>
        private decimal GetSubTotal(IEnumerable<PurchaseOrderLineQueryDto> lines, bool isTaxInclusive)
        {
            return lines.Sum(line => this.GetLineTotal(line, isTaxInclusive));
        }

        protected decimal GetLineTotal(PurchaseOrderLineQueryDto lineEntity, bool isTaxInclusive)
        {
            // Missing amounts and tax count as 0. The tax code type from TaxCodeLinks lets
            // LineCalculationHelper decide how tax affects the total in tax-inclusive and
            // exclusive modes.
            return lineEntity.Maybe(l => LineCalculationHelper.CalculateLineTotal(
                l.Amount.GetValueOrDefault(),
                l.TaxAmount.GetValueOrDefault(),
                isTaxInclusive,
                this.TaxCodeLinks[l.TaxCodeId.GetValueOrDefault()].TaxCodeType));
        }

        /// <summary>
        /// Base returns no lines. Overrides return lines grouped by parent order RecordId, matching
        /// the keys used by FetchLines.
        /// </summary>
        protected virtual Dictionary<int, List<TLineDto>> FetchOrderLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            return new Dictionary<int, List<TLineDto>>();
        }

        /// <summary>
        /// Column projection for the header query. Overrides can extend the base OrdersExpression.
        /// </summary>
        protected virtual Expression<Func<TDto>> CombinedExpression()
        {
            return OrdersExpression();
        }

        /// <summary>
        /// Join hook for columns added through CombinedExpression. The base returns the join
        /// unchanged.
        /// </summary>
        protected virtual IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            return currentJoinOperand;
        }

        /// <remarks>
        /// From value of the query cannot be overriden or added to so that where conditions can be applied after
        /// the query returns so that we can add branding layout specific joins and where conditions.
        /// </remarks>
        private DynamicQuery<TDto> OrdersQuery(IPredicate filterPredicate)
        {
            // Left join, so orders without a Layout property row are still returned with no layout
            // value.
            var layoutJoinPredicate = BuildLayoutJoin();

            // ((PurchaseOrder.RecordID = alias_taxIsInclusive.PurchaseOrderID) AND (alias_taxIsInclusive.Name = \'taxIsInclusiveOnScreen\'))
            var isTaxInclusivePredicate = new PredicateExpression(PurchaseOrderFields.RecordId == PurchaseOrderPropertyFields.PurchaseOrderId.SetObjectAlias(AliasIsTaxInclusive));
            // The name condition sits in the join rather than the WHERE clause, so orders lacking
            // the property survive the left join with null columns.
            isTaxInclusivePredicate = isTaxInclusivePredicate.AddWithAnd(PurchaseOrderPropertyFields.Name.SetObjectAlias(AliasIsTaxInclusive) == EventPropertyKeys.IsTaxInclusiveOnScreen);

            var factory = new QueryFactory();
            // The order of the join chain matters: the aliases must be defined before the hooks
            // and the OData joins that refer to them. ApplyLayoutFilter returns null in the base.
            var query = factory.Create()
                .From(factory.PurchaseOrder.LeftJoin(factory.PurchaseOrderProperty.As(AliasLayout)).On(layoutJoinPredicate)
                     .LeftJoin(factory.PurchaseOrderProperty.As(AliasIsTaxInclusive)).On(isTaxInclusivePredicate)
                     .LeftJoin(factory.Card.As(AliasSupplier)).On(CardFields.RecordId.SetObjectAlias(AliasSupplier) == PurchaseOrderFields.CardId)
                     .LeftJoin(factory.Term).On(PurchaseOrderFields.TermsId == TermFields.RecordId)
                     .Call(x => this.CombinedExpressionRelatedJoins(factory, x))
                     .Call(x => this.AppendODataRelatedJoins(factory, x)))
                     .Select(this.CombinedExpression())
                     .Where(this.ApplyLayoutFilter());

            // The caller's filter and the status restriction are ANDed onto any layout filter
            // already set by Where.
            query.AndWhere(filterPredicate);
            query.AndWhere(this.StatusPredicate);

            // Adds any filter built from OData mappings, such as those registered in the static
            // constructor.
            return this.AppendODataRelatedWhereFilter(query);
        }

        protected static IPredicateExpression BuildLayoutJoin()
        {
            // Matches the property row belonging to the same order and named "Layout".
            return new PredicateExpression(PurchaseOrderFields.RecordId == PurchaseOrderPropertyFields.PurchaseOrderId.SetObjectAlias(AliasLayout))
                .AddWithAnd(PurchaseOrderPropertyFields.Name.SetObjectAlias(AliasLayout) == "Layout");
        }

        /// <summary>
        /// Apply necessary predicate expressions based on table schema. For example, for very old company file that has no layout related schema, no layout filter will be applied.
        /// </summary>
        /// <returns>IPredicateExpression object</returns>
        protected virtual IPredicateExpression ApplyLayoutFilter()
        {
            // Returns null in the base, so no layout condition is added.
            return null;
        }

        /// <summary>
        /// Line column projection. Derived types override this together with
        /// CombinedLinesExpressionRelatedJoins.
        /// </summary>
        protected virtual Expression<Func<TLineDto>> CombinedLinesExpression()
        {
            return OrderLinesExpression();
        }

        protected virtual IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            return currentJoinOperand;
        }

        /// <remarks>
        /// From value of the query cannot be overriden or added to so that where conditions can be applied after
        /// the query returns so that we can add branding layout specific joins and where conditions.
        /// </remarks>
        protected DynamicQuery<TLineDto> OrderLinesQuery(IPredicate filterPredicate)
        {
            // The layout join is repeated so a layout filter from ApplyLayoutFilter can be used on
            // line rows as on headers.
            var layoutJoinPredicate = BuildLayoutJoin();

            var factory = new Huxley.Domain.LLBLGen.FactoryClasses.QueryFactory();
            // The inner join to PurchaseOrderLine means orders with no lines produce no rows.
            // Unlike OrdersQuery, no status predicate is added.
            var query = factory.Create()
                    .From(factory.PurchaseOrder.LeftJoin(factory.PurchaseOrderProperty.As(AliasLayout)).On(layoutJoinPredicate)
                        .InnerJoin(factory.PurchaseOrderLine).On(PurchaseOrderLineFields.ParentPurchaseOrderId == PurchaseOrderFields.RecordId)
                        .Call(x => this.CombinedLinesExpressionRelatedJoins(factory, x))
                        .Call(x => this.AppendODataRelatedJoins(factory, x)))
                    .Select(this.CombinedLinesExpression())
                    .Where(this.ApplyLayoutFilter());

            // Uses the same filter predicate as the header query, so lines are limited to the same
            // set of orders.
            query.AndWhere(filterPredicate);

            return this.AppendODataRelatedWhereFilter(query);
        }
    }
}

/*
 * Reads invoices from the company file database and turns them into API invoice contracts for one
 * invoice kind, which a derived class chooses. A static map ties OData property paths to database
 * fields, computed expressions and the joins they need, so filters and sorts can be turned into
 * queries. GetEntities fetches one page of invoice rows. It then fetches the line,
 * last-payment-date and payment-schedule rows for the same invoices, plus the tax code, category
 * and currency lookup tables, all on one adapter that is closed before mapping starts. Mapping
 * combines these into TInvoice objects, computes totals, freight, terms, discounts and finance
 * charges, and passes each invoice's lines to the derived class's MapLines.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal abstract partial class InvoiceRepositoryQueryHelperBaseEx<TInvoice, TInvoiceLine> : QueryHelperEx<TInvoice>
        where TInvoice : Invoice, new()
        where TInvoiceLine : InvoiceLine, new()
    {
        /// <summary>
        /// The same log writer that goes to the base class; GetEntities uses it to record how long
        /// each fetch and conversion step takes.
        /// </summary>
        protected readonly IApiRequestLogWriter LogWriter;

        /// <summary>
        /// Object aliases let one table be joined more than once in a query without clashing; the
        /// Card table, for example, is joined once as the customer and once as the salesperson.
        /// </summary>
        private const string AliasIsTaxInclusive = "alias_taxIsInclusive";
        private const string AliasLayout = "alias_layout";
        private const string AliasCustomer = "alias_customer";
        private const string AliasSalesperson = "alias_salesperson";
        private const string AliasCategory = "alias_category";
        private const string AliasOrder = "alias_order";
        private const string AliasCanApplySurcharge = "alias_canApplySurcharge";
        private const string AliasCanApplyBPay = "alias_canApplyBPay";

        /// <summary>
        /// SQL expression for the amount still owed: amount plus tax, less (applied minus
        /// allocated). With amount 100, tax 10, applied 50 and allocated 0, the result is 110 - 50
        /// = 60.
        /// </summary>
        private static DbFunctionCall _balanceDue = new DbFunctionCall("({0} + {1}) - ({2} - {3})", new object[]
        {
            BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount,
            BusinessEventFields.AppliedAmount, BusinessEventFields.AllocatedAmount
        });

        /// <summary>
        /// The same balance formula as _balanceDue, built from the foreign-currency columns.
        /// </summary>
        private static DbFunctionCall _balanceDueForeign = new DbFunctionCall("({0} + {1}) - ({2} - {3})", new object[]
        {
            BusinessEventFields.CachedAmountForeign, BusinessEventFields.CachedTaxAmountForeign,
            BusinessEventFields.AppliedAmountForeign, BusinessEventFields.AllocatedAmountForeign
        });

        /// <summary>
        /// Reuses the balance formula to label an invoice: a balance of exactly 0 gives 'Closed', a
        /// positive one 'Open' and a negative one 'Credit'. With amount 100, tax 10, applied 120
        /// and allocated 0, the balance is -10, so the status is 'Credit'.
        /// </summary>
        private static DbFunctionCall _invoiceStatus = new DbFunctionCall(
            "CASE WHEN (({0} + {1}) - ({2} - {3})) = 0 THEN 'Closed' WHEN (({0} + {1}) - ({2} - {3})) > 0 THEN 'Open' ELSE 'Credit' END", new object[]
            {
                BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount,
                BusinessEventFields.AppliedAmount, BusinessEventFields.AllocatedAmount
            });

        /// <summary>
        /// The layout the derived class handles. When null, GetEntities keeps invoices of every
        /// layout and GetCount counts by event type instead of by layout.
        /// </summary>
        protected abstract InvoiceLayoutType? InvoiceType { get; }
        /// <summary>
        /// Called last for each invoice, after every header field is set. It receives that
        /// invoice's merged line rows, or an empty list if the invoice has none.
        /// </summary>
        protected abstract void MapLines(TInvoice invoice, IList<InvoiceLineQueryDto> lines);
        /// <summary>
        /// Lookup tables keyed by record id, filled in GetEntities from the open adapter. A null id
        /// is looked up as key 0, so each table needs an entry for 0.
        /// </summary>
        protected Dictionary<int, TaxCodeLinkAndType> TaxCodeLinks { get; private set; }
        /// <summary>
        /// Not filled by this class. A derived class must assign it before BuildLine reads it;
        /// GetAdditionalLinks is one place where that can happen.
        /// </summary>
        protected Dictionary<int, JobLink> JobLinks { get; set; }
        protected Dictionary<int, CategoryLink> CategoryLinks { get; private set; }
        protected Dictionary<int, CurrencyLink> CurrencyLinks { get; private set; }

        /// <summary>
        /// Runs once per closed generic type and records how each OData property path on TInvoice
        /// becomes a query field. Entries that point at a joined table also carry a callback that
        /// adds a left join under a fixed alias, so invoices with no customer, salesperson or
        /// category are still returned. Status and BalanceDueAmount map to the computed SQL
        /// expressions, so they can be filtered and sorted in the database.
        /// </summary>
        static InvoiceRepositoryQueryHelperBaseEx()
        {
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Date)] = new PropertyMapEntry(BusinessEventFields.DateOccurred, false, true);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.UID)] = new PropertyMapEntry(BusinessEventFields.Uid, false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Number)] = new PropertyMapEntry(BusinessEventFields.Description, false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.CustomerPurchaseOrderNumber)] = new PropertyMapEntry(BusinessEventFields.ReferenceForCard, false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.PromisedDate)] = new PropertyMapEntry(BusinessEventFields.PromisedDate, false, false);
            // Delivery status is stored as a number; the converter turns an OData string value
            // into the DocumentAction enum before it is compared.
            PropertyMapCache[GetFullODataPropertyPathName(i => i.InvoiceDeliveryStatus)] = new PropertyMapEntry(BusinessEventFields.DeliveryIntention, Converters.StringToEnum<DocumentAction>());
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Customer.UID)] = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasCustomer),
                (factory, query) => query.LeftJoin(factory.Card.As(AliasCustomer)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCustomer)));
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Customer.DisplayID)] = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasCustomer),
                (factory, query) => query.LeftJoin(factory.Card.As(AliasCustomer)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCustomer)));
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Salesperson.UID)] = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasSalesperson),
                (factory, query) => query.LeftJoin(factory.Card.As(AliasSalesperson)).On(BusinessEventFields.SalesPersonId == CardFields.RecordId.SetObjectAlias(AliasSalesperson)));
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Salesperson.DisplayID)] = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasSalesperson),
                (factory, query) => query.LeftJoin(factory.Card.As(AliasSalesperson)).On(BusinessEventFields.SalesPersonId == CardFields.RecordId.SetObjectAlias(AliasSalesperson)));
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Category.UID)] = new PropertyMapEntry(CategoryFields.Uid.SetObjectAlias(AliasCategory),
                (factory, query) => query.LeftJoin(factory.Category.As(AliasCategory)).On(BusinessEventFields.CategoryId == CategoryFields.RecordId.SetObjectAlias(AliasCategory)));
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Status)] = new PropertyMapEntry(new EntityField2("InvoiceStatus", _invoiceStatus), false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.BalanceDueAmount)] = new PropertyMapEntry(new EntityField2("BalanceDue", _balanceDue), false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.LastModified)] = new PropertyMapEntry(BusinessEventFields.LastModified, false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.JournalMemo)] = new PropertyMapEntry(BusinessEventFields.Memo, false, false);
        }

        protected InvoiceRepositoryQueryHelperBaseEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
            LogWriter = requestLogWriter;
        }

        /// <summary>
        /// A single invoice is found by its UID, not by its numeric record id.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return BusinessEventFields.Uid == id;
        }

        /// <summary>
        /// Hook that runs after the standard link tables are loaded, while the adapter is still
        /// open. Derived classes can load extra lookups here from the fetched lines. By default it
        /// does nothing.
        /// </summary>
        protected virtual void GetAdditionalLinks(ApiAdapter adapter, Dictionary<int, List<InvoiceLineQueryDto>> lines)
        {
        }

        /// <summary>
        /// Restricts BusinessEvent rows to Type 6; GetCount uses it when no layout filter applies.
        /// </summary>
        protected IPredicate FilterSaleInvoice => BusinessEventFields.Type == 6;

        /// <summary>
        /// Runs several queries on one adapter and returns a lazily evaluated sequence. The mapping
        /// in the Select runs only when the caller enumerates the result, after the adapter is
        /// closed, and it reads the link dictionaries at that time. The final timing log therefore
        /// covers the fetches but not the mapping.
        /// </summary>
        protected override IEnumerable<TInvoice> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            var totalStopwatch = Stopwatch.StartNew();
            Dictionary<int, InvoiceQueryDto> invoices;
            Dictionary<int, List<InvoiceLineQueryDto>> lines;
            Dictionary<int, DateTime?> lastPaymentDate;
            Dictionary<int, List<InvoicePaymentScheduleQueryDto>> paymentSchedules;
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var stopwatch = Stopwatch.StartNew();
                // Paging is applied to the invoice query only. The child queries below reuse the
                // unpaged filter, narrowed by invoiceIdsPredicate when paging is done directly.
                var invoiceResults = adapter.FetchQuery(ApplyODataPaging(InvoiceQuery(filterPredicate)));
                stopwatch.Stop();
                LogWriter.LogInformation($"API_OPTIMISATION 1) Fetching invoices took {stopwatch.ElapsedMilliseconds} ms.");
                stopwatch.Restart();
                // If the query returns more than one row with the same RecordId, only the first is
                // kept, so ToDictionary never meets a duplicate key.
                invoices = invoiceResults.GroupBy(i => i.RecordId).Select(g => g.First()).ToDictionary(i => i.RecordId);
                stopwatch.Stop();
                LogWriter.LogInformation($"API_OPTIMISATION 2) Converting invoices list to a dictionary took {stopwatch.ElapsedMilliseconds} ms.");
                // Nothing on this page, so the count and the child queries are skipped altogether.
                if (!invoices.Any())
                {
                    return Enumerable.Empty<TInvoice>();
                }

                IPredicate invoiceIdsPredicate = null;
                // When paging is done in the database, the fetched page lacks the total. The full
                // count is therefore computed separately for the inline count, and the child
                // queries are narrowed to the ids on this page.
                if (Options?.PagingAppliedDirectly == true)
                {
                    stopwatch.Restart();
                    var totalCount = GetCount(InvoiceQuery(filterPredicate), adapter);
                    stopwatch.Stop();
                    LogWriter.LogInformation($"API_OPTIMISATION 3) Calculating invoices count took {stopwatch.ElapsedMilliseconds} ms.");
                    var invoiceIds = invoices.Keys.ToArray();
                    CalculateInlineCountBeforePaging(totalCount);
                    // Up to 2000 ids go into an IN list; above that, a BETWEEN on the lowest and
                    // highest id is used, which can also match ids outside the page. For 2500 ids
                    // ranging from 10 to 9000, the predicate is RecordId BETWEEN 10 AND 9000.
                    // Extra rows do no harm, because results are looked up only by the page's
                    // invoice ids.
                    invoiceIdsPredicate = invoiceIds.Length > 2000
                        ? (IPredicate)new FieldBetweenPredicate(BusinessEventFields.RecordId, null, invoiceIds.Min(), invoiceIds.Max())
                        : new FieldCompareRangePredicate(BusinessEventFields.RecordId, null, false, invoiceIds);
                }

                stopwatch.Restart();
                var linesResults = adapter.FetchQuery(InvoiceLineQuery(filterPredicate, invoiceIdsPredicate));
                stopwatch.Stop();
                LogWriter.LogInformation($"API_OPTIMISATION 4) Fetching invoices with lines took {stopwatch.ElapsedMilliseconds} ms.");

                stopwatch.Restart();
                // Merges the line rows into one list per invoice; see ListToDictionary.
                lines = ListToDictionary(linesResults);
                stopwatch.Stop();
                LogWriter.LogInformation($"API_OPTIMISATION 5) Converting invoices with lines list to a dictionary took {stopwatch.ElapsedMilliseconds} ms.");

                stopwatch.Restart();
                // Each row pairs an invoice record id with its last payment date. Wrapping the
                // value as nullable lets the later lookup fall back to null for invoices with no
                // payment.
                lastPaymentDate = adapter.FetchQuery(InvoiceLastPaymentDateQuery(filterPredicate, invoiceIdsPredicate))
                    .ToDictionary(p => p.Key, p => new DateTime?(p.Value));
                stopwatch.Stop();
                LogWriter.LogInformation($"API_OPTIMISATION 6) Fetching and converting to dictionary invoices last payment date took {stopwatch.ElapsedMilliseconds} ms.");

                stopwatch.Restart();
                // Schedules are grouped by invoice so the mapping step can find every installment
                // of an invoice with one lookup.
                paymentSchedules = adapter.FetchQuery(InvoicePaymentScheduleQuery(filterPredicate, invoiceIdsPredicate))
                    .GroupBy(ps => ps.InvoiceRecordId)
                    .ToDictionary(g => g.Key, g => g.ToList());
                stopwatch.Stop();
                LogWriter.LogInformation($"API_OPTIMISATION 6b) Fetching and converting to dictionary invoice payment schedules took {stopwatch.ElapsedMilliseconds} ms.");

                stopwatch.Restart();
                TaxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
                CategoryLinks = AdapterLinkHelpers.GetCategoryLinks(adapter);
                CurrencyLinks = AdapterLinkHelpers.GetCurrencyLinks(adapter);
                // Order matters: when this hook runs, the three tables above are already set.
                GetAdditionalLinks(adapter, lines);
                stopwatch.Stop();
                LogWriter.LogInformation($"API_OPTIMISATION 7) Getting links for invoices and invoices lines took {stopwatch.ElapsedMilliseconds} ms.");
            }

            // Invoices with no line rows get a new empty list, so the mapping below never receives
            // null lines.
            List<InvoiceLineQueryDto> FetchLines(int i) => lines.ContainsKey(i) ? lines[i] : new List<InvoiceLineQueryDto>();
            var invoiceWithLines = invoices.Select(inv => new Tuple<InvoiceQueryDto, List<InvoiceLineQueryDto>>(inv.Value, FetchLines(inv.Key)));
            // Taken once so every invoice in the result is judged against the same day. It uses
            // the local clock and drops the time part.
            var currentDate = DateTime.Now.Date;
            var entities = invoiceWithLines
                .Where(iaf => InvoiceType == null || iaf.Item1.GetInvoiceLayoutType(iaf.Item2) == InvoiceType)
                .Select(iaf =>
                {
                    var inv = iaf.Item1;
                    var invoiceLines = iaf.Item2;
                    // Only the first freight line feeds the freight fields; the value is null when
                    // there is none.
                    var freightLines = invoiceLines.FirstOrDefault(line => line.Type == (int)HuxleyInvoiceLineType.Freight);

                    // Nullable flags get fixed defaults: not tax inclusive, surcharge allowed and
                    // BPay not allowed.
                    var isTaxInclusive = inv.IsTaxInclusive ?? false;
                    var invLayout = inv.GetInvoiceLayoutType(invoiceLines);
                    var canApplySurcharge = inv.CanApplySurcharge ?? true;
                    var canApplyBPay = inv.CanApplyBPay ?? false;
                    // A non-null currency link marks a foreign invoice, and a null CurrencyId is
                    // looked up as key 0.
                    var isForeign = CurrencyLinks[inv.CurrencyId ?? 0] != null;
                    // Foreign and Matrix invoices get no online payment option. Other invoices
                    // keep the stored option, or BSB when none is stored.
                    var onlinePaymentMethod = !isForeign && invLayout != InvoiceLayoutType.Matrix ? (inv.OnlinePaymentMethod ?? OnlinePaymentOption.BSB) : OnlinePaymentOption.None;

                    // Matrix invoices get a null comment, promised date, shipping method and
                    // freight tax code, and zero freight. Foreign-only fields stay null on
                    // home-currency invoices. Freight adds its tax only when the invoice is tax
                    // inclusive: a freight line of 20 with tax 2 gives 22 inclusive and 20
                    // exclusive. Terms is built from the payment type through Maybe, with null as
                    // its fallback.
                    var resolved = new TInvoice
                    {
                        UID = inv.UID,
                        OnlinePaymentMethod = onlinePaymentMethod,
                        Number = inv.Description,
                        RowVersion = inv.ChangeCtr.ToLong(),
                        Date = inv.DateOccurred,
                        CustomerPurchaseOrderNumber = inv.ReferenceForCard,
                        Comment = invLayout == InvoiceLayoutType.Matrix ? null : inv.Comment,
                        ReferralSource = inv.ReferralSource,
                        JournalMemo = inv.Memo,
                        PromisedDate = invLayout == InvoiceLayoutType.Matrix ? null : inv.PromisedDate,
                        InvoiceDeliveryStatus = (DocumentAction)inv.DeliveryIntention,
                        ShippingMethod = invLayout == InvoiceLayoutType.Matrix ? null : inv.ShippingMethod,
                        IsTaxInclusive = isTaxInclusive,
                        CanApplySurcharge = canApplySurcharge,
                        CanApplyBPay = canApplyBPay,
                        Customer = inv.CustomerLinkDto.ConvertToCardLink<CustomerLink>(),
                        Order = inv.SourceSaleOrderUid == null ? null : new SaleOrderLink { UID = inv.SourceSaleOrderUid.Value, Number = inv.SourceSaleOrderNumber },
                        ShipToAddress = inv.Address,
                        Terms = inv.PaymentType.Maybe<object, InvoiceTerms>(_ => new InvoiceTerms
                        {
                            BalanceDueDate = inv.NumberOfDaysForBalanceDue ?? 0,
                            DiscountDate = inv.NumberOfDaysForDiscount ?? 0,
                            DiscountForEarlyPayment = inv.DiscountForEarlyPayment ?? 0,
                            MonthlyChargeForLatePayment = inv.ChargeForLatePayment ?? 0,
                            PaymentIsDue = (TermsPaymentType?)inv.PaymentType ?? default(TermsPaymentType),
                            DueDate = TermVO.GetTermsDate((VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType)(inv.PaymentType ?? 0), inv.NumberOfDaysForBalanceDue ?? 0, inv.DateOccurred),
                            DiscountExpiryDate = TermVO.GetTermsDate((VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType)(inv.PaymentType ?? 0), inv.NumberOfDaysForDiscount ?? 0, inv.DateOccurred)
                        }, null),
                        Subtotal = GetSubTotal(invoiceLines, isTaxInclusive),
                        SubtotalForeign = isForeign ? GetSubTotalForeign(invoiceLines, isTaxInclusive) : null,
                        Freight = invLayout == InvoiceLayoutType.Matrix ? 0 : freightLines.Maybe(a => isTaxInclusive ? a.Amount.GetValueOrDefault() + a.TaxAmount.GetValueOrDefault() : a.Amount ?? 0, 0),
                        FreightForeign = isForeign ? (invLayout == InvoiceLayoutType.Matrix ? 0 : freightLines.Maybe(a => isTaxInclusive ? a.AmountForeign.GetValueOrDefault() + a.TaxAmountForeign.GetValueOrDefault() : a.AmountForeign ?? 0, 0)) : default(decimal?),
                        FreightTaxCode = invLayout == InvoiceLayoutType.Matrix ? null : freightLines.Maybe(a => TaxCodeLinks[a.TaxCodeId ?? 0].TaxCodeLink, null),
                        TotalTax = inv.CachedTaxAmount ?? 0,
                        TotalTaxForeign = isForeign ? inv.CachedTaxAmountForeign ?? 0 : default(decimal?),
                        TotalAmount = (inv.CachedAmount ?? 0) + (inv.CachedTaxAmount ?? 0),
                        TotalAmountForeign = isForeign ? (inv.CachedAmountForeign ?? 0) + (inv.CachedTaxAmountForeign ?? 0) : default(decimal?),
                        InvoiceType = invLayout,
                        Salesperson = inv.SalespersonLinkDto.ConvertToCardLink<EmployeeLink>(),
                        BalanceDueAmount = inv.BalanceDue,
                        BalanceDueAmountForeign = isForeign ? inv.BalanceDueForeign ?? 0 : default(decimal?),
                        Status = inv.InvoiceStatus,
                        Category = CategoryLinks[inv.CategoryId ?? 0],
                        ForeignCurrency = CurrencyLinks[inv.CurrencyId ?? 0],
                        CurrencyExchangeRate = isForeign ? inv.CurrencyExchangeRate ?? 0 : default(decimal?),
                        LastModified = inv.LastModified,
                        PaymentSchedules = paymentSchedules.ContainsKey(inv.RecordId)
                            ? paymentSchedules[inv.RecordId].Select(ps => new InvoicePaymentSchedule
                            {
                                Description = ps.Description,
                                DueDate = ps.DueDate,
                                InstallmentNumber = ps.InstallmentNumber,
                                PaymentType = (InvoicePaymentScheduleType)ps.PaymentType,
                                ReceivableAmount = ps.ReceivableAmount,
                                ReceivedAmount = ps.ReceivedAmount,
                                Status = (InvoicePaymentScheduleStatus)ps.Status
                            }).ToList()
                            : new List<InvoicePaymentSchedule>()
                    };

                    // Adjusts the payment schedule entries on the fully built invoice before the
                    // terms amounts below are added.
                    InvoicePaymentScheduleDueDateResolver.Apply(resolved);

                    // With no terms, no discount or finance charge is computed.
                    if (resolved.Terms != null)
                    {
                        // The early payment discount applies up to and including the discount
                        // expiry date and is 0 from the next day on. The total and the rate are
                        // passed to DiscountCalculator.
                        resolved.Terms.Discount = currentDate <= resolved.Terms.DiscountExpiryDate
                            ? DiscountCalculator.Calculate(resolved.TotalAmount, Convert.ToDecimal(resolved.Terms.DiscountForEarlyPayment))
                            : 0;
                        resolved.Terms.DiscountForeign = isForeign
                            ? (currentDate <= resolved.Terms.DiscountExpiryDate ? DiscountCalculator.Calculate(resolved.TotalAmountForeign ?? 0, Convert.ToDecimal(resolved.Terms.DiscountForEarlyPayment)) : 0)
                            : default(decimal?);
                        // When the terms have no due date, DateTime.MinValue is passed instead.
                        // Finance charges are worked out on the balance due, not on the total.
                        resolved.Terms.FinanceCharge = FinanceChargeCalculator.Calculate(currentDate, resolved.Terms.DueDate ?? DateTime.MinValue,
                            Convert.ToDecimal(resolved.Terms.MonthlyChargeForLatePayment), resolved.BalanceDueAmount);
                        resolved.Terms.FinanceChargeForeign = isForeign ? FinanceChargeCalculator.Calculate(currentDate, resolved.Terms.DueDate ?? DateTime.MinValue,
                            Convert.ToDecimal(resolved.Terms.MonthlyChargeForLatePayment), resolved.BalanceDueAmountForeign ?? 0) : default(decimal?);
                    }

                    // Set for every invoice, including those with no payment, whose date then
                    // stays null.
                    resolved.LastPaymentDatePopulated = true;
                    resolved.LastPaymentDate = lastPaymentDate.GetValueElseDefault(inv.RecordId);

                    // Lines are mapped last, once all the link tables and the invoice header are
                    // in place.
                    MapLines(resolved, invoiceLines);
                    return resolved;
                });

            totalStopwatch.Stop();
            LogWriter.LogInformation($"API_OPTIMISATION 8) InvoiceRepositoryQueryHelperBaseEx.GetEntities entities took {totalStopwatch.ElapsedMilliseconds} ms.");

            return entities;
        }

        private static Dictionary<int, List<InvoiceLineQueryDto>> ListToDictionary(List<InvoiceLineQueryDto> list)
        {
            var dictionary = new Dictionary<int, List<InvoiceLineQueryDto>>();
            foreach (var item in list)
            {
                // Null tax becomes 0 first, so the sums below stay numeric instead of turning null
                // when one row has no tax.
                item.TaxAmount = item.TaxAmount ?? 0;
                item.TaxAmountForeign = item.TaxAmountForeign ?? 0;
                if (dictionary.ContainsKey(item.RecordId))
                {
                    var key = dictionary[item.RecordId];
                    var line = key.FirstOrDefault(l => l.LineRecordId == item.LineRecordId);
                    if (line == null)
                    {
                        key.Add(item);
                    }
                    else
                    {
                        line.TaxAmount = line.TaxAmount + item.TaxAmount;
                        line.TaxAmountForeign = line.TaxAmountForeign + item.TaxAmountForeign;
                    }
                }
                else
                {
                    dictionary[item.RecordId] = new List<InvoiceLineQueryDto> { item };
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Gives the total invoice count for the inline count. With a layout filter, the filtered
        /// invoice query is used as a subquery and its rows are counted. Otherwise, BusinessEvent
        /// records of Type 6 that match the OData predicate are counted directly.
        /// </summary>
        private int GetCount(DynamicQuery<InvoiceQueryDto> filteredInvoiceQuery, ApiAdapter adapter)
        {
            if (InvoiceType != null)
            {
                var totalQuery = new QueryFactory().Create().From(filteredInvoiceQuery).Select(Functions.CountRow());
                return adapter.FetchScalar<int>(totalQuery);
            }

            // With no OData filter, the type filter alone is used.
            var invoiceFilterPredicate = ODataPredicate == null ? FilterSaleInvoice : FilterSaleInvoice.And(ODataPredicate);

            return (int)adapter.GetScalar(BusinessEventFields.RecordId, null, AggregateFunction.Count, invoiceFilterPredicate);
        }

        /// <summary>
        /// Sums the totals of transaction lines only. Header, subtotal and freight rows are left
        /// out; freight is reported separately on the invoice.
        /// </summary>
        private decimal GetSubTotal(IEnumerable<InvoiceLineQueryDto> lines, bool isTaxInclusive)
        {
            return lines.Where(line => line.Type != (int)HuxleyInvoiceLineType.Header && line.Type != (int)HuxleyInvoiceLineType.SubTotal && line.Type != (int)HuxleyInvoiceLineType.Freight)
            .Sum(line => GetLineTotal(line, isTaxInclusive));
        }

        /// <summary>
        /// The same sum over foreign-currency amounts; it is called only for foreign invoices.
        /// </summary>
        private decimal? GetSubTotalForeign(IEnumerable<InvoiceLineQueryDto> lines, bool isTaxInclusive)
        {
            return lines.Where(line => line.Type != (int)HuxleyInvoiceLineType.Header && line.Type != (int)HuxleyInvoiceLineType.SubTotal && line.Type != (int)HuxleyInvoiceLineType.Freight)
            .Sum(line => GetLineTotalForeign(line, isTaxInclusive));
        }

        /// <summary>
        /// Maps one merged line row to a contract line. Null job and tax code ids are looked up as
        /// key 0, and JobLinks must already be assigned.
        /// </summary>
        protected virtual TInvoiceLine BuildLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive)
        {
            var line = new TInvoiceLine
            {
                RowID = eventLine.LineRecordId,
                RowVersion = eventLine.ChangeCtr.ToLong(),
                Type = GetInvoiceLineType((HuxleyInvoiceLineType)eventLine.Type),
                Description = eventLine.Description,
                Total = GetLineTotal(eventLine, isTaxInclusive),
                Job = JobLinks[eventLine.JobId ?? 0],
                TaxCode = TaxCodeLinks[eventLine.TaxCodeId ?? 0].TaxCodeLink
            };

            return line;
        }

        /// <summary>
        /// Adds the foreign total to the base line, and leaves it null for home-currency invoices.
        /// </summary>
        protected virtual TInvoiceLine BuildLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive, bool isForeign)
        {
            var result = BuildLine(eventLine, isTaxInclusive);
            ((InvoiceLine)result).TotalForeign = isForeign ? GetLineTotalForeign(eventLine, isTaxInclusive) : default(decimal?);
            return result;
        }

        /// <summary>
        /// Header, subtotal and freight rows count as zero. Other lines pass the stored amount, the
        /// summed tax, the tax-inclusive flag and the tax code's type to LineCalculationHelper.
        /// </summary>
        private decimal GetLineTotal(InvoiceLineQueryDto lineEntity, bool isTaxInclusive)
        {
            if (lineEntity.Type == (int)HuxleyInvoiceLineType.Header ||
                lineEntity.Type == (int)HuxleyInvoiceLineType.SubTotal ||
                lineEntity.Type == (int)HuxleyInvoiceLineType.Freight)
            {
                return decimal.Zero;
            }

            return LineCalculationHelper.CalculateLineTotal(lineEntity.Amount.GetValueOrDefault(), lineEntity.TaxAmount.GetValueOrDefault(),
                isTaxInclusive, TaxCodeLinks[lineEntity.TaxCodeId.GetValueOrDefault()].TaxCodeType);
        }

        /// <summary>
        /// Foreign counterpart of GetLineTotal; it uses the foreign amount and tax columns with the
        /// same tax code lookup.
        /// </summary>
        public decimal GetLineTotalForeign(InvoiceLineQueryDto lineEntity, bool isTaxInclusive)
        {
            if (lineEntity.Type == (int)HuxleyInvoiceLineType.Header ||
                lineEntity.Type == (int)HuxleyInvoiceLineType.SubTotal ||
                lineEntity.Type == (int)HuxleyInvoiceLineType.Freight)
            {
                return decimal.Zero;
            }

            return LineCalculationHelper.CalculateLineTotal(lineEntity.AmountForeign.GetValueOrDefault(), lineEntity.TaxAmountForeign.GetValueOrDefault(),
                isTaxInclusive, TaxCodeLinks[lineEntity.TaxCodeId.GetValueOrDefault()].TaxCodeType);
        }

        /// <summary>
        /// Five source kinds collapse into Transaction. Header and SubTotal keep their own types,
        /// and every other kind, Freight included, maps to Unknown.
        /// </summary>
        private static InvoiceLineType GetInvoiceLineType(HuxleyInvoiceLineType lineType)
        {
            switch (lineType)
            {
                case HuxleyInvoiceLineType.Item:
                case HuxleyInvoiceLineType.Service:
                case HuxleyInvoiceLineType.TimeBilling:
                case HuxleyInvoiceLineType.Miscellaneous:
                case HuxleyInvoiceLineType.Professional:
                    return InvoiceLineType.Transaction;
                case HuxleyInvoiceLineType.Header:
                    return InvoiceLineType.Header;
                case HuxleyInvoiceLineType.SubTotal:
                    return InvoiceLineType.Subtotal;
                default:
                    return InvoiceLineType.Unknown;
            }
        }
    }
}

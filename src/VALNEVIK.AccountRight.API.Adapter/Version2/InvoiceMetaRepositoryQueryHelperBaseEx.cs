/*
 * Reads invoices of one layout family from a company file and turns them into API invoice objects
 * with their lines, terms, totals and company details. A static constructor maps OData property
 * paths to database fields and joins, so filters on TInvoice can be turned into predicates.
 * GetEntities opens one ApiAdapter, runs every query with the same filter predicate, and fills
 * instance dictionaries of links and inventory transactions. After the adapter is closed, it
 * returns a lazy projection that reads those dictionaries. Line building goes from MapLines to
 * BuildGenericInvoiceLine, then to a per-layout builder, then to BuildLine.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal abstract partial class InvoiceMetaRepositoryQueryHelperBaseEx<TInvoice, TInvoiceLine> : QueryHelperEx<TInvoice>
        where TInvoice : InvoiceWithGenericLines<TInvoiceLine>, new()
        where TInvoiceLine : InvoiceLineGeneric, new()
    {
        /// <summary>
        /// Join aliases give each joined table its own name, so the Card table can be joined twice,
        /// once for the customer and once for the salesperson, without the two joins clashing.
        /// </summary>
        protected const string AliasIsTaxInclusive = "alias_taxIsInclusive";
        protected const string AliasLayout = "alias_layout";
        protected const string AliasCustomer = "alias_customer";
        protected const string AliasSalesperson = "alias_salesperson";
        protected const string AliasCategory = "alias_category";
        protected const string AliasOrder = "alias_order";
        private const string AliasCanApplySurcharge = "alias_canApplySurcharge";
        private const string AliasCanApplyBPay = "alias_canApplyBPay";

        /// <summary>
        /// SQL expression for the balance due, built once in the static constructor and reused by
        /// the Status and BalanceDueAmount property mappings.
        /// </summary>
        protected static DbFunctionCall _balanceDue;
        protected static DbFunctionCall _balanceDueForeign;
        protected static DbFunctionCall _invoiceStatus;

        protected abstract InvoiceLayoutType? InvoiceType { get; }

        /// <summary>
        /// Lookup tables filled by GetEntities and GetAdditionalLinks and read by the line
        /// builders. When an id is null it becomes 0 before the lookup, so each table must hold key
        /// 0 as well as every referenced id. Otherwise the Dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<int, AccountLink> AccountLinks { get; set; }
        private Dictionary<int, ActivityLink> ActivityLinks { get; set; }
        private Dictionary<int, TaxCodeLinkAndType> TaxCodeLinks { get; set; }
        private Dictionary<int, JobLink> JobLinks { get; set; }
        private Dictionary<int, CategoryLink> CategoryLinks { get; set; }
        private Dictionary<int, CurrencyLink> CurrencyLinks { get; set; }
        private Dictionary<int, ItemLink> ItemLinks { get; set; }
        /// <summary>
        /// Inventory transactions grouped by invoice RecordId. BuildItemInvoiceLine uses them to
        /// work out cost of goods sold.
        /// </summary>
        private Dictionary<int, List<InventoryTransactionDto>> InventoryTransactions { get; set; }
        private Dictionary<int, LocationLink> LocationLinks { get; set; }

        /// <summary>
        /// A static constructor runs once for each closed generic type, so each TInvoice registers
        /// its own entries in ODataQueryHelper&lt;TInvoice&gt;.PropertyMapCache. Assigning through
        /// the indexer overwrites any earlier entry for the same path.
        /// </summary>
        static InvoiceMetaRepositoryQueryHelperBaseEx()
        {
            // Balance due is the invoice total minus the net amount applied: (amount + tax) −
            // (applied − allocated). For example, amount 100, tax 10, applied 50 and allocated 0
            // gives 60.
            _balanceDue = new DbFunctionCall(
                "({0} + {1}) - ({2} - {3})",
                new object[]
                {
                    BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount,
                    BusinessEventFields.AppliedAmount, BusinessEventFields.AllocatedAmount
                });

            _balanceDueForeign = new DbFunctionCall(
                "({0} + {1}) - ({2} - {3})",
                new object[]
                {
                    BusinessEventFields.CachedAmountForeign, BusinessEventFields.CachedTaxAmountForeign,
                    BusinessEventFields.AppliedAmountForeign, BusinessEventFields.AllocatedAmountForeign
                });

            // The status uses the same balance expression. A balance of 0 is 'Closed', a positive
            // balance is 'Open', and a negative one is 'Credit'; with the numbers above, 60 gives
            // 'Open'.
            _invoiceStatus = new DbFunctionCall(
                "CASE WHEN (({0} + {1}) - ({2} - {3})) = 0 THEN 'Closed' " +
                "WHEN (({0} + {1}) - ({2} - {3})) > 0 THEN 'Open' ELSE 'Credit' END",
                new object[]
                {
                    BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount,
                    BusinessEventFields.AppliedAmount, BusinessEventFields.AllocatedAmount
                });

            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.Date)]
                = new PropertyMapEntry(BusinessEventFields.DateOccurred);

            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.UID)]
                = new PropertyMapEntry(BusinessEventFields.Uid);

            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.Number)]
                = new PropertyMapEntry(BusinessEventFields.Description);

            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.CustomerPurchaseOrderNumber)]
                = new PropertyMapEntry(BusinessEventFields.ReferenceForCard);

            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.PromisedDate)]
                = new PropertyMapEntry(BusinessEventFields.PromisedDate);

            // Entries for nested paths also carry a join callback. A filter on Customer.UID
            // left-joins Card under AliasCustomer on CardId, so invoices without a matching card
            // are still returned.
            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.Customer.UID)]
                = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasCustomer), (factory, query) => query.LeftJoin(factory.Card.As(AliasCustomer))
                .On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCustomer)));

            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.Customer.DisplayID)]
                = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasCustomer), (factory, query) => query.LeftJoin(factory.Card.As(AliasCustomer))
                .On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCustomer)));

            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.Salesperson.UID)]
                = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasSalesperson), (factory, query) => query.LeftJoin(factory.Card.As(AliasSalesperson))
                .On(BusinessEventFields.SalesPersonId == CardFields.RecordId.SetObjectAlias(AliasSalesperson)));

            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.Salesperson.DisplayID)]
                = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasSalesperson), (factory, query) => query.LeftJoin(factory.Card.As(AliasSalesperson))
                .On(BusinessEventFields.SalesPersonId == CardFields.RecordId.SetObjectAlias(AliasSalesperson)));

            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.Category.UID)]
                = new PropertyMapEntry(CategoryFields.Uid.SetObjectAlias(AliasCategory), (factory, query) => query.LeftJoin(factory.Category.As(AliasCategory))
                .On(BusinessEventFields.CategoryId == CategoryFields.RecordId.SetObjectAlias(AliasCategory)));

            // Status and BalanceDueAmount map to computed fields, so OData filters on them are
            // evaluated with the SQL expressions above rather than against a stored column.
            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.Status)]
                = new PropertyMapEntry(new EntityField2("InvoiceStatus", _invoiceStatus));

            ODataQueryHelper<TInvoice>.PropertyMapCache[ODataQueryHelper<TInvoice>.GetFullODataPropertyPathName(i => i.BalanceDueAmount)]
                = new PropertyMapEntry(new EntityField2("BalanceDue", _balanceDue));
        }

        protected InvoiceMetaRepositoryQueryHelperBaseEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Selects a single invoice by matching its Uid column to the requested id.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return BusinessEventFields.Uid == id;
        }

        /// <summary>
        /// Runs inside GetEntities while the adapter is still open. Account links are loaded in
        /// full, while job, item, location and activity links are loaded only for the distinct ids
        /// found on the fetched lines. Overrides can load extra links but must keep these tables
        /// filled for the line builders.
        /// </summary>
        protected virtual void GetAdditionalLinks(
            ApiAdapter adapter,
            Dictionary<int, List<InvoiceLineQueryDto>> lines)
        {
            AccountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);

            // Flattens the lines of all invoices and keeps each non-null job id once. The same
            // pattern is repeated below for items, locations and activities.
            int[] jobIds = lines.SelectMany(line => line.Value
                .Where(x => x.JobId.HasValue)).Select(l => l.JobId.GetValueOrDefault()).Distinct().ToArray();

            JobLinks = AdapterLinkHelpers.GetJobLinks(adapter, jobIds);

            int[] itemIds = lines.SelectMany(line => line.Value
                .Where(x => x.ItemId.HasValue)).Select(l => l.ItemId.GetValueOrDefault()).Distinct().ToArray();

            ItemLinks = AdapterLinkHelpers.GetItemLinks(adapter, itemIds);

            int[] locationIds = lines.SelectMany(line => line.Value
                .Where(x => x.LocationId.HasValue)).Select(l => l.LocationId.GetValueOrDefault()).Distinct().ToArray();

            LocationLinks = AdapterLinkHelpers.GetLocationLinks(adapter, locationIds);

            int[] activityIds = lines.SelectMany(line => line.Value
                .Where(x => x.ActivityId.HasValue)).Select(l => l.ActivityId.GetValueOrDefault()).Distinct().ToArray();

            ActivityLinks = AdapterLinkHelpers.GetActivityLinks(adapter, activityIds);
        }

        /// <summary>
        /// Each of these helpers returns an empty string when the company file or the nested object
        /// it reads is absent, so CompanyMeta never gets null from them.
        /// </summary>
        private string GetSerialNumber(ApiCompanyFile apiCompanyFile)
        {
            if (apiCompanyFile.CompanyFile != null && apiCompanyFile.CompanyFile.Licence != null)
            {
                return apiCompanyFile.CompanyFile.Licence.SerialNumber.ToString();
            }

            return string.Empty;
        }

        private string GetProductVersion(ApiCompanyFile apiCompanyFile)
        {
            if (apiCompanyFile.CompanyFile != null && apiCompanyFile.CompanyFile.Application.Version != null)
            {
                return apiCompanyFile.CompanyFile.Application.Version.ToString();
            }

            return string.Empty;
        }

        private string GetComplianceRegion(ApiCompanyFile apiCompanyFile)
        {
            if (apiCompanyFile.CompanyFile != null && apiCompanyFile.CompanyFile.ProductProfile != null)
            {
                return apiCompanyFile.CompanyFile.ProductProfile.ComplianceRegion.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Throws ArgumentNullException when no company file is given. Otherwise it returns the
        /// same instance.
        /// </summary>
        private ApiCompanyFile ValidateAccountRightApiCompanyFile(ApiCompanyFile apiCompanyFile)
        {
            if (apiCompanyFile == null) throw new ArgumentNullException();

            var acrApiCompanyFile = apiCompanyFile as ApiCompanyFile;
            if (apiCompanyFile == null) throw new ArgumentException("companyFile is not ApiCompanyFile");
            return acrApiCompanyFile;
        }

        /// <summary>
        /// All data is fetched inside one adapter scope. The returned sequence is built lazily
        /// after the scope ends and reads only the dictionaries and locals filled here. Because the
        /// lookup tables are instance fields, a later call on the same instance replaces the tables
        /// that a sequence not yet enumerated will read.
        /// </summary>
        protected override IEnumerable<TInvoice> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            var companyFile = ValidateAccountRightApiCompanyFile(apiCompanyFile);

            Dictionary<int, InvoiceMetaQueryDto> invoices;
            Dictionary<int, List<InvoiceLineQueryDto>> lines;
            Dictionary<int, DateTime?> lastPaymentDate;
            CompanyMeta companyInfo;
            CompanySendEmailProfile companySendEmailProfile;

            using (var adapter = new ApiAdapter(companyFile))
            {
                // Takes the first company preference row and copies its online-email flag and the
                // sender name and reply-to address from its prefetched profile. Maybe is given
                // null as the fallback for both the row and the profile.
                companySendEmailProfile = adapter.FetchQueryEntity(CompanySendEmailProfileQuery()).FirstOrDefault().Maybe(sep =>
                {
                    return new CompanySendEmailProfile
                    {
                        OnlineEmailingEnabled = sep.IsOnlineEmail,
                        FromName = sep.CompanySendEmailProfile.Maybe(profile => profile.FromName, null),
                        ReplyToEmail = sep.CompanySendEmailProfile.Maybe(profile => profile.ReplyToEmail, null)
                    };
                }, null as CompanySendEmailProfile);

                // The company details are built once and the same CompanyMeta instance is shared
                // by every returned invoice. Serial number, product version and compliance region
                // come from the company file, not from the query.
                companyInfo = adapter.FetchQueryEntity(CompanyInfoQuery()).FirstOrDefault()
                                    .Maybe(ci => new CompanyMeta
                                    {
                                        CompanyName = ci.CompanyName,
                                        SerialNumber = GetSerialNumber(companyFile),
                                        Address = ci.Address,
                                        PhoneNumber = ci.Phone,
                                        EmailAddress = ci.Email,
                                        ProductVersion = GetProductVersion(companyFile),
                                        ComplianceRegion = GetComplianceRegion(companyFile),
                                        TradingName = ci.TradingName,
                                        ClientCode = ci.ClientCode,
                                        SendEmailProfile = companySendEmailProfile
                                    }, null as CompanyMeta);

                // The invoice query can return the same RecordId more than once, so rows are
                // grouped and the first of each is kept before building the dictionary. Without
                // this, ToDictionary would throw on duplicate keys.
                invoices = adapter.FetchQuery(InvoiceQuery(filterPredicate))
                    .GroupBy(i => i.RecordId).Select(g => g.First()).ToDictionary(i => i.RecordId);

                lines = adapter.FetchQuery(InvoiceLineQuery(filterPredicate))
                    .GroupBy(l => l.LineRecordId).Select(g => g.First()).GroupBy(l => l.RecordId)
                    .ToDictionary(g => g.Key, g => g.ToList());

                lastPaymentDate = adapter.FetchQuery(InvoiceLastPaymentDateQuery(filterPredicate))
                    .ToDictionary(p => p.Key, p => (DateTime?)p.Value);

                TaxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
                CategoryLinks = AdapterLinkHelpers.GetCategoryLinks(adapter);
                CurrencyLinks = AdapterLinkHelpers.GetCurrencyLinks(adapter);

                // Transactions are grouped by invoice RecordId only. BuildItemInvoiceLine later
                // picks out the ones for each line's item.
                InventoryTransactions = adapter.FetchQuery(InventoryTransactionQuery(filterPredicate))
                    .GroupBy(i => i.RecordId)
                    .ToDictionary(g => g.Key, g => g.ToList());

                GetAdditionalLinks(adapter, lines);
            }

            // An invoice with no fetched lines gets an empty list, so MapLines and the subtotal
            // methods always receive a list.
            Func<int, List<InvoiceLineQueryDto>> fetchLines = i =>
                lines.ContainsKey(i) ? lines[i] : new List<InvoiceLineQueryDto>();

            var invoicesWithLines = invoices.Select(inv =>
                new Tuple<InvoiceQueryDto, List<InvoiceLineQueryDto>>(inv.Value, fetchLines(inv.Key)));

            // Today's date is read once, so every invoice in this call uses the same date for
            // discount and finance-charge checks.
            var currentDate = DateTime.Now.Date;

            return invoicesWithLines.Select(iaf =>
            {
                InvoiceQueryDto inv = iaf.Item1;
                List<InvoiceLineQueryDto> invoiceLines = iaf.Item2;

                // Only the first freight line is used for the invoice-level freight amount and tax
                // code. MapLines drops freight lines from Lines.
                InvoiceLineQueryDto freightLine = invoiceLines.FirstOrDefault(line => line.Type == (int)HuxleyInvoiceLineType.Freight);

                // Missing flags default to not tax inclusive, surcharge allowed, and BPay not
                // allowed.
                bool isTaxInclusive = inv.IsTaxInclusive ?? false;
                InvoiceLayoutType paymentType = inv.GetInvoiceLayoutType(invoiceLines);
                bool canApplySurcharge = inv.CanApplySurcharge ?? true;
                bool canApplyBPay = inv.CanApplyBPay ?? false;
                // A customer counts as foreign when the currency lookup for CurrencyId (or 0)
                // gives a non-null link. Every *Foreign amount below is null unless this is true.
                bool isForeignCustomer = (CurrencyLinks[inv.CurrencyId.GetValueOrDefault()] != null);

                // Foreign-currency and Miscellaneous invoices get no online payment option. Other
                // invoices use the stored method, or All when none is stored.
                OnlinePaymentOption onlinePaymentOption = (!isForeignCustomer && paymentType != InvoiceLayoutType.Miscellaneous)
                    ? inv.OnlinePaymentMethod.GetValueOrDefault(OnlinePaymentOption.All)
                    : OnlinePaymentOption.None;

                // Miscellaneous invoices get no comment, promised date or shipping method, and
                // their freight is zero.
                var invoice = new TInvoice
                {
                    UID = inv.UID,

                    OnlinePaymentMethod = onlinePaymentOption,
                    Number = inv.Description,

                    RowVersion = inv.ChangeCtr.ToLong(),
                    Date = inv.DateOccurred,
                    CustomerPurchaseOrderNumber = inv.ReferenceForCard,
                    Comment = paymentType == InvoiceLayoutType.Miscellaneous ? null : inv.Comment,
                    ReferralSource = inv.ReferralSource,
                    JournalMemo = inv.Memo,
                    PromisedDate = (paymentType != InvoiceLayoutType.Miscellaneous) ? inv.PromisedDate : null,
                    InvoiceDeliveryStatus = (DocumentAction?)inv.DeliveryIntention,
                    ShippingMethod = (paymentType != InvoiceLayoutType.Miscellaneous) ? inv.ShippingMethod : null,
                    IsTaxInclusive = isTaxInclusive,
                    CanApplySurcharge = canApplySurcharge,
                    CanApplyBPay = canApplyBPay,
                    Customer = inv.CustomerLinkDto.ConvertToCardLink<CustomerLink>(),
                    Company = companyInfo,
                    Order = inv.SourceSaleOrderUid != null ? new SaleOrderLink { UID = inv.SourceSaleOrderUid.Value, Number = inv.SourceSaleOrderNumber } : null,
                    ShipToAddress = inv.Address,
                    Terms = ((object)inv.PaymentType).Maybe(_ => new InvoiceTerms
                    {
                        BalanceDueDate = inv.NumberOfDaysForBalanceDue.GetValueOrDefault(),
                        DiscountDate = inv.NumberOfDaysForDiscount.GetValueOrDefault(),
                        DiscountForEarlyPayment = inv.DiscountForEarlyPayment.GetValueOrDefault(),
                        MonthlyChargeForLatePayment = inv.ChargeForLatePayment.GetValueOrDefault(),
                        PaymentIsDue = (TermsPaymentType)inv.PaymentType.GetValueOrDefault(),
                        DueDate = TermVO.GetTermsDate((Huxley.API.ValueObjects.TermsPaymentType)inv.PaymentType.GetValueOrDefault(), inv.NumberOfDaysForBalanceDue.GetValueOrDefault(), inv.DateOccurred),
                        DiscountExpiryDate = TermVO.GetTermsDate((Huxley.API.ValueObjects.TermsPaymentType)inv.PaymentType.GetValueOrDefault(), inv.NumberOfDaysForDiscount.GetValueOrDefault(), inv.DateOccurred)
                    }, null as InvoiceTerms),
                    Subtotal = GetSubTotal(invoiceLines, isTaxInclusive),
                    SubtotalForeign = !isForeignCustomer ? null : (decimal?)GetSubTotalForeign(invoiceLines, isTaxInclusive),
                    Freight = (paymentType == InvoiceLayoutType.Miscellaneous) ? decimal.Zero :
                        freightLine.Maybe(a => !isTaxInclusive ? a.Amount.GetValueOrDefault() : a.Amount.GetValueOrDefault() + a.TaxAmount.GetValueOrDefault(), decimal.Zero),
                    FreightForeign = (!isForeignCustomer) ? null : (decimal?)((paymentType == InvoiceLayoutType.Miscellaneous) ? decimal.Zero :
                        freightLine.Maybe(a => !isTaxInclusive ? a.AmountForeign.GetValueOrDefault() : a.AmountForeign.GetValueOrDefault() + a.TaxAmountForeign.GetValueOrDefault(), decimal.Zero)),
                    FreightTaxCode = (paymentType == InvoiceLayoutType.Miscellaneous) ? null :
                        freightLine.Maybe(a => TaxCodeLinks[a.TaxCodeId.GetValueOrDefault()].TaxCodeLink, null as TaxCodeLink),
                    TotalTax = inv.CachedTaxAmount.GetValueOrDefault(),
                    TotalTaxForeign = !isForeignCustomer ? null : (decimal?)inv.CachedTaxAmountForeign.GetValueOrDefault(),
                    TotalAmount = inv.CachedAmount.GetValueOrDefault() + inv.CachedTaxAmount.GetValueOrDefault(),
                    TotalAmountForeign = !isForeignCustomer ? null : (decimal?)(inv.CachedAmountForeign.GetValueOrDefault()
                        + inv.CachedTaxAmountForeign.GetValueOrDefault()),
                    InvoiceType = paymentType,
                    Salesperson = inv.SalespersonLinkDto.ConvertToCardLink<EmployeeLink>(),
                    BalanceDueAmount = inv.BalanceDue,
                    BalanceDueAmountForeign = !isForeignCustomer ? null : (decimal?)(inv.BalanceDueForeign.GetValueOrDefault()),
                    Status = inv.InvoiceStatus,
                    Category = CategoryLinks[inv.CategoryId.GetValueOrDefault()],
                    ForeignCurrency = CurrencyLinks[inv.CurrencyId.GetValueOrDefault()],
                    CurrencyExchangeRate = !isForeignCustomer ? null : (decimal?)(inv.CurrencyExchangeRate.GetValueOrDefault()),
                    LastModified = inv.LastModified
                };

                // The discount applies only while today is on or before DiscountExpiryDate.
                // Comparing with a null expiry date gives false, so the discount is zero in that
                // case.
                if (invoice.Terms != null)
                {
                    invoice.Terms.Discount = (currentDate <= invoice.Terms.DiscountExpiryDate) ?
                        DiscountCalculator.Calculate(invoice.TotalAmount, Convert.ToDecimal(invoice.Terms.DiscountForEarlyPayment)) : decimal.Zero;

                    invoice.Terms.DiscountForeign = (!isForeignCustomer) ? null : (decimal?)((currentDate <= invoice.Terms.DiscountExpiryDate) ?
                        DiscountCalculator.Calculate(invoice.TotalAmountForeign.GetValueOrDefault(), Convert.ToDecimal(invoice.Terms.DiscountForEarlyPayment)) : decimal.Zero);

                    invoice.Terms.FinanceCharge = FinanceChargeCalculator.Calculate(currentDate,
                        invoice.Terms.DueDate.GetValueOrDefault(), Convert.ToDecimal(invoice.Terms.MonthlyChargeForLatePayment), invoice.BalanceDueAmount);

                    // BalanceDueAmountForeign is always set when the customer is foreign, so
                    // .Value is reached only when a value is present.
                    invoice.Terms.FinanceChargeForeign = (!isForeignCustomer) ? null : (decimal?)FinanceChargeCalculator.Calculate(currentDate,
                            invoice.Terms.DueDate.GetValueOrDefault(), Convert.ToDecimal(invoice.Terms.MonthlyChargeForLatePayment), invoice.BalanceDueAmountForeign.Value);
                }

                // Marks the last payment date as populated even when no payment was found for this
                // invoice.
                invoice.LastPaymentDatePopulated = true;
                invoice.LastPaymentDate = lastPaymentDate.GetValueElseDefault(inv.RecordId);

                MapLines(invoice, invoiceLines);

                return invoice;
            });
        }

        /// <summary>
        /// Item lines add the item, location, discount, shipped quantity and a unit price. The unit
        /// price is tax inclusive or exclusive to match the invoice setting.
        /// </summary>
        private TInvoiceLine BuildItemInvoiceLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive, bool isForeign)
        {
            var itemLine = (TInvoiceLine)BuildLine(eventLine, isTaxInclusive, isForeign);
            itemLine.Item = ItemLinks[eventLine.ItemId.GetValueOrDefault()];
            itemLine.Location = LocationLinks[eventLine.LocationId.GetValueOrDefault()];
            itemLine.DiscountPercent = eventLine.DiscountPercent.GetValueOrDefault();
            itemLine.ShipQuantity = eventLine.ShipQuantity.GetValueOrDefault();
            itemLine.UnitPrice = !isTaxInclusive ? eventLine.UnitAmount.GetValueOrDefault() : eventLine.UnitAmountInclusive.GetValueOrDefault();
            itemLine.UnitPriceForeign = !isForeign ? null : (decimal?)(!isTaxInclusive ? eventLine.UnitAmountForeign.GetValueOrDefault() : eventLine.UnitAmountInclusiveForeign.GetValueOrDefault());

            itemLine.CostOfGoodsSold = decimal.Zero;
            // Cost of goods sold is the weighted average unit cost of this item's transactions on
            // the invoice, taken as an absolute value, times the shipped quantity and rounded to 2
            // places. For example, quantities −2 at 10 and −3 at 15 give −65 / −5 = 13, and 13 × 5
            // shipped = 65.00.
            if (InventoryTransactions.ContainsKey(eventLine.RecordId))
            {
                var inventoryTransactionDtos = InventoryTransactions[eventLine.RecordId];

                decimal totalQuantity = decimal.Zero;
                decimal totalProduct = decimal.Zero;

                foreach (var inventoryTransactionDto in inventoryTransactionDtos)
                {
                    // Only transactions for this line's item are counted. If the same item appears
                    // on several lines, they share the same pool of transactions.
                    if (eventLine.ItemId == inventoryTransactionDto.ItemId)
                    {
                        totalProduct += Convert.ToDecimal(inventoryTransactionDto.Quantity) * inventoryTransactionDto.UnitAmount;
                        totalQuantity += Convert.ToDecimal(inventoryTransactionDto.Quantity);
                    }
                }

                // A zero net quantity gives zero cost instead of dividing by zero.
                itemLine.CostOfGoodsSold = (totalQuantity == decimal.Zero) ? decimal.Zero : Math.Round(Math.Abs(totalProduct / totalQuantity) * itemLine.ShipQuantity, 2);
            }

            return itemLine;
        }

        private TInvoiceLine BuildServiceInvoiceLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive, bool isForeign)
        {
            var serviceLine = (TInvoiceLine)BuildLine(eventLine, isTaxInclusive, isForeign);
            serviceLine.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
            return serviceLine;
        }

        /// <summary>
        /// A time-billing line can carry an activity (quantity shown as Hours), an item (quantity
        /// shown as Units), or both, each from ShipQuantity. The rate follows the invoice's
        /// tax-inclusive setting.
        /// </summary>
        private TInvoiceLine BuildTimeBillingInvoiceLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive)
        {
            var service = (TInvoiceLine)BuildLine(eventLine, isTaxInclusive);
            if (eventLine.ActivityId.HasValue)
            {
                service.Hours = eventLine.ShipQuantity;
                service.Activity = ActivityLinks[eventLine.ActivityId.GetValueOrDefault()];
            }

            if (eventLine.ItemId.HasValue)
            {
                service.Units = eventLine.ShipQuantity;
                service.Item = ItemLinks[eventLine.ItemId.GetValueOrDefault()];
            }

            service.Date = eventLine.Date;
            service.Rate = isTaxInclusive ? eventLine.UnitAmountInclusive.GetValueOrDefault() : eventLine.UnitAmount.GetValueOrDefault();
            return service;
        }

        private TInvoiceLine BuildProfessionalInvoiceLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive)
        {
            var proService = (TInvoiceLine)BuildLine(eventLine, isTaxInclusive);
            proService.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
            proService.Date = eventLine.Date;
            return proService;
        }

        private TInvoiceLine BuildMiscellaneousInvoiceLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive)
        {
            var misLine = (TInvoiceLine)BuildLine(eventLine, isTaxInclusive);
            misLine.Account = AccountLinks[eventLine.AccountId.GetValueOrDefault()];
            return misLine;
        }

        /// <summary>
        /// Picks the line builder from the invoice layout, not from the line's own Type. Only item
        /// and service lines receive the foreign-currency flag. Any other layout falls back to the
        /// base BuildLine.
        /// </summary>
        private TInvoiceLine BuildGenericInvoiceLine(InvoiceLineQueryDto line, TInvoice invoice)
        {
            switch (invoice.InvoiceType)
            {
                case InvoiceLayoutType.Item:
                    return BuildItemInvoiceLine(line, invoice.IsTaxInclusive, invoice.ForeignCurrency != null);
                case InvoiceLayoutType.Service:
                    return BuildServiceInvoiceLine(line, invoice.IsTaxInclusive, invoice.ForeignCurrency != null);
                case InvoiceLayoutType.TimeBilling:
                    return BuildTimeBillingInvoiceLine(line, invoice.IsTaxInclusive);
                case InvoiceLayoutType.Professional:
                    return BuildProfessionalInvoiceLine(line, invoice.IsTaxInclusive);
                case InvoiceLayoutType.Miscellaneous:
                    return BuildMiscellaneousInvoiceLine(line, invoice.IsTaxInclusive);
            }

            return BuildLine(line, invoice.IsTaxInclusive);
        }

        /// <summary>
        /// Freight lines are left out because freight is reported on the invoice itself. The
        /// remaining lines are ordered by LineNumber.
        /// </summary>
        protected void MapLines(TInvoice invoice, IList<InvoiceLineQueryDto> lines)
        {
            IList<TInvoiceLine> mapLines = lines
                .Where(x => x.Type != (int)HuxleyInvoiceLineType.Freight)
                .OrderBy(x => x.LineNumber)
                .Select(line => BuildGenericInvoiceLine(line, invoice))
                .ToList();

            invoice.Lines = mapLines;
        }

        /// <summary>
        /// Loads only the online-email flag, plus the related send-email profile through a prefetch
        /// path.
        /// </summary>
        private EntityQuery<CompanyPreferenceEntity> CompanySendEmailProfileQuery()
        {
            return new QueryFactory().CompanyPreference.Include(CompanyPreferenceFields.IsOnlineEmail)
                                     .WithPath(CompanyPreferenceEntity.PrefetchPathCompanySendEmailProfile);
        }

        private EntityQuery<CompanyInfoEntity> CompanyInfoQuery()
        {
            return new QueryFactory().CompanyInfo
                .Include(
                    CompanyInfoFields.Address,
                    CompanyInfoFields.CompanyName,
                    CompanyInfoFields.CompanyNumber,
                    CompanyInfoFields.Email,
                    CompanyInfoFields.Phone,
                    CompanyInfoFields.TradingName,
                    CompanyInfoFields.ClientCode);
        }

        /// <summary>
        /// Sums the line totals, leaving out header, subtotal and freight lines so that freight,
        /// which is reported separately, is not counted twice.
        /// </summary>
        protected decimal GetSubTotal(IEnumerable<InvoiceLineQueryDto> lines, bool isTaxInclusive)
        {
            return lines.Where(line => line.Type != (int)HuxleyInvoiceLineType.Header &&
                                        line.Type != (int)HuxleyInvoiceLineType.SubTotal &&
                                        line.Type != (int)HuxleyInvoiceLineType.Freight)
                                        .Sum(line => GetLineTotal(line, isTaxInclusive));
        }

        protected decimal? GetSubTotalForeign(IEnumerable<InvoiceLineQueryDto> lines, bool isTaxInclusive)
        {
            return lines.Where(line => line.Type != (int)HuxleyInvoiceLineType.Header &&
                                        line.Type != (int)HuxleyInvoiceLineType.SubTotal &&
                                        line.Type != (int)HuxleyInvoiceLineType.Freight)
                                        .Sum(line => GetLineTotalForeign(line, isTaxInclusive));
        }

        /// <summary>
        /// Sets the fields common to every layout. The job and tax code lookups use the line's ids,
        /// or 0 when an id is null.
        /// </summary>
        protected virtual TInvoiceLine BuildLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive)
        {
            var invoice = new TInvoiceLine
            {
                RowID = eventLine.LineRecordId,
                RowVersion = eventLine.ChangeCtr.ToLong(),
                Type = GetInvoiceLineType((HuxleyInvoiceLineType)eventLine.Type),
                Description = eventLine.Description,
                Total = GetLineTotal(eventLine, isTaxInclusive),
                Job = JobLinks[eventLine.JobId.GetValueOrDefault()],
                TaxCode = TaxCodeLinks[eventLine.TaxCodeId.GetValueOrDefault()].TaxCodeLink
            };

            return invoice;
        }

        /// <summary>
        /// Adds the foreign total on top of the base line. When the invoice is not foreign,
        /// TotalForeign stays null.
        /// </summary>
        protected virtual TInvoiceLine BuildLine(InvoiceLineQueryDto eventLine, bool isTaxInclusive, bool isForeign)
        {
            TInvoiceLine invoice = BuildLine(eventLine, isTaxInclusive);
            invoice.TotalForeign = !isForeign ? null : (decimal?)GetLineTotalForeign(eventLine, isTaxInclusive);
            return invoice;
        }

        /// <summary>
        /// Freight, header and subtotal lines total zero. Other lines pass their amount, tax, the
        /// invoice's inclusive flag and the line's tax code type to LineCalculationHelper.
        /// </summary>
        protected decimal GetLineTotal(InvoiceLineQueryDto lineEntity, bool isTaxInclusive)
        {
            if (lineEntity.Type == (int)HuxleyInvoiceLineType.Freight ||
                lineEntity.Type == (int)HuxleyInvoiceLineType.Header ||
                lineEntity.Type == (int)HuxleyInvoiceLineType.SubTotal)
                return decimal.Zero;

            return LineCalculationHelper.CalculateLineTotal(
                lineEntity.Amount.GetValueOrDefault(),
                lineEntity.TaxAmount.GetValueOrDefault(),
                isTaxInclusive,
                TaxCodeLinks[lineEntity.TaxCodeId.GetValueOrDefault()].TaxCodeType);
        }

        /// <summary>
        /// Same as GetLineTotal but uses the foreign-currency amount and tax.
        /// </summary>
        public decimal GetLineTotalForeign(InvoiceLineQueryDto lineEntity, bool isTaxInclusive)
        {
            if (lineEntity.Type == (int)HuxleyInvoiceLineType.Freight ||
                lineEntity.Type == (int)HuxleyInvoiceLineType.Header ||
                lineEntity.Type == (int)HuxleyInvoiceLineType.SubTotal)
                return decimal.Zero;

            return LineCalculationHelper.CalculateLineTotal(
                lineEntity.AmountForeign.GetValueOrDefault(),
                lineEntity.TaxAmountForeign.GetValueOrDefault(),
                isTaxInclusive,
                TaxCodeLinks[lineEntity.TaxCodeId.GetValueOrDefault()].TaxCodeType);
        }

        /// <summary>
        /// Every transactional line type becomes Transaction. Header and SubTotal keep their own
        /// types, and any other value, including Freight, becomes Unknown.
        /// </summary>
        protected static InvoiceLineType GetInvoiceLineType(HuxleyInvoiceLineType lineType)
        {
            switch (lineType)
            {
                case HuxleyInvoiceLineType.Service:
                case HuxleyInvoiceLineType.TimeBilling:
                case HuxleyInvoiceLineType.Item:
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

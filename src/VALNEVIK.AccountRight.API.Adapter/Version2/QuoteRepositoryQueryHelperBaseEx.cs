/*
 * Reads sale quotes from a company file with LLBLGen QuerySpec and turns each one into an API
 * quote entity of type T. GetEntities fetches, inside one adapter scope, the quote header rows,
 * the subtotal rows grouped by parent quote, the detail lines from the overridable
 * FetchQuoteLines, and the category, tax code and currency lookups. It then maps each header into
 * T, working out subtotal, freight, terms dates, discount and finance charge. Derived classes
 * extend the header and line projections and joins, restrict by layout, and fill type-specific
 * fields through the virtual hooks. GetLineTotal reads the lookup properties that GetEntities
 * loads, so it depends on GetEntities having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using TermsPaymentType = VALNEVIK.AccountRight.API.Version2.Contracts.TermsPaymentType;
using HuxleyTermsPaymentType = VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType;
using EventPropertyKeys = VALNEVIK.Huxley.API.Core.EventPropertyKeys;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	internal partial class QuoteRepositoryQueryHelperBaseEx<T, TDto, TLineDto> : QueryHelperEx<T>, ICustomerFormQueryHelper<T>
        where T : Quote, new()
		where TDto : QuoteDto, new()
		where TLineDto : QuoteLineDto, new()
	{
        /// <summary>
        /// Aliases keep apart the two SaleQuoteProperty joins (layout and tax-inclusive) and the
        /// two Card joins (customer and salesperson) within one query. AliasLayout is protected so
        /// derived layout filters can refer to the layout join's columns.
        /// </summary>
        private const string AliasIsTaxInclusive = "alias_taxIsInclusive";
        protected const string AliasLayout = "alias_layout";
        private const string AliasCustomer = "alias_customer";
        private const string AliasSalesperson = "alias_salesperson";

        /// <summary>
        /// Database-side expression for amount plus tax, e.g. CachedAmount 100 and CachedTaxAmount
        /// 10 give 110.
        /// </summary>
        private static readonly DbFunctionCall BalanceDue = new DbFunctionCall("({0} + {1})", SaleQuoteFields.CachedAmount, SaleQuoteFields.CachedTaxAmount);

        /// <summary>
        /// Lookups keyed by record id, loaded in GetEntities. Callers index them with
        /// GetValueOrDefault, so a null id looks up key 0, and an id that is not present makes the
        /// Dictionary indexer throw KeyNotFoundException.
        /// </summary>
        protected Dictionary<int, CategoryLink> CategoryLinks { get; set; }
        protected Dictionary<int, TaxCodeLinkAndType> TaxCodeLinks { get; set; }
        protected Dictionary<int, CurrencyLink> CurrencyLinks { get; set; }

        public QuoteRepositoryQueryHelperBaseEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter) { }

        /// <summary>
        /// Runs once per constructed generic type. It maps OData property paths to database fields.
        /// The customer paths also carry a callback that adds a left join to Card under
        /// AliasCustomer, so filtering on Customer.UID or Customer.DisplayID brings in the join it
        /// needs.
        /// </summary>
        static QuoteRepositoryQueryHelperBaseEx()
        {
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(quote => quote.UID)] = new PropertyMapEntry(SaleQuoteFields.Uid, false);
            PropertyMapCache[GetFullODataPropertyPathName<DateTime>(quote => quote.Date)] = new PropertyMapEntry(SaleQuoteFields.DateOccurred, false);

            PropertyMapCache[GetFullODataPropertyPathName<Guid>(quote => quote.Customer.UID)] = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasCustomer), (factory, query) => query.LeftJoin(factory.Card.As(AliasCustomer)).On(CardFields.RecordId.SetObjectAlias(AliasCustomer) == SaleQuoteFields.CardId));
            PropertyMapCache[GetFullODataPropertyPathName<string>(quote => quote.Customer.DisplayID)] = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasCustomer), (factory, query) => query.LeftJoin(factory.Card.As(AliasCustomer)).On(CardFields.RecordId.SetObjectAlias(AliasCustomer) == SaleQuoteFields.CardId));
        }

        /// <summary>
        /// Hook for type-specific fields. It is called after the shared fields and the terms
        /// amounts are set; the base version does nothing.
        /// </summary>
        protected virtual void MapEntity(T entity, TDto quote, IList<TLineDto> lines, IList<SubTotalQueryDto> subtotals) { }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return SaleQuoteFields.Uid == id;
        }

        protected override IEnumerable<T> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            Dictionary<int, TDto> quotes;
            var subTotalLines = new Dictionary<int, List<SubTotalQueryDto>>();
            Dictionary<int, List<TLineDto>> quoteLines;
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // Headers are keyed by RecordId so that subtotal rows and lines can be matched to
                // them through their parent quote id.
                quotes = adapter.FetchQuery(QuotesQuery(filterPredicate)).ToDictionary(o => o.RecordId);
                // Subtotal rows are grouped per parent quote; a quote with no rows has no key
                // here.
                subTotalLines = adapter.FetchQuery(FetchSubTotalLines(filterPredicate, adapter)).GroupBy(l => l.ParentSaleQuoteId).ToDictionary(g => g.Key, g => g.ToList());
                quoteLines = FetchQuoteLines(filterPredicate, adapter);
                // The lookups are loaded while the adapter is still open, because the adapter is
                // disposed at the end of this block.
                CategoryLinks = AdapterLinkHelpers.GetCategoryLinks(adapter);
                TaxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
	            CurrencyLinks = AdapterLinkHelpers.GetCurrencyLinks(adapter);
            }

            // A quote with no lines or subtotal rows gets an empty list instead of a missing-key
            // error.
            Func<int, List<TLineDto>> fetchLines = i => quoteLines.ContainsKey(i) ? quoteLines[i] : new List<TLineDto>();
            Func<int, List<SubTotalQueryDto>> fetchSubTotalLines = i => subTotalLines.ContainsKey(i) ? subTotalLines[i] : new List<SubTotalQueryDto>();
            var bgEntities = quotes.Select(dto => new {
							Quote = dto.Value, 
							Lines = fetchLines(dto.Key), 
							SubTotals = fetchSubTotalLines(dto.Key)
			});
	        // The current time in the company's compliance region. It decides whether the
	        // early-payment discount still applies and feeds the finance charge.
	        var currentDate = apiCompanyFile.CompanyFile.ProductProfile.ComplianceRegion.GetCurrentRegionTime();
            return bgEntities.Select(x =>
            {
                var quote = x.Quote;
                // Freight is taken out of the lines passed to MapEntity. Freight comes from the
                // first freight subtotal row, and Subtotal leaves out group headers, group
                // subtotals and freight. Example: item rows totalling 100 and 50 plus a freight
                // row of 20 give Subtotal 150 and Freight 20.
                var lines = x.Lines.Where(line => line.Type != SaleQuoteLineTypes.Freight).ToList();
                var freightLine = x.SubTotals.FirstOrDefault(line => line.Type == SaleQuoteLineTypes.Freight);
                var subTotals = x.SubTotals.Where(line => line.Type != SaleQuoteLineTypes.GroupSubtotal && line.Type != SaleQuoteLineTypes.GroupHeader && line.Type != SaleQuoteLineTypes.Freight).ToList();
                // A missing tax-inclusive property row, which gives a null value through the left
                // join, is treated as tax exclusive.
                var isTaxInclusive = quote.IsTaxInclusive.GetValueOrDefault();
                // Terms is built only through Maybe on the boxed PaymentType, and a null nullable
                // boxes to a null reference. DueDate and DiscountExpiryDate both count their day
                // numbers from the quote Date. TotalAmount repeats the header's cached amount plus
                // tax.
                var entity = new T
				{
					UID = quote.UID,
					RowVersion = quote.ChangeCtr.ToLong(),
					Number = quote.Description,
					Date = quote.Date,
					CustomerPurchaseOrderNumber = quote.CustomerPurchaseOrderNumber,
					Customer = quote.Customer.ConvertToCardLink<CustomerLink>(),
					Terms = ((object)quote.PaymentType).Maybe(_ => new QuoteTerms
					{
						BalanceDueDate = quote.NumberOfDaysForBalanceDue.GetValueOrDefault(),
						DiscountDate = quote.NumberOfDaysForDiscount.GetValueOrDefault(),
						DiscountForEarlyPayment = quote.DiscountForEarlyPayment.GetValueOrDefault(),
						MonthlyChargeForLatePayment = quote.ChargeForLatePayment.GetValueOrDefault(),
						PaymentIsDue = (TermsPaymentType)quote.PaymentType.GetValueOrDefault(),
						DueDate = TermVO.GetTermsDate((HuxleyTermsPaymentType)quote.PaymentType.GetValueOrDefault(), quote.NumberOfDaysForBalanceDue.GetValueOrDefault(), quote.Date),
                        DiscountExpiryDate = TermVO.GetTermsDate((HuxleyTermsPaymentType)quote.PaymentType.GetValueOrDefault(), quote.NumberOfDaysForDiscount.GetValueOrDefault(), quote.Date)
                    }),
                    IsTaxInclusive = isTaxInclusive,
	                Subtotal = GetSubTotal(subTotals, isTaxInclusive),
					Freight = freightLine.Maybe(l => GetLineTotal(l, isTaxInclusive), decimal.Zero),
					FreightTaxCode = freightLine.Maybe(l => TaxCodeLinks[l.TaxCodeId.GetValueOrDefault()].TaxCodeLink),
					TotalTax = quote.CachedTaxAmount,
					TotalAmount = quote.CachedAmount + quote.CachedTaxAmount,
	                Category = CategoryLinks[quote.CategoryId.GetValueOrDefault()],
					Salesperson = quote.Salesperson.ConvertToCardLink<EmployeeLink>(),
					JournalMemo = quote.Memo,
					ReferralSource = quote.ReferralSource,
					BalanceDueAmount = quote.BalanceDue,
					QuoteType = quote.LayoutValue.GetValueOrDefault(LayoutType.None).MapToQuoteLayoutType(),
					ForeignCurrency = CurrencyLinks[quote.CurrencyId.GetValueOrDefault()],
					LastModified = quote.LastModified,
					IsTimeBillingSupported = true,
                    Status = (SaleQuoteStatus)quote.Status,
				};

                // The discount is non-zero only while the current date is on or before
                // DiscountExpiryDate. The finance charge uses the due date, or default(DateTime)
                // if none, the monthly late-payment rate and BalanceDueAmount.
                if (entity.Terms != null)
                {
                    entity.Terms.Discount = currentDate <= entity.Terms.DiscountExpiryDate ? DiscountCalculator.Calculate(entity.TotalAmount, Convert.ToDecimal(entity.Terms.DiscountForEarlyPayment)) : decimal.Zero;
                    entity.Terms.FinanceCharge = FinanceChargeCalculator.Calculate(currentDate, entity.Terms.DueDate.GetValueOrDefault(), Convert.ToDecimal(entity.Terms.MonthlyChargeForLatePayment), entity.BalanceDueAmount);
                }

                MapEntity(entity, quote, lines, subTotals);
				return entity;
			});
		}

        /// <summary>
        /// Adds up each row's GetLineTotal, so the result follows the quote's tax-inclusive flag.
        /// </summary>
        private decimal GetSubTotal(IEnumerable<SubTotalQueryDto> lines, bool isTaxInclusive)
        {
            return lines.Sum(line => GetLineTotal(line, isTaxInclusive));
        }

        /// <summary>
        /// Null amounts count as zero. The tax code type comes from TaxCodeLinks, where a null
        /// TaxCodeId looks up key 0. decimal.Zero is the fallback value given to Maybe.
        /// </summary>
        protected decimal GetLineTotal(SubTotalQueryDto lineEntity, bool isTaxInclusive)
        {
            return lineEntity.Maybe(l => LineCalculationHelper.CalculateLineTotal(l.Amount.GetValueOrDefault(), l.TaxAmount.GetValueOrDefault(), isTaxInclusive, TaxCodeLinks[l.TaxCodeId.GetValueOrDefault()].TaxCodeType), decimal.Zero);
        }

        /// <summary>
        /// The base version returns no lines, so MapEntity receives empty lists unless a derived
        /// class overrides this, for example by using QuoteLinesQuery.
        /// </summary>
        protected virtual Dictionary<int, List<TLineDto>> FetchQuoteLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            return new Dictionary<int, List<TLineDto>>();
        }

        /// <summary>
        /// Projection for the header query; overrides can extend QuotesExpression with
        /// type-specific columns.
        /// </summary>
        protected virtual Expression<Func<TDto>> CombinedExpression()
        {
            return QuotesExpression();
        }

        /// <summary>
        /// Lets derived classes add joins to the header query's From clause, after the fixed joins
        /// and before the OData joins.
        /// </summary>
        protected virtual IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            return currentJoinOperand;
        }

        /// <summary>
        /// Every fixed join is a left join, so a quote with no layout row, no tax-inclusive row,
        /// customer, salesperson, term or referral source is still returned. The caller's filter is
        /// ANDed with the layout filter, and the OData where filter is added last.
        /// </summary>
        private DynamicQuery<TDto> QuotesQuery(IPredicate filterPredicate)
        {
            IPredicateExpression layoutJoin = BuildLayoutJoin();
            // Matches only the property row whose Name is the tax-inclusive-on-screen key, so each
            // quote gets at most that one property joined under this alias.
            IPredicateExpression isTaxInclusiveJoin = new PredicateExpression(SaleQuoteFields.RecordId == SaleQuotePropertyFields.SaleQuoteId.SetObjectAlias(AliasIsTaxInclusive));
            isTaxInclusiveJoin = isTaxInclusiveJoin.AddWithAnd(SaleQuotePropertyFields.Name.SetObjectAlias(AliasIsTaxInclusive) == EventPropertyKeys.IsTaxInclusiveOnScreen);
            var factory = new QueryFactory();
            DynamicQuery<TDto> query = factory
                .Create()
                .From(factory.SaleQuote
                    .LeftJoin(factory.SaleQuoteProperty.As(AliasLayout)).On(layoutJoin)
                    .LeftJoin(factory.SaleQuoteProperty.As(AliasIsTaxInclusive)).On(isTaxInclusiveJoin)
                    .LeftJoin(factory.Card.As(AliasCustomer)).On(CardFields.RecordId.SetObjectAlias(AliasCustomer) == SaleQuoteFields.CardId)
                    .LeftJoin(factory.Card.As(AliasSalesperson)).On(CardFields.RecordId.SetObjectAlias(AliasSalesperson) == SaleQuoteFields.SalesPersonId)
                    .LeftJoin(factory.Term).On(SaleQuoteFields.TermsId == TermFields.RecordId)
                    .LeftJoin(factory.ReferralSource).On(SaleQuoteFields.ReferralSourceId == ReferralSourceFields.RecordId)
                        .Call(x => CombinedExpressionRelatedJoins(factory, x))
                        .Call(x => AppendODataRelatedJoins(factory, x)))
                    .Select(CombinedExpression())
                    .Where(ApplyLayoutFilter())
                    .AndWhere(filterPredicate);
	        return AppendODataRelatedWhereFilter(query);
	    }

        /// <summary>
        /// Matches the property row named "Layout". Both the header and line queries use it, so
        /// ApplyLayoutFilter can refer to AliasLayout columns in either one.
        /// </summary>
        private static IPredicateExpression BuildLayoutJoin() =>
            new PredicateExpression(SaleQuoteFields.RecordId == SaleQuotePropertyFields.SaleQuoteId.SetObjectAlias(AliasLayout))
                .AddWithAnd(SaleQuotePropertyFields.Name.SetObjectAlias(AliasLayout) == "Layout");

        /// <summary>
        /// The base version applies no layout restriction; derived types can return a predicate
        /// over the AliasLayout columns.
        /// </summary>
        protected virtual IPredicateExpression ApplyLayoutFilter() => null;

        protected virtual Expression<Func<TLineDto>> CombinedLinesExpression()
        {
            return QuoteLinesExpression();
        }

        protected virtual IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            return currentJoinOperand;
        }

        /// <summary>
        /// The inner join to SaleQuoteLine yields one row per line and drops quotes that have none.
        /// Reusing the layout join and filter keeps the lines limited to the same quotes as the
        /// header query.
        /// </summary>
        protected DynamicQuery<TLineDto> QuoteLinesQuery(IPredicate filterPredicate)
        {            
            IPredicateExpression subLayoutJoin = BuildLayoutJoin();
            var factory = new QueryFactory();
            DynamicQuery<TLineDto> query = factory
                .Create()
                .From(factory.SaleQuote
                    .LeftJoin(factory.SaleQuoteProperty.As(AliasLayout)).On(subLayoutJoin)
                    .InnerJoin(factory.SaleQuoteLine).On(SaleQuoteLineFields.ParentSaleQuoteId == SaleQuoteFields.RecordId)
                        .Call(x => CombinedLinesExpressionRelatedJoins(factory, x))
                        .Call(x => AppendODataRelatedJoins(factory, x)))
                    .Select(CombinedLinesExpression())
                    .Where(ApplyLayoutFilter())
                    .AndWhere(filterPredicate);
	        return AppendODataRelatedWhereFilter(query);
	    }

        /// <summary>
        /// Row shape for the subtotal query, used for Subtotal, Freight and the subtotals passed to
        /// MapEntity. Rows are grouped by ParentSaleQuoteId, and Type decides which totals a row
        /// counts toward.
        /// </summary>
        public class SubTotalQueryDto
        {
            public int ParentSaleQuoteId { get; set; }
            public SaleQuoteLineTypes Type { get; set; }
            public decimal? Amount { get; set; }
            public decimal? TaxAmount { get; set; }
            public int? TaxCodeId { get; set; }
            public int RecordId { get; set; }
        }
    }
}

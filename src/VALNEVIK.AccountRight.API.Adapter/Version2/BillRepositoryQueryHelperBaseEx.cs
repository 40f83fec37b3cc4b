/*
 * Turns bill records from a company file into API bill contracts, with their lines, totals, terms,
 * discounts and links. The static constructor registers OData property paths against database
 * columns, aliased joins and computed SQL expressions, so that filters can be translated.
 * GetEntities runs the bill header query, which is optionally paged in SQL, and keeps one row per
 * RecordId. It then fetches the lines and last payment dates for only those ids and loads the tax
 * code, category and currency lookups into instance dictionaries. The bills are projected lazily
 * from all of that. Derived classes supply MapLines and BillType, and they can add lookups through
 * GetAdditionalLinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using TermsPaymentType = VALNEVIK.AccountRight.API.Version2.Contracts.TermsPaymentType;
using HuxleyTermsPaymentType = VALNEVIK.Huxley.API.ValueObjects.TermsPaymentType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	internal abstract partial class BillRepositoryQueryHelperBaseEx<TBill, TBillLine> : QueryHelperEx<TBill>
		where TBill : Bill, new()
		where TBillLine : BillLine, new()
	{
		private const string AliasSupplier = "alias_supplier";
		private const string AliasCategory = "alias_category";
		private const string AliasPurchaseOrder = "alias_purchaseOrder";
		private static DbFunctionCall _balanceDue;
		private static DbFunctionCall _balanceDueForeign;
		private static DbFunctionCall _billStatus;

		#region Property mapping

		static BillRepositoryQueryHelperBaseEx()
		{
			// Balance due is (amount + tax) - (applied - allocated). For example, amount 100, tax
			// 10, applied 30 and allocated 0 give 80.
			_balanceDue = new DbFunctionCall("({0} + {1}) - ({2} - {3})", new object[]
			{
				BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount, BusinessEventFields.AppliedAmount,
				BusinessEventFields.AllocatedAmount
			});
			// Same formula over the foreign-currency columns. Only _balanceDue and _billStatus are
			// registered in the property map below.
			_balanceDueForeign = new DbFunctionCall("({0} + {1}) - ({2} - {3})", new object[]
			{
				BusinessEventFields.CachedAmountForeign, BusinessEventFields.CachedTaxAmountForeign,
				BusinessEventFields.AppliedAmountForeign, BusinessEventFields.AllocatedAmountForeign
			});
			// Repeats the balance-due expression inside a CASE. Zero gives Closed, above zero
			// gives Open and below zero gives Debit. With amount 100, tax 10, applied 120 and
			// allocated 0 the balance is -10, so the status is Debit.
			_billStatus = new DbFunctionCall(
				"CASE WHEN (({0} + {1}) - ({2} - {3})) = 0 THEN 'Closed' WHEN (({0} + {1}) - ({2} - {3})) > 0 THEN 'Open' ELSE 'Debit' END",
				new object[]
				{
					BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount,
					BusinessEventFields.AppliedAmount,
					BusinessEventFields.AllocatedAmount
				});

			// Date filters run against DateOccurred. The entry is marked filterable but not
			// sortable, as are Number, SupplierInvoiceNumber and PromisedDate below.
			PropertyMapCache[GetFullODataPropertyPathName(i => i.Date)] =
				new PropertyMapEntry(BusinessEventFields.DateOccurred, sortable: false,
					filterable: true);
			// UID uses the entry's default flags because no sortable or filterable arguments are
			// passed.
			PropertyMapCache[GetFullODataPropertyPathName(i => i.UID)] =
				new PropertyMapEntry(BusinessEventFields.Uid);
			PropertyMapCache[GetFullODataPropertyPathName(i => i.Number)] =
				new PropertyMapEntry(BusinessEventFields.Description, sortable: false,
					filterable: true);
			PropertyMapCache[GetFullODataPropertyPathName(i => i.SupplierInvoiceNumber)] =
				new PropertyMapEntry(BusinessEventFields.ReferenceForCard, sortable: false,
					filterable: true);
			PropertyMapCache[GetFullODataPropertyPathName(i => i.PromisedDate)] =
				new PropertyMapEntry(BusinessEventFields.PromisedDate, sortable: false,
					filterable: true);

			// Supplier paths read the Card table under the supplier alias through a left join on
			// CardId, so bills without a matching card are not dropped by the join.
			// Supplier.DisplayID declares the same join.
			PropertyMapCache
				[GetFullODataPropertyPathName(i => i.Supplier.UID)] = new PropertyMapEntry(
					CardFields.Uid.SetObjectAlias(AliasSupplier),
					(factory, query) =>
						query.LeftJoin(factory.Card.As(AliasSupplier))
							.On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasSupplier)));
			PropertyMapCache
				[GetFullODataPropertyPathName(i => i.Supplier.DisplayID)] = new PropertyMapEntry(
					CardFields.CardIdentifier.SetObjectAlias(AliasSupplier),
					(factory, query) =>
						query.LeftJoin(factory.Card.As(AliasSupplier))
							.On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasSupplier)));

			// Category filters left-join Category on CategoryId under its own alias.
			PropertyMapCache
				[GetFullODataPropertyPathName(i => i.Category.UID)] = new PropertyMapEntry(
					CategoryFields.Uid.SetObjectAlias(AliasCategory),
					(factory, query) =>
						query.LeftJoin(factory.Category.As(AliasCategory))
							.On(BusinessEventFields.CategoryId == CategoryFields.RecordId.SetObjectAlias(AliasCategory)));

			// Status is matched against the computed CASE expression, exposed as a field named
			// BillStatus, rather than a stored column.
			PropertyMapCache[
					GetFullODataPropertyPathName(i => i.Status)] =
				new PropertyMapEntry(
					new EntityField2("BillStatus", _billStatus));

			// BalanceDueAmount filters evaluate the balance-due expression in SQL.
			PropertyMapCache[GetFullODataPropertyPathName(i => i.BalanceDueAmount)] =
				new PropertyMapEntry(new EntityField2("BalanceDue", _balanceDue));
		}

		#endregion

		protected Dictionary<int, TaxCodeLinkAndType> TaxCodeLinks { get; private set; }
		protected Dictionary<int, JobLink> JobLinks { get; set; }
		protected Dictionary<int, CategoryLink> CategoryLinks { get; private set; }

		protected Dictionary<int, CurrencyLink> CurrencyLinks { get; private set; }

		protected BillRepositoryQueryHelperBaseEx(IApiRequestLogWriter requestLogWriter)
			: base(requestLogWriter)
		{
		}

		#region QueryHelper Overrides

		#region GetOne

		protected override IPredicate GetSingleEntityPredicate(Guid id)
		{
			// A single bill is found by its Uid column.
			return BusinessEventFields.Uid == id;
		}

		#endregion

		#region GetMany

		/// <summary>
		/// Some bill types have additional properties and links so can be overridden here
		/// </summary>
		protected virtual void GetAdditionalLinks(ApiAdapter adapter, Dictionary<int, List<BillLineQueryDto>> lines)
		{
		}

		protected virtual bool CanPageInSql => false;

		protected override IEnumerable<TBill> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
		{
			// These three are declared outside the using block because the deferred projection
			// below reads them after the adapter is disposed.
			List<BillQueryDto> filteredBills;
			Dictionary<int, List<BillLineQueryDto>> lines;
			Dictionary<int, DateTime?> lastPaymentDate;

			using (var adapter = new ApiAdapter(apiCompanyFile))
			{
				// The header query is built from the translated OData filter.
				var filteredBillQuery = BillQuery(filterPredicate);

				if (CanPageInSql)
				{
					// Paging goes into SQL only when a derived class turns CanPageInSql on.
					filteredBillQuery = ApplyODataPaging(filteredBillQuery);
				}

				// Ordering by RecordId keeps duplicate rows for one bill adjacent and makes the
				// result order stable before grouping.
				var fetchedBillQuery = adapter.FetchQuery(
					filteredBillQuery
						.OrderBy(
							BusinessEventFields.RecordId
								.Ascending())); // have to first order in sql to get correct results after grouping

				// The count runs on a freshly built query without paging, so the inline count
				// reflects all matching bills rather than the page.
				if (Options?.PagingAppliedDirectly == true)
					CalculateInlineCountBeforePaging(GetCount(BillQuery(filterPredicate), adapter));

				// On an empty result the method returns before the lookup dictionaries are
				// reloaded, so they keep whatever an earlier call left in them.
				if (!fetchedBillQuery.Any())
					return Enumerable.Empty<TBill>();

				// Need to group and take first as join with Card on BusinessEvent.Number (in filterPredicate) could produce multiple rows. First row will
				// always be the invoice we need (pay invoice back to each bank deposit of the invoice number that corresponds to the selected row).
				filteredBills = fetchedBillQuery.GroupBy(i => i.RecordId).Select(g => g.First()).ToList();

				// The RecordIds of the kept bills restrict the line and payment queries to the
				// same set of bills.
				var recordIds = filteredBills.Select(b => b.RecordId).ToArray();

				var filterOnPageIdsPredicate = RestrictTo(recordIds);

				// Lines are fetched with both the original filter and the id restriction.
				var fetchedLines = adapter.FetchQuery(BillLineQuery(filterPredicate, filterOnPageIdsPredicate));

				// Lines are grouped by their bill's RecordId for lookup during projection.
				lines = fetchedLines.GroupBy(l => l.RecordId).ToDictionary(g => g.Key, g => g.ToList());

				// ToDictionary throws on a repeated key, so this query must return at most one row
				// per bill.
				lastPaymentDate =
					adapter.FetchQuery(
						BillLastPaymentDateQuery(filterPredicate, filterOnPageIdsPredicate)).ToDictionary(p => p.Key,
						p => (DateTime?) p.Value);

				// These lookups are stored on the instance and indexed during projection. A
				// missing key throws KeyNotFoundException, and absent ids are looked up under key
				// 0.
				TaxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
				CategoryLinks = AdapterLinkHelpers.GetCategoryLinks(adapter);
				CurrencyLinks = AdapterLinkHelpers.GetCurrencyLinks(adapter);

				// Runs while the adapter is still open, after the lines are grouped, so overrides
				// can fetch extra data keyed by those lines.
				GetAdditionalLinks(adapter, lines);
			}

			// A bill with no fetched lines gets an empty list, so the totals come out as 0 instead
			// of failing.
			Func<int, List<BillLineQueryDto>> fetchLines = id =>
			{
				List<BillLineQueryDto> billLinesForId;
				return lines.TryGetValue(id, out billLinesForId) ? billLinesForId : new List<BillLineQueryDto>();
			};

			IEnumerable<Tuple<BillQueryDto, List<BillLineQueryDto>>> billLines =
				filteredBills
					.Select(bill => new Tuple<BillQueryDto, List<BillLineQueryDto>>(bill, fetchLines(bill.RecordId)));

			// Today's local date is captured once and compared against every bill's discount
			// expiry date.
			var currentDate = DateTime.Now.Date;

			// Select is deferred, so bills are built only when the result is enumerated. Each
			// enumeration builds new TBill objects and reads the instance dictionaries as they are
			// at that moment.
			IEnumerable<TBill> bills = billLines.Select(iaf =>
			{
				BillQueryDto billDto = iaf.Item1;
				List<BillLineQueryDto> lineDtos = iaf.Item2;
				// The miscellaneous-layout line, if present, carries the freight amount, tax and
				// tax code.
				BillLineQueryDto miscLayoutLine =
					lineDtos.FirstOrDefault(line => line.Type == (int) HuxleyBillLineType.MiscellaneousLayout);
				bool isTaxInclusive = billDto.IsTaxInclusive ?? false;
				// The layout type decides which fields are blanked below.
				var billType = billDto.GetBillLayoutType(lineDtos);
				// A bill counts as foreign when its currency id maps to a non-null link. Every
				// Foreign property below is null when it does not.
				var isForeignAccount = CurrencyLinks[billDto.CurrencyId.GetValueOrDefault()] != null;
				// Miscellaneous layouts drop Comment and PromisedDate, and Service layouts also
				// drop shipping, address and freight. Freight adds tax only when the bill is
				// tax-inclusive: amount 50 and tax 5 give 55 inclusive and 50 exclusive.
				// TotalAmount is cached amount plus cached tax. IsReportable is null for
				// Australian files. Order is set only when a source purchase order Uid exists.
				TBill tBill = new TBill
				{
					UID = billDto.UID,
					Number = billDto.Description,
					RowVersion = billDto.ChangeCtr.ToLong(),
					Date = billDto.DateOccurred,
					SupplierInvoiceNumber = billDto.ReferenceForCard,
					Comment = billType == BillLayoutType.Miscellaneous ? null : billDto.Comment,
					JournalMemo = billDto.Memo,
					PromisedDate = billType == BillLayoutType.Miscellaneous ? null : billDto.PromisedDate,
					BillDeliveryStatus = (DocumentAction) billDto.DeliveryIntention,
					ShippingMethod = billType == BillLayoutType.Miscellaneous || billType == BillLayoutType.Service
						? null
						: billDto.ShippingMethod,
					IsTaxInclusive = isTaxInclusive,

					Supplier = billDto.SupplierLinkDto.ConvertToCardLink<SupplierLink>(),
					ShipToAddress = billType == BillLayoutType.Miscellaneous || billType == BillLayoutType.Service
						? null
						: billDto.Address,
					Terms = (Terms) ((object) billDto.PaymentType).Maybe(_ => new InvoiceTerms
					{
						BalanceDueDate = billDto.NumberOfDaysForBalanceDue.GetValueOrDefault(),
						DiscountDate = billDto.NumberOfDaysForDiscount.GetValueOrDefault(),
						DiscountForEarlyPayment = billDto.DiscountForEarlyPayment.GetValueOrDefault(),
						MonthlyChargeForLatePayment = billDto.ChargeForLatePayment.GetValueOrDefault(),
						PaymentIsDue = (TermsPaymentType) billDto.PaymentType.GetValueOrDefault(),
						DiscountExpiryDate =
							TermVO.GetTermsDate((HuxleyTermsPaymentType) billDto.PaymentType.GetValueOrDefault(),
								billDto.NumberOfDaysForDiscount.GetValueOrDefault(), billDto.DateOccurred),
						DueDate =
							TermVO.GetTermsDate((HuxleyTermsPaymentType) billDto.PaymentType.GetValueOrDefault(),
								billDto.NumberOfDaysForBalanceDue.GetValueOrDefault(), billDto.DateOccurred)
					}, null),
					Subtotal = GetSubTotal(lineDtos, isTaxInclusive),
					SubtotalForeign = !isForeignAccount ? null : GetSubTotalForeign(lineDtos, isTaxInclusive),
					Freight = billType == BillLayoutType.Miscellaneous || billType == BillLayoutType.Service
						? (decimal?)null
						: miscLayoutLine.Maybe(a => isTaxInclusive ? a.Amount.GetValueOrDefault() + a.TaxAmount.GetValueOrDefault() : a.Amount.GetValueOrDefault(), 0),
					FreightForeign = !isForeignAccount ? (decimal?)null : (billType == BillLayoutType.Miscellaneous || billType == BillLayoutType.Service
						? 0
						: miscLayoutLine.Maybe(a => isTaxInclusive ? a.AmountForeign.GetValueOrDefault() + a.TaxAmountForeign.GetValueOrDefault() : a.AmountForeign.GetValueOrDefault(), 0)),
					FreightTaxCode = (billType == BillLayoutType.Miscellaneous || billType == BillLayoutType.Service)
						? null
						: miscLayoutLine.Maybe(a => TaxCodeLinks[a.TaxCodeId.GetValueOrDefault()].TaxCodeLink, null),
					TotalTax = billDto.CachedTaxAmount.GetValueOrDefault(),
					TotalTaxForeign = !isForeignAccount ? (decimal?)null : billDto.CachedTaxAmountForeign.GetValueOrDefault(),
					TotalAmount =
						billDto.CachedAmount.GetValueOrDefault() + billDto.CachedTaxAmount.GetValueOrDefault(),
					TotalAmountForeign = !isForeignAccount ? (decimal?)null :
						billDto.CachedAmountForeign.GetValueOrDefault() +
						billDto.CachedTaxAmountForeign.GetValueOrDefault(),
					AppliedToDate = billDto.AppliedAmount.GetValueOrDefault(),
					AppliedToDateForeign = !isForeignAccount ? (decimal?)null : billDto.AppliedAmountForeign.GetValueOrDefault(),
					BillType = billType,
					BalanceDueAmount = billDto.BalanceDueAmount.GetValueOrDefault(),
					BalanceDueAmountForeign = !isForeignAccount ? (decimal?)null : billDto.BalanceDueAmountForeign.GetValueOrDefault(),
					Status = (PurchaseStatus) billDto.BillStatus,
					Category = CategoryLinks[billDto.CategoryId.GetValueOrDefault()],
					IsReportable = CompanyFileHelper.GetComplianceRegion(apiCompanyFile) !=
					               ComplianceRegion.Australia
						? billDto.IsReportable ?? false
						: (bool?) null,
					Order = billDto.SourcePurchaseOrderUid.HasValue
						? new PurchaseOrderLink
						{
							UID = billDto.SourcePurchaseOrderUid.Value,
							Number = billDto.SourcePurchaseOrderNumber
						}
						: null,
					ForeignCurrency = CurrencyLinks[billDto.CurrencyId.GetValueOrDefault()],
					CurrencyExchangeRate = isForeignAccount ? billDto.CurrencyExchangeRate.GetValueOrDefault() : (decimal?)null
				};

				// Only InvoiceTerms receive a computed discount.
				var invoiceTerms = tBill.Terms as InvoiceTerms;
				if (invoiceTerms != null)
				{
					// The discount applies while DiscountExpiryDate is today or later; once that
					// date has passed it is 0.
					invoiceTerms.Discount = ((invoiceTerms.DiscountExpiryDate >= currentDate)
						? DiscountCalculator.Calculate(tBill.TotalAmount,
							Convert.ToDecimal(tBill.Terms.DiscountForEarlyPayment))
						: 0);
					invoiceTerms.DiscountForeign = isForeignAccount ? ((invoiceTerms.DiscountExpiryDate >= currentDate)
						? DiscountCalculator.Calculate(tBill.TotalAmountForeign.GetValueOrDefault(),
							Convert.ToDecimal(tBill.Terms.DiscountForEarlyPayment))
						: 0) : (decimal?)null;
				}

				// Derived classes attach their own line objects here, typically through BuildLine.
				MapLines(tBill, lineDtos);

				// The flag is set even when the bill has no payment entry in the lookup.
				tBill.LastPaymentDatePopulated = true;
				tBill.LastPaymentDate = lastPaymentDate.GetValueElseDefault(billDto.RecordId);

				return tBill;
			});
			return bills;
		}

		private int GetCount(DynamicQuery<BillQueryDto> filteredBillQuery, ApiAdapter adapter)
		{
			// With a layout type set, the filtered query is wrapped as a subquery and its rows are
			// counted.
			if (BillType.HasValue)
			{
				var countQuery = new QueryFactory().Create().From(filteredBillQuery).Select(Functions.CountRow());
				return (int) adapter.FetchScalar<int>(countQuery);
			}
			// Without a layout type, BusinessEvent rows of Bill type are counted, combined with
			// the OData predicate when there is one.
			var isBillTypePredicate = BusinessEventFields.Type == (int) HuxleyBillEventType.Bill;
			var countPredicate = ODataPredicate == null ? isBillTypePredicate : isBillTypePredicate.And(ODataPredicate);
			return (int) adapter.GetScalar(BusinessEventFields.RecordId, null, AggregateFunction.Count, countPredicate);
		}

		private static IPredicate RestrictTo(ICollection<int> billIds)
		{
			// Up to 2000 ids become an IN list. More than that become a BETWEEN on the smallest
			// and largest id, which can admit ids outside the page; the filter predicate is
			// combined with it in the line and payment queries. For example, 2500 ids from 10 to
			// 9000 give BETWEEN 10 AND 9000. An empty list gives null.
			const int sqlMaxQueryValues = 2000;
			if (billIds.Count == 0)
			{
				return null;
			}

			if (billIds.Count <= sqlMaxQueryValues)
			{
				return new FieldCompareRangePredicate(BusinessEventFields.RecordId, false, billIds.ToArray());
			}

			return new FieldBetweenPredicate(BusinessEventFields.RecordId, billIds.Min(), billIds.Max());
		}

		private decimal GetSubTotal(IEnumerable<BillLineQueryDto> lines, bool isTaxInclusive)
		{
			// Miscellaneous-layout (freight), comment and heading lines are left out of the
			// subtotal.
			return lines.Where(line => line.Type != (int) HuxleyBillLineType.MiscellaneousLayout
			                           && line.Type != (int) HuxleyBillLineType.Comment
			                           && line.Type != (int) HuxleyBillLineType.Heading).Sum(line => GetLineTotal(line, isTaxInclusive));
		}

		private decimal? GetSubTotalForeign(IEnumerable<BillLineQueryDto> lines, bool isTaxInclusive)
		{
			// Foreign subtotal, using the same line exclusions as GetSubTotal.
			return lines.Where(line => line.Type != (int)HuxleyBillLineType.MiscellaneousLayout
			                           && line.Type != (int)HuxleyBillLineType.Comment
			                           && line.Type != (int)HuxleyBillLineType.Heading).Sum(line => GetLineTotalForeign(line, isTaxInclusive));
		}

		/// <summary>
		/// Some bill types have additional properties and links so can be overridden here
		/// </summary>
		protected virtual TBillLine BuildLine(BillLineQueryDto eventLine, bool isTaxInclusive)
		{
			// JobLinks is indexed here but is not assigned in this class, so a derived class has
			// to fill it before lines are built.
			var line = new TBillLine
			{
				RowID = eventLine.LineRecordId,
				RowVersion = eventLine.ChangeCtr.ToLong(),
				Type = GetInvoiceLineType((HuxleyBillLineType) eventLine.Type),
				Description = eventLine.Description,
				Total = GetLineTotal(eventLine, isTaxInclusive),
				Job = JobLinks[eventLine.JobId.GetValueOrDefault()],
				TaxCode = TaxCodeLinks[eventLine.TaxCodeId.GetValueOrDefault()].TaxCodeLink
			};
			return line;
		}

		protected virtual TBillLine BuildLine(BillLineQueryDto eventLine, bool isTaxInclusive, bool isForeign)
		{
			var line = BuildLine(eventLine, isTaxInclusive);
			// TotalForeign stays null for bills in the local currency.
			line.TotalForeign = isForeign == false ? (decimal?)null : GetLineTotalForeign(eventLine, isTaxInclusive);
			return line;

		}

		private decimal GetLineTotal(BillLineQueryDto lineEntity, bool isTaxInclusive)
		{
			// Non-value lines total 0, which keeps BuildLine consistent with the subtotal
			// exclusions.
			if (lineEntity.Type == (int) HuxleyBillLineType.MiscellaneousLayout
				|| lineEntity.Type == (int) HuxleyBillLineType.Comment
				|| lineEntity.Type == (int) HuxleyBillLineType.Heading)
				return 0;

			// The line's tax code type from the lookup is passed along with the inclusive flag, so
			// the line total depends on which tax codes are loaded.
			var total = LineCalculationHelper.CalculateLineTotal(lineEntity.Amount.GetValueOrDefault(),
				lineEntity.TaxAmount.GetValueOrDefault(), isTaxInclusive,
				TaxCodeLinks[lineEntity.TaxCodeId.GetValueOrDefault()].TaxCodeType);

			return total;
		}

		public decimal GetLineTotalForeign(BillLineQueryDto lineEntity, bool isTaxInclusive)
		{
			if (lineEntity.Type == (int)HuxleyBillLineType.MiscellaneousLayout
			    || lineEntity.Type == (int)HuxleyBillLineType.Comment
			    || lineEntity.Type == (int)HuxleyBillLineType.Heading)
				return 0;

			// Same calculation as GetLineTotal, but on the foreign amount and foreign tax.
			var total = LineCalculationHelper.CalculateLineTotal(lineEntity.AmountForeign.GetValueOrDefault(),
				lineEntity.TaxAmountForeign.GetValueOrDefault(), isTaxInclusive,
				TaxCodeLinks[lineEntity.TaxCodeId.GetValueOrDefault()].TaxCodeType);

			return total;
		}

		private static InvoiceLineType GetInvoiceLineType(HuxleyBillLineType lineType)
		{
			// Service, Item, Miscellaneous and Professional all map to Regular.
			switch (lineType)
			{
				case HuxleyBillLineType.Service:
				case HuxleyBillLineType.Item:
				case HuxleyBillLineType.Miscellaneous:
				case HuxleyBillLineType.Professional:
					return InvoiceLineType.Regular;
				case HuxleyBillLineType.Header:
					return InvoiceLineType.Header;
				case HuxleyBillLineType.SubTotal:
					return InvoiceLineType.Subtotal;
				default:
					// Any other type, such as MiscellaneousLayout or Comment, yields -1 cast to
					// InvoiceLineType.
					return (InvoiceLineType) (-1);
			}
		}

		#endregion

		#region Line Relations Joins
		protected abstract void MapLines(TBill bill, IList<BillLineQueryDto> lines);

		protected abstract BillLayoutType? BillType { get; }
		#endregion

		#endregion
	}
}

/*
 * Turns credit-settlement business events into API CreditSettlement objects. The static
 * constructor registers, in the shared PropertyMapCache, which database field backs each OData
 * property path, and which join is needed when the field lives on a related table. GetEntities
 * runs the header and line queries with the same filter predicate inside one adapter and also
 * loads currency links. It then assembles each settlement, attaching its lines in LineNumber
 * order. GetSingleEntityPredicate supplies the filter used to look up one settlement by UID.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	using AdapterLinkHelpers = Version2.Dto.AdapterLinkHelpers;
	internal partial class CreditSettlementRepositoryQueryHelperEx : QueryHelperEx<CreditSettlement>
	{
		const BusinessEventOfType BusinessEventType = BusinessEventOfType.CreditSettlement;

		/// <summary>
		/// Aliases let a table be joined again under its own name, for example BusinessEvent joined
		/// to itself to reach the invoice being credited.
		/// </summary>
		const string AliasSaleEvent = "alias_saleEvent";
		const string AliasSaleOrder = "alias_saleOrder";
		const string AliasCustomer = "alias_customer";
		const string AliasSaleOrderLine = "alias_saleOrderLine";
		const string AliasSaleEventLine = "alias_saleEventLine";

        static CreditSettlementRepositoryQueryHelperEx()
		{ 
			// for single table entities
			PropertyMapCache[GetFullODataPropertyPathName<CreditSettlement, Guid>(i => i.UID)] = new PropertyMapEntry(BusinessEventFields.Uid);
			// The API's Number is stored in the event's Description column.
			PropertyMapCache[GetFullODataPropertyPathName<CreditSettlement, string>(i => i.Number)] = new PropertyMapEntry(BusinessEventFields.Description);
			PropertyMapCache[GetFullODataPropertyPathName<CreditSettlement, DateTime>(i => i.Date)] = new PropertyMapEntry(BusinessEventFields.DateOccurred);
			PropertyMapCache[GetFullODataPropertyPathName<CreditSettlement, decimal>(i => i.CreditAmount)] = new PropertyMapEntry(BusinessEventFields.CachedAmount);

			// for related entities
			PropertyMapCache[GetFullODataPropertyPathName<CreditSettlement, Guid>(i => i.CreditFromInvoice.UID)] = new PropertyMapEntry(BusinessEventFields.Uid.SetObjectAlias(AliasSaleEvent),
				(factory, query) => query.LeftJoin(factory.BusinessEvent.As(AliasSaleEvent)).On(BusinessEventFields.SaleEventId == BusinessEventFields.RecordId.SetObjectAlias(AliasSaleEvent)));
			// Customer UID and DisplayID use the same alias and the same join on CardId, so they
			// resolve against the same Card row.
			PropertyMapCache[GetFullODataPropertyPathName<CreditSettlement, Guid>(i => i.Customer.UID)] = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasCustomer),
                (factory, query) => query.LeftJoin(factory.Card.As(AliasCustomer)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCustomer)));
			PropertyMapCache[GetFullODataPropertyPathName<CreditSettlement, string>(i => i.Customer.DisplayID)] = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasCustomer),
				(factory, query) => query.LeftJoin(factory.Card.As(AliasCustomer)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCustomer)));
		}

		/// <summary>
		/// Only forwards the request log writer to the base class.
		/// </summary>
		public CreditSettlementRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
		{

		}

		protected override IEnumerable<CreditSettlement> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
		{
			Dictionary<int, List<CreditSettlementLineDto>> lines;
			Dictionary<int, CurrencyLink> currencyLinks;
			Dictionary<int, CreditSettlementDto> headers;
			// ToDictionary and ToList materialize every result before the adapter is disposed, so
			// the data outlives the using block.
			using (var uow = new ApiAdapter(apiCompanyFile))
			{
				// Headers are keyed by RecordId, and ToDictionary throws if two rows share one.
				headers = uow.FetchQuery(CreditSettlementsQuery(filterPredicate)).ToDictionary(i => i.RecordId);
				// Lines are grouped under the RecordId of their parent settlement, which matches
				// the header key.
				lines = uow.FetchQuery(CreditSettlementLinesQuery(filterPredicate)).GroupBy(l => l.RecordId).ToDictionary(g => g.Key, g => g.ToList());
				currencyLinks = AdapterLinkHelpers.GetCurrencyLinks(uow);
			}

			// A settlement with no matching lines gets an empty list rather than a failed lookup.
			Func<int, List<CreditSettlementLineDto>> fetchLines = i => lines.ContainsKey(i) ? lines[i] : new List<CreditSettlementLineDto>();

			// The projection is lazy and runs when the caller enumerates it, but it reads only the
			// data fetched above.
			return headers.Select(cs => new Tuple<CreditSettlementDto, List<CreditSettlementLineDto>>(cs.Value, fetchLines(cs.Key)))
				.Select(entry =>
				{
					var cs = entry.Item1;
					var lineDtos = entry.Item2;
					// A null CachedAmount becomes 0, a missing SaleEventUID leaves
					// CreditFromInvoice null, and a missing ForeignCurrencyId leaves
					// ForeignCurrency null.
					return new CreditSettlement
					{
						UID = cs.UID,
						RowVersion = cs.ChangeCtr.ToLong(),
						Number = cs.Description,
						Date = cs.DateOccurred,
						CreditAmount = cs.CachedAmount.GetValueOrDefault(),
						Memo = cs.Memo,
						CreditFromInvoice = cs.SaleEventUID.Maybe<object, InvoiceLink>(_ => new InvoiceLink { UID = cs.SaleEventUID.GetValueOrDefault(), Number = cs.SaleEventDescription }, null),
						Customer = cs.ContactLinkDto.ConvertToCardLink<CustomerLink>(),
						ForeignCurrency = cs.ForeignCurrencyId.HasValue ? currencyLinks[cs.ForeignCurrencyId.Value] : null,
						Lines = lineDtos
							.OrderBy(dto => dto.LineNumber)
							.Select(csLine =>
							{
								// The line type decides which UID and description fill Sale; an
								// Invoice line uses the invoice fields, an Order line the order
								// fields, and any other type leaves Sale null.
								var type = csLine.ConvertToCreditSettlementLineType();
								var sale = type switch
								{
									CreditSettlementLineType.Invoice => new SaleLink { UID = csLine.InvoiceUID.GetValueOrDefault(), Number = csLine.InvoiceDescription },
									CreditSettlementLineType.Order => new SaleLink { UID = csLine.OrderUID.GetValueOrDefault(), Number = csLine.OrderDescription },
									_ => null as SaleLink
								};
								return new CreditSettlementLine
								{
									Type = type,
									AmountApplied = csLine.Amount,
									Sale = sale,
								};
							})
							.ToList(),
					};
				});
		}

		/// <summary>
		/// Matches a single settlement by its UID.
		/// </summary>
		protected override IPredicate GetSingleEntityPredicate(Guid id)
		{
			return BusinessEventFields.Uid == id;
		}
	}
}

/*
 * Maps OData filter paths for debit refunds onto ORM fields and turns fetched rows into
 * DebitRefund contract objects. The static constructor fills the shared PropertyMapCache once for
 * the type. The account filter brings its own left join, while the supplier and bill filters use
 * aliased fields. GetEntities runs the query and loads account and currency lookups in one adapter
 * scope, then compares each row's account with the undeposited-funds account to set DepositTo.
 * GetSingleEntityPredicate matches one business event by UID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	internal partial class DebitRefundRepositoryQueryHelperEx
		: QueryHelperEx<DebitRefund>
	{
		private const BusinessEventOfType BusinessEventType = BusinessEventOfType.DebitRefund;

		/// <summary>
		/// The supplier and bill filters carry these aliases so that they bind to a second card or
		/// business event instance, not the refund's own row. The query being filtered must use the
		/// same alias strings.
		/// </summary>
		private const string AliasSupplier = "alias_supplier";
		private const string AliasBill = "alias_bill";

		/// <summary>
		/// Keyed by account record id and replaced on each GetEntities call; the returned sequence
		/// reads it when it is enumerated.
		/// </summary>
		private Dictionary<int, AccountLink> AccountLinks { get; set; }

		public DebitRefundRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
		{
		}

		static DebitRefundRepositoryQueryHelperEx()
		{
			// QUERY MAPPINGS
			PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.UID)] = new PropertyMapEntry(BusinessEventFields.Uid);
			PropertyMapCache[GetFullODataPropertyPathName<string>(i => i.Number)] = new PropertyMapEntry(BusinessEventFields.Description);
			PropertyMapCache[GetFullODataPropertyPathName<DateTime>(i => i.Date)] = new PropertyMapEntry(BusinessEventFields.DateOccurred);
			PropertyMapCache[GetFullODataPropertyPathName<decimal>(i => i.Amount)] = new PropertyMapEntry(BusinessEventFields.CachedAmount);

			// The join is added only when a filter uses the account UID, so other filters avoid
			// the extra table.
			PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Account.UID)] = new PropertyMapEntry
			(
				AccountFields.Uid,
				(factory, query) => query.LeftJoin(factory.Account).On(BusinessEventFields.AccountId == AccountFields.RecordId)
			);

			PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Supplier.UID)] = new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasSupplier));
			PropertyMapCache[GetFullODataPropertyPathName<string>(i => i.Supplier.DisplayID)] = new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasSupplier));

			// This is the same Uid field as the refund's own UID mapping, told apart only by the
			// bill alias.
			PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Bill.UID)] = new PropertyMapEntry(BusinessEventFields.Uid.SetObjectAlias(AliasBill));
		}

		protected override IEnumerable<DebitRefund> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
		{
			IList<DebitRefundDto> dos;
			Dictionary<int, CurrencyLink> currencyLinks;

			// ToList materializes the rows before the adapter is disposed, so the deferred
			// projection below never touches a closed connection.
			using (var adapter = new ApiAdapter(apiCompanyFile))
			{
				dos = adapter
					.FetchQuery<DebitRefundDto>(CreditRefundsQuery(filterPredicate))
					.ToList();

				AccountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
				currencyLinks = AdapterLinkHelpers.GetCurrencyLinks(adapter);
			}

			var undepositedFundsId = new DefaultAccountHelper().GetUndepositedFundsAccountId(apiCompanyFile);

			// The projection is lazy, and the indexers on AccountLinks and currencyLinks throw if
			// a row's id has no matching link.
			return dos.Select
			(
				x => new DebitRefund
				{
					UID = x.UID,
					DepositTo = x.AccountID == undepositedFundsId ? DepositTo.UndepositedFunds : DepositTo.Account,
					RowVersion = x.ChangeCtr.ToLong(),
					Account = AccountLinks[x.AccountID],
					Bill = ((object)x.BillUID)
						.Maybe<object, BillLink>(_ => new BillLink { UID = x.BillUID.GetValueOrDefault(), Number = x.BillNumber }),
					Supplier = x
						.SupplierLink
						.ConvertToCardLink<SupplierLink>(),
					Number = x.Description,
					Date = x.Date,
					Amount = x.Amount,
					ForeignCurrency = x
						.ForeignCurrencyId
						.HasValue
						? currencyLinks[x.ForeignCurrencyId.Value]
						: null,
					Memo = x.Memo,
					PaymentMethod = x.PaymentMethod
				});
		}

		protected override IPredicate GetSingleEntityPredicate(Guid id)
		{
			return BusinessEventFields.Uid == id;
		}
	}
}

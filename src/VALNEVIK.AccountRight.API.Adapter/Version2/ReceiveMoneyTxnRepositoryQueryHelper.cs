/*
 * Maps OData filter paths for receive-money transactions onto business event columns and joins,
 * then loads the matching transactions with their lines and turns them into API contract objects.
 * The constructor fills the property map so that filtering on an account, contact, category or
 * currency field adds an inner join to that table under a fixed alias. GetEntities runs the header
 * query and the line query with the same filter, and loads account links, all in one adapter
 * session. It then builds each transaction. BuildReceiveMoneyLine reads the AccountLinks that
 * GetEntities stores, so AccountLinks must be set before any lines are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public partial class ReceiveMoneyTxnRepositoryQueryHelper : QueryHelperEx<ReceiveMoneyTxn>
	{
		private const int ReceiveMoneyEventType = 5;

		/// <summary>
		/// Replaced on each GetEntities call and read when both transactions and lines are built;
		/// an account id missing from it makes the lookup throw KeyNotFoundException.
		/// </summary>
		private Dictionary<int, AccountLink> AccountLinks { get; set; }

		/// <summary>
		/// Fixed aliases keep each joined table distinct, and the UID and DisplayID filters on
		/// Contact reuse the same card alias and join.
		/// </summary>
		private const string AliasCard = "alias_card";
		private const string AliasCategory = "alias_category";
		private const string AliasCurrency = "alias_currency";
		private const string AliasAccount = "alias_account";

		public ReceiveMoneyTxnRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
		{
			// UID and Date map straight to business event columns, so their entries carry no join.
			PropertyMapCache[GetFullODataPropertyPathName((ReceiveMoneyTxn i) => i.UID)] =
				new PropertyMapEntry(BusinessEventFields.Uid, false, false);

			// The join matches the event's AccountId to the aliased account's RecordId, so an
			// Account.UID filter compares against that account's Uid.
			PropertyMapCache[GetFullODataPropertyPathName((ReceiveMoneyTxn i) => i.Account.UID)] =
				new PropertyMapEntry(AccountFields.Uid.SetObjectAlias(AliasAccount), (factory, query) =>
					query.InnerJoin(factory.Account.As(AliasAccount))
						.On(BusinessEventFields.AccountId == AccountFields.RecordId.SetObjectAlias(AliasAccount)));

			PropertyMapCache[GetFullODataPropertyPathName((ReceiveMoneyTxn i) => i.Contact.UID)] =
				new PropertyMapEntry(CardFields.Uid.SetObjectAlias(AliasCard), (factory, query) =>

					query.InnerJoin(factory.Card.As(AliasCard))
						.On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCard)));

			// DisplayID is matched against the card's CardIdentifier column.
			PropertyMapCache[GetFullODataPropertyPathName((ReceiveMoneyTxn i) => i.Contact.DisplayID)] =
				new PropertyMapEntry(CardFields.CardIdentifier.SetObjectAlias(AliasCard), (factory, query) =>

					query.InnerJoin(factory.Card.As(AliasCard))
						.On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCard)));

			PropertyMapCache[GetFullODataPropertyPathName((ReceiveMoneyTxn i) => i.Category.UID)] =
				new PropertyMapEntry(CategoryFields.Uid.SetObjectAlias(AliasCategory), (factory, query) =>

					query.InnerJoin(factory.Category.As(AliasCategory))
						.On(BusinessEventFields.CategoryId == CategoryFields.RecordId.SetObjectAlias(AliasCategory)));

			// Because this is an inner join, transactions with no foreign currency never match a
			// ForeignCurrency.UID filter.
			PropertyMapCache[GetFullODataPropertyPathName((ReceiveMoneyTxn i) => i.ForeignCurrency.UID)] =
				new PropertyMapEntry(CurrencyFields.Uid.SetObjectAlias(AliasCurrency), (factory, query) =>

					query.InnerJoin(factory.Currency.As(AliasCurrency))
						.On(BusinessEventFields.ForeignCurrencyId == CurrencyFields.RecordId.SetObjectAlias(AliasCurrency)));

			PropertyMapCache[GetFullODataPropertyPathName((ReceiveMoneyTxn i) => i.Date)] =
				new PropertyMapEntry(BusinessEventFields.DateOccurred, false, false);
		}

		protected override IEnumerable<ReceiveMoneyTxn> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
		{
			Dictionary<int, List<ReceiveMoneyTxnLineDto>> receiveMoneylinesDto;
			Dictionary<int, ReceiveMoneyTxnDto> receiveMoneysDto;

			using (var apiAdapter = new ApiAdapter(apiCompanyFile))
			{
				// Headers are keyed by RecordID, and a repeated RecordID would make ToDictionary
				// throw.
				receiveMoneysDto = apiAdapter.FetchQuery(ReceiveMoneyQuery(filterPredicate))
					.ToDictionary(i => i.RecordID);

				// Lines are grouped by their parent ReceiveRecordID so each header finds its lines
				// with one lookup.
				receiveMoneylinesDto = apiAdapter.FetchQuery(ReceiveMoneyLineQuery(filterPredicate))
					.GroupBy(l => l.ReceiveRecordID)
					.ToDictionary(g => g.Key, g => g.ToList());

				// Account links are read inside the using block, while the adapter is still open.
				AccountLinks = apiAdapter.GetAccountLinks();
			}

			// Each header's AccountId is compared with this id: a match gives
			// DepositTo.UndepositedFunds, and any other account gives DepositTo.Account.
			var undepositedFundsAccountId = new DefaultAccountHelper().GetUndepositedFundsAccountId(apiCompanyFile);

			// A header with no lines gets an empty list, so it does not raise a missing-key error.
			Func<int, List<ReceiveMoneyTxnLineDto>> fetchLines =
				i => receiveMoneylinesDto.ContainsKey(i)
					? receiveMoneylinesDto[i]
					: new List<ReceiveMoneyTxnLineDto>();

			// The projection is lazy and runs only when the caller enumerates it, after the
			// adapter is disposed, so it uses only the in-memory dictionaries.
			return receiveMoneysDto
				.Select(kv => new Tuple<ReceiveMoneyTxnDto, List<ReceiveMoneyTxnLineDto>>(kv.Value, fetchLines(kv.Key)))
				.Select(i =>
				{
					var recvMoneyDto = i.Item1;
					var lines = i.Item2;

					// AmountReceived adds the cached tax to the cached amount, so a tax of 10 and
					// an amount of 100 give 110; a null IsTaxInclusive counts as false for both
					// the header and its lines.
					return new ReceiveMoneyTxn
					{
						UID = recvMoneyDto.UID,
						DepositTo = recvMoneyDto.AccountId == undepositedFundsAccountId
							? DepositTo.UndepositedFunds
							: DepositTo.Account,
						RowVersion = recvMoneyDto.ChangeCtr.ToLong(),
						Contact = recvMoneyDto.Contact.ConvertToContactLink(),
						Account = AccountLinks[recvMoneyDto.AccountId],
						ReceiptNumber = recvMoneyDto.ReceiptNumber,
						Date = recvMoneyDto.Date,
						PaymentMethod = recvMoneyDto.PaymentMethod,
						Memo = recvMoneyDto.Memo,
						IsTaxInclusive = recvMoneyDto.IsTaxInclusive ?? false,
						Category = CreateCategoryLink(recvMoneyDto.Category),
						ForeignCurrency = CreateCurrencyLink(recvMoneyDto.Currency),
						TotalTax = recvMoneyDto.CachedTaxAmount,
						AmountReceived = recvMoneyDto.CachedTaxAmount + recvMoneyDto.CachedAmount,
						Lines = BuildReceiveMoneyLine(lines, recvMoneyDto.IsTaxInclusive ?? false).ToList()
					};
				});
		}

		/// <summary>
		/// When the header is tax inclusive, each line amount has its tax added: an amount of 100
		/// with a tax of 10 becomes 110, and a null tax adds 0. Every line's AccountId must be
		/// present in AccountLinks.
		/// </summary>
		public IEnumerable<ReceiveMoneyTxnLine> BuildReceiveMoneyLine(IEnumerable<ReceiveMoneyTxnLineDto> receiveMoneyLineDtos, bool isTaxInclusive)
		{
			return receiveMoneyLineDtos.Select(line => new ReceiveMoneyTxnLine
			{
				RowID = line.RowID,
				RowVersion = line.ChangeCtr.ToLong(),
				Account = AccountLinks[line.AccountId],
				Job = CreateJobLink(line),
				TaxCode = CreateTaxCodeLink(line),
				Amount = isTaxInclusive
					? line.Amount + (line.TaxAmount ?? 0)
					: line.Amount,
				Memo = line.Memo,
				UnitCount = line.UnitCount
			});
		}

		/// <summary>
		/// Returns null when there is no category or it has no Uid, so the transaction carries no
		/// link instead of an empty one.
		/// </summary>
		private static CategoryLink CreateCategoryLink(CategoryLinkQueryDto linkQueryDto)
		{
			if (linkQueryDto == null || !linkQueryDto.Uid.HasValue)
			{
				return null;
			}
			return new CategoryLink
			{
				DisplayID = linkQueryDto.DisplayID,
				UID = linkQueryDto.Uid.Value,
				Name = linkQueryDto.Name
			};
		}

		/// <summary>
		/// Returns null under the same rule as categories: no DTO or no Uid means no link.
		/// </summary>
		private static CurrencyLink CreateCurrencyLink(CurrencyLinkQueryDto linkDto)
		{
			if (linkDto == null || !linkDto.Uid.HasValue)
			{
				return null;
			}

			return new CurrencyLink
			{
				UID = linkDto.Uid.Value,
				Name = linkDto.Name,
				Code = linkDto.Code
			};
		}

		/// <summary>
		/// A job link is built only when the line has a job UID; otherwise it is null.
		/// </summary>
		private static JobLink CreateJobLink(ReceiveMoneyTxnLineDto lineDto)
		{
			if (lineDto.JobUid.HasValue)
			{
				return new JobLink
				{
					Name = lineDto.JobName,
					Number = lineDto.JobNumber,
					UID = lineDto.JobUid.Value
				};
			}
			return null;
		}

		/// <summary>
		/// Unlike the other links, a tax code link is always created, even when its fields are
		/// empty.
		/// </summary>
		private static TaxCodeLink CreateTaxCodeLink(ReceiveMoneyTxnLineDto lineDto)
		{
			return new TaxCodeLink { Code = lineDto.TaxCodeCode, UID = lineDto.TaxCodeUid };
		}

		/// <summary>
		/// A single transaction is looked up by its business event Uid.
		/// </summary>
		protected override IPredicate GetSingleEntityPredicate(Guid id)
		{
			return BusinessEventFields.Uid == id;
		}
	}
}

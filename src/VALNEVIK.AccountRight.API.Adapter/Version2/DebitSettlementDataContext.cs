/*
 * Bundles the lookups a debit settlement command needs, as delegates bound to one company file and
 * command context. Bill and order UIDs are collected once, from the settlement lines and the
 * debit-from bill. The batch fetches over those arrays are wrapped in Memoize. The per-UID lookups
 * (balance, bill id, card, order) always pass the same array and pick one entry from the batch
 * result. The foreign-currency checks call the payment helper directly on every invocation.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using BillBalance = VALNEVIK.AccountRight.API.Adapter.Version2.Services.BillBalance;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	using CardType = VALNEVIK.Huxley.API.Entities.CardType;
	internal class DebitSettlementDataContext
	{
		public Func<Guid, int?> GetBillId { get; }
		public Func<Guid, decimal?> GetBillBalance { get; }
		public Func<Guid, CardLinkDto> GetCardByBusinessEventUid { get; }
		public Func<Guid, int?> GetOrderId { get; }
		public Func<Guid, PurchaseOrderWithBalanceDto> GetPurchaseOrderDtoByGuid { get; }
		public Func<Guid, bool> IsForeignDebitNote { get; }
		public Func<Guid, DebitSettlementLineType, bool> IsForeignPurchase { get; }

		private Func<Guid[], System.Collections.Generic.IDictionary<Guid, CardLinkDto>> GetBusinessEventCards { get; }

		private Func<Guid[], System.Collections.Generic.IEnumerable<BillBalance>> GetBillBalancesByGuid { get; }
		private Func<Guid[], System.Collections.Generic.IDictionary<Guid, PurchaseOrderWithBalanceDto>> GetPurchaseOrderDtos { get; }
		public Func<int?> GetCardId { get; private set; }

		public DebitSettlementDataContext(ApiCompanyFile apiCompanyFile, ICommandContext commandContext, DebitSettlement apiEntity)
		{
			// Union drops duplicates, so a bill that is both a line and the debit-from bill
			// appears once. Including the debit-from bill lets its balance and card be found too.
			var billUids = apiEntity
				.Lines
				.Where(line => line.Type == DebitSettlementLineType.Bill)
				.Select(line => line.Purchase.UID)
				.Union(new[] { apiEntity.DebitFromBill.UID })
				.ToArray();

			var orderUids = apiEntity
				.Lines
				.Where(line => line.Type == DebitSettlementLineType.Order)
				.Select(line => line.Purchase.UID)
				.ToArray();

			GetBillBalancesByGuid = Extensions.Memoize((Guid[] a) => commandContext.SupplierPaymentHelper.GetBillsBalances(apiCompanyFile, a));
			GetBusinessEventCards = Extensions.Memoize((Guid[] a) => commandContext.SurrogateKeyHelper.GetBusinessEventCards(apiCompanyFile, a));
			GetPurchaseOrderDtos = Extensions.Memoize((Guid[] a) => commandContext.SurrogateKeyHelper.GetPurchaseOrderDtos(apiCompanyFile, a));

			// SingleOrDefault throws if two balances share a UID. It yields null when the UID is
			// not among billUids.
			GetBillBalance = ((Guid uid) => GetBillBalancesByGuid(billUids).SingleOrDefault(tuple => tuple.BillUid == uid)?.BalanceDue);
			GetBillId = ((Guid uid) => GetBillBalancesByGuid(billUids).SingleOrDefault(tuple => tuple.BillUid == uid)?.BillId);
			GetCardByBusinessEventUid = ((Guid uid) =>
			{
				// When the UID is missing, TryGetValue leaves business as null, which is returned
				// as is.
				GetBusinessEventCards(billUids).TryGetValue(uid, out var business);
				return business;
			});
			GetCardId = Extensions.Memoize<int?>(() => apiEntity.Supplier.Maybe(s => commandContext.SurrogateKeyHelper.GetCardId(apiCompanyFile, s.UID, s.DisplayID, CardType.Supplier)));
			// The lambda reads GetPurchaseOrderDtoByGuid when it is called, so assigning that
			// property on the next statement is in time.
			GetOrderId = (uid => GetPurchaseOrderDtoByGuid(uid).Maybe(c => c.RecordId));
			GetPurchaseOrderDtoByGuid = ((Guid uid) =>
			{
				GetPurchaseOrderDtos(orderUids).TryGetValue(uid, out var orderDto);
				return orderDto;
			});

			// These checks take a single UID and are not batched or memoized.
			IsForeignPurchase = ((Guid guid, DebitSettlementLineType lineType) => commandContext.SupplierPaymentHelper.IsForeignPurchase(apiCompanyFile, guid, lineType));
			IsForeignDebitNote = ((Guid guid) => commandContext.SupplierPaymentHelper.IsForeignDebitNote(apiCompanyFile, guid));
		}
	}
}

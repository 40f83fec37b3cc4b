/*
 * Finds the business events tied to customer payments: the receive payments and customer refunds
 * themselves, the receipts and spends recorded against them, the sales they pay and the originals
 * of credited sales. The links followed are PaymentEventId and TransactionUid on events,
 * SaleEventId and DepositedEventId on lines, and OriginalSaleEventId. The two
 * GetAllPaymentRelatedEvents methods only build a filter for the payments and hand it to
 * GetPaymentRelatedEvents, which fetches the payments, then their surcharges and merchant fees,
 * then removes whatever a deposit already takes in. Each query opens and disposes its own
 * ApiAdapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public partial class CustomerPaymentHelper
    {
        /// <summary>
        /// Alias for the second copy of the business event table in the self join of
        /// GetOriginalSaleIdsByCreditSales; the original sale's fields are read through it.
        /// </summary>
        private const string AliasOriginalSale = "alias_originalSale";

        /// <summary>
        /// Key fields of one event row; Type holds the raw integer and is compared with casts of
        /// BusinessEventOfType.
        /// </summary>
        private class EventKeyDto
        {
            public int RecordId { get; set; }
            public Guid? Uid { get; set; }
            public int Type { get; set; }
        }

        /// <summary>
        /// Parent event of a line and the event the line links to; it serves both the sale link
        /// (SaleEventId) and the deposit link (DepositedEventId).
        /// </summary>
        private class EventLineLinkDto
        {
            public int ParentId { get; set; }
            public int? LinkedEventId { get; set; }
        }

        /// <summary>
        /// The surcharges (cash receipts) and merchant fees (cash payments) recorded with the given receive payments or pay refunds
        /// (their PaymentEventId) into the given account.
        /// </summary>
        public Tuple<IEnumerable<CashReceiptEvent>, IEnumerable<CashPaymentEvent>> GetSurchargesAndMerchantFeesByPayments(ApiCompanyFile companyFile, int accountId, int[] paymentIds)
        {
            if (paymentIds == null || paymentIds.Length == 0)
            {
                return Tuple.Create(Enumerable.Empty<CashReceiptEvent>(), Enumerable.Empty<CashPaymentEvent>());
            }

            // The three predicates are ANDed, so only receipts and spends in the given account are
            // read, ordered by record id; the split below keeps that order in both lists.
            var events = FetchBusinessEvents(companyFile,
                BusinessEventFields.PaymentEventId.In(paymentIds.Distinct().ToArray()),
                BusinessEventFields.AccountId == accountId,
                BusinessEventFields.Type.In((int)BusinessEventOfType.Receipt, (int)BusinessEventOfType.Spend));

            return Tuple.Create<IEnumerable<CashReceiptEvent>, IEnumerable<CashPaymentEvent>>(
                events.Where(e => e.Type == (int)BusinessEventOfType.Receipt).Select(e => new CashReceiptEvent(e)).ToList(),
                events.Where(e => e.Type == (int)BusinessEventOfType.Spend).Select(e => new CashPaymentEvent(e)).ToList());
        }

        /// <summary>
        /// The online payments (receive payments with a payment provider's transaction) that pay any of the given sales: UID and id of each.
        /// </summary>
        public Dictionary<Guid, int> GetOnlinePaymentIdsBySales(ApiCompanyFile companyFile, int[] saleEventIds)
        {
            if (saleEventIds == null || saleEventIds.Length == 0)
            {
                return new Dictionary<Guid, int>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var factory = new QueryFactory();
                // The inner join gives one row per line of a matching payment, so a payment that
                // pays two of the sales comes back twice and ToIdsByUid removes the repeat;
                // payments without lines cannot match.
                var query = factory.Create()
                    .From(factory.BusinessEvent
                        .InnerJoin(factory.BusinessEventLine)
                        .On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId))
                    .Select(() => new EventKeyDto
                    {
                        RecordId = BusinessEventFields.RecordId.ToValue<int>(),
                        Uid = BusinessEventFields.Uid.ToValue<Guid?>(),
                        Type = BusinessEventFields.Type.ToValue<int>()
                    })
                    .Where(BusinessEventFields.Type == (int)BusinessEventOfType.ReceivePayment)
                    .AndWhere(BusinessEventFields.TransactionUid.IsNotNull())
                    .AndWhere(BusinessEventLineFields.SaleEventId.In(saleEventIds.Distinct().ToArray()));

                return ToIdsByUid(adapter.FetchQuery(query));
            }
        }

        /// <summary>
        /// The sales that the given credit sales credit (their OriginalSaleEventId): UID and id of each.
        /// </summary>
        public Dictionary<Guid, int> GetOriginalSaleIdsByCreditSales(ApiCompanyFile companyFile, int[] saleEventIds)
        {
            if (saleEventIds == null || saleEventIds.Length == 0)
            {
                return new Dictionary<Guid, int>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var factory = new QueryFactory();
                // The plain table is the credit sale from the given ids and the aliased table the
                // sale its OriginalSaleEventId points to; both must be of the Invoice type, and
                // only the aliased side's fields are selected. Several credit sales of one
                // original give repeated rows, which ToIdsByUid merges.
                var query = factory.Create()
                    .From(factory.BusinessEvent
                        .InnerJoin(factory.BusinessEvent.As(AliasOriginalSale))
                        .On(BusinessEventFields.OriginalSaleEventId == BusinessEventFields.RecordId.SetObjectAlias(AliasOriginalSale)))
                    .Select(() => new EventKeyDto
                    {
                        RecordId = BusinessEventFields.RecordId.SetObjectAlias(AliasOriginalSale).ToValue<int>(),
                        Uid = BusinessEventFields.Uid.SetObjectAlias(AliasOriginalSale).ToValue<Guid?>(),
                        Type = BusinessEventFields.Type.SetObjectAlias(AliasOriginalSale).ToValue<int>()
                    })
                    .Where(BusinessEventFields.RecordId.In(saleEventIds.Distinct().ToArray()))
                    .AndWhere(BusinessEventFields.Type == (int)BusinessEventOfType.Invoice)
                    .AndWhere(BusinessEventFields.Type.SetObjectAlias(AliasOriginalSale) == (int)BusinessEventOfType.Invoice);

                return ToIdsByUid(adapter.FetchQuery(query));
            }
        }

        /// <summary>
        /// The ids of the cash receipts and of the cash payments recorded with the given receive payments (their PaymentEventId).
        /// </summary>
        public Tuple<IEnumerable<int>, IEnumerable<int>> GetCashReceiptIdsAndCashPaymentIdsByPaymentIds(ApiCompanyFile contextApiCompanyFile, int[] paymentIds)
        {
            if (paymentIds == null || paymentIds.Length == 0)
            {
                return Tuple.Create(Enumerable.Empty<int>(), Enumerable.Empty<int>());
            }

            using (var adapter = new ApiAdapter(contextApiCompanyFile))
            {
                // Unlike GetSurchargesAndMerchantFeesByPayments, this query has no account
                // condition, so receipts and spends in any account are returned.
                var query = new QueryFactory().Create()
                    .Select(() => new EventKeyDto
                    {
                        RecordId = BusinessEventFields.RecordId.ToValue<int>(),
                        Uid = BusinessEventFields.Uid.ToValue<Guid?>(),
                        Type = BusinessEventFields.Type.ToValue<int>()
                    })
                    .Where(BusinessEventFields.PaymentEventId.In(paymentIds.Distinct().ToArray()))
                    .AndWhere(BusinessEventFields.Type.In((int)BusinessEventOfType.Receipt, (int)BusinessEventOfType.Spend));

                var events = adapter.FetchQuery(query);
                return Tuple.Create<IEnumerable<int>, IEnumerable<int>>(
                    events.Where(e => e.Type == (int)BusinessEventOfType.Receipt).Select(e => e.RecordId).Distinct().ToList(),
                    events.Where(e => e.Type == (int)BusinessEventOfType.Spend).Select(e => e.RecordId).Distinct().ToList());
            }
        }

        /// <summary>
        /// The receive payments and pay refunds into the given account whose payment provider's transaction is one of the given UIDs,
        /// with their surcharges and merchant fees; events already deposited are left out.
        /// </summary>
        public (IEnumerable<ReceivePaymentEvent> ReceivePaymentEvents, IEnumerable<PayRefundEvent> PayRefundEvents,
            IList<CashReceiptEvent> CashReceiptEvents, IList<CashPaymentEvent> CashPaymentEvents)
            GetAllPaymentRelatedEventsByTransactionUids(ApiCompanyFile companyFile, int accountId, Guid[] transactionUids)
        {
            // Null is treated as an empty array; Guid.Empty and repeats are removed, and when
            // nothing is left no query is run.
            var uids = (transactionUids ?? new Guid[0]).Where(uid => uid != Guid.Empty).Distinct().ToArray();
            if (uids.Length == 0)
            {
                return EmptyPaymentRelatedEvents();
            }

            return GetPaymentRelatedEvents(companyFile, accountId, BusinessEventFields.TransactionUid.In(uids));
        }

        /// <summary>
        /// The receive payments and pay refunds into the given account that pay or refund any of the given sales (a line's SaleEventId),
        /// with their surcharges and merchant fees; events already deposited are left out.
        /// </summary>
        public (IEnumerable<ReceivePaymentEvent> ReceivePaymentEvents, IEnumerable<PayRefundEvent> PayRefundEvents,
            IList<CashReceiptEvent> CashReceiptEvents, IList<CashPaymentEvent> CashPaymentEvents)
            GetAllPaymentRelatedEventsBySales(ApiCompanyFile companyFile, int accountId, int[] saleEventIds)
        {
            if (saleEventIds == null || saleEventIds.Length == 0)
            {
                return EmptyPaymentRelatedEvents();
            }

            List<EventLineLinkDto> saleLines;
            using (var adapter = new ApiAdapter(companyFile))
            {
                // Lines of any event type that point at one of the sales are read; their parents
                // are only candidates, and GetPaymentRelatedEvents later keeps just the receive
                // payments and customer refunds in the account.
                var query = new QueryFactory().Create()
                    .Select(() => new EventLineLinkDto
                    {
                        ParentId = BusinessEventLineFields.ParentId.ToValue<int>(),
                        LinkedEventId = BusinessEventLineFields.SaleEventId.ToValue<int?>()
                    })
                    .Where(BusinessEventLineFields.SaleEventId.In(saleEventIds.Distinct().ToArray()));
                saleLines = adapter.FetchQuery(query);
            }

            // Several lines of one payment may link to the sales; Distinct gives each parent id
            // once.
            var paymentIds = saleLines.Select(l => l.ParentId).Distinct().ToArray();
            // No line links to the sales, so no further query is needed.
            if (paymentIds.Length == 0)
            {
                return EmptyPaymentRelatedEvents();
            }

            return GetPaymentRelatedEvents(companyFile, accountId, BusinessEventFields.RecordId.In(paymentIds));
        }

        /// <summary>
        /// The steps run in this order because each uses the previous one's ids: the payments give
        /// the record ids for the surcharge and fee lookup, and all four sets are then checked
        /// against deposits in one query, so an event is dropped from whichever list holds it when
        /// a deposit line points at it.
        /// </summary>
        private (IEnumerable<ReceivePaymentEvent>, IEnumerable<PayRefundEvent>, IList<CashReceiptEvent>, IList<CashPaymentEvent>)
            GetPaymentRelatedEvents(ApiCompanyFile companyFile, int accountId, IPredicate paymentFilter)
        {
            // Payments outside the account or of other types are left out here, whatever the
            // caller's filter matched.
            var payments = FetchBusinessEvents(companyFile,
                paymentFilter,
                BusinessEventFields.AccountId == accountId,
                BusinessEventFields.Type.In((int)BusinessEventOfType.ReceivePayment, (int)BusinessEventOfType.CustomerRefund));

            var receivePayments = payments.Where(e => e.Type == (int)BusinessEventOfType.ReceivePayment).Select(e => new ReceivePaymentEvent(e)).ToList();
            // Each kind becomes its matching wrapper; since the query is limited to these two
            // types, every fetched payment lands in one of the two lists.
            var payRefunds = payments.Where(e => e.Type == (int)BusinessEventOfType.CustomerRefund).Select(e => new PayRefundEvent(e)).ToList();

            // When no payments were found the id array is empty and this returns empty lists
            // without a query.
            var fees = GetSurchargesAndMerchantFeesByPayments(companyFile, accountId, payments.Select(e => e.RecordId).ToArray());
            var surcharges = fees.Item1.ToList();
            var merchantFees = fees.Item2.ToList();

            var deposited = GetDepositedEventIds(companyFile,
                receivePayments.Select(e => e.RecordID)
                    .Concat(payRefunds.Select(e => e.RecordID))
                    .Concat(surcharges.Select(e => e.RecordID))
                    .Concat(merchantFees.Select(e => e.RecordID))
                    .ToArray());

            // Example: if a deposit line points at surcharge 42, that receipt is left out, while
            // the payment it belongs to stays unless a deposit line points at it too.
            return (receivePayments.Where(e => !deposited.Contains(e.RecordID)).ToList(),
                payRefunds.Where(e => !deposited.Contains(e.RecordID)).ToList(),
                surcharges.Where(e => !deposited.Contains(e.RecordID)).ToList(),
                merchantFees.Where(e => !deposited.Contains(e.RecordID)).ToList());
        }

        /// <summary>
        /// The ones among the given events that a bank deposit already takes in (a deposit line's DepositedEventId).
        /// </summary>
        private static HashSet<int> GetDepositedEventIds(ApiCompanyFile companyFile, int[] eventIds)
        {
            // The array passed from GetPaymentRelatedEvents is never null; an empty one returns an
            // empty set without a query.
            if (eventIds.Length == 0)
            {
                return new HashSet<int>();
            }

            using (var adapter = new ApiAdapter(companyFile))
            {
                var query = new QueryFactory().Create()
                    .Select(() => new EventLineLinkDto
                    {
                        ParentId = BusinessEventLineFields.ParentId.ToValue<int>(),
                        LinkedEventId = BusinessEventLineFields.DepositedEventId.ToValue<int?>()
                    })
                    .Where(BusinessEventLineFields.DepositedEventId.In(eventIds.Distinct().ToArray()));

                // The IN filter means every row's DepositedEventId is one of the given ids, and
                // the set removes repeats when several deposit lines take in the same event.
                return new HashSet<int>(adapter.FetchQuery(query).Select(l => l.LinkedEventId.GetValueOrDefault()));
            }
        }

        /// <summary>
        /// Builds an entity query on business events ordered by ascending record id, ANDing each
        /// predicate onto it; whole entities are fetched because the event wrappers above are made
        /// from them.
        /// </summary>
        private static List<BusinessEventEntity> FetchBusinessEvents(ApiCompanyFile companyFile, params IPredicate[] filters)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var query = new QueryFactory().BusinessEvent.OrderBy(BusinessEventFields.RecordId.Ascending());
                foreach (var filter in filters)
                {
                    query = query.AndWhere(filter);
                }

                return adapter.FetchQuery(query).ToList();
            }
        }

        /// <summary>
        /// Rows are first reduced to one per record id, then keyed by UID, a missing UID becoming
        /// Guid.Empty; two distinct records sharing a UID, or both lacking one, would make
        /// ToDictionary throw an ArgumentException.
        /// </summary>
        private static Dictionary<Guid, int> ToIdsByUid(IEnumerable<EventKeyDto> events)
        {
            return events
                .GroupBy(e => e.RecordId)
                .Select(g => g.First())
                .ToDictionary(e => e.Uid.GetValueOrDefault(), e => e.RecordId);
        }

        /// <summary>
        /// New lists on each call, so a caller may add to the IList members without affecting any
        /// other result.
        /// </summary>
        private static (IEnumerable<ReceivePaymentEvent>, IEnumerable<PayRefundEvent>, IList<CashReceiptEvent>, IList<CashPaymentEvent>) EmptyPaymentRelatedEvents()
        {
            return (new List<ReceivePaymentEvent>(), new List<PayRefundEvent>(), new List<CashReceiptEvent>(), new List<CashPaymentEvent>());
        }
    }
}

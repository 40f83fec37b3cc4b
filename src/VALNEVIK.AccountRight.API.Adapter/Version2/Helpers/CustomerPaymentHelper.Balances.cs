/*
 * Works out outstanding balances of sale events and sale orders from their stored amount columns,
 * and reads the UID and number of single events. GetBusinessEventAmounts is the shared query on
 * business events: GetInvoiceBalances, GetInvoiceBalancesByGuid, GetReceiveMoneyToPrint and
 * GetMerchantExpenseTransaction each call it with their own filter and shape its rows.
 * GetOrderBalances runs its own query on sale orders into the same DTO. Methods taking an id or
 * UID array return an empty result without querying when it is null or empty, and remove duplicate
 * ids before building the IN filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public partial class CustomerPaymentHelper
    {
        /// <summary>
        /// Row of stored amounts for one event or sale order, in local and foreign currency; Number
        /// is filled from the event's description column and stays null for sale orders.
        /// </summary>
        private class EventAmountsDto
        {
            public int RecordId { get; set; }
            public Guid? Uid { get; set; }
            public string Number { get; set; }
            public decimal? Amount { get; set; }
            public decimal? TaxAmount { get; set; }
            public decimal? AppliedAmount { get; set; }
            public decimal? AllocatedAmount { get; set; }
            public decimal? AmountForeign { get; set; }
            public decimal? TaxAmountForeign { get; set; }
            public decimal? AppliedAmountForeign { get; set; }
            public decimal? AllocatedAmountForeign { get; set; }

            // Balance due as the business event DTOs work it out: the rounded tax inclusive amount less what is applied net of allocations.
            public decimal Balance(bool foreign) => foreign
                ? decimal.Round(AmountForeign.GetValueOrDefault() + TaxAmountForeign.GetValueOrDefault(), 2) - (AppliedAmountForeign.GetValueOrDefault() - AllocatedAmountForeign.GetValueOrDefault())
                : decimal.Round(Amount.GetValueOrDefault() + TaxAmount.GetValueOrDefault(), 2) - (AppliedAmount.GetValueOrDefault() - AllocatedAmount.GetValueOrDefault());
        }

        /// <summary>
        /// Returns one row per business event matching the filter, with no type condition of its
        /// own, so the caller's filter alone decides which events are read; the rows are listed
        /// before the adapter is disposed.
        /// </summary>
        private static List<EventAmountsDto> GetBusinessEventAmounts(ApiCompanyFile companyFile, SD.LLBLGen.Pro.ORMSupportClasses.IPredicate filter)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var query = new QueryFactory().Create()
                    .Select(() => new EventAmountsDto
                    {
                        RecordId = BusinessEventFields.RecordId.ToValue<int>(),
                        Uid = BusinessEventFields.Uid.ToValue<Guid?>(),
                        Number = BusinessEventFields.Description.ToValue<string>(),
                        Amount = BusinessEventFields.CachedAmount.ToValue<decimal?>(),
                        TaxAmount = BusinessEventFields.CachedTaxAmount.ToValue<decimal?>(),
                        AppliedAmount = BusinessEventFields.AppliedAmount.ToValue<decimal?>(),
                        AllocatedAmount = BusinessEventFields.AllocatedAmount.ToValue<decimal?>(),
                        AmountForeign = BusinessEventFields.CachedAmountForeign.ToValue<decimal?>(),
                        TaxAmountForeign = BusinessEventFields.CachedTaxAmountForeign.ToValue<decimal?>(),
                        AppliedAmountForeign = BusinessEventFields.AppliedAmountForeign.ToValue<decimal?>(),
                        AllocatedAmountForeign = BusinessEventFields.AllocatedAmountForeign.ToValue<decimal?>()
                    })
                    .Where(filter);

                return adapter.FetchQuery(query).ToList();
            }
        }

        /// <summary>
        /// Balances of the open invoices among the given sale events; a closed invoice (nothing left to pay) is not returned.
        /// </summary>
        public IEnumerable<Tuple<Guid, decimal>> GetInvoiceBalances(ApiCompanyFile companyFile, int[] eventIds, bool foreign = false)
        {
            if (eventIds == null || eventIds.Length == 0)
            {
                return Enumerable.Empty<Tuple<Guid, decimal>>();
            }

            // Example in local currency: Amount 100.004 and TaxAmount 10.003 round to 110.01; with
            // 60 applied and 10 allocated the balance is 110.01 - (60 - 10) = 60.01. Null amounts
            // count as zero, and decimal.Round rounds a midpoint to the even digit. Rows whose
            // balance is exactly zero are dropped, negative ones kept, and an event without a UID
            // is keyed by Guid.Empty; ids not found yield no row.
            return GetBusinessEventAmounts(companyFile, BusinessEventFields.RecordId.In(eventIds.Distinct().ToArray()))
                .Select(e => Tuple.Create(e.Uid.GetValueOrDefault(), e.Balance(foreign)))
                .Where(t => t.Item2 != 0m)
                .ToList();
        }

        /// <summary>
        /// Unlike GetInvoiceBalances, this always uses local currency and keeps zero balances,
        /// pairing each UID with its record id; UIDs not found yield no entry.
        /// </summary>
        public IEnumerable<Tuple<KeyValuePair<Guid, int>, decimal>> GetInvoiceBalancesByGuid(ApiCompanyFile companyFile, Guid[] uids)
        {
            if (uids == null || uids.Length == 0)
            {
                return Enumerable.Empty<Tuple<KeyValuePair<Guid, int>, decimal>>();
            }

            return GetBusinessEventAmounts(companyFile, BusinessEventFields.Uid.In(uids.Distinct().ToArray()))
                .Select(e => Tuple.Create(new KeyValuePair<Guid, int>(e.Uid.GetValueOrDefault(), e.RecordId), e.Balance(false)))
                .ToList();
        }

        /// <summary>
        /// Balances of the given sale orders, worked out as the sale order DTOs do.
        /// </summary>
        public Dictionary<Guid, decimal> GetOrderBalances(ApiCompanyFile apiCompanyFile, int[] toArray, bool foreign = false)
        {
            if (toArray == null || toArray.Length == 0)
            {
                return new Dictionary<Guid, decimal>();
            }

            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var query = new QueryFactory().Create()
                    .Select(() => new EventAmountsDto
                    {
                        RecordId = SaleOrderFields.RecordId.ToValue<int>(),
                        Uid = SaleOrderFields.Uid.ToValue<Guid?>(),
                        Amount = SaleOrderFields.CachedAmount.ToValue<decimal?>(),
                        TaxAmount = SaleOrderFields.CachedTaxAmount.ToValue<decimal?>(),
                        AppliedAmount = SaleOrderFields.AppliedAmount.ToValue<decimal?>(),
                        AllocatedAmount = SaleOrderFields.AllocatedAmount.ToValue<decimal?>(),
                        AmountForeign = SaleOrderFields.CachedAmountForeign.ToValue<decimal?>(),
                        TaxAmountForeign = SaleOrderFields.CachedTaxAmountForeign.ToValue<decimal?>(),
                        AppliedAmountForeign = SaleOrderFields.AppliedAmountForeign.ToValue<decimal?>(),
                        AllocatedAmountForeign = SaleOrderFields.AllocatedAmountForeign.ToValue<decimal?>()
                    })
                    .Where(SaleOrderFields.RecordId.In(toArray.Distinct().ToArray()));

                // Rows are grouped by UID and the first of each group kept, so ToDictionary meets
                // no duplicate keys; orders without a UID share the Guid.Empty key and only one of
                // them is kept. The allocated amount is subtracted here, whereas
                // EventAmountsDto.Balance adds it back: with 110.01 due, 60 applied and 10
                // allocated this gives 40.01, where Balance gives 60.01.
                return adapter.FetchQuery(query)
                    .GroupBy(o => o.Uid.GetValueOrDefault())
                    .ToDictionary(
                        g => g.Key,
                        g =>
                        {
                            var o = g.First();
                            return foreign
                                ? decimal.Round(o.AmountForeign.GetValueOrDefault() + o.TaxAmountForeign.GetValueOrDefault(), 2) - o.AppliedAmountForeign.GetValueOrDefault() - o.AllocatedAmountForeign.GetValueOrDefault()
                                : decimal.Round(o.Amount.GetValueOrDefault() + o.TaxAmount.GetValueOrDefault(), 2) - o.AppliedAmount.GetValueOrDefault() - o.AllocatedAmount.GetValueOrDefault();
                        });
            }
        }

        /// <summary>
        /// The receive money transaction (cash receipt event) to print: its UID and number.
        /// </summary>
        public IEnumerable<ReceiveMoneyDto> GetReceiveMoneyToPrint(ApiCompanyFile companyFile, int eventId)
        {
            // Filtering on one record id gives at most one row, so the list is empty when no such
            // event exists; the number read is the event's description column.
            return GetBusinessEventAmounts(companyFile, BusinessEventFields.RecordId == eventId)
                .Select(e => new ReceiveMoneyDto { ReceiveMoneyUID = e.Uid.GetValueOrDefault(), ReceiveMoneyNumber = e.Number })
                .ToList();
        }

        /// <summary>
        /// The spend money transaction (cash payment event) recording the merchant fees: its UID and number; null when there is none.
        /// </summary>
        public MerchantExpenseDto GetMerchantExpenseTransaction(ApiCompanyFile companyFile, int eventId)
        {
            // Any business event with this id is returned whatever its type, since the query has
            // no type condition.
            return GetBusinessEventAmounts(companyFile, BusinessEventFields.RecordId == eventId)
                .Select(e => new MerchantExpenseDto { SpendMoneyUid = e.Uid.GetValueOrDefault(), SpendMoneyNumber = e.Number })
                .FirstOrDefault();
        }
    }
}

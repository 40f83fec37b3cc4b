/*
 * Loads, for a set of business event UIDs, the terms, totals and paid amounts that discount
 * calculation works from. One query left-joins each BusinessEvent to its Term and reads raw,
 * mostly nullable columns into private DiscountSummaryRow objects. The adapter is disposed once
 * those rows are fetched, and the rows are then mapped in memory to PaymentDiscountSummaryDto.
 * During mapping, missing values default to zero, totals are added up and paid amounts are worked
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public abstract partial class PaymentCalculateDiscountsOperationHelperBase<TRequest, TRequestItem, TResponse, TResponseItem>
    {
        /// <summary>
        /// Holds one raw result row. The term fields are nullable because the Term join is a left
        /// join, and the amounts because the columns are read as nullable.
        /// </summary>
        private class DiscountSummaryRow
        {
            /// <summary>
            /// UID and DateOccurred are the only non-nullable values; every other property may come
            /// back null.
            /// </summary>
            public Guid UID { get; set; }
            public DateTime DateOccurred { get; set; }
            public int? PaymentType { get; set; }
            public int? NumberOfDaysForDiscount { get; set; }
            public int? NumberOfDaysForBalanceDue { get; set; }
            public double? DiscountForEarlyPayment { get; set; }
            public double? ChargeForLatePayment { get; set; }
            /// <summary>
            /// A null ForeignCurrencyId is what later makes PaidAmountForeign null.
            /// </summary>
            public int? ForeignCurrencyId { get; set; }
            public decimal? CurrencyExchangeRate { get; set; }
            public decimal? CachedAmount { get; set; }
            public decimal? CachedTaxAmount { get; set; }
            public decimal? CachedAmountForeign { get; set; }
            public decimal? CachedTaxAmountForeign { get; set; }
            /// <summary>
            /// Applied and allocated amounts are kept apart here and only subtracted during
            /// mapping.
            /// </summary>
            public decimal? AppliedAmount { get; set; }
            public decimal? AllocatedAmount { get; set; }
            public decimal? AppliedAmountForeign { get; set; }
            public decimal? AllocatedAmountForeign { get; set; }
        }

        /// <summary>
        /// The business events (sales or purchases) with the UIDs, each with its terms, total and what has been paid of it.
        /// </summary>
        protected IEnumerable<PaymentDiscountSummaryDto> GetBusinessEventDiscountSummaries(ApiCompanyFile apiCompanyFile, Guid[] uids)
        {
            // A null or empty array returns an empty result without opening an adapter or sending
            // a query with an empty IN list.
            if (uids == null || uids.Length == 0)
            {
                return Enumerable.Empty<PaymentDiscountSummaryDto>();
            }

            List<DiscountSummaryRow> rows;
            // The adapter is disposed at the end of the using block, so the query must be fully
            // fetched inside it.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var factory = new QueryFactory();
                // The Term join is a left join, so an event without terms is still returned with
                // null term values. The UIDs are de-duplicated before the IN filter. A UID
                // matching no event simply gives no row, so the result can be shorter than the
                // input.
                var query = factory.Create()
                    .From(factory.BusinessEvent.LeftJoin(factory.Term).On(BusinessEventFields.TermsId == TermFields.RecordId))
                    .Select(() => new DiscountSummaryRow
                    {
                        UID = BusinessEventFields.Uid.ToValue<Guid>(),
                        DateOccurred = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                        PaymentType = TermFields.PaymentType.ToValue<int?>(),
                        NumberOfDaysForDiscount = TermFields.NumberOfDaysForDiscount.ToValue<int?>(),
                        NumberOfDaysForBalanceDue = TermFields.NumberOfDaysForBalanceDue.ToValue<int?>(),
                        DiscountForEarlyPayment = TermFields.DiscountForEarlyPayment.ToValue<double?>(),
                        ChargeForLatePayment = TermFields.ChargeForLatePayment.ToValue<double?>(),
                        ForeignCurrencyId = BusinessEventFields.ForeignCurrencyId.ToValue<int?>(),
                        CurrencyExchangeRate = BusinessEventFields.CurrencyExchangeRate.ToValue<decimal?>(),
                        CachedAmount = BusinessEventFields.CachedAmount.ToValue<decimal?>(),
                        CachedTaxAmount = BusinessEventFields.CachedTaxAmount.ToValue<decimal?>(),
                        CachedAmountForeign = BusinessEventFields.CachedAmountForeign.ToValue<decimal?>(),
                        CachedTaxAmountForeign = BusinessEventFields.CachedTaxAmountForeign.ToValue<decimal?>(),
                        AppliedAmount = BusinessEventFields.AppliedAmount.ToValue<decimal?>(),
                        AllocatedAmount = BusinessEventFields.AllocatedAmount.ToValue<decimal?>(),
                        AppliedAmountForeign = BusinessEventFields.AppliedAmountForeign.ToValue<decimal?>(),
                        AllocatedAmountForeign = BusinessEventFields.AllocatedAmountForeign.ToValue<decimal?>()
                    })
                    .Where(BusinessEventFields.Uid.In(uids.Distinct().ToArray()));
                // ToList runs the query and buffers the rows while the adapter is still open;
                // everything after it works in memory.
                rows = adapter.FetchQuery(query).ToList();
            }

            // Missing term values become 0, and the double rates are cast to decimal. TotalAmount
            // adds the tax-exclusive and tax amounts, e.g. 100 + 10 = 110. PaidAmount is applied
            // minus allocated, e.g. 50 − 20 = 30, with nulls counting as 0. PaidAmountForeign is
            // worked out the same way, but is null when the event has no foreign currency id.
            return rows.Select(row => new PaymentDiscountSummaryDto
            {
                UID = row.UID,
                DateOccurred = row.DateOccurred,
                TermType = row.PaymentType.GetValueOrDefault(),
                TermDiscountDays = row.NumberOfDaysForDiscount.GetValueOrDefault(),
                NumberOfDaysForBalanceDue = row.NumberOfDaysForBalanceDue.GetValueOrDefault(),
                DiscountRate = (decimal)row.DiscountForEarlyPayment.GetValueOrDefault(),
                MonthlyChargeRate = (decimal)row.ChargeForLatePayment.GetValueOrDefault(),
                ForeignCurrencyId = row.ForeignCurrencyId,
                CurrencyExchangeRate = row.CurrencyExchangeRate,
                TotalAmount = row.CachedAmount.GetValueOrDefault() + row.CachedTaxAmount.GetValueOrDefault(),
                CachedAmountForeign = row.CachedAmountForeign,
                CachedTaxAmountForeign = row.CachedTaxAmountForeign,
                PaidAmount = row.AppliedAmount.GetValueOrDefault() - row.AllocatedAmount.GetValueOrDefault(),
                PaidAmountForeign = row.ForeignCurrencyId == null ? (decimal?)null : row.AppliedAmountForeign.GetValueOrDefault() - row.AllocatedAmountForeign.GetValueOrDefault()
            }).ToList();
        }
    }
}

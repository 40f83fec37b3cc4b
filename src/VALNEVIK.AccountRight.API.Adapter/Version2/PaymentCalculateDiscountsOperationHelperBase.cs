/*
 * Validates a batch of payment discount requests and, for each item, works out the balance due
 * date, the discount expiry date and whether the early-payment discount applies on the payment
 * date. ExecuteInternal runs validation first, then loads currency links, then builds the
 * response. Subclasses supply how request items become business event UIDs and how a request item
 * is matched to a fetched discount summary. Those UIDs drive both the existence check and the
 * summary fetch. The response holds one item per request item that found a matching summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Reflection;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public abstract partial class PaymentCalculateDiscountsOperationHelperBase<TRequest, TRequestItem, TResponse, TResponseItem>
        : OperationHelper<TRequest, TResponse>
        where TRequest : PaymentCalculateDiscounts<TRequestItem>
        where TRequestItem : PaymentCalculateDiscountsItem
        where TResponse : PaymentCalculateDiscountsResponse<TResponseItem>, new()
        where TResponseItem : PaymentCalculateDiscountsResponseItem, new()
    {
        /// <summary>
        /// Used only during validation, to resolve business event UIDs to stored records.
        /// </summary>
        private ICommandContext CommandContext { get; set; }

        protected PaymentCalculateDiscountsOperationHelperBase(ICommandContext commandContext)
        {
            this.CommandContext = commandContext;
        }

        protected Dictionary<int, CurrencyLink> CurrencyLinks { get; set; }

        /// <summary>
        /// Tested against every summary for each request item; the first summary for which it
        /// returns true is used.
        /// </summary>
        protected abstract Func<TRequestItem, PaymentDiscountSummaryDto, bool> FindDiscountItemForMapping { get; }

        protected abstract Guid[] GetBusinessEventUids(IEnumerable<TRequestItem> discountItems);

        public override TResponse ExecuteInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TRequest request)
        {
            // Validation throws before any adapter is opened, so an invalid request never touches
            // the company file.
            this.ValidateRequestEntity(apiCompanyFile, request);
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // The adapter is disposed as soon as the links are read, before the calculation
                // starts.
                CurrencyLinks = AdapterLinkHelpers.GetCurrencyLinks(adapter);
            }
            return CalculateDiscounts(apiCompanyFile, request);
        }

        private TResponse CalculateDiscounts(ApiCompanyFile apiCompanyFile, TRequest request)
        {
            var results = new TResponse();
            results.Items = this.GetDiscounts(apiCompanyFile, request.Items.ToArray());
            return results;
        }

        private IEnumerable<TResponseItem> GetDiscounts(ApiCompanyFile apiCompanyFile, TRequestItem[] discountItems)
        {
            var results = new List<TResponseItem>();
            IEnumerable<PaymentDiscountSummaryDto> discountSummaries = GetPaymentDiscountSummaries(apiCompanyFile, discountItems);

            // Response order follows request order. Items with no matching summary are left out
            // silently rather than raising an error.
            discountItems.ForEach(item =>
            {
                PaymentDiscountSummaryDto discountSummary = discountSummaries
                    .FirstOrDefault(summary => FindDiscountItemForMapping(item, summary));

                if (discountSummary != null)
                    results.Add(MapDiscountResult(item, discountSummary));
            });

            return results;
        }

        /// <summary>
        /// Both dates come from the same term type and occurrence date and differ only in the day
        /// count: balance-due days for the due date, discount days for the expiry date.
        /// </summary>
        internal virtual TResponseItem MapDiscountResult(TRequestItem item, PaymentDiscountSummaryDto discountSummary)
        {
            var termsDate = TermVO.GetTermsDate(
                discountSummary.TermType,
                discountSummary.NumberOfDaysForBalanceDue,
                discountSummary.DateOccurred);

            var termDiscountDiscountDate = TermVO.GetTermsDate(
                discountSummary.TermType,
                discountSummary.TermDiscountDays,
                discountSummary.DateOccurred);

            // The payment's time of day is dropped before comparing, so any payment on the expiry
            // date itself still gets the full discount.
            var result = new TResponseItem()
            {
                RequestID = item.RequestID,
                BalanceDueDate = termsDate,
                BalanceDue = discountSummary.BalanceDue,
                DiscountExpiryDate = termDiscountDiscountDate,
                PaymentDate = item.PaymentDate,
                Discount = (item.PaymentDate.Date <= termDiscountDiscountDate) ? discountSummary.DiscountAmount : decimal.Zero
            };

            // The foreign amounts are set only when the summary carries a foreign currency and
            // otherwise keep their defaults. The discount uses the same expiry test as the local
            // amount.
            if (discountSummary.ForeignCurrencyId.HasValue)
            {
                result.BalanceDueForeign = discountSummary.BalanceDueForeign;
                result.DiscountForeign = (item.PaymentDate.Date <= termDiscountDiscountDate) ? discountSummary.DiscountAmountForeign : decimal.Zero;
            }

            return result;
        }

        protected virtual void ValidateRequestEntity(ApiCompanyFile apiCompanyFile, TRequest request)
        {
            // The checks run in a fixed order: empty, then size, then duplicates, then existence.
            // Only the first failure is reported.
            if (request == null || request.Items == null || request.Items.Any() == false)
            {
                throw new ValidationException(new[]
                {
                    new ValidationResult(Error.CreateError(
                        16003,
                        "Please provide at least one item for calculation",
                        target: ObjectDescriber.GetName<TRequest, IEnumerable<TRequestItem>>(x => x.Items)))
                });
            }

            // At most 100 items are allowed, so 100 passes and 101 fails with code 16002.
            if (request.Items.Count() > 100)
            {
                throw new ValidationException(new[]
                {
                    new ValidationResult(Error.CreateError(
                        16002,
                        string.Format("Items exceed {0}", 100),
                        target: ObjectDescriber.GetName<TRequest, IEnumerable<TRequestItem>>(x => x.Items)))
                });
            }

            // RequestID keys the response items, so two items sharing an ID would give ambiguous
            // results.
            if (request.Items.GroupBy(x => x.RequestID).Any(items => items.Count() > 1))
            {
                throw new ValidationException(new[]
                {
                    new ValidationResult(Error.CreateError(
                        16000,
                        "Duplicate RequestID",
                        target: ObjectDescriber.GetName<TRequestItem, int>(x => x.RequestID)))
                });
            }

            var billIds = this.GetBusinessEventUids(request.Items);
            var records = this.CommandContext.SurrogateKeyHelper.GetBusinessEventIds(apiCompanyFile, billIds);
            // Every UID that the surrogate key lookup could not resolve is gathered, so one error
            // lists all missing records at once.
            var recordNotFoundIds = billIds.Except(records.Keys).ToArray();
            if (recordNotFoundIds.Any())
            {
                throw new ValidationException(new[]
                {
                    new ValidationResult(Error.CreateError(
                        16001,
                        $"Record not found for [{string.Join(",", recordNotFoundIds)}]",
                        target: ObjectDescriber.GetName<SupplierPaymentCalculateDiscountsPurchase, Guid>(x => x.UID)))
                });
            }
        }

        /// <summary>
        /// The UIDs are derived again from the items here, and the summaries are fetched in one
        /// call for the whole batch.
        /// </summary>
        protected virtual IEnumerable<PaymentDiscountSummaryDto> GetPaymentDiscountSummaries(ApiCompanyFile apiCompanyFile, IEnumerable<TRequestItem> discountItems)
        {
            var billUids = this.GetBusinessEventUids(discountItems);
            return this.GetBusinessEventDiscountSummaries(apiCompanyFile, billUids);
        }
    }
}

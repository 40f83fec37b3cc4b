/*
 * Completes the shared discount calculation for customer payments. Each request item is matched to
 * its discount summary by sale UID, the sale is copied onto the response, and finance charges are
 * added in local amounts and, when the summary names a foreign currency, in foreign amounts as
 * well.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CustomerPaymentCalculateDiscountsFeesOperationHelper :
        PaymentCalculateDiscountsOperationHelperBase<CustomerPaymentCalculateDiscountsFees,
            CustomerPaymentCalculateDiscountsFeesItem, CustomerPaymentCalculateDiscountsFeesResponse,
            CustomerPaymentCalculateDiscountsFeesResponseItem>
    {
        public CustomerPaymentCalculateDiscountsFeesOperationHelper(ICommandContext commandContext) : base(
            commandContext)
        {
        }

        /// <summary>
        /// A summary belongs to a request item when its UID equals the item's sale UID.
        /// </summary>
        protected override Func<CustomerPaymentCalculateDiscountsFeesItem, PaymentDiscountSummaryDto, bool>
            FindDiscountItemForMapping
        {
            get
            {
                return (requestItem, discountSummary) => discountSummary.UID == requestItem.Sale.UID;
            }
        }

        /// <summary>
        /// Only items whose sale type is Sale contribute UIDs; items of any other sale type are
        /// left out of the returned array.
        /// </summary>
        protected override Guid[] GetBusinessEventUids(
            System.Collections.Generic.IEnumerable<CustomerPaymentCalculateDiscountsFeesItem> discountItems)
        {
            return discountItems.Where(item => item.Sale.Type == CustomerPaymentCalculateDiscountsFeesSaleType.Sale)
                .Select(item => item.Sale.UID).ToArray();
        }

        internal override CustomerPaymentCalculateDiscountsFeesResponseItem MapDiscountResult(
            CustomerPaymentCalculateDiscountsFeesItem item, PaymentDiscountSummaryDto discountSummary)
        {
            // The finance charges below read PaymentDate, BalanceDueDate and BalanceDue from the
            // item returned by the base mapping.
            var responseItem = base.MapDiscountResult(item, discountSummary);

            // Copy Sale details to response
            responseItem.Sale = item.Sale;

            // Calculate Finance Charge
            responseItem.FinanceCharge = FinanceChargeCalculator.Calculate(responseItem.PaymentDate,
                responseItem.BalanceDueDate, discountSummary.MonthlyChargeRate, responseItem.BalanceDue);

            // When the summary has a foreign currency id, BalanceDueForeign must hold a value,
            // because .Value is read for the foreign finance charge. The currency link is looked
            // up by that id, and the summary's exchange rate is set on the sale.
            if (discountSummary.ForeignCurrencyId.HasValue) // SaleEvent
            {
                responseItem.Sale.ForeignCurrency = CurrencyLinks[discountSummary.ForeignCurrencyId.Value];
                responseItem.Sale.CurrencyExchangeRate = discountSummary.CurrencyExchangeRate;
                responseItem.FinanceChargeForeign = FinanceChargeCalculator.Calculate(responseItem.PaymentDate,
                    responseItem.BalanceDueDate, discountSummary.MonthlyChargeRate, responseItem.BalanceDueForeign.Value);
            }

            return responseItem;
        }
    }
}

/*
 * Supplies the supplier-side pieces of the shared discount-calculation base: which purchase UIDs
 * to look up, how a returned discount summary is matched to a request item, and how each response
 * item is filled in. Both the matching and the UID lookup key on the item's Purchase.UID, so
 * summaries pair with request items by that UID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class SupplierPaymentCalculateDiscountsOperationHelper :
		PaymentCalculateDiscountsOperationHelperBase<
		SupplierPaymentCalculateDiscounts,
		SupplierPaymentCalculateDiscountsItem,
		SupplierPaymentCalculateDiscountsResponse,
		SupplierPaymentCalculateDiscountsResponseItem
		>
	{
		public SupplierPaymentCalculateDiscountsOperationHelper( ICommandContext commandContext ) : base( commandContext ) { }

		protected override Func<SupplierPaymentCalculateDiscountsItem, PaymentDiscountSummaryDto, bool> FindDiscountItemForMapping
		{
			get { return ( item, summary ) => summary.UID == item.Purchase.UID; }
		}

		protected override Guid[] GetBusinessEventUids( IEnumerable<SupplierPaymentCalculateDiscountsItem> discountItems )
		{
			// Only Bill-type purchases are collected, and Distinct collapses repeats, e.g. items
			// with bill UIDs A, A, B give [A, B].
			return discountItems
				.Where( item => item.Purchase.Type == SupplierPaymentCalculateDiscountsPurchaseType.Bill )
				.Select( item => item.Purchase.UID )
				.Distinct()
				.ToArray();
		}

		internal override SupplierPaymentCalculateDiscountsResponseItem MapDiscountResult( SupplierPaymentCalculateDiscountsItem item, PaymentDiscountSummaryDto discountSummary )
		{
			var responseItem = base.MapDiscountResult( item, discountSummary );
			responseItem.Purchase = item.Purchase;

			// Currency fields change only when the summary has a foreign currency id; otherwise
			// they keep the request Purchase's values.
			if( discountSummary.ForeignCurrencyId.HasValue )
			{
				responseItem.Purchase.ForeignCurrency = CurrencyLinks[discountSummary.ForeignCurrencyId.Value];
				responseItem.Purchase.CurrencyExchangeRate = discountSummary.CurrencyExchangeRate;
			}

			return responseItem;
		}
	}
}

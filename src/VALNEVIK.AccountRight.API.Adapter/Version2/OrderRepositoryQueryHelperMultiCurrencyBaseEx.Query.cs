/*
 * Adds, to the order header projection, the foreign currency amounts and the exchange rate of an
 * order, all read as nullable decimals so an order without a foreign currency can read null. Like
 * the other projections, it reads fields only inside a query that selects with it.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal abstract partial class OrderRepositoryQueryHelperMultiCurrencyBaseEx<T, TLine, TDto, TLineDto>
    {
        /// <summary>
        /// The foreign currency amounts of an order and its exchange rate.
        /// </summary>
        private static Expression<Func<TDto>> MultiCurrencyOrdersExpression()
        {
            // BalanceDueForeign is computed, not stored: an EntityField2 named "BalanceDueForeign"
            // wraps the BalanceDueForeign expression so the query evaluates it.
            return () => new TDto
            {
                CachedTaxAmountForeign = SaleOrderFields.CachedTaxAmountForeign.ToValue<decimal?>(),
                CachedAmountForeign = SaleOrderFields.CachedAmountForeign.ToValue<decimal?>(),
                AppliedToDateForeign = SaleOrderFields.AppliedAmountForeign.ToValue<decimal?>(),
                BalanceDueForeign = new EntityField2("BalanceDueForeign", BalanceDueForeign).ToValue<decimal?>(),
                CurrencyExchangeRate = SaleOrderFields.CurrencyExchangeRate.ToValue<decimal?>()
            };
        }
    }
}

/*
 * Fills the foreign currency totals of purchase order entities for multi currency company files.
 * MapEntity acts only when the order's currency id has an entry in CurrencyLinks: it sums foreign
 * line totals for the subtotal and freight, and copies cached tax, amount, applied, balance and
 * exchange rate from the order DTO. CombinedExpression merges the base projection with
 * OrderMultiCurrencyExpression so the DTO carries those foreign fields.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.AccountRight.API.Adapter.Common;
using System.Collections.Generic;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Utilities;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// This class inherith PurchaseOrderRepositoryQueryHelperBaseEx, 
    /// but it returns data with subtotal and total in home currency and in foreign currency.
    /// It is used where multicurrency is enabled for the company file
    /// </summary>
    /// <typeparam name="T">The type of Entity.</typeparam>
    /// <typeparam name="TLine">The type of Line.</typeparam>
    /// <typeparam name="TDto">The type of the Dto.</typeparam>
    /// <typeparam name="TLineDto">The type of the Line Dto.</typeparam>
    internal partial class PurchaseOrderRepositoryQueryHelperMultiCurrencyBaseEx<T, TLine, TDto, TLineDto>
        : PurchaseOrderRepositoryQueryHelperBaseEx<T, TDto, TLineDto>
        where T : PurchaseOrderWithMultiCurrencySupport<TLine>, new()
        where TLine : OrderLine, new()
        where TDto : PurchaseOrderMultiCurrencyDto, new()
        where TLineDto : PurchaseOrderLineDto, new()
    {
        public PurchaseOrderRepositoryQueryHelperMultiCurrencyBaseEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override void MapEntity(T entity, TDto order, IList<TLineDto> lines, IList<PurchaseOrderLineQueryDto> subtotals, PurchaseOrderLineQueryDto freightLine)
        {
            // A missing CurrencyId is looked up as 0; without a link the foreign fields stay
            // unset.
            if(CurrencyLinks.GetValueElseDefault(order.CurrencyId.GetValueOrDefault()) != null)
            {
                // Adds each subtotal line's foreign total, so lines of 40 and 60 give 100.
                entity.SubtotalForeign = subtotals.Sum(line => GetLineTotalForeign(line, entity.IsTaxInclusive));
                // No freight line gives a null FreightForeign rather than 0.
                entity.FreightForeign = freightLine.Maybe(l => GetLineTotalForeign(l, entity.IsTaxInclusive), null as decimal?);
                entity.TotalTaxForeign = order.CachedTaxAmountForeign;
                // The total is the cached amount plus the cached tax, for example 100 + 10 = 110.
                entity.TotalAmountForeign = order.CachedAmountForeign + order.CachedTaxAmountForeign;
                entity.AppliedToDateForeign = order.AppliedToDateForeign;
                entity.BalanceDueAmountForeign = order.BalanceDueForeign;
                entity.CurrencyExchangeRate = order.CurrencyExchangeRate;                

                if (entity.Terms != null)
                {
                    // The early payment discount applies on TotalAmountForeign (null as 0) only
                    // while the expiry date is today or later by the local clock; after that it is
                    // 0.
                    entity.Terms.DiscountForeign = entity.Terms.DiscountExpiryDate >= DateTime.Now.Date ? DiscountCalculator.Calculate(entity.TotalAmountForeign.GetValueOrDefault(), Convert.ToDecimal(entity.Terms.DiscountForEarlyPayment)) : 0;
                }
            }
        }

        protected decimal GetLineTotalForeign(PurchaseOrderLineQueryDto lineEntity, bool isTaxInclusive)
        {
            // Null foreign amount, tax and tax code id are read as 0, and the tax code type
            // decides how the inclusive flag combines amount and tax.
            return lineEntity.Maybe(l => LineCalculationHelper.CalculateLineTotal(l.AmountForeign.GetValueOrDefault(), l.TaxAmountForeign.GetValueOrDefault(), isTaxInclusive, TaxCodeLinks[l.TaxCodeId.GetValueOrDefault()].TaxCodeType));
        }

        protected override Expression<Func<TDto>> CombinedExpression()
        {
            var combiner = new Combiner<TDto>(base.CombinedExpression(), OrderMultiCurrencyExpression());
            return combiner.CombinedExpression;
        }

        /// <summary>
        /// SQL expression for the foreign balance: (CachedAmountForeign + CachedTaxAmountForeign) -
        /// AllocatedAmountForeign, so 100 + 10 - 30 gives 80.
        /// </summary>
        private static readonly DbFunctionCall BalanceDueForeign = new DbFunctionCall("({0} + {1}) - ({2})", PurchaseOrderFields.CachedAmountForeign, PurchaseOrderFields.CachedTaxAmountForeign, PurchaseOrderFields.AllocatedAmountForeign);
    }
}

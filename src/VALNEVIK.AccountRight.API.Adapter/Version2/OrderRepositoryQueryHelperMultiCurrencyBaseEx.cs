/*
 * Maps order rows into multi-currency order contracts. When the order carries a foreign currency,
 * MapEntity copies the exchange rate and foreign amounts from the queried DTO and derives the
 * foreign total, freight, subtotal, early-payment discount and finance charge. It then pairs every
 * line with its subtotal row by RecordId, orders the lines by line number and hands each pair to
 * the subclass's MapLine. GetLineTotalForeign turns one subtotal row into a foreign line total,
 * and CombinedExpression adds the multi-currency fields to the base projection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal abstract partial class OrderRepositoryQueryHelperMultiCurrencyBaseEx<T, TLine, TDto, TLineDto> : OrderRepositoryQueryHelperBaseEx<T, TDto, TLineDto>
        where T : OrderWithMultiCurrencySupport<TLine>, new()
        where TLine : VALNEVIK.AccountRight.API.Version2.Contracts.OrderLine, new()
        where TDto : OrderMultiCurrencyDto, new()
        where TLineDto : OrderLineDto, new()

    {
        
        /// <summary>
        /// SQL expression for the foreign balance due: amount plus tax minus what has been
        /// allocated; for example (100 + 10) - 30 gives 80.
        /// </summary>
        private static readonly DbFunctionCall BalanceDueForeign = new DbFunctionCall("({0} + {1}) - ({2})",
            VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.SaleOrderFields.CachedAmountForeign,
            VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.SaleOrderFields.CachedTaxAmountForeign,
            VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.SaleOrderFields.AllocatedAmountForeign
            );

        public OrderRepositoryQueryHelperMultiCurrencyBaseEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        protected override void MapEntity(T entity, TDto order, IList<TLineDto> lines, IList<SubTotalQueryDto> subtotals,
            SubTotalQueryDto freightLine, DateTime currentRegionTime)
        {
            // Only orders with a foreign currency get the foreign fields below; for other orders
            // those properties keep whatever values they already had.
            var isForeignCurrencyOrder = entity.ForeignCurrency != null;

            // Map multi-currency specific fields
            if (isForeignCurrencyOrder)
            {
                entity.CurrencyExchangeRate = order.CurrencyExchangeRate;
                entity.AppliedToDateForeign = order.AppliedToDateForeign;
                entity.BalanceDueAmountForeign = order.BalanceDueForeign;
                entity.TotalTaxForeign = order.CachedTaxAmountForeign;
                // Total includes tax, so an amount of 100 with tax of 10 gives 110.
                entity.TotalAmountForeign = order.CachedAmountForeign + order.CachedTaxAmountForeign;
                // A null freight line falls back to zero instead of being computed.
                entity.FreightForeign = freightLine.Maybe(fl => GetLineTotalForeign(fl, entity.IsTaxInclusive),
                    decimal.Zero);
                // An empty subtotal list sums to zero.
                entity.SubtotalForeign = subtotals.Sum(sf => GetLineTotalForeign(sf, entity.IsTaxInclusive));

                if (entity.Terms != null)
                {
                    // The comparison is inclusive, so the discount still applies on the expiry
                    // instant itself; afterwards it is zero, and a null total is treated as 0.
                    entity.Terms.DiscountForeign = currentRegionTime <= entity.Terms.DiscountExpiryDate
                        ? DiscountCalculator.Calculate(entity.TotalAmountForeign.GetValueOrDefault(), Convert.ToDecimal(entity.Terms.DiscountForEarlyPayment))
                        : decimal.Zero;

                    // A null due date becomes DateTime's default value, and a null foreign balance
                    // becomes 0, before the charge is calculated.
                    entity.Terms.FinanceChargeForeign = FinanceChargeCalculator.Calculate(currentRegionTime,
                        entity.Terms.DueDate.GetValueOrDefault(),
                        Convert.ToDecimal(entity.Terms.MonthlyChargeForLatePayment),
                        entity.BalanceDueAmountForeign.GetValueOrDefault());
                }
            }

            // this is done so that the lines are sorted by line number
            entity.Lines = lines.GroupJoin(subtotals,
                    line => line.RecordId,
                    subtotal => subtotal.RecordId,
                    (line, ps) => new {line, ps}
                )
                .SelectMany(a => a.ps.DefaultIfEmpty(), (a, p) => new {a, p})
                .OrderBy(a => a.a.line.LineNumber)
                .Select(a => MapLine(a.a.line, a.p, entity.IsTaxInclusive, isForeignCurrencyOrder)
                ).ToArray();
        }

        /// <summary>
        /// Because lines are left-joined to subtotals, subTotal is null when no subtotal row shares
        /// the line's RecordId, and a line matched by two subtotal rows is mapped twice.
        /// </summary>
        protected abstract TLine MapLine(TLineDto orderLineDto, SubTotalQueryDto subTotal, bool isTaxInclusive,
            bool isForeignCurrencyOrder);

        protected decimal GetLineTotalForeign(SubTotalQueryDto lineEntity, bool isTaxInclusive)
        {
            // A null row yields zero; a missing TaxCodeId looks up key 0 in TaxCodeLinks to pick
            // the tax code type.
            return lineEntity.Maybe(l => LineCalculationHelper.CalculateLineTotal(l.AmountForeign.GetValueOrDefault(),
                    l.TaxAmountForeign.GetValueOrDefault(),
                    isTaxInclusive,
                    TaxCodeLinks[l.TaxCodeId.GetValueOrDefault()].TaxCodeType),
                decimal.Zero);
        }

        /// <summary>
        /// The base projection and the multi-currency projection are merged into one expression so
        /// a single query fills both sets of DTO fields.
        /// </summary>
        protected override Expression<Func<TDto>> CombinedExpression()
        {
            var c =
                new Combiner<TDto>(base.CombinedExpression(), MultiCurrencyOrdersExpression());
            return c.CombinedExpression;
        }
    }
}

/*
 * Wraps one purchase event item line, the purchase event that owns it and the matching API bill
 * item line, so that an item-line calculator can read and write both sides through one interface.
 * The class holds only these three references, all set by the constructor. Every other member
 * passes straight through to one of them, so any value a caller sets lands at once on the
 * underlying line or API line. Domain members come from the event line, members prefixed Api come
 * from the bill line, and the exchange details are also read from the bill line.
 */
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItem;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItemModel
{
    /// <summary>
    /// Implentation of ICalculateItemLineModel Interface for purchase event item lines.
    /// </summary>
    internal class CalculatePurchaseEventItemLineModel : ICalculateFXItemLineModel<IPurchaseEvent, IPurchaseEventItemLine, BillItemLine>
    {
        public IPurchaseEventItemLine ItemLine { get; private set; }
        public IPurchaseEvent Parent { get; private set; }
        public BillItemLine ApiLine { get; private set; }

        /// <summary>
        /// The index is looked up again in the parent's Lines on every read, so it follows any
        /// reordering of the event's lines. It depends on ItemLine actually being held in
        /// Parent.Lines.
        /// </summary>
        public int LineIndex
        {
            get => Parent.Lines.IndexOf(ItemLine);
        }

        public CalculatePurchaseEventItemLineModel(IPurchaseEvent saleEvent, IPurchaseEventItemLine saleEventItemLine, BillItemLine apiLine)
        {
            Parent = saleEvent;
            ItemLine = saleEventItemLine;
            ApiLine = apiLine;
        }

        public decimal UnitCount { get => ItemLine.UnitCount; set => ItemLine.UnitCount = value; }

        public decimal PercentDiscount { get => ItemLine.PercentDiscount; set => ItemLine.PercentDiscount = value; }

        /// <summary>
        /// This has no setter, so the calculator changes the line's total through the returned
        /// amount object and never replaces it. UnitAmount below follows the same rule.
        /// </summary>
        public IMutableAmount TotalAmount { get => ItemLine.TotalAmount; }

        public decimal? TotalAmountForeign { get => ItemLine.TotalAmountForeign; set => ItemLine.TotalAmountForeign = value; }
        public decimal? UnitAmountInclusive { get => ItemLine.UnitAmountInclusive; set => ItemLine.UnitAmountInclusive = value; }

        public decimal? UnitAmountInclusiveForeign { get => ItemLine.UnitAmountInclusiveForeign; set => ItemLine.UnitAmountInclusiveForeign = value; }

        public IMutableAmount UnitAmount { get => ItemLine.UnitAmount; }

        public decimal? UnitAmountForeign { get => ItemLine.UnitAmountForeign; set => ItemLine.UnitAmountForeign = value; }

        public decimal ApiQuantity
        {
            get => ApiLine.BillQuantity;
            set => ApiLine.BillQuantity = value;
        }

        public decimal ApiUnitPrice
        {
            get => ApiLine.UnitPrice;
            set => ApiLine.UnitPrice = value;
        }

        public decimal? ApiUnitPriceForeign
        {
            get => ApiLine.UnitPriceForeign;
            set => ApiLine.UnitPriceForeign = value;
        }

        public decimal? ApiDiscountPercent
        {
            get => ApiLine.ActualDiscountPercent;
            set => ApiLine.ActualDiscountPercent = value;
        }

        /// <summary>
        /// Total, TotalForeign, TaxCode, IsForeignBill and CurrencyExchangeRate are all reached
        /// through a BillLine cast of the API line, so these members rely on the bill item line
        /// being usable as a BillLine.
        /// </summary>
        public decimal ApiTotal
        {
            get => ((BillLine)ApiLine).Total;
            set => ((BillLine)ApiLine).Total = value;
        }

        public decimal? ApiTotalForeign
        {
            get => ((BillLine)ApiLine).TotalForeign;
            set => ((BillLine)ApiLine).TotalForeign = value;
        }

        public TaxCodeLink ApiTaxCode => ((BillLine)ApiLine).TaxCode;

        /// <summary>
        /// Here the foreign-currency flag and the rate come from the API line. The service-line
        /// models take them from the parent event instead.
        /// </summary>
        public bool IsForeignBillApi => ((BillLine)ApiLine).IsForeignBill;

        public decimal? CurrencyExchangeRate => ((BillLine)ApiLine).CurrencyExchangeRate;
    }
}

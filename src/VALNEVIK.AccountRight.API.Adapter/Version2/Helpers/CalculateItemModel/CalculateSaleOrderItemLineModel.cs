#region using

using System;

using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItem;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItemModel
{
    /// <summary>
    ///     The Calculate Sale Order Item Line  Model
    /// </summary>
    internal class CalculateSaleOrderItemLineModel : ICalculateFXItemLineModel<ISaleOrder, ISaleOrderItemLine, OrderItemLine>
    {
        /// <summary>
        ///     Gets the item line
        /// </summary>
        public ISaleOrderItemLine ItemLine { get; private set; }

        /// <summary>
        ///     Gets the parent.
        /// </summary>
        public ISaleOrder Parent { get; private set; }

        /// <summary>
        ///     Gets the API line.
        /// </summary>
        public OrderItemLine ApiLine { get; private set; }

        /// <summary>
        ///     Gets the line index.
        /// </summary>
        public int LineIndex => Parent.Lines.IndexOf(ItemLine);

        /// <summary>
        ///     Initializes a new instance of the <see cref="CalculateSaleOrderItemLineModel" /> class.
        /// </summary>
        public CalculateSaleOrderItemLineModel(ISaleOrder saleEvent, ISaleOrderItemLine saleEventItemLine, OrderItemLine apiLine)
        {
            // Parent, ItemLine and ApiLine have private setters that only this constructor uses,
            // so the three objects stay fixed for the life of the model.
            Parent = saleEvent;
            // LineIndex calls IndexOf on saleEvent.Lines at each read and is -1 when
            // saleEventItemLine is not in that list.
            ItemLine = saleEventItemLine;
            ApiLine = apiLine;
        }

        /// <summary>
        ///     Gets or sets the units quantity.
        /// </summary>
        public decimal UnitCount
        {
            // A write here goes straight to the sale order's item line, not to a copy held by the
            // model.
            get => ItemLine.UnitCount;
            set => ItemLine.UnitCount = value;
        }

        /// <summary>
        ///     Gets or sets the discount percent.
        /// </summary>
        public decimal PercentDiscount
        {
            get => ItemLine.PercentDiscount;
            set => ItemLine.PercentDiscount = value;
        }

        /// <summary>
        ///     Gets or sets the total amount.
        /// </summary>
        public IMutableAmount TotalAmount => ItemLine.TotalAmount;

        /// <summary>
        ///     Gets the inclusive Unit price.
        /// </summary>
        public decimal? UnitAmountInclusive
        {
            get => ItemLine.UnitAmountInclusive;
            set => ItemLine.UnitAmountInclusive = value;
        }

        /// <summary>
        ///     Gets the unit Amount.
        /// </summary>
        public IMutableAmount UnitAmount => ItemLine.UnitAmount;

        /// <summary>
        ///     Gets quantity in api line.
        /// </summary>
        public decimal ApiQuantity
        {
            // Sale orders map the API quantity to ShipQuantity, as invoices and quotes do.
            get => ApiLine.ShipQuantity;
            set => ApiLine.ShipQuantity = value;
        }

        /// <summary>
        ///     Gets unit price in api line.
        /// </summary>
        public decimal ApiUnitPrice
        {
            get => ApiLine.UnitPrice;
            set => ApiLine.UnitPrice = value;
        }

        /// <summary>
        ///     Gets discount percent in api line.
        /// </summary>
        public decimal? ApiDiscountPercent
        {
            // Nullable on the API line, while PercentDiscount on the item line is not nullable.
            get => ApiLine.ActualDiscountPercent;
            set => ApiLine.ActualDiscountPercent = value;
        }

        /// <summary>
        ///     Gets total in api line.
        /// </summary>
        public decimal ApiTotal
        {
            // Stored as given; nothing in this model works it out from quantity, price or
            // discount.
            get => ApiLine.Total;
            set => ApiLine.Total = value;
        }

        /// <summary>
        ///     Gets the tax in api line.
        /// </summary>
        public TaxCodeLink ApiTaxCode => ApiLine.TaxCode;

        /// <summary>
        ///     Gets the total amount.
        /// </summary>
        public decimal? TotalAmountForeign
        {
            // Foreign values are nullable on both the item line and the API line.
            get => ItemLine.TotalAmountForeign;
            set => ItemLine.TotalAmountForeign = value;
        }

        /// <summary>
        ///     Gets the inclusive unit price.
        /// </summary>
        public decimal? UnitAmountInclusiveForeign
        {
            get => ItemLine.UnitAmountInclusiveForeign;
            set => ItemLine.UnitAmountInclusiveForeign = value;
        }

        /// <summary>
        ///     Gets the unit price.
        /// </summary>
        public decimal? UnitAmountForeign
        {
            get => ItemLine.UnitAmountForeign;
            set => ItemLine.UnitAmountForeign = value;
        }

        /// <summary>
        ///     Gets unit price foreign in api line.
        /// </summary>
        public decimal? ApiUnitPriceForeign
        {
            get => ApiLine.UnitPriceForeign;
            set => ApiLine.UnitPriceForeign = value;
        }

        /// <summary>
        ///     Gets total foreign in api line.
        /// </summary>
        public decimal? ApiTotalForeign
        {
            // IsForeignBillApi reads IsForeignSale on the parent, and the exchange rate also comes
            // from Parent, so every line of one order shares them.
            get => ApiLine.TotalForeign;
            set => ApiLine.TotalForeign = value;
        }

        /// <summary>
        ///     Gets if is foreign bill api.
        /// </summary>
        public bool IsForeignBillApi => Parent.IsForeignSale;

        /// <summary>
        ///     Gets Currency Exchange Rate.
        /// </summary>
        public decimal? CurrencyExchangeRate => Parent.CurrencyExchangeRate;
    }
}

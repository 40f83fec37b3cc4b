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
    #region using

    #endregion

    /// <summary>
    ///     The Calculate Purchase Order Item Line  Model
    /// </summary>
    internal class CalculatePurchaseOrderItemLineModel : ICalculateFXItemLineModel<IPurchaseOrder, IPurchaseOrderItemLine, PurchaseOrderItemLine>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="CalculatePurchaseOrderItemLineModel" /> class.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <param name="orderItemLine">The order item line.</param>
        /// <param name="apiLine">The API line.</param>
        public CalculatePurchaseOrderItemLineModel(IPurchaseOrder order, IPurchaseOrderItemLine orderItemLine, PurchaseOrderItemLine apiLine)
        {
            // The model stores no amounts of its own. Every property reads and writes straight
            // through to these three objects, so a setter changes the wrapped order line or API
            // line in place.
            Parent = order;
            // LineIndex calls IndexOf on Parent.Lines at each read. It follows any reordering of
            // the list and is -1 when orderItemLine is not in it.
            ItemLine = orderItemLine;
            ApiLine = apiLine;
        }

        /// <summary>
        ///     Gets the item line.
        /// </summary>
        /// <value>The item line.</value>
        public IPurchaseOrderItemLine ItemLine { get; }

        /// <summary>
        ///     Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public IPurchaseOrder Parent { get; }

        /// <summary>
        ///     Gets the API line.
        /// </summary>
        /// <value>The API line.</value>
        public PurchaseOrderItemLine ApiLine { get; }

        /// <summary>
        ///     Gets the index of the line.
        /// </summary>
        /// <value>The index of the line.</value>
        public int LineIndex => Parent.Lines.IndexOf(ItemLine);

        /// <summary>
        ///     Gets or sets the units quantity.
        /// </summary>
        /// <value>The units quantity.</value>
        public decimal UnitCount
        {
            get => ItemLine.UnitCount;
            // A write here goes straight to the order's item line, not to a copy held by the
            // model.
            set => ItemLine.UnitCount = value;
        }

        /// <summary>
        ///     Gets or sets the discount percent.
        /// </summary>
        /// <value>The discount percent.</value>
        public decimal PercentDiscount
        {
            get => ItemLine.PercentDiscount;
            set => ItemLine.PercentDiscount = value;
        }

        /// <summary>
        ///     Gets or sets the total amount.
        /// </summary>
        /// <value>The total amount.</value>
        public IMutableAmount TotalAmount => ItemLine.TotalAmount;

        /// <summary>
        ///     Gets or sets the total amount foreign.
        /// </summary>
        /// <value>The total amount foreign.</value>
        public decimal? TotalAmountForeign
        {
            // TotalAmount and UnitAmount have no setter. Callers receive the item line's own
            // IMutableAmount objects rather than a value to assign.
            get => ItemLine.TotalAmountForeign;
            set => ItemLine.TotalAmountForeign = value;
        }

        /// <summary>
        ///     Gets or sets the inclusive unit price.
        /// </summary>
        /// <value>The inclusive unit price.</value>
        public decimal? UnitAmountInclusive
        {
            get => ItemLine.UnitAmountInclusive;
            set => ItemLine.UnitAmountInclusive = value;
        }

        /// <summary>
        ///     Gets or sets the foreign inclusive unit price.
        /// </summary>
        /// <value>The foreign inclusive unit price.</value>
        public decimal? UnitAmountInclusiveForeign
        {
            get => ItemLine.UnitAmountInclusiveForeign;
            set => ItemLine.UnitAmountInclusiveForeign = value;
        }

        /// <summary>
        ///     Gets the unit Amount.
        /// </summary>
        /// <value>The unit Amount.</value>
        public IMutableAmount UnitAmount => ItemLine.UnitAmount;

        /// <summary>
        ///     Gets or sets the unit amount foreign.
        /// </summary>
        /// <value>The unit amount foreign.</value>
        public decimal? UnitAmountForeign
        {
            get => ItemLine.UnitAmountForeign;
            set => ItemLine.UnitAmountForeign = value;
        }

        /// <summary>
        ///     Gets quantity in api line.
        /// </summary>
        public decimal ApiQuantity
        {
            // Purchase orders map the API quantity to BillQuantity, while the sale models use
            // ShipQuantity.
            get => ApiLine.BillQuantity;
            set => ApiLine.BillQuantity = value;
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
        ///     Gets unit price foreign in api line.
        /// </summary>
        public decimal? ApiUnitPriceForeign
        {
            get => ApiLine.UnitPriceForeign;
            set => ApiLine.UnitPriceForeign = value;
        }

        /// <summary>
        ///     Gets discount percent in api line.
        /// </summary>
        public decimal? ApiDiscountPercent
        {
            // Nullable on the API line, while PercentDiscount on the item line is not nullable, so
            // copying between them needs a choice for null.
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
        ///     Gets total foreign in api line.
        /// </summary>
        public decimal? ApiTotalForeign
        {
            // IsForeignBillApi reads IsForeignPurchase on the parent, and CurrencyExchangeRate
            // also comes from Parent. Every line of one order therefore shares the same flag and
            // rate, and the rate may be null.
            get => ApiLine.TotalForeign;
            set => ApiLine.TotalForeign = value;
        }

        /// <summary>
        ///     Gets the tax in api line.
        /// </summary>
        public TaxCodeLink ApiTaxCode => ApiLine.TaxCode;

        /// <summary>
        ///     Gets if is foreign bill api.
        /// </summary>
        public bool IsForeignBillApi => Parent.IsForeignPurchase;

        /// <summary>
        ///     Gets Currency Exchange Rate.
        /// </summary>
        public decimal? CurrencyExchangeRate => Parent.CurrencyExchangeRate;
    }
}

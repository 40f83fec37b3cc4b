using System;

using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItem;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItemModel
{
    #region using

    #endregion

    /// <summary>
    ///     The Calculate Sale Event Item Line  Model
    /// </summary>
    /// <seealso cref="ICalculateItemLineModel{TAggregate,TItemLine, TApiLine}" />
    internal class CalculateSaleEventItemLineModel : ICalculateFXItemLineModel<ISaleEvent, ISaleEventItemLine, InvoiceItemLine>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="CalculateSaleEventItemLineModel" /> class.
        /// </summary>
        public CalculateSaleEventItemLineModel()
        {
        }

        /// <summary>
        ///     Gets the item line.
        /// </summary>
        /// <value>The item line.</value>
        public ISaleEventItemLine ItemLine { get; private set; }

        /// <summary>
        ///     Gets the total amount foreign.
        /// </summary>
        /// <value>The total amount foreign.</value>
        public decimal? TotalAmountForeign
        {
            // Foreign amounts live on the item line as nullable values, apart from the local
            // TotalAmount and UnitAmount objects.
            get => ItemLine.TotalAmountForeign;
            set => ItemLine.TotalAmountForeign = value;
        }

        /// <summary>
        ///     Gets the inclusive Unit Amount foreign.
        /// </summary>
        /// <value>The inclusive Unit Amount foreign.</value>
        public decimal? UnitAmountInclusiveForeign
        {
            get => ItemLine.UnitAmountInclusiveForeign;
            set => ItemLine.UnitAmountInclusiveForeign = value;
        }

        /// <summary>
        ///     Gets the Unit Amount foreign.
        /// </summary>
        /// <value>The foreign in Unit Amount.</value>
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
        ///     Gets total foreign in api view.
        /// </summary>
        public decimal? ApiTotalForeign
        {
            // IsForeignBillApi reads IsForeignSale on the parent, and CurrencyExchangeRate also
            // comes from Parent. All lines of one sale event share both, and the rate may be null.
            get => ApiLine.TotalForeign;
            set => ApiLine.TotalForeign = value;
        }

        /// <summary>
        ///     Gets if is foreign bill api.
        /// </summary>
        public bool IsForeignBillApi => Parent.IsForeignSale;

        /// <summary>
        ///     Gets Currency Excahnge Rate.
        /// </summary>

        public decimal? CurrencyExchangeRate => Parent.CurrencyExchangeRate;

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public ISaleEvent Parent { get; }

        /// <summary>
        ///     Gets the API line.
        /// </summary>
        /// <value>The API line.</value>
        public InvoiceItemLine ApiLine { get; }

        /// <summary>
        ///     Gets the index of the line.
        /// </summary>
        /// <value>The index of the line.</value>
        public int LineIndex => Parent.Lines.IndexOf(ItemLine);

        /// <summary>
        ///     Initializes a new instance of the <see cref="CalculateSaleEventItemLineModel" /> class.
        /// </summary>
        /// <param name="saleEvent">The sale event.</param>
        /// <param name="saleEventItemLine">The sale event item line.</param>
        /// <param name="apiLine">The API line.</param>
        public CalculateSaleEventItemLineModel(ISaleEvent saleEvent, ISaleEventItemLine saleEventItemLine, InvoiceItemLine apiLine)
        {
            // Parent and ApiLine are get-only, so this three-argument constructor is the only
            // place they get a value. ItemLine has a private setter that nothing else in the class
            // uses.
            Parent = saleEvent;
            // LineIndex calls IndexOf on saleEvent.Lines at each read and is -1 when
            // saleEventItemLine is not in that list.
            ItemLine = saleEventItemLine;
            // From here on, every property reads and writes straight through to these objects, so
            // a setter changes the sale event line or the invoice API line in place.
            ApiLine = apiLine;
        }

        /// <summary>
        ///     Gets or sets the units quantity.
        /// </summary>
        /// <value>The units quantity.</value>
        public decimal UnitCount
        {
            get => ItemLine.UnitCount;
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
        ///     Gets the unit price.
        /// </summary>
        /// <value>The unit price.</value>
        public decimal? UnitAmountInclusive
        {
            // Nullable here, while UnitAmount is returned as the item line's own IMutableAmount
            // with no setter.
            get => ItemLine.UnitAmountInclusive;
            set => ItemLine.UnitAmountInclusive = value;
        }

        /// <summary>
        ///     Gets the unit Amount.
        /// </summary>
        /// <value>The unit Amount.</value>
        public IMutableAmount UnitAmount => ItemLine.UnitAmount;

        /// <summary>
        ///     Gets quantity in api line.
        /// </summary>
        public decimal ApiQuantity
        {
            // Sale invoices map the API quantity to ShipQuantity, while the purchase order model
            // uses BillQuantity.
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
    }
}

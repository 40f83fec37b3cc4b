/*
 * Bridges a domain item line and its API contract line so that one line-calculation routine can
 * read and write quantity, discount, unit price, totals and tax code on four document kinds
 * through the same names. Each implementation holds only the parent document, the domain line and
 * the API line given to its constructor, and keeps no values of its own. Every property reads or
 * writes straight through to one of those objects, so a change lands on the wrapped line at once.
 * The Api-prefixed members touch the contract line; the others touch the domain line.
 */
using System;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    /// <summary>
    /// T is the owning document, TItemLine the domain line within it, and TApiItemLine the contract
    /// line it is paired with; the interface puts no constraints on them, so each implementation's
    /// generic arguments alone fix the pairing.
    /// </summary>
    public interface ICalculateItemLineModel<T, TItemLine, TApiItemLine>
    {
        /// <summary>
        /// Domain-side quantity, the counterpart of ApiQuantity on the contract side.
        /// </summary>
        decimal UnitCount { get; set; }

        /// <summary>
        /// Domain-side discount; unlike ApiDiscountPercent it is not nullable, so code copying from
        /// the contract side has to pick a value for the null case.
        /// </summary>
        decimal PercentDiscount { get; set; }

        /// <summary>
        /// Get-only: the amount object can't be replaced through the model, only changed through
        /// the instance returned.
        /// </summary>
        IMutableAmount TotalAmount { get; }

        /// <summary>
        /// Nullable, so a line may carry no tax-inclusive unit figure at all.
        /// </summary>
        decimal? UnitAmountInclusive { get; set; }

        IMutableAmount UnitAmount { get; }

        /// <summary>
        /// Used by LineIndex, which looks the domain line up in this parent's Lines.
        /// </summary>
        T Parent { get;}

        TItemLine ItemLine { get; }

        TApiItemLine ApiLine { get; }

        /// <summary>
        /// Position of ItemLine within Parent.Lines, as IndexOf reports it.
        /// </summary>
        int LineIndex { get; }

        /// <summary>
        /// Each implementation maps this to whichever quantity field its contract line uses, so
        /// callers needn't know the field's name.
        /// </summary>
        decimal ApiQuantity { get; set; }

        decimal? ApiDiscountPercent { get; set; }

        decimal ApiUnitPrice { get; set; }

        decimal ApiTotal { get; set; }

        /// <summary>
        /// Get-only; the tax code can be read for calculation but not replaced through the model.
        /// </summary>
        TaxCodeLink ApiTaxCode { get; }
    }

    /// <summary>
    /// Invoice implementation pairing a sale event's domain line with an InvoiceItemLine; quantity
    /// maps to ShipQuantity.
    /// </summary>
    internal class CalculateSaleEventItemLineModel :
        ICalculateItemLineModel<ISaleEvent, ISaleEventItemLine, InvoiceItemLine>
    {
        public ISaleEventItemLine ItemLine { get; private set; }

        public ISaleEvent Parent { get; private set; }

        public InvoiceItemLine ApiLine { get; private set; }

        public int LineIndex
        {
            // Recomputed with IndexOf on every read, so it follows any reordering or removal in
            // Parent.Lines after construction, at the cost of a scan of the list each time.
            get { return Parent.Lines.IndexOf(ItemLine); }
        }

        /// <summary>
        /// Stores the three references without null checks; a null argument shows up only later, as
        /// a NullReferenceException when a property that uses it is read.
        /// </summary>
        public CalculateSaleEventItemLineModel(ISaleEvent saleEvent, ISaleEventItemLine saleEventItemLine,
            InvoiceItemLine apiLine)
        {
            Parent = saleEvent;
            ItemLine = saleEventItemLine;
            ApiLine = apiLine;
        }

        public decimal UnitCount
        {
            get { return ItemLine.UnitCount; }
            set { ItemLine.UnitCount = value; }
        }

        public decimal PercentDiscount
        {
            get { return ItemLine.PercentDiscount; }
            set { ItemLine.PercentDiscount = value; }
        }

        public IMutableAmount TotalAmount
        {
            get { return ItemLine.TotalAmount; }
        }

        public decimal? UnitAmountInclusive
        {
            get { return ItemLine.UnitAmountInclusive; }
            set { ItemLine.UnitAmountInclusive = value; }
        }

        public IMutableAmount UnitAmount
        {
            get { return ItemLine.UnitAmount; }
        }

        public decimal ApiQuantity
        {
            // Invoices hold quantity in ShipQuantity, whereas bills use BillQuantity.
            get { return ApiLine.ShipQuantity; }
            set { ApiLine.ShipQuantity = value; }
        }

        public decimal ApiUnitPrice
        {
            get { return ApiLine.UnitPrice; }
            set { ApiLine.UnitPrice = value; }
        }

        public decimal? ApiDiscountPercent
        {
            // The contract side may hold no discount (null), while the domain PercentDiscount
            // always holds a number.
            get { return ApiLine.ActualDiscountPercent; }
            set { ApiLine.ActualDiscountPercent = value; }
        }

        public decimal ApiTotal
        {
            // Written as given; nothing here derives it from quantity, price and discount.
            get { return ApiLine.Total; }
            set { ApiLine.Total = value; }
        }

        public TaxCodeLink ApiTaxCode
        {
            get { return ApiLine.TaxCode; }
        }
    }

    /// <summary>
    /// Bill implementation pairing a purchase event line with a BillItemLine; quantity maps to
    /// BillQuantity.
    /// </summary>
    internal class CalculatePurchaseEventItemLineModel :
        ICalculateItemLineModel<IPurchaseEvent, IPurchaseEventItemLine, BillItemLine>
    {
        public IPurchaseEventItemLine ItemLine { get; private set; }

        public IPurchaseEvent Parent { get; private set; }

        public BillItemLine ApiLine { get; private set; }

        public int LineIndex
        {
            get { return Parent.Lines.IndexOf(ItemLine); }
        }

        /// <summary>
        /// Assigns the three references in the same way as the invoice model, again without null
        /// checks.
        /// </summary>
        public CalculatePurchaseEventItemLineModel(IPurchaseEvent saleEvent, IPurchaseEventItemLine saleEventItemLine,
            BillItemLine apiLine)
        {
            Parent = saleEvent;
            ItemLine = saleEventItemLine;
            ApiLine = apiLine;
        }

        public decimal UnitCount
        {
            get { return ItemLine.UnitCount; }
            set { ItemLine.UnitCount = value; }
        }

        public decimal PercentDiscount
        {
            get { return ItemLine.PercentDiscount; }
            set { ItemLine.PercentDiscount = value; }
        }

        public IMutableAmount TotalAmount
        {
            get { return ItemLine.TotalAmount; }
        }

        public decimal? UnitAmountInclusive
        {
            get { return ItemLine.UnitAmountInclusive; }
            set { ItemLine.UnitAmountInclusive = value; }
        }

        public IMutableAmount UnitAmount
        {
            get { return ItemLine.UnitAmount; }
        }

        public decimal ApiQuantity
        {
            // Bills hold quantity in BillQuantity rather than ShipQuantity.
            get { return ApiLine.BillQuantity; }
            set { ApiLine.BillQuantity = value; }
        }

        public decimal ApiUnitPrice
        {
            get { return ApiLine.UnitPrice; }
            set { ApiLine.UnitPrice = value; }
        }

        public decimal? ApiDiscountPercent
        {
            get { return ApiLine.ActualDiscountPercent; }
            set { ApiLine.ActualDiscountPercent = value; }
        }

        public decimal ApiTotal
        {
            get { return ApiLine.Total; }
            set { ApiLine.Total = value; }
        }

        public TaxCodeLink ApiTaxCode
        {
            get { return ApiLine.TaxCode; }
        }
    }

    /// <summary>
    /// Sale order implementation; like the invoice model it maps quantity to ShipQuantity, here on
    /// an OrderItemLine.
    /// </summary>
    internal class CalculateSaleOrderItemLineModel :
        ICalculateItemLineModel<ISaleOrder, ISaleOrderItemLine, OrderItemLine>
    {
        public ISaleOrderItemLine ItemLine { get; private set; }

        public ISaleOrder Parent { get; private set; }

        public OrderItemLine ApiLine { get; private set; }

        public int LineIndex
        {
            // Same IndexOf lookup as the other models, repeated on each read.
            get { return Parent.Lines.IndexOf(ItemLine); }
        }

        public CalculateSaleOrderItemLineModel(ISaleOrder saleEvent, ISaleOrderItemLine saleEventItemLine,
            OrderItemLine apiLine)
        {
            Parent = saleEvent;
            ItemLine = saleEventItemLine;
            ApiLine = apiLine;
        }

        public decimal UnitCount
        {
            get { return ItemLine.UnitCount; }
            set { ItemLine.UnitCount = value; }
        }

        public decimal PercentDiscount
        {
            get { return ItemLine.PercentDiscount; }
            set { ItemLine.PercentDiscount = value; }
        }

        public IMutableAmount TotalAmount
        {
            get { return ItemLine.TotalAmount; }
        }

        public decimal? UnitAmountInclusive
        {
            get { return ItemLine.UnitAmountInclusive; }
            set { ItemLine.UnitAmountInclusive = value; }
        }

        public IMutableAmount UnitAmount
        {
            get { return ItemLine.UnitAmount; }
        }

        public decimal ApiQuantity
        {
            // Sale orders share the invoice mapping to ShipQuantity.
            get { return ApiLine.ShipQuantity; }
            set { ApiLine.ShipQuantity = value; }
        }

        public decimal ApiUnitPrice
        {
            get { return ApiLine.UnitPrice; }
            set { ApiLine.UnitPrice = value; }
        }

        public decimal? ApiDiscountPercent
        {
            get { return ApiLine.ActualDiscountPercent; }
            set { ApiLine.ActualDiscountPercent = value; }
        }

        public decimal ApiTotal
        {
            get { return ApiLine.Total; }
            set { ApiLine.Total = value; }
        }

        public TaxCodeLink ApiTaxCode
        {
            get { return ApiLine.TaxCode; }
        }
    }

    /// <summary>
    /// Purchase order implementation; like the bill model it maps quantity to BillQuantity, here on
    /// a PurchaseOrderItemLine. Its members are declared in a different order from the other three,
    /// but each maps to the same kind of field.
    /// </summary>
    internal class CalculatePurchaseOrderItemLineModel
        : ICalculateItemLineModel<IPurchaseOrder, IPurchaseOrderItemLine, PurchaseOrderItemLine>
    {
        public IPurchaseOrder Parent { get; private set; }

        public IPurchaseOrderItemLine ItemLine { get; private set; }

        public PurchaseOrderItemLine ApiLine { get; private set; }

        public CalculatePurchaseOrderItemLineModel(IPurchaseOrder purchaseOrder, IPurchaseOrderItemLine itemLine,
            PurchaseOrderItemLine apiLine)
        {
            Parent = purchaseOrder;
            ItemLine = itemLine;
            ApiLine = apiLine;
        }

        public decimal UnitCount
        {
            get { return ItemLine.UnitCount; }
            set { ItemLine.UnitCount = value; }
        }

        public decimal PercentDiscount
        {
            get { return ItemLine.PercentDiscount; }
            set { ItemLine.PercentDiscount = value; }
        }

        public IMutableAmount TotalAmount
        {
            get { return ItemLine.TotalAmount; }
        }

        public decimal? UnitAmountInclusive
        {
            get { return ItemLine.UnitAmountInclusive; }
            set { ItemLine.UnitAmountInclusive = value; }
        }

        public IMutableAmount UnitAmount
        {
            get { return ItemLine.UnitAmount; }
        }

        public decimal ApiQuantity
        {
            // Purchase orders share the bill mapping to BillQuantity.
            get { return ApiLine.BillQuantity; }
            set { ApiLine.BillQuantity = value; }
        }

        public decimal? ApiDiscountPercent
        {
            get { return ApiLine.ActualDiscountPercent; }
            set { ApiLine.ActualDiscountPercent = value; }
        }

        public decimal ApiUnitPrice
        {
            get { return ApiLine.UnitPrice; }
            set { ApiLine.UnitPrice = value; }
        }

        /// <summary>
        /// Same IndexOf lookup as the other models, recomputed on each read.
        /// </summary>
        public int LineIndex
        {
            get { return Parent.Lines.IndexOf(ItemLine); }
        }

        public decimal ApiTotal
        {
            get { return ApiLine.Total; }
            set { ApiLine.Total = value; }
        }

        public TaxCodeLink ApiTaxCode
        {
            get { return ApiLine.TaxCode; }
        }
    }
}

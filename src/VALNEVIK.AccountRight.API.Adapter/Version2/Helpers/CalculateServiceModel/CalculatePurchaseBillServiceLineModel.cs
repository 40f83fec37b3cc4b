/*
 * Adapts a purchase event service line, its parent purchase event and an API service line model to
 * the foreign-currency service-line calculator interface. The constructor fixes all three
 * references, and each member reads or writes straight through to one of them with no state or
 * logic of its own. Quantities, discounts and unit amounts are nullable, so a null on either side
 * passes across unchanged. The foreign flag and the exchange rate are taken from the parent
 * purchase event rather than from the API line.
 */
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateService;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateServiceModel
{
    internal class CalculatePurchaseBillServiceLineModel : ICalculateFXServiceLineModel<IPurchaseEvent, IPurchaseEventLine, ICalculateAPIServiceLineFXModel>
    {
        public IPurchaseEventLine ServiceLine { get; private set; }
        public IPurchaseEvent Parent { get; private set; }
        public ICalculateAPIServiceLineFXModel ApiLine { get; private set; }

        /// <summary>
        /// This is recomputed on each read from the parent's current Lines, and it assumes
        /// ServiceLine is held in that collection.
        /// </summary>
        public int LineIndex
        {
            get => Parent.Lines.IndexOf(ServiceLine);
        }

        public CalculatePurchaseBillServiceLineModel(IPurchaseEvent purchaseEvent, IPurchaseEventLine purchaseEventServiceLine, ICalculateAPIServiceLineFXModel apiLine)
        {
            Parent = purchaseEvent;
            ServiceLine = purchaseEventServiceLine;
            ApiLine = apiLine;
        }

        public decimal? UnitCount { get => ServiceLine.UnitCount; set => ServiceLine.UnitCount = value; }

        public decimal? PercentDiscount { get => ServiceLine.PercentDiscount; set => ServiceLine.PercentDiscount = value; }

        public VALNEVIK.Huxley.API.Core.IMutableAmount TotalAmount { get => ServiceLine.Amount; }

        public decimal? TotalAmountForeign { get => ServiceLine.AmountForeign; set => ServiceLine.AmountForeign = value; }
        public decimal? UnitAmountInclusive { get => ServiceLine.UnitAmountInclusive; set => ServiceLine.UnitAmountInclusive = value; }

        public decimal? UnitAmountInclusiveForeign { get => ServiceLine.UnitAmountInclusiveForeign; set => ServiceLine.UnitAmountInclusiveForeign = value; }

        /// <summary>
        /// Unlike the item-line model, UnitAmount here is a plain nullable decimal with a setter,
        /// while TotalAmount is still an amount object that has only a getter.
        /// </summary>
        public decimal? UnitAmount { get => ServiceLine.UnitAmount; set => ServiceLine.UnitAmount = value; }

        public decimal? UnitAmountForeign { get => ServiceLine.UnitAmountForeign; set => ServiceLine.UnitAmountForeign = value; }

        /// <summary>
        /// The API side's quantity is its UnitCount, so the calculator copies between two UnitCount
        /// properties on different objects.
        /// </summary>
        public decimal? ApiQuantity { get => ApiLine.UnitCount; set => ApiLine.UnitCount = value; }

        public decimal? ApiUnitPrice { get => ApiLine.APIUnitPrice; set => ApiLine.APIUnitPrice = value; }

        public decimal? ApiUnitPriceForeign { get => ApiLine.UnitPriceForeign; set => ApiLine.UnitPriceForeign = value; }

        public decimal? ApiDiscountPercent { get => ApiLine.APIDiscountPercent; set => ApiLine.APIDiscountPercent = value; }

        public decimal ApiTotal { get => ApiLine.Total; set => ApiLine.Total = value; }

        public decimal? ApiTotalForeign { get => ApiLine.TotalForeign; set => ApiLine.TotalForeign = value; }

        public TaxCodeLink ApiTaxCode => ApiLine.TaxCode;

        /// <summary>
        /// IsForeignBillApi is answered by the purchase event's IsForeignPurchase, so every line of
        /// one purchase gets the same answer.
        /// </summary>
        public bool IsForeignBillApi => Parent.IsForeignPurchase;
        
        public decimal? CurrencyExchangeRate => Parent.CurrencyExchangeRate;
    }
}

/*
 * Adapts a sale event service line, its parent sale event and an API service line model to the
 * foreign-currency service-line calculator interface, so one calculation routine can move values
 * between the domain line and the API line. Only the three-argument constructor sets the
 * references; every other member just reads or writes through to the sale line, the API model or
 * the parent. The foreign-currency flag and the exchange rate come from the sale event, so all of
 * its lines share them. Nullable members pass null across unchanged.
 */
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateService;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateServiceModel
{
    /// <summary>
    /// Implentation of ICalculateServiceLineModel Interface for SaleInvoice Service.
    /// </summary>
    internal class CalculateSaleInvoiceServiceLineModel : ICalculateFXServiceLineModel<ISaleEvent, ISaleEventLine, ICalculateAPIServiceLineFXModel>
    {
        /// <summary>
        /// This constructor sets none of ServiceLine, Parent or ApiLine, so LineIndex and every
        /// delegating member need an instance built with the three-argument constructor.
        /// </summary>
        public CalculateSaleInvoiceServiceLineModel()
        {

        }

        public ISaleEventLine ServiceLine { get; private set; }
        public decimal? TotalAmountForeign { get => ServiceLine.AmountForeign; set => ServiceLine.AmountForeign = value; }
        public decimal? UnitAmountInclusiveForeign { get => ServiceLine.UnitAmountInclusiveForeign; set => ServiceLine.UnitAmountInclusiveForeign = value; }
        public decimal? UnitAmountForeign { get => ServiceLine.UnitAmountForeign; set => ServiceLine.UnitAmountForeign = value; }
        public decimal? ApiUnitPriceForeign { get => ApiLine.UnitPriceForeign; set => ApiLine.UnitPriceForeign = value; }
        public decimal? ApiTotalForeign { get => ApiLine.TotalForeign; set => ApiLine.TotalForeign = value; }
        /// <summary>
        /// The flag named for bills is answered here by the sale event's IsForeignSale.
        /// </summary>
        public bool IsForeignBillApi => Parent.IsForeignSale;
        public decimal? CurrencyExchangeRate => Parent.CurrencyExchangeRate;
        /// <summary>
        /// Parent and ApiLine are get-only, so only a constructor can assign them, while
        /// ServiceLine keeps a private setter.
        /// </summary>
        public ISaleEvent Parent { get; }
        public ICalculateAPIServiceLineFXModel ApiLine { get; }

        public int LineIndex
        {
            get => Parent.Lines.IndexOf(ServiceLine);
        }

        /// <summary>
        /// These assignments are the only place the three references are set, so calls made later
        /// through this model all act on these same objects.
        /// </summary>
        public CalculateSaleInvoiceServiceLineModel(ISaleEvent saleEvent, ISaleEventLine saleEventServiceLine, ICalculateAPIServiceLineFXModel apiLine)
        {
            Parent = saleEvent;
            ServiceLine = saleEventServiceLine;
            ApiLine = apiLine;
        }

        public decimal? UnitCount { get => ServiceLine.UnitCount; set => ServiceLine.UnitCount = value; }
        public decimal? PercentDiscount { get => ServiceLine.PercentDiscount; set => ServiceLine.PercentDiscount = value; }
        public IMutableAmount TotalAmount => ServiceLine.Amount;
        public decimal? UnitAmountInclusive { get => ServiceLine.UnitAmountInclusive; set => ServiceLine.UnitAmountInclusive = value; }
        public decimal? UnitAmount { get => ServiceLine.UnitAmount; set => ServiceLine.UnitAmount = value; }
        public decimal? ApiQuantity { get => ApiLine.UnitCount; set => ApiLine.UnitCount = value; }
        public decimal? ApiUnitPrice { get => ApiLine.APIUnitPrice; set => ApiLine.APIUnitPrice = value; }
        public decimal? ApiDiscountPercent { get => ApiLine.APIDiscountPercent; set => ApiLine.APIDiscountPercent = value; }
        public decimal ApiTotal { get => ApiLine.Total; set => ApiLine.Total = value; }
        public TaxCodeLink ApiTaxCode => ApiLine.TaxCode;
    }
}

/*
 * Adapts a sale quote line, its parent quote and an API service line model to the service-line
 * calculator interface without foreign-currency members, unlike the sale invoice model. The
 * three-argument constructor fixes the references. Each remaining member reads or writes straight
 * through to the quote line or the API model, so the calculator's changes land directly on them.
 * Nullable quantities, discounts and unit amounts pass null across unchanged.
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
    /// Implentation of ICalculateServiceLineModel Interface for SaleQuote Service.
    /// </summary>
    internal class CalculateSaleQuoteServiceLineModel : ICalculateServiceLineModel<ISaleQuote, ISaleQuoteLine, ICalculateAPIServiceLineModel>
    {
        /// <summary>
        /// Nothing is set here, so Parent and ApiLine stay null for good and LineIndex or any
        /// delegating member can only work on an instance built by the other constructor.
        /// </summary>
        public CalculateSaleQuoteServiceLineModel()
        {

        }

        public ISaleQuoteLine ServiceLine { get; private set; }
        /// <summary>
        /// The quote's exchange rate is still exposed, even though the interface used here has no
        /// other foreign-currency member.
        /// </summary>
        public decimal? CurrencyExchangeRate => Parent.CurrencyExchangeRate;
        public ISaleQuote Parent { get; }
        public ICalculateAPIServiceLineModel ApiLine { get; }

        public int LineIndex
        {
            get => Parent.Lines.IndexOf(ServiceLine);
        }

        public CalculateSaleQuoteServiceLineModel(ISaleQuote saleEvent, ISaleQuoteLine saleEventServiceLine, ICalculateAPIServiceLineModel apiLine)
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
        /// <summary>
        /// ApiTotal is a non-nullable decimal, while quantity, price and discount on the API side
        /// are nullable.
        /// </summary>
        public decimal ApiTotal { get => ApiLine.Total; set => ApiLine.Total = value; }
        public TaxCodeLink ApiTaxCode => ApiLine.TaxCode;
    }
}

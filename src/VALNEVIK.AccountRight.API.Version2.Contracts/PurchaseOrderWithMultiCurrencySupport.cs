using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase order of a layout that can be in a foreign currency, with its amounts in that currency.
    /// </summary>
    public abstract class PurchaseOrderWithMultiCurrencySupport<TLine> : PurchaseOrderWithLines<TLine>, IMultiCurrencyEvent
        where TLine : OrderLine
    {
        public decimal? SubtotalForeign { get; set; }

        public decimal? FreightForeign { get; set; }

        public decimal? TotalTaxForeign { get; set; }

        public decimal? TotalAmountForeign { get; set; }

        public decimal? AppliedToDateForeign { get; set; }

        public decimal? BalanceDueAmountForeign { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }
    }
}

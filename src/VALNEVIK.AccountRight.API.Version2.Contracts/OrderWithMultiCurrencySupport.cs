using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale order of a layout that can be in a foreign currency (service and item): its amounts in that currency too.
    /// </summary>
    public abstract class OrderWithMultiCurrencySupport<TLine> : OrderWithLines<TLine>, IMultiCurrencyEvent
        where TLine : OrderLine
    {
        public decimal? CurrencyExchangeRate { get; set; }

        public decimal? SubtotalForeign { get; set; }

        public decimal? FreightForeign { get; set; }

        public decimal? TotalTaxForeign { get; set; }

        public decimal? TotalAmountForeign { get; set; }

        public decimal? AppliedToDateForeign { get; set; }

        public decimal? BalanceDueAmountForeign { get; set; }
    }
}

/*
 * Adds nullable foreign-currency totals and the exchange rate to order data for multi-currency
 * orders.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  public abstract class OrderMultiCurrencyDto : OrderDto
  {
    public decimal? CachedTaxAmountForeign { get; set; }

    public decimal? CachedAmountForeign { get; set; }

    public decimal? AppliedToDateForeign { get; set; }

    public decimal? BalanceDueForeign { get; set; }

    public decimal? CurrencyExchangeRate { get; set; }
  }
}

namespace VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces
{
    /// <summary>
    /// A transaction that can be in a foreign currency: ForeignCurrency names it (null for the local currency),
    /// CurrencyExchangeRate is its rate to the local currency (null for the currency's current rate).
    /// </summary>
    public interface IMultiCurrencyEvent
    {
        CurrencyLink ForeignCurrency { get; }

        decimal? CurrencyExchangeRate { get; }
    }
}

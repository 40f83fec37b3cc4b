namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The type of a tax code, carried as the company file's code (TaxCode.TaxCodeType); CZZZNone when there is none, TaxOnSales a tax on sales only; Import1 and Import2 are import tax types.
    /// </summary>
    public enum TaxCodeType
    {
        CZZZNone = 0,
        GST = 1,
        ConsolidatedTax = 2,
        Tax = 3,
        TaxOnSales = 4,
        GST_HST_QST_PST = 5,
        WithHoldingTax = 7,
        Import1 = 9,
        Import2 = 10
    }
}

namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// The type of a tax code, carried as the company file's code.
    /// </summary>
    public enum TaxCodeType
    {
        ImportDuty = 3,
        WithholdingTaxResident = 7,
        WithholdingTaxNonResident = 8
    }
}

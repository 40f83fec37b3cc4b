/*
 * Fixed codes 0 to 2; a property of this type that is never set reads Accrual.
 */
namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    public enum GSTReportingMethod
    {
        Accrual = 0,
        Cash = 1,
        SaleInvoice = 2
    }
}

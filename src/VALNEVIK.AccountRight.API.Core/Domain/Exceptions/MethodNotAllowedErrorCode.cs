/*
 * Codes of method-not-allowed errors; MethodNotAllowedException reports each member's number, 5000
 * upward, as the error's code.
 */
namespace VALNEVIK.AccountRight.API.Core.Domain.Exceptions
{
    public enum MethodNotAllowedErrorCode
    {
        CreateCompanyFileNotAllowed = 5000,
        CannotModifyExportedTransaction = 5001,
        ForeignCurrencyTransactionCannotBeUpdated = 5002
    }
}

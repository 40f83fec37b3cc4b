/*
 * Codes of resource-not-found errors; ResourceNotFoundException reports each member's explicit
 * number as the error's code, so changing a number changes what callers see.
 */
namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    public enum ResourceNotFoundErrorCode
    {
        EntityIdInvalid = 3000,
        FoundNoResults = 3001,
        Error3000 = 3002,
        GeneralInvalidUid = 3003,
        VALNEVIK_000003 = 3004,
        DoesNotExistInTargetCompanyFile = 3005,
        TransactionNotFound = 3006,
        BillPurchaseNotFound = 3007,
        JobRecordNotFound = 3008,
        NotFoundByIds = 3009,
        ResourceNotFound = 3010,
        ResourceWithInvoiceNumberNotFound = 3011,
        NotFoundWithId = 3100,
        QuoteNotFound = 3101,
        BusinessEventNotFound = 3102,
        TransferMoneyNotFound = 3160,
        IdDoesNotExist = 3161,
        ItemNotFound = 3180,
        ResourceNotFoundErrorCode_HuxleyRecordDoesNotExist = 3181,
        /// <summary>
        /// This member is out of numeric order, between the 3100s and 3160s; because every number
        /// is explicit, the order of the members has no effect.
        /// </summary>
        PurchaseOrder = 3140,
        MasterRecordDeletedOrMergedByAnotherUser = 3270
    }
}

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
        PurchaseOrder = 3140
    }
}

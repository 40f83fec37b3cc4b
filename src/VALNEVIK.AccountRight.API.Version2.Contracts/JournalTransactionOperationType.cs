namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What the audit trail records was done to a journal transaction.
    /// </summary>
    public enum JournalTransactionOperationType
    {
        Inserted,
        Updated,
        Deleted,
        NoDataTransferred,
        AttachmentInserted
    }
}

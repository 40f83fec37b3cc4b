/*
 * Kinds of journal a JournalTransaction is posted in, read through its JournalType.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum JournalType
    {
        ManualJournal,
        CashReceipt,
        CashDisbursement,
        Sales,
        Purchases,
        Write_off
    }
}

/*
 * Used by Statement.Status. New is 0, the default, followed by Reconciled and Discarded.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum StatementStatus
    {
        New,
        Reconciled,
        Discarded
    }
}

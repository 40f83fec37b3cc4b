namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The layout of a form template.
    /// </summary>
    public enum FormTemplateTypeLayout
    {
        TransactionDetails,
        TransactionHistory,
        Transactions,
        BalancesAndBalanceVariance
    }
}

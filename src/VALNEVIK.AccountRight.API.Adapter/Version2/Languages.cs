namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Texts the adapter writes into transactions.
    /// </summary>
    internal static class Languages
    {
        /// <summary>The start of the statement text of an Australian electronic payment, before its payment number.</summary>
        public const string SpendMoney_AutoStatementText = "PAYMENT";

        /// <summary>The number a transaction made with another (a supplier payment's discount) is given to be numbered next in turn.</summary>
        public const string Enum_Transactions_AutoIncrement = "Auto";
    }
}

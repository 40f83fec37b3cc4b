// Stand-in for Huxley's API enumerations in VALNEVIK.Huxley.API (account types, source journals).
namespace VALNEVIK.Huxley.API
{
    /// <summary>Account type; the number is the first digit of an account's display id (e.g. 1-1100).</summary>
    public enum AccountType
    {
        Asset = 1,
        Liability = 2,
        Equity = 3,
        Income = 4,
        CostOfSales = 5,
        Expense = 6,
        OtherIncome = 8,
        OtherExpense = 9
    }

    public enum SourceJournalType
    {
        General = 0,
        Payment = 2,
        Receipt = 1,
        Sale = 3,
        Purchase = 4,
        Inventory = 6,
        WriteOff = 5
    }
}

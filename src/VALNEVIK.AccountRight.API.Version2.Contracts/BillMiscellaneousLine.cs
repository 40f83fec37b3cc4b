namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a miscellaneous bill: an amount to an account.
    /// </summary>
    public class BillMiscellaneousLine : BillLine
    {
        /// <summary>
        /// The account that the line's amount goes to.
        /// </summary>
        public AccountLink Account { get; set; }
    }
}

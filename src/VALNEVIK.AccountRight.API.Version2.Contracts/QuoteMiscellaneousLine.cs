namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a miscellaneous quote: a charge to an account.
    /// </summary>
    public class QuoteMiscellaneousLine : QuoteLine
    {
        public AccountLink Account { get; set; }
    }
}

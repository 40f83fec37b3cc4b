namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A customer's credit limit, what is left of it, and what is past due.
    /// </summary>
    public class CustomerCredit
    {
        public decimal Limit { get; set; }

        public decimal Available { get; set; }

        public bool OnHold { get; set; }

        public decimal PastDue { get; set; }
    }
}

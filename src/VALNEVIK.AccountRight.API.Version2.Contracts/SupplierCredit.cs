namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A supplier's credit limit, what is left of it, and what is past due.
    /// </summary>
    public class SupplierCredit
    {
        public decimal Limit { get; set; }

        public decimal Available { get; set; }

        public decimal PastDue { get; set; }
    }
}

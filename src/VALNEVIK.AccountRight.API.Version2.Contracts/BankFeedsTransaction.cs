namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A transaction of a bank feed message: a positive amount is money in (a credit), a negative one money out.
    /// </summary>
    public class BankFeedsTransaction
    {
        public string TransactionId { get; set; }

        /// <summary>The value date, yyyy-MM-dd.</summary>
        public string ValueDate { get; set; }

        public decimal Amount { get; set; }

        public string Narration { get; set; }

        /// <summary>The bank's transaction code (digits).</summary>
        public string TranCode { get; set; }

        public string RefNo { get; set; }
    }
}

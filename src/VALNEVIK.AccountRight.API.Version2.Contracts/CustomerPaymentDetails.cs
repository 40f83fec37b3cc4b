namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How a customer usually pays: the payment method and the card or bank details.
    /// </summary>
    public class CustomerPaymentDetails
    {
        public string Method { get; set; }

        public string CardNumber { get; set; }

        public string NameOnCard { get; set; }

        public string BSBNumber { get; set; }

        public string BankAccountNumber { get; set; }

        public string BankAccountName { get; set; }

        public string Notes { get; set; }
    }
}

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What settling customer payments created: the bank deposit.
    /// </summary>
    public class CustomerPaymentSettlePaymentsResponse
    {
        public BankDeposit BankDeposit { get; set; }
    }
}

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What a payment is paid from: an account, or the electronic payments clearing account.
    /// </summary>
    public enum PayFrom
    {
        Account = 0,
        ElectronicPayment = 1,

        /// <summary>The name the spend money read gives to Account.</summary>
        DefaultAccount = Account,

        /// <summary>The name the spend money read gives to ElectronicPayment.</summary>
        ElectronicPayments = ElectronicPayment,

        /// <summary>The name the supplier payment gives to Account.</summary>
        BankAccount = Account,

        /// <summary>The name the supplier payment gives to ElectronicPayment.</summary>
        ElectronicPaymentsAccount = ElectronicPayment
    }
}

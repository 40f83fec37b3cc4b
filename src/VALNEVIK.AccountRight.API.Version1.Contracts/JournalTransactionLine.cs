/*
 * One line of a posted transaction: account with its type and sub type, amount with a credit flag,
 * job and description.
 */
namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    public class JournalTransactionLine
    {
        public string AccountId { get; set; }

        /// <summary>
        /// Not nullable here, unlike AccountType and SubType on Account.
        /// </summary>
        public AccountType AccountType { get; set; }

        public SubAccountType SubAccountType { get; set; }

        public decimal Amount { get; set; }

        public bool IsCredit { get; set; }

        public string JobId { get; set; }

        public string LineDescription { get; set; }
    }
}

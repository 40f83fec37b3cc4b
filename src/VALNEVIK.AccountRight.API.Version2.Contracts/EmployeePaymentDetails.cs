using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How an employee is paid: the payment method and, for electronic payments, up to three bank accounts the pay is split over
    /// (the UID is the employee's).
    /// </summary>
    public class EmployeePaymentDetails : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public EmployeeLink Employee { get; set; }

        public PaymentMethod PaymentMethod { get; set; }

        public string BankStatementText { get; set; }

        public BankAccount[] BankAccounts { get; set; }
    }

    /// <summary>
    /// A bank account an employee's pay goes to: a percentage or the remainder of the pay.
    /// </summary>
    public class BankAccount
    {
        public string BSBNumber { get; set; }

        public string BankAccountNumber { get; set; }

        public string BankAccountName { get; set; }

        public decimal? Value { get; set; }

        public AllocationType Unit { get; set; }
    }

    /// <summary>
    /// How an employee is paid.
    /// </summary>
    public enum PaymentMethod
    {
        Cash,
        Cheque,
        Electronic
    }
}

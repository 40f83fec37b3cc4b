using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to an employee's payment details.
    /// </summary>
    public class EmployeePaymentDetailsLink
    {
        public Guid UID { get; set; }
    }
}

using System;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The amended individual non-business form of an employee's payment summary, identified by the summary's UID; it is read as a document.
    /// </summary>
    public class EmployeePaymentSummaryINBAmended : IEntityUid
    {
        public Guid UID { get; set; }
    }
}

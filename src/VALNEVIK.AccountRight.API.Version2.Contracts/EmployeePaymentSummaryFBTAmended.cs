using System;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The amended fringe benefits form of an employee's payment summary, identified by the summary's UID; it is read as a document.
    /// </summary>
    public class EmployeePaymentSummaryFBTAmended : IEntityUid
    {
        public Guid UID { get; set; }
    }
}

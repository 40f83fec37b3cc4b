using System;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A pay of an employee, identified by the pay's UID; it is read as a document (the pay advice).
    /// </summary>
    public class EmployeePayment : IEntityUid
    {
        public Guid UID { get; set; }
    }
}

using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to an employee's standard pay.
    /// </summary>
    public class EmployeeStandardPayLink
    {
        public Guid UID { get; set; }
    }
}

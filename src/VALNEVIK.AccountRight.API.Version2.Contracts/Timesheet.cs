using System;
using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An employee's timesheet for a date range: the hours of each payroll category (with its job, customer or activity)
    /// on each day; the timesheet repository's request and response.
    /// </summary>
    public class Timesheet
    {
        public EmployeeLink Employee { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public IEnumerable<TimesheetLine> Lines { get; set; }
    }
}

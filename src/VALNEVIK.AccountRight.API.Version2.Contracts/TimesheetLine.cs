using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The hours of one payroll category on a timesheet; with an activity they are kept as activity slips.
    /// </summary>
    public class TimesheetLine
    {
        public PayrollCategoryLink PayrollCategory { get; set; }

        public JobLink Job { get; set; }

        public ActivityLink Activity { get; set; }

        public CustomerLink Customer { get; set; }

        public string Notes { get; set; }

        public IEnumerable<TimesheetEntry> Entries { get; set; }
    }
}

using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>The hours of a timesheet line on one day; a processed entry has been paid.</summary>
    public class TimesheetEntry
    {
        public Guid UID { get; set; }

        public DateTime Date { get; set; }

        public decimal Hours { get; set; }

        public bool Processed { get; set; }
    }
}

using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An activity slip: units (or hours) of an activity that a provider did, for a customer to be billed or for an
    /// employee's pay (with an hourly payroll category).
    /// </summary>
    public class ActivitySlip : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string DisplayID { get; set; }

        public DateTime Date { get; set; }

        public ActivityLink Activity { get; set; }

        public CustomerLink Customer { get; set; }

        /// <summary>The employee or supplier who did the activity.</summary>
        public ContactLink Provider { get; set; }

        public JobLink Job { get; set; }

        public decimal? UnitCount { get; set; }

        public decimal? Rate { get; set; }

        public string Notes { get; set; }

        public decimal AdjustmentCount { get; set; }

        public decimal? AdjustmentAmount { get; set; }

        public decimal AlreadyBilledCount { get; set; }

        public decimal? AlreadyBilledAmount { get; set; }

        public string StartStopDescription { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public int? ElapsedTime { get; set; }

        public PayrollCategoryLink HourlySalaryPayrollCategory { get; set; }

        public decimal PaidToEmployeeAmount { get; set; }

        public DateTime? LastModified { get; set; }
    }
}

// Stand-in for Huxley's time billing entities: where an activity's rate comes from (Activity.RateToUse), what an
// activity counts (Activity.ActivityUnit), the activity and the activity slip business objects.
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities.TimeBilling
{
    /// <summary>Where a time billing line's rate comes from: none, the activity's own rate, or the customer's billing rate.</summary>
    public enum ActivityRateSource
    {
        NoRate = 0,
        OcsRate = 1,
        CustomerRate = 2,
        CustomerProjectRate = 3,
        // The same sources as the order and quote command helpers name them.
        None = NoRate,
        Activity = OcsRate,
        UseActivityRate = OcsRate,
        Customer = CustomerRate,
        UseCustomerRate = CustomerRate,
        // As the activity command helper names them.
        Flatrate = OcsRate
    }

    /// <summary>What an activity counts: hours or units.</summary>
    public enum ActivityUnit
    {
        Hour = 0,
        Unit = 1
    }

    public interface IActivity : IAggregateRoot
    {
        /// <summary>The activity's code (Activity.Identifier), unique among the activities.</summary>
        string Identifier { get; set; }

        string Name { get; set; }

        string Description { get; set; }

        /// <summary>True for an active activity.</summary>
        bool IsVisible { get; set; }

        bool Chargeable { get; set; }

        ActivityUnit ActivityUnitType { get; set; }

        /// <summary>The unit a non-hourly activity is counted in.</summary>
        string UnitDescription { get; set; }

        bool UseDescriptionOnSales { get; set; }

        /// <summary>Record id of the income account of a chargeable activity.</summary>
        int? IncomeAccountId { get; set; }

        /// <summary>Record id of the tax code of a chargeable activity's sales.</summary>
        int? SoldTaxCodeId { get; set; }

        ActivityRateSource ActivityRateType { get; set; }

        /// <summary>The activity's own rate (a flat rate activity's).</summary>
        decimal Rate { get; set; }
    }

    public interface IActivitySlip : IAggregateRoot
    {
        /// <summary>The slip's number (ActivitySlip.Identifier).</summary>
        string Identifier { get; set; }

        DateTime Date { get; set; }

        /// <summary>Record id of the card of the employee or supplier who did the activity.</summary>
        int ProviderCardId { get; set; }

        /// <summary>Record id of the customer billed; null for none.</summary>
        int? CustomerId { get; set; }

        /// <summary>Record id of the activity; 0 for none.</summary>
        int ActivityId { get; set; }

        /// <summary>Record id of the job; null (or 0) for none.</summary>
        int? JobId { get; set; }

        decimal UnitCount { get; set; }

        decimal Rate { get; set; }

        decimal AdjustmentCount { get; set; }

        decimal AdjustmentAmount { get; set; }

        decimal AlreadyBilledCount { get; set; }

        decimal AlreadyBilledAmount { get; set; }

        string Notes { get; set; }

        string StartStopDescription { get; set; }

        DateTime? StartTime { get; set; }

        DateTime? EndTime { get; set; }

        int? ElapsedTime { get; set; }

        /// <summary>Record id of the hourly wage category the employee is paid the hours with; null for a slip not for pay.</summary>
        int? HourlySalaryPayrollCategoryId { get; set; }

        decimal PaidToEmployeeAmount { get; set; }
    }
}

namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    /// <summary>The hours an employee worked on a day with an hourly wage category (a TimesheetEntry row).</summary>
    public interface ITimesheetEntry : IAggregateRoot
    {
        int EmployeeId { get; set; }

        DateTime Date { get; set; }

        int HourlyWagesPayrollCategoryId { get; set; }

        decimal Hours { get; set; }

        int? CustomerId { get; set; }

        /// <summary>Record id of the job; null (or 0) for none.</summary>
        int? JobId { get; set; }

        string Notes { get; set; }
    }
}

// Stand-in for Huxley's time billing and timesheet business objects: activities, activity slips, timesheet entries and
// the pending pays (employee payment templates) whose time allocations name them.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.Services.API.PayrollAU.Entities;
using VALNEVIK.Huxley.Services.API.TimeBilling;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class ActivityObject : BusinessObjectBase, IActivity
    {
        public string Identifier { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool Chargeable { get; set; }

        public ActivityUnit ActivityUnitType { get; set; }

        public string UnitDescription { get; set; }

        public bool UseDescriptionOnSales { get; set; }

        public int? IncomeAccountId { get; set; }

        public int? SoldTaxCodeId { get; set; }

        public ActivityRateSource ActivityRateType { get; set; }

        public decimal Rate { get; set; }
    }

    internal sealed class ActivitySlipObject : BusinessObjectBase, ISAPIActivitySlip
    {
        public string Identifier { get; set; }

        public DateTime Date { get; set; }

        public int ProviderCardId { get; set; }

        public int? CustomerId { get; set; }

        public int ActivityId { get; set; }

        public int? JobId { get; set; }

        public decimal UnitCount { get; set; }

        public decimal Rate { get; set; }

        public decimal AdjustmentCount { get; set; }

        public decimal AdjustmentAmount { get; set; }

        public decimal AlreadyBilledCount { get; set; }

        public decimal AlreadyBilledAmount { get; set; }

        public string Notes { get; set; }

        public string StartStopDescription { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public int? ElapsedTime { get; set; }

        public int? HourlySalaryPayrollCategoryId { get; set; }

        public decimal PaidToEmployeeAmount { get; set; }
    }

    internal sealed class TimesheetEntryObject : BusinessObjectBase, ISAPITimesheetEntry
    {
        public int EmployeeId { get; set; }

        public DateTime Date { get; set; }

        public int HourlyWagesPayrollCategoryId { get; set; }

        public decimal Hours { get; set; }

        public int? CustomerId { get; set; }

        public int? JobId { get; set; }

        public string Notes { get; set; }

        public decimal HoursPaid { get; internal set; }
    }

    internal sealed class EmployeePaymentTemplateObject : BusinessObjectBase, IEmployeePaymentTemplate
    {
        public ICollection<ITimeAllocation> TimeAllocationData { get; } = new List<ITimeAllocation>();
    }

    internal sealed class TimeAllocationObject : ITimeAllocation
    {
        /// <summary>The RecordId of the allocation's row.</summary>
        public int Id { get; set; }

        public int? TimeSheetId { get; set; }

        public int? ActivitySlipId { get; set; }
    }
}

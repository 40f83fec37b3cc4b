// Stand-in for Huxley's time billing and timesheet service interfaces: activities (with their detail container),
// activity slips and timesheet entries, in the API faces and the server API (SAPI) faces that work in a data session;
// the pending pays (employee payment templates) whose time allocations name timesheet entries and slips; the check that
// payroll is set up.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.PayrollAU.Entities;

namespace VALNEVIK.Huxley.API.Services.TimeBilling
{
    public interface IActivityService : IBusinessObjectService<IActivity>
    {
    }

    public interface IActivitySlipService : IBusinessObjectService<IActivitySlip>
    {
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>An activity to save.</summary>
    public class ActivityDetailContainer
    {
        public IActivity Activity { get; set; }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IActivityDetailContainerService
    {
        /// <summary>Inserts (Id 0) or updates the container's activity; updatedId is its record id.</summary>
        void ProcessContainer(ActivityDetailContainer container, bool warningsAsErrors, out int updatedId);
    }

    public interface ICheckPayrollLoadedContainerService
    {
        /// <summary>What of payroll is not set up: the tax tables, the payroll information (payroll year); Setup when all is.</summary>
        PayrollSetupStatus CheckPayrollLoaded();
    }
}

namespace VALNEVIK.Huxley.Services.API.Core
{
    /// <summary>
    /// The server API face of a business object service: saves and deletes in a data session. The stand-in raises
    /// validation errors (HuxleyValidationException) and reports no warnings, so the validation results it hands back are empty.
    /// </summary>
    public interface ISAPIBusinessObjectService<T> where T : class
    {
        T GetNewItem();

        T InsertItem(IDataSession dataSession, T item, bool validate, out IEnumerable<IValidationResult> validationResults);

        T InsertItem(IDataSession dataSession, T item, bool validate);

        /// <summary>Deletes the object with the record id; true when there was one.</summary>
        bool DeleteItem(IDataSession dataSession, int id);
    }
}

namespace VALNEVIK.Huxley.Services.API.TimeBilling
{
    public interface ISAPIActivitySlip : IActivitySlip, IIdentifiedBy
    {
    }
}

namespace VALNEVIK.Huxley.Services.API.TimeBilling.Services
{
    public interface ISAPIActivitySlipService : ISAPIBusinessObjectService<IActivitySlip>
    {
        /// <summary>The slips of the provider dated from and to (inclusive).</summary>
        IEnumerable<IActivitySlip> GetItemsByDateRange(IDataSession dataSession, int providerCardId, DateTime from, DateTime to);
    }

    public interface ISAPIActivityService
    {
        /// <summary>The rate a new slip of the activity gets: the activity's own rate, or the customer's billing rate.</summary>
        decimal GetDefaultRate(IDataSession dataSession, int activityId, int providerCardId, int? customerId);
    }
}

namespace VALNEVIK.Huxley.Services.API.PayrollAU.Entities
{
    public interface ISAPITimesheetEntry : ITimesheetEntry, IIdentifiedBy
    {
        /// <summary>The hours of the entry paid so far; an entry with paid hours is processed.</summary>
        decimal HoursPaid { get; }
    }

    /// <summary>An employee's pay in preparation.</summary>
    public interface IEmployeePaymentTemplate : IAggregateRoot
    {
        /// <summary>The timesheet entries and activity slips whose hours the pay takes.</summary>
        ICollection<ITimeAllocation> TimeAllocationData { get; }
    }

    public interface ITimeAllocation
    {
        int? TimeSheetId { get; }

        int? ActivitySlipId { get; }
    }
}

namespace VALNEVIK.Huxley.Services.API.PayrollAU.Services
{
    public interface ISAPITimesheetEntryService : ISAPIBusinessObjectService<ITimesheetEntry>
    {
        /// <summary>The timesheet entries of the employee dated from and to (inclusive).</summary>
        IEnumerable<ITimesheetEntry> GetItemsByDateRange(IDataSession dataSession, int employeeId, DateTime from, DateTime to);
    }

    public interface ISAPIEmployeePaymentTemplateService
    {
        IEnumerable<IEmployeePaymentTemplate> GetEmployeePaymentTemplatesByTimesheetIds(IDataSession dataSession, IEnumerable<int> timesheetEntryIds);

        IEnumerable<IEmployeePaymentTemplate> GetEmployeePaymentTemplatesByActivitySlipIds(IDataSession dataSession, IEnumerable<int> activitySlipIds);

        /// <summary>Saves the pending pay's time allocations; true when it was saved.</summary>
        bool UpdateItem(IDataSession dataSession, IEmployeePaymentTemplate template, bool validate);
    }
}

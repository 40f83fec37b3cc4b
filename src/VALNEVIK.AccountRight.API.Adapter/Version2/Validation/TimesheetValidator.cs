/*
 * Static timesheet checks, each an iterator or a wrapper around one, that yield at most one
 * Critical ValidationResult and yield nothing when the rule holds. They cover the order of the
 * start and end dates, whether each entry date falls within that range, whether existing entry
 * UIDs are unique across all lines, and two company preference checks that share the
 * TimesheetEntityCanNotBeUsedWhenUseTimesheetPreferenceIsNotOn code. Because they use yield
 * return, a check does not run until its result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    // To keep this class simple - these validation don't return a validation error if the object is null
    //      Instead null objects are checked in XxxxAPIEntity.Validate and a validation error returned from there
    public partial class TimesheetValidator
    {
        public static IEnumerable<ValidationResult> ValidateDateRange(Timesheet timesheet, string pathFor)
        {
            // A null timesheet gives an empty sequence; otherwise its StartDate and EndDate go to
            // the date overload below.
            return timesheet != null ? ValidateDateRange(timesheet.StartDate, timesheet.EndDate, pathFor) : Enumerable.Empty<ValidationResult>();
        }

        public static IEnumerable<ValidationResult> ValidateDateRange(DateTime startDate, DateTime endDate, string pathFor)
        {
            // Equal dates pass, while a start one day after the end yields the error, which is
            // reported with a null path.
            if (startDate > endDate)
            {
                yield return
                    new ValidationResult(ValidationErrorCodes.Timesheet_StartDate_EndDate_Invalid, (string) null,
                        Severity.Critical,
                        "'StartDate' should be prior to OR same as 'EndDate'");
            }
        }

        public static IEnumerable<ValidationResult> ValidateEntryHasUniqueIdentifiers(IEnumerable<TimesheetLine> lines, string pathFor)
        {
            // Entries are not enough to identify existing entries. 
            //      So only check the entries that has an Id, and ensure they are unique from other entries.
            // New entries have Guid.Empty for the UID

            if (lines != null)
            {
                // Entries from every line are flattened into one list; an entry whose UID is
                // Guid.Empty counts as new and is left out.
                var entriesWithId = (from line in lines
                                     from entry in line.Entries
                                     where entry.UID != Guid.Empty
                                     select entry).ToArray();
                // Duplicates show up as a gap between the two counts: UIDs A, A and B give 3
                // entries but 2 distinct UIDs, and one error is yielded no matter how many
                // duplicates there are.
                if (entriesWithId.Length !=
                    entriesWithId.Select(t => t.UID).Distinct().Count())
                {
                    yield return
                        new ValidationResult(ValidationErrorCodes.Timesheet_Entry_Uids_Not_Unique, pathFor,
                            Severity.Critical,
                            "Existing Timesheet Entry UIDs must be unique.");
                }
            }
        }

        public static IEnumerable<ValidationResult> ValidateEntryDateIsInDateRange(Timesheet timesheet, TimesheetEntry entry, string pathFor)
        {
            if (timesheet != null && entry != null)
            {
                // Both bounds are inclusive, so an entry dated on StartDate or on EndDate passes.
                if (entry.Date < timesheet.StartDate || entry.Date > timesheet.EndDate)
                {
                    yield return
                        new ValidationResult(ValidationErrorCodes.Timesheet_Entry_Date_Invalid, pathFor,
                            Severity.Critical,
                            "'Date' should be between 'StartDate' and 'EndDate'");
                }
            }
        }

        public static IEnumerable<ValidationResult> ValidateCanUseTimesheets(Timesheet timesheet, CompanyPreferencesDto companyPreferences)
        {
            // Only the UseTimesheets flag is read, and the result carries a null path.
            if (!companyPreferences.UseTimesheets)
            {
                yield return new ValidationResult(ValidationErrorCodes.TimesheetEntityCanNotBeUsedWhenUseTimesheetPreferenceIsNotOn, (string) null, Severity.Critical, "Company File preference to 'Use Timesheet for...' should be ON");
            }
        }

        public static IEnumerable<ValidationResult> ValidatePreferencesAllowsLink(BaseLink link, CompanyPreferencesDto companyPreferencesDto, string pathFor, string entityName)
        {
            // Yields the error when a link is supplied while timesheets are on and
            // UseTimesheetsAction is Payroll; with timesheets off or any other action, the link
            // passes, and entityName is appended to the message.
            if (link != null &&
                companyPreferencesDto.UseTimesheets && companyPreferencesDto.UseTimesheetsAction == PreferencesHowUseTimesheets.Payroll)
            {
                yield return new ValidationResult(ValidationErrorCodes.TimesheetEntityCanNotBeUsedWhenUseTimesheetPreferenceIsNotOn, pathFor, Severity.Critical, "Company File preference to 'Use Timesheet for TimeBilling and Payroll' should be ON to use " + entityName);
            }
        }
    }
}

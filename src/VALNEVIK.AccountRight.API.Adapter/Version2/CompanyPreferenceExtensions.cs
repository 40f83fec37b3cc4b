/*
 * Translates the timesheet preference enum into the API contract's TimesheetPreferenceUsage;
 * NoCheck and CheckTimesheet map by name.
 */
using System;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using PreferencesUseTimesheetsAction = VALNEVIK.Huxley.API.Enums.PreferencesUseTimesheetsAction;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public static class CompanyPreferenceExtensions
    {
        public static TimesheetPreferenceUsage GetTimesheetActionMappedType(this PreferencesUseTimesheetsAction type)
        {
            switch (type)
            {
                case PreferencesUseTimesheetsAction.NoCheck:
                    return TimesheetPreferenceUsage.NoCheck;
                case PreferencesUseTimesheetsAction.CheckTimesheet:
                    return TimesheetPreferenceUsage.CheckTimesheet;
            }
            // Reached for any other value, including undefined numeric values cast to the enum.
            throw new ArgumentOutOfRangeException(nameof(type));
        }
    }
}

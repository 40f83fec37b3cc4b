/*
 * Converts a Huxley timesheet-usage preference value into the API's timesheet enum, and only two
 * source values have a mapping.
 */
using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public static class TimesheetExtensions
	{
		public static PreferencesHowUseTimesheets TranslateToApi(this PreferencesUseTimesheetsAction huxAction)
		{
			switch (huxAction)
			{
				case PreferencesUseTimesheetsAction.DoNotUse:
					return PreferencesHowUseTimesheets.TimeBillingAndPayroll;

				case PreferencesUseTimesheetsAction.UseForPayrollOnly:
					return PreferencesHowUseTimesheets.Payroll;

				// Any other value, including undefined casts, throws with the parameter name.
				default:
					throw new ArgumentOutOfRangeException("huxAction");
			}
		}
	}
}

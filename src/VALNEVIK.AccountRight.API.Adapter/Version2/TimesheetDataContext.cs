/*
 * Builds lookups that turn the identifiers in one timesheet into surrogate keys for the company
 * file cf. Each lookup is a delegate over commandContext.SurrogateKeyHelper, wrapped with the
 * project's Memoize extension.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	using CardType = VALNEVIK.Huxley.API.Entities.CardType;

	internal class TimesheetDataContext
	{
		/// <summary>
		/// Setters are private, and the constructor assigns every delegate once.
		/// </summary>
		public Func<int?> GetEmployeeId { get; private set; }

		public Func<Guid[], IDictionary<Guid, IPayrollCategoryLookup>> GetPayrollCategoriesMap { get; private set; }

		public Func<Guid[], IDictionary<Guid, ILookup>> GetJobsMap { get; private set; }

		public Func<Guid[], IDictionary<Guid, ILookup>> GetCustomerUidMap { get; private set; }

		public Func<string[], IDictionary<string, ILookup>> GetCustomerDisplayIdMap { get; private set; }

		public Func<Guid[], IDictionary<Guid, ILookup>> GetActivitiesMap { get; private set; }

		public TimesheetDataContext(ApiCompanyFile cf, ICommandContext commandContext, Timesheet timesheet)
		{
			// Produces a nullable card id by handing both the employee's UID and DisplayID to
			// GetCardId with the Employee card type.
			GetEmployeeId = ((Func<int?>)(() => timesheet.Employee.Maybe(e => commandContext.SurrogateKeyHelper.GetCardId(cf, e.UID, e.DisplayID, CardType.Employee)))).Memoize();

			GetPayrollCategoriesMap = ((Func<Guid[], IDictionary<Guid, IPayrollCategoryLookup>>)((Guid[] a) => commandContext.SurrogateKeyHelper.GetPayrollCategoryKeysMap(cf, a))).Memoize();

			GetJobsMap = ((Func<Guid[], IDictionary<Guid, ILookup>>)((Guid[] a) => commandContext.SurrogateKeyHelper.GetJobsKeysMap(cf, a))).Memoize();

			// Customers can be matched by UID here or by display ID below. Both go through
			// GetContactKeysMap, and the overload is picked by the type of the key array.
			GetCustomerUidMap = ((Func<Guid[], IDictionary<Guid, ILookup>>)((Guid[] a) => commandContext.SurrogateKeyHelper.GetContactKeysMap(cf, a, CardType.Customer))).Memoize();

			GetCustomerDisplayIdMap = ((Func<string[], IDictionary<string, ILookup>>)((string[] a) => commandContext.SurrogateKeyHelper.GetContactKeysMap(cf, a, CardType.Customer))).Memoize();

			GetActivitiesMap = ((Func<Guid[], IDictionary<Guid, ILookup>>)((Guid[] a) => commandContext.SurrogateKeyHelper.GetActivitiesKeysMap(cf, a))).Memoize();
		}
	}
}

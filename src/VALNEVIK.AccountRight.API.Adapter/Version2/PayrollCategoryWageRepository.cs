/*
 * Wires the wage payroll category repository from a query helper and a command helper, and maps an
 * incoming API wage category onto a Huxley aggregate. The mapping first checks API-side
 * references: the override expense account and each exemption link. If any check fails, it throws
 * a ValidationException holding all the failures. It then copies fields, rebuilds the exemption
 * list, runs the Huxley service validator and hands the results to ProcessHuxleyValidationErrors.
 * TranslateHuxleyValidation turns Huxley property names and codes into API paths and error codes.
 * The account and exemption lookups sit in a per-call DependentData, so validation and mapping
 * share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using HuxleyValidationCodes = VALNEVIK.Huxley.API.ValidationCodes;
using WagesExemptPayrollCategoryType = VALNEVIK.Huxley.API.Enums.WagesExemptPayrollCategoryType;
using CategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class PayrollCategoryWageRepository : RepositoryEx2<PayrollCategoryWage, IWagesPayrollCategoryService, IWagesPayrollCategory>
	{
		/// <summary>
		/// Each repository instance gets its own new CommandContext for its command helper.
		/// </summary>
		public PayrollCategoryWageRepository(IApiRequestLogWriter requestLogWriter)
			: base(new PayrollCategoryWageRepositoryQueryHelperEx(requestLogWriter), new PayrollCategoryWageRepositoryCommandHelper(requestLogWriter, new CommandContext()),
			requestLogWriter)
		{
		}
	}
	
	public partial class PayrollCategoryWageRepositoryCommandHelper : CommandHelperBase2<IWagesPayrollCategory, PayrollCategoryWage,
		IWagesPayrollCategoryService, ICommandContext>
	{
		public PayrollCategoryWageRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
		{
		}

		public override IWagesPayrollCategory MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, PayrollCategoryWage apiEntity,
			IWagesPayrollCategory huxleyAggregate, params object[] args)
		{
			// Built before validation so that validation and the mapping below share one set of
			// lookups.
			var dependantData = new DependentData(CommandContext, apiCompanyFile, apiEntity);
			// Validate returns a deferred sequence, so Any() is what actually runs the validators.
			// The Lazy lookups mean running it again does not fetch them again.
			var validationResults = Validate(apiEntity, dependantData);

			if (validationResults.Any())
			{
				throw new ValidationException(validationResults);
			}

			huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();

			huxleyAggregate.Description = apiEntity.Name;
			// An absent StpCategory leaves the aggregate's current value unchanged.
			if (apiEntity.StpCategory.HasValue)
			{
				huxleyAggregate.StpCategory = apiEntity.StpCategory.Value.ConvertFromApiStpCategory();
			}
			// For system categories only the name, STP category and exemptions are written. The
			// account, wage type and hourly settings are kept.
			if (!huxleyAggregate.IsSystem)
			{
				// The account lookup runs here if validation has not already forced it, for
				// example when no override account was sent.
				huxleyAggregate.AccountId = dependantData.AccountLookup.Value.Maybe(a => (int?) a.Id);
				huxleyAggregate.WageType = apiEntity.GetWageType();
				// Hourly settings are applied only when the type is Hourly and details were sent.
				// Otherwise the aggregate's existing rate fields stay as they are.
				if (apiEntity.HourlyDetails != null
				    && apiEntity.WageType == PayrollCategoryWageType.Hourly)
				{
					// Any PayRate other than FixedHourlyRate becomes the multiplier option.
					huxleyAggregate.PayRate = apiEntity.HourlyDetails.PayRate == HourlyDetailsPayRate.FixedHourlyRate
						? HourlyWagesPayRate.FixedHourlyRate
						: HourlyWagesPayRate.HourlyRateMultiplier;

					if (apiEntity.HourlyDetails.PayRate == HourlyDetailsPayRate.FixedHourlyRate)
					{
						// A missing FixedHourlyRate is written as 0. The multiplier field is not
						// touched in this branch.
						huxleyAggregate.FixedHourlyPayRate = apiEntity.HourlyDetails.FixedHourlyRate.GetValueOrDefault();
					}

					// Only the field that matches the chosen rate is written, and the other keeps
					// its previous value.
					if (apiEntity.HourlyDetails.PayRate == HourlyDetailsPayRate.RegularRateMultiplier)
					{
						huxleyAggregate.PayRateMultiplier =
							apiEntity.HourlyDetails.RegularRateMultiplier.GetValueOrDefault();
					}

					huxleyAggregate.AutoAdjustBase = apiEntity.HourlyDetails.AutomaticallyAdjustBaseAmounts;
				}
			}

			// Exemptions are replaced rather than merged. A null Exemptions list falls back to an
			// empty array, so it clears them all.
			huxleyAggregate.ExemptPayrollCategories.Clear();
			foreach (var exemption in ((IEnumerable<PayrollCategoryLink>) apiEntity.Exemptions).Maybe(a => a,
				new PayrollCategoryLink[] {}))
			{
				// Each UID was checked against the key map during validation. The map also
				// supplies the category's type, which is converted to the exempt-category enum.
				huxleyAggregate.ExemptPayrollCategories.Add(new WagesExemptPayrollCategoryRefVO
				{
					PayrollCategoryId = dependantData.PayrollCategoryKeys.Value[exemption.UID].Id,
					PayrollCategoryTypeEnum = dependantData.PayrollCategoryKeys.Value[exemption.UID].Type.GetExemptPayrollCategoryType()
				});
			}

			// The service validator sees the fully mapped aggregate, so rules that span several
			// fields are checked after the API-side checks pass.
			var huxleyValidationResult = ((IValidator)apiCompanyFile.CreateService<IWagesPayrollCategoryService>()).Validate(huxleyAggregate);
			ProcessHuxleyValidationErrors(huxleyValidationResult);

			return huxleyAggregate;
		}

		/// <summary>
		/// Builds a lazy chain of checks. The override account, when one is sent, must exist and
		/// must not be a header account. Each exemption must exist and is checked against the
		/// Superannuation and Tax category types. Every failure carries a JSON path to the field
		/// that caused it.
		/// </summary>
		private IEnumerable<ValidationResult> Validate(PayrollCategoryWage apiEntity, DependentData dependantData)
		{
			var validationResults = Enumerable.Empty<ValidationResult>();

			if (apiEntity.OverriddenWagesExpenseAccount != null)
			{
				validationResults = validationResults.Concat(AccountValidator.ValidateNonNullAccountExists(apiEntity.OverriddenWagesExpenseAccount,
					guid => dependantData.AccountLookup.Value.Maybe(a => (int?) a.Id),
					JSonPath.PathFor<PayrollCategoryWage, Guid>(t => t.OverriddenWagesExpenseAccount.UID)));
				
				validationResults = validationResults.Concat(AccountValidator.ValidateAccountIsNonHeader(apiEntity.OverriddenWagesExpenseAccount,
					guid => dependantData.AccountLookup.Value.Maybe(a => a.IsHeader, false),
					JSonPath.PathFor<PayrollCategoryWage, Guid>(t => t.OverriddenWagesExpenseAccount.UID)));
			}

			if (apiEntity.Exemptions != null)
			{
				var exemptionsPath = JSonPath.PathFor<PayrollCategoryWage, IEnumerable<PayrollCategoryLink>>(pc => pc.Exemptions);
				// For index 2, the result is the Exemptions path with "[2]" appended, combined
				// with the UID sub-path. This points an error at one link.
				Func<int, string, string> exemptionsFullPath = (index, subPath) => string.Format("{0}[{1}]", exemptionsPath, index).PathCombine(subPath);
				validationResults = validationResults.Concat(apiEntity.Exemptions
					.SelectMany((link, index) => PayrollCategoryValidator.ValidateNonNullPayrollCategoryExists(link, dependantData.PayrollCategoryKeys, exemptionsFullPath(index, JSonPath.PathFor<PayrollCategoryLink, Guid>(l => l.UID))))
					);
				validationResults = validationResults.Concat(apiEntity.Exemptions
					.SelectMany((link, index) => PayrollCategoryValidator.ValidatePayrollCategoryIsAcceptable(link, guid => dependantData.PayrollCategoryKeys.Value.GetValueElseDefault(guid),
													new[] { CategoryType.Superannuation, CategoryType.Tax }, exemptionsFullPath(index, JSonPath.PathFor<PayrollCategoryLink, Guid>(l => l.UID))))
					);
			}

			return validationResults;
		}
		
		/// <summary>
		/// Holds the lazily loaded lookups for one mapping call, so each store query runs at most
		/// once.
		/// </summary>
		private class DependentData
		{
			public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, PayrollCategoryWage category)
			{
				// The lookup is keyed by the override account's UID, taken through Maybe. It is
				// not queried until Value is first read.
				AccountLookup = new Lazy<IAccountLookup>(() => commandContext.SurrogateKeyHelper.GetAccountLookup(apiCompanyFile, category.OverriddenWagesExpenseAccount.Maybe(a => a.UID)));
				
				// Exemption UIDs are gathered and de-duplicated when the object is built. If there
				// are none, the key map is an empty dictionary and the store is not called.
				var exemptions = (category.Exemptions ?? Enumerable.Empty<PayrollCategoryLink>()).Select(x => x.UID).Distinct().ToArray();
				PayrollCategoryKeys = new Lazy<IDictionary<Guid, IPayrollCategoryLookup>>(() => exemptions.Any()
					? commandContext.SurrogateKeyHelper.GetPayrollCategoryKeysMap(apiCompanyFile, exemptions)
					: new Dictionary<Guid, IPayrollCategoryLookup>());
			}

			public Lazy<IDictionary<Guid, IPayrollCategoryLookup>> PayrollCategoryKeys { get; private set; }
			public Lazy<IAccountLookup> AccountLookup { get; private set; }
		}

		/// <summary>
		/// Maps one Huxley validation result to an API result in two steps. Three Huxley property
		/// names are first renamed to their API JSON paths, for example Description becomes the
		/// Name path. Any other name passes through unchanged. The code is then translated, with
		/// fixed messages for wage-specific failures.
		/// </summary>
		public override VALNEVIK.AccountRight.API.Core.Base.ValidationResult TranslateHuxleyValidation(VALNEVIK.Huxley.API.Core.Validation.IValidationResult result, PayrollCategoryWage entity)
		{
			var path = result.PropertyName;
			switch (result.PropertyName)
			{
				case "FixedHourlyPayRate":
					path = JSonPath.PathFor<PayrollCategoryWage, decimal?>(w => w.HourlyDetails.FixedHourlyRate);
					break;
				case "PayRateMultiplier":
					path = JSonPath.PathFor<PayrollCategoryWage, decimal?>(w => w.HourlyDetails.RegularRateMultiplier);
					break;
				case "Description":
					path = JSonPath.PathFor<PayrollCategoryWage, string>(w => w.Name);
					break;
			}

			switch (result.Code)
			{
				case HuxleyValidationCodes.RequiredField:
					return new ValidationResult(ValidationErrorCodes.Required, path);
				case HuxleyValidationCodes.InvalidField:
					return new ValidationResult(ValidationErrorCodes.PatternMismatch, path);
				case HuxleyValidationCodes.PayrollCategoryUpdateChangesAmounts:
					// This code produces ValidationResult.Suppressed instead of an error.
					return ValidationResult.Suppressed;
				case HuxleyValidationCodes.PayrollCategoryUpdateChangingTypeFailed:
					return new ValidationResult(ValidationErrorCodes.WageCategory, path, message: "Wage Category linked to employee(s). Changing the wage type will clear the amounts entered for employee(s) against the wage category");
				case HuxleyValidationCodes.PayrollCategoryUpdateUsedOnTimesheet:
					return new ValidationResult(ValidationErrorCodes.WageCategory, path, message: "Cannot update wage category used on Timesheet");
				case HuxleyValidationCodes.CannotDeleteSystemPayrollCategory:
					return new ValidationResult(ValidationErrorCodes.WageCategoryCannotDeleteSystemCategory, path, message: "Cannot delete system wage category");
				case HuxleyValidationCodes.PayrollCategoryDeleteLinkedEmployees:
					return new ValidationResult(ValidationErrorCodes.WageCategory, path, message: "Cannot delete wage category linked to employee(s)");
				case HuxleyValidationCodes.CannotDeletePayrollCategoryOnStandardPays:
					return new ValidationResult(ValidationErrorCodes.WageCategory, path, message: "Cannot delete wage category used in standard pay");
				case HuxleyValidationCodes.CannotDeletePayrollCategoryOnTimesheets:
					return new ValidationResult(ValidationErrorCodes.WageCategory, path, message: "Cannot delete wage category used in timesheet");
				case HuxleyValidationCodes.DuplicateField:
					return new ValidationResult(ValidationErrorCodes.Duplicate, path, message: "Wage Category name is in use");
				case HuxleyValidationCodes.InvalidStpCategory:
					return new ValidationResult(ValidationErrorCodes.StpCategoryInvalid, path, message: "The STP category value is invalid");
				default:
					// Codes not listed above are translated by the base class, using the same
					// path.
					return base.TranslateHuxleyValidation(result, entity);
			}
		}
	}
}

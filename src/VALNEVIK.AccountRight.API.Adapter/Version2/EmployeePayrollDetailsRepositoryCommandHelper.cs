/*
 * Maps an incoming employee payroll details resource onto an existing Huxley payroll aggregate and
 * translates Huxley validation codes back into API validation results.
 * MapApiEntityToHuxleyAggregate first collects every payroll category UID referenced anywhere in
 * the request and resolves them with one lookup through a per-call data context. It then validates
 * and throws before touching the aggregate, copies the scalar fields, and rebuilds the standard
 * pay lines. Wage and tax lines are handled here; superannuation, deduction, employer expense and
 * entitlement lines go to the injected helpers. All of these share the same category map and
 * service, and they run in a fixed order after the wage step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.Utilities;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;
using ValidationResult = VALNEVIK.AccountRight.API.Core.Base.ValidationResult;
using Severity = VALNEVIK.AccountRight.API.Core.Base.Severity;
using JSonPath = VALNEVIK.AccountRight.API.Core.Domain.Validation.JSonPath;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Repository Command Helper for Employee Payroll Details Resource.
    /// </summary>
    public partial class EmployeePayrollDetailsRepositoryCommandHelper : CommandHelperBase2<IEmployeePayrollDetails, EmployeePayrollDetails, IEmployeePayrollDetailsService, ICommandContext>
    {
        /// <summary>
        /// Collaborators that map the superannuation, deduction, employer expense and entitlement
        /// sections, each receiving the same category map, data context and service as the local
        /// wage and tax mapping.
        /// </summary>
        private readonly IEmployeePayrollDetailsSuperannuationCommandHelper _superHelper;
        private readonly IEmployeePayrollDetailsDeductionCommandHelper _deductionHelper;
        private readonly IEmployeePayrollDetailsEmployerExpenseCommandHelper _employerExpenseHelper;
        private readonly IEmployeePayrollDetailsEntitlementCommandHelper _entitlementsHelper;

        public EmployeePayrollDetailsRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext, IEmployeePayrollDetailsSuperannuationCommandHelper superHelper,
            IEmployeePayrollDetailsDeductionCommandHelper deductionHelper, IEmployeePayrollDetailsEmployerExpenseCommandHelper employerExpenseHelper, IEmployeePayrollDetailsEntitlementCommandHelper entitlementsHelper)
            : base(requestLogWriter, commandContext)
        {
            _superHelper = superHelper;
            _deductionHelper = deductionHelper;
            _employerExpenseHelper = employerExpenseHelper;
            _entitlementsHelper = entitlementsHelper;

        }

        [ExcludeFromCoverage("abstract override not required when using container")]
        protected override Guid? GetUidFromAggregate(IEmployeePayrollDetails huxleyAggregate)
        {
            throw new NotImplementedException();
        }

        public override IEmployeePayrollDetails MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, EmployeePayrollDetails apiEntity, IEmployeePayrollDetails huxleyAggregate, params object[] args)
        {
            // A new data context is built for each call, so lookups made through it are scoped to
            // this company file and command context and are not reused between requests.
            var dataContext = new EmployeePayrollDetailsDataContext(apiCompanyFile, CommandContext);

            // Later steps read Wage members directly, including the WageCategories collection
            // below and the whole of MapWages. An empty wage object lets a request without a Wage
            // section flow through without null checks.
            if (apiEntity.Wage == null)
            {
                apiEntity.Wage = new EmployeeWageInfo();
            }

            // Gathers category UIDs from tax, wages, superannuation, deductions, employer expenses
            // and entitlements. The map built from them is the single source every later mapping
            // step indexes into.
            var payrollCategoryGuids = new List<Guid>();

            apiEntity.Tax.Do(t => t.TaxCategory.Do(tc => payrollCategoryGuids.Add(tc.UID)));

            apiEntity.Wage.WageCategories.Do(wc => payrollCategoryGuids.AddRange(wc.Where(t => t != null).Select(t => t.UID)));

            apiEntity.Superannuation.Do(s => s.SuperannuationCategories.Do(wc => payrollCategoryGuids.AddRange(wc.Where(t => t != null).Select(t => t.UID))));

            apiEntity.Deductions.Do(d => payrollCategoryGuids.AddRange(d.Where(t => t != null).Select(t => t.UID)));

            apiEntity.EmployerExpenses.Do(d => payrollCategoryGuids.AddRange(d.Where(t => t != null).Select(t => t.UID)));

            // Entitlements contribute the UID of their nested EntitlementCategory, and entries
            // whose category is null are skipped rather than added.
            apiEntity.Entitlements.Do(s => payrollCategoryGuids.AddRange(s.Where(t => t?.EntitlementCategory != null).Select(t => t.EntitlementCategory.UID)));

            // Distinct collapses a category listed in several sections, or twice in one section,
            // into a single key. For example, the same UID appearing in both Deductions and
            // EmployerExpenses is looked up once.
            var payrollCategoriesMap = dataContext.GetPayrollCategoryMap(payrollCategoryGuids.Distinct().ToArray());

            // Only the wages expense account is resolved. With no Wage account given, an empty UID
            // array is passed, and MapWages then falls back to the default account.
            var accountsMap = dataContext.GetAccountsMap(apiEntity.Wage.Maybe(t => t.WagesExpenseAccount).Maybe(t => new[] { t.UID }, new Guid[0]));
            // Validation runs against the resolved maps before any assignment. A failing request
            // therefore throws a ValidationException and leaves the aggregate untouched.
            var validationErrors = Validate(apiEntity, payrollCategoriesMap, accountsMap, dataContext);

            if (validationErrors.Any())
            {
                throw new ValidationException(validationErrors);
            }
            var service = apiCompanyFile.CreateService<IEmployeePayrollDetailsService>();

            huxleyAggregate.DateOfBirth = apiEntity.DateOfBirth;
            huxleyAggregate.EmployeeGender = apiEntity.Gender.GetGenderMappedType();
            huxleyAggregate.StartDate = apiEntity.StartDate;
            huxleyAggregate.TerminationDate = apiEntity.TerminationDate;
            huxleyAggregate.EmploymentBasis = apiEntity.EmploymentBasis.GetEmploymentBasisMappedTypeOrDefault();
            huxleyAggregate.EmploymentCategory = apiEntity.EmploymentCategory.GetEmploymentCategoryMappedTypeOrDefault();
            huxleyAggregate.Status = apiEntity.EmploymentStatus.GetEmploymentStatusMappedTypeOrDefault();
            huxleyAggregate.EmploymentClassificationId = apiEntity.EmploymentClassification.Maybe(t => dataContext.GetClassificationByUid(t.UID));
            huxleyAggregate.PaySlipDelivery = apiEntity.PaySlipDelivery.GetMappedTypeOrDefault();
            huxleyAggregate.PaySlipEmail = apiEntity.PaySlipEmail;
            // The incoming row version is converted to bytes and stored as the aggregate's change
            // counter.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();

            // A missing TimeBilling section sets both billing rate and cost per hour to 0 rather
            // than keeping the previous values.
            huxleyAggregate.BillingRate = apiEntity.TimeBilling.Maybe(t => t.EmployeeBillingRateExcludingTax, 0);
            huxleyAggregate.CostPerHour = apiEntity.TimeBilling.Maybe(t => t.CostPerHour, 0);

            // Origin country changes only when the request marks it as specified. A blank or
            // whitespace value clears it. Otherwise the validator's canonical country name is
            // stored when one is found, and the trimmed input is stored when none is.
            if (apiEntity.OriginCountrySpecified)
            {
                if (string.IsNullOrWhiteSpace(apiEntity.OriginCountry))
                {
                    huxleyAggregate.OriginCountry = null;
                }
                else
                {
                    huxleyAggregate.OriginCountry = OriginCountryValidator.TryGetCanonicalCountryName(apiEntity.OriginCountry, out var canonical)
                        ? canonical
                        : apiEntity.OriginCountry.Trim();
                }
            }

            // Income stream is likewise only overwritten when specified, so omitting it keeps the
            // stored value.
            if (apiEntity.IncomeStreamSpecified)
            {
                huxleyAggregate.IncomeStream = apiEntity.IncomeStream.GetIncomeStreamMappedType();
            }

            // Order matters here. MapWages sets HourlyRate and AnnualSalary, which the wage line
            // amounts depend on. It also clears StandardPay and re-adds only the non-wage lines,
            // so MapTaxes and the helpers see the already rebuilt collection.
            MapWages(apiEntity, huxleyAggregate, accountsMap, dataContext, payrollCategoriesMap, service);
            MapTaxes(apiEntity, huxleyAggregate, dataContext, service, payrollCategoriesMap);
            _superHelper.Map(apiEntity, huxleyAggregate, dataContext, payrollCategoriesMap, service);
            _deductionHelper.Map(apiEntity, huxleyAggregate, dataContext, payrollCategoriesMap, service);
            _employerExpenseHelper.Map(apiEntity, huxleyAggregate, dataContext, payrollCategoriesMap, service);
            _entitlementsHelper.Map(apiEntity, huxleyAggregate, dataContext, payrollCategoriesMap, service, apiCompanyFile);
            return huxleyAggregate;
        }

        /// <summary>
        /// Converts the five Huxley codes checked below into API validation codes, each with a JSON
        /// path pointing at the offending request property and Critical severity. Any other code is
        /// passed to the base translation.
        /// </summary>
        public override ValidationResult TranslateHuxleyValidation(IValidationResult result, EmployeePayrollDetails entity)
        {
            // The three wage-category rules all point at Wage.WageCategories, since that is the
            // collection the caller must change to satisfy them.
            if (result.Code == Huxley.API.Core.Validation.ValidationErrorCodes.PayrollSalariedEmployeesMustBeLinkedToBaseSalaryWageCategory)
            {
                return new ValidationResult(
                    ValidationErrorCodes.SalariedEmployeesMustBeLinkedToBaseSalaryWageCategory,
                    JSonPath.PathFor<EmployeePayrollDetails, IEnumerable<PayrollCategoryLink>>(sm => sm.Wage.WageCategories),
                    Severity.Critical, "Salaried employees must be linked to Base Salary wage category");
            }

            if (result.Code == Huxley.API.Core.Validation.ValidationErrorCodes.PayrollHourlyEmployeesMustBeLinkedToBaseHourlyWageCategory)
            {
                return new ValidationResult(
                    ValidationErrorCodes.HourlyEmployeesMustBeLinkedToBaseHourlyWageCategory,
                    JSonPath.PathFor<EmployeePayrollDetails, IEnumerable<PayrollCategoryLink>>(sm => sm.Wage.WageCategories),
                    Severity.Critical, "Employees paid on Hourly basis must be linked to Base Hourly wage category");
            }

            if (result.Code == Huxley.API.Core.Validation.ValidationErrorCodes.PayrollWageCategoryUsedInTimesheetCannotBeUnAssigned)
            {
                return new ValidationResult(
                    ValidationErrorCodes.WageCategoryUsedInTimesheetCannotBeUnAssigned,
                    JSonPath.PathFor<EmployeePayrollDetails, IEnumerable<PayrollCategoryLink>>(sm => sm.Wage.WageCategories),
                    Severity.Critical, "Wage Category used on employee timesheet cannot be unassigned from employee record");
            }

            if (result.Code == Huxley.API.Core.Validation.ValidationErrorCodes.OriginCountryIsInvalid)
            {
                return new ValidationResult(ValidationErrorCodes.OriginCountryIsInvalid,
                    JSonPath.PathFor<EmployeePayrollDetails, string>(sm => sm.OriginCountry), Severity.Critical);
            }

            if (result.Code == Huxley.API.Core.Validation.ValidationErrorCodes.IncomeStreamIsInvalid)
            {
                return new ValidationResult(ValidationErrorCodes.IncomeStreamIsInvalid,
                    JSonPath.PathFor<EmployeePayrollDetails, IncomeStream?>(sm => sm.IncomeStream), Severity.Critical);
            }

            return base.TranslateHuxleyValidation(result, entity);
        }

        /// <summary>
        /// Copies wage settings, derives whichever of hourly rate or annual salary the pay basis
        /// does not supply, and then rebuilds the wage lines in StandardPay from the requested wage
        /// categories.
        /// </summary>
        private void MapWages(EmployeePayrollDetails apiEntity, IEmployeePayrollDetails huxleyAggregate, IDictionary<Guid, ILookup> accountsMap, EmployeePayrollDetailsDataContext dataContext,
                              IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap, IEmployeePayrollDetailsService service)
        {
            var employeeWageInfo = apiEntity.Wage;

            huxleyAggregate.PayBasis = employeeWageInfo.PayBasis.GetMappedTypeOrDefault();
            huxleyAggregate.AnnualSalary = employeeWageInfo.AnnualSalary;
            huxleyAggregate.HourlyRate = employeeWageInfo.HourlyRate;
            huxleyAggregate.PayFrequency = employeeWageInfo.PayFrequency.GetMappedTypeOrDefault();
            huxleyAggregate.WeeklyPayPeriodHours = employeeWageInfo.HoursInWeeklyPayPeriod;
            // With no expense account in the request, the data context default is used, or 0 when
            // there is none. When an account is given, its UID is expected to be a key of
            // accountsMap, which was built from that same UID.
            huxleyAggregate.WagesExpenseAccountId = employeeWageInfo.WagesExpenseAccount.Maybe(t => accountsMap[t.UID].Id, dataContext.GetDefaultWagesExpenseAccountId() ?? 0);

            // Salaried pay derives the hourly rate, rounded to 4 places. For example, if
            // NumberOfPaysPerYear returns 52, an annual salary of 52000 with 40 weekly hours gives
            // 52000 / 52 / 40 = 25.0000. Zero hours yields 0 instead of dividing by zero.
            if (huxleyAggregate.PayBasis == EmployeePayBasis.Salary)
            {
                huxleyAggregate.HourlyRate = huxleyAggregate.WeeklyPayPeriodHours == 0
                ? 0 : Math.Round(huxleyAggregate.AnnualSalary / PayrollUtility.NumberOfPaysPerYear((int)huxleyAggregate.PayFrequency) / huxleyAggregate.WeeklyPayPeriodHours, 4, MidpointRounding.AwayFromZero);
            }
            else if (huxleyAggregate.PayBasis == EmployeePayBasis.Hourly)
            {
                // Hourly pay derives the annual salary, rounded to 2 places. For example, a rate
                // of 25 with 52 pays and 38 hours gives 25 * 52 * 38 = 49400.00. Zero hours also
                // yields 0 here.
                huxleyAggregate.AnnualSalary = huxleyAggregate.WeeklyPayPeriodHours == 0
            ? 0 : Math.Round(huxleyAggregate.HourlyRate * PayrollUtility.NumberOfPaysPerYear((int)huxleyAggregate.PayFrequency) * huxleyAggregate.WeeklyPayPeriodHours, 2, MidpointRounding.AwayFromZero);
            }

            // we start by updating the standard pay lines
            var huxleyHourlyWages = huxleyAggregate.StandardPay.OfType<IEmployeePayrollDetailsHourlyWagesLine>().ToArray();
            var huxleySalaryWages = huxleyAggregate.StandardPay.OfType<IEmployeePayrollDetailsLine>().ToArray();
            // Lines that are neither hourly nor salary wage lines, such as the tax and
            // helper-managed lines, are kept and re-added after the clear. Wage lines are removed
            // unless a requested category adds them back, so an omitted category drops its line.
            var payrollCategoryLines = huxleyAggregate.StandardPay.Where(t => !huxleyHourlyWages.Contains(t) && !huxleySalaryWages.Contains(t)).ToArray();

            huxleyAggregate.StandardPay.Clear();
            payrollCategoryLines.ForEach(t => huxleyAggregate.StandardPay.Add(t));

            if (employeeWageInfo.WageCategories != null)
            {
                foreach (var category in employeeWageInfo.WageCategories)
                {
                    // Each requested category is routed by the WageType in its lookup: Salary
                    // categories get salary lines, and every other type gets an hourly line.
                    var lookup = payrollCategoriesMap[category.UID];

                    if (lookup.WageType == WageType.Salary)
                    {
                        AddSalaryWageLine(huxleyAggregate, huxleySalaryWages, lookup, service, employeeWageInfo);
                    }
                    else
                    {
                        AddHourlyWageLine(huxleyAggregate, huxleyHourlyWages, lookup, service, employeeWageInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the existing salary line whose category id matches, so its stored values carry
        /// over, or creates a new one from the service. The line is then appended to StandardPay.
        /// SingleOrDefault throws if two existing lines share the category id.
        /// </summary>
        private static void AddSalaryWageLine(IEmployeePayrollDetails huxleyAggregate, IEnumerable<IEmployeePayrollDetailsLine> huxleySalaryWages, IPayrollCategoryLookup payrollCategoryLookup,
                                              IEmployeePayrollDetailsService service, EmployeeWageInfo employeeWageInfo)
        {
            var wageLine = huxleySalaryWages.SingleOrDefault(t => t.SalaryWagesPayrollCategoryId == payrollCategoryLookup.Id);

            if (wageLine == null)
            {
                wageLine = service.GetNewSalaryLine();
                wageLine.SalaryWagesPayrollCategoryId = payrollCategoryLookup.Id;
            }

            // Only system categories have their amount recalculated; a non-system line keeps
            // whatever amount it already held.
            if (payrollCategoryLookup.IsSystem)
            {
                switch (employeeWageInfo.PayBasis)
                {
                    case EmploymentPayBasis.Salaried:
                        // For salaried employees the amount is hourly rate times weekly hours. For
                        // example, 25.0000 * 40 = 1000.00.
                        var hoursPerWeek = employeeWageInfo.HoursInWeeklyPayPeriod;
                        wageLine.Amount = CalculateAmount(huxleyAggregate.HourlyRate, hoursPerWeek);
                        break;
                    case EmploymentPayBasis.Wage:
                        // For wage-basis employees a new line starts at 0, and an existing line
                        // keeps its amount.
                        if (wageLine.IsNew)
                        {
                            wageLine.Amount = 0;
                        }

                        // we want to preserve the amount so that it can be changed in the next store
                        break;
                }
            }

            huxleyAggregate.StandardPay.Add(wageLine);
        }

        /// <summary>
        /// Rounds to cents with midpoint away from zero. For example, 12.345 becomes 12.35 and
        /// -12.345 becomes -12.35.
        /// </summary>
        private static decimal CalculateAmount(decimal hourlyRate, decimal hours)
        {
            return Math.Round(hourlyRate * hours, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Reuses or creates the hourly line for the category in the same way as the salary path,
        /// then sets its amount and appends it to StandardPay.
        /// </summary>
        private static void AddHourlyWageLine(IEmployeePayrollDetails huxleyAggregate, IEnumerable<IEmployeePayrollDetailsHourlyWagesLine> huxleyHourlyWages, IPayrollCategoryLookup categoryLookup,
                                              IEmployeePayrollDetailsService service, EmployeeWageInfo employeeWageInfo)
        {
            var wageLine = huxleyHourlyWages.SingleOrDefault(t => t.HourlyWagesPayrollCategoryId == categoryLookup.Id);

            if (wageLine == null)
            {
                wageLine = service.GetNewHourlyLine();
                wageLine.HourlyWagesPayrollCategoryId = categoryLookup.Id;
            }

            if (categoryLookup.IsSystem)
            {
                // New system lines are zeroed first, so the amount below is based on 0 hours
                // unless the wage-basis branch sets them.
                if (wageLine.IsNew)
                {
                    wageLine.Hours = 0;
                    wageLine.Amount = 0;
                }

                // Wage-basis employees get the weekly hours on the system line. For example, a
                // rate of 25 and 38 hours gives an amount of 950.00. Salaried employees keep the
                // line's existing hours.
                if (employeeWageInfo.PayBasis == EmploymentPayBasis.Wage)
                {
                    var defaultPayrollHours = employeeWageInfo.HoursInWeeklyPayPeriod;
                    wageLine.Hours = defaultPayrollHours;
                }

                wageLine.Amount = CalculateAmount(huxleyAggregate.HourlyRate, wageLine.Hours);
            }
            else
            {
                // Non-system categories compute their amount from the category lookup, the line's
                // stored hours and the derived hourly rate.
                wageLine.Amount = EmployeePayrollDetailsExtensions.CalculateHourlyWageAmount(categoryLookup, wageLine.Hours, huxleyAggregate.HourlyRate);
            }

            huxleyAggregate.StandardPay.Add(wageLine);
        }

        /// <summary>
        /// Copies tax settings and keeps at most one tax line in StandardPay in step with the
        /// requested tax category. A missing Tax section zeroes the numeric fields and clears the
        /// tax table.
        /// </summary>
        private static void MapTaxes(EmployeePayrollDetails apiEntity, IEmployeePayrollDetails huxleyAggregate, EmployeePayrollDetailsDataContext dataContext,
                                     IEmployeePayrollDetailsService service, IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap)
        {
            huxleyAggregate.ExtraTax = apiEntity.Tax.Maybe(t => t.ExtraTaxPerPay, 0);

            // When the incoming tax file number equals the literal "xxx xxx xxx", the stored
            // number is left as it is. Any other value, including null, overwrites it.
            if (apiEntity.Tax.Maybe(t => t.TaxFileNumber, null) != "xxx xxx xxx")
            {
                huxleyAggregate.TaxFileNumber = apiEntity.Tax.Maybe(t => t.TaxFileNumber, null);
            }

            huxleyAggregate.TaxTableId = apiEntity.Tax.Maybe(t => t.TaxTable, null).Maybe(t => dataContext.GetTaxTableIdByUid(t.UID));
            huxleyAggregate.TotalRebates = apiEntity.Tax.Maybe(t => t.TotalRebatesPerYear, 0);
            huxleyAggregate.WithholdingVariationRate = apiEntity.Tax.Maybe(t => t.WithholdingVariationRate, 0);

            // SingleOrDefault expects no more than one tax line and throws if several exist.
            var huxleyTax = huxleyAggregate.StandardPay.OfType<IEmployeePayrollDetailsTaxLine>().SingleOrDefault();

            // When a tax category is given, an existing tax line is re-pointed at it, or a new
            // line is created and added. When none is given, any existing tax line is removed.
            if (apiEntity.Tax.Maybe(t => t.TaxCategory, null) != null)
            {
                if (huxleyTax == null)
                {
                    huxleyTax = service.GetNewTaxLine();
                    huxleyAggregate.StandardPay.Add(huxleyTax);
                }

                huxleyTax.TaxPayrollCategoryId = payrollCategoriesMap[apiEntity.Tax.TaxCategory.UID].Id;
            }
            else
            {
                if (huxleyTax != null)
                {
                    huxleyAggregate.StandardPay.Remove(huxleyTax);
                }
            }
        }
    }
}

/*
 * Builds employee pay advices from payroll data. One flat query returns a row per pay event line,
 * and the rows are grouped by pay event into an advice with its lines, rates, year-to-date totals
 * and gross pay. Lookups for the employer, superannuation funds, employment classifications,
 * payroll categories, entitlement accruals and monthly category registers are each fetched once
 * for the whole result and shared by every advice. Year-to-date values come from monthly registers
 * summed up to the payment's month end, minus transactions later in that month, plus any
 * entitlement carry-over. A static constructor maps OData property paths to query fields so
 * request filters can be turned into predicates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class EmployeePayrollAdviceRepositoryQueryHelper : QueryHelperEx<EmployeePayrollAdvice>
    {
        public EmployeePayrollAdviceRepositoryQueryHelper(Core.Utilities.Extensions.IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Fetching an advice by surrogate key is not supported by this helper, so callers must go
        /// through the filtered list path in GetEntities.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only the company name and ABN are fetched, since those are the only employer fields
        /// placed on an advice.
        /// </summary>
        private EntityQuery<CompanyInfoEntity> EmployerQuery() =>
            new QueryFactory().CompanyInfo.Include(CompanyInfoFields.CompanyName, CompanyInfoFields.Abn);

        protected override IEnumerable<EmployeePayrollAdvice> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // Each row is one pay event line, with the event's header values repeated on every
                // line of that event.
                var flatEvents = adapter.FetchQuery<PayrollAdviceFlatDto>(EmployeePayrollAdviceQuery(filterPredicate));

                // Returning early avoids Min and Max below, which would throw on an empty
                // sequence.
                if (!flatEvents.Any())
                {
                    return Enumerable.Empty<EmployeePayrollAdvice>();
                }

                // The date range spanned by all fetched events bounds the later lookups, so one
                // query per lookup serves every advice instead of one per event.
                var minPaymentDate = flatEvents.Min(t => t.PaymentDate);
                var maxPaymentDate = flatEvents.Max(t => t.PaymentDate);

                var minPayrollYear = DateUtility.GetPayrollYear(minPaymentDate);
                var maxPayrollYear = DateUtility.GetPayrollYear(maxPaymentDate);

                // The range ends at the month end of the latest payment, because the year-to-date
                // calculation must subtract transactions that fall later in each payment's month.
                var remainingTransactions = GetAllTransactionsByEmployeeId(adapter, flatEvents, minPaymentDate, DateUtility.GetMonthEnd(maxPaymentDate));
                // A single employer link is built from the first company info row and shared by
                // every advice.
                var employer = adapter.FetchQueryEntity(EmployerQuery()).FirstOrDefault()
                    .Maybe(t => new CompanyLink() { ABNOrTFN = t.Abn, CompanyName = t.CompanyName });

                var employmentClassificationLinks = GetEmploymentClassificationsById(adapter, flatEvents);
                var superannuationFundLinks = GetSuperannuationFundsById(adapter, flatEvents);
                var payrollCategoryLinks = GetPayrollCategoriesById(adapter, flatEvents);

                // Accruals and registers are keyed by employee payroll details record, so they are
                // fetched for the distinct set of records across all events.
                var employeePayrollDetailsIds = flatEvents.Select(t => t.EmployeePayrollDetailsRecordId).Distinct().ToArray();

                var entitlementAccrualDtos = GetEntitlementAccrualsByEmployeePayrollDetailsIdAndPayrollCategoryId(
                    adapter, employeePayrollDetailsIds, minPayrollYear, maxPayrollYear);

                var payrollCategoryRegisters = GetRegisters(adapter, employeePayrollDetailsIds, minPayrollYear, maxPayrollYear);

                // Grouping by pay event turns the flat rows back into one advice each; the first
                // row of a group supplies the header values and the whole group supplies the
                // lines.
                return flatEvents.GroupBy(epal => epal.EmployeePaymentEventRecordId).Select(g => new { FlatEvent = g.First(), FlatEventLines = g }).Select(t =>
                {
                    var flatEvent = t.FlatEvent;
                    var endOfMonth = DateUtility.GetMonthEnd(flatEvent.PaymentDate);

                    // Only this employee's transactions dated strictly after this payment and no
                    // later than its month end are kept. For a payment on the 10th in a 31-day
                    // month, that covers the 11th to the 31st. They are grouped by payroll
                    // category for the year-to-date subtraction.
                    var remainingTransactionsByPayrollCategoryId = remainingTransactions.GetValueOr(flatEvent.EmployeeId, () => new List<PayrollAdviceFlatLightDto>())
                        .Where(r => r.PaymentDate.Date > flatEvent.PaymentDate.Date && r.PaymentDate.Date <= endOfMonth.Date).GroupBy(r => r.LinePayrollCategoryId)
                        .ToDictionary(k => k.Key, v => v.ToList());
                    // Accruals are looked up by payroll details record and then by the payroll
                    // year of this payment, falling back to an empty list so the carry-over sums
                    // to zero.
                    var accruals = entitlementAccrualDtos.Maybe(a => a.GetValueElseDefault(flatEvent.EmployeePayrollDetailsRecordId))
                        .Maybe(a => a.GetValueElseDefault(DateUtility.GetPayrollYear(flatEvent.PaymentDate)), new List<EntitlementAccrualDto>()).Maybe(a => a, new List<EntitlementAccrualDto>());

                    var advice = new EmployeePayrollAdvice()
                    {
                        UID = flatEvent.EmployeePaymentEventUID,
                        Employer = employer,
                        Employee = flatEvent.Employee.ConvertToCardLink<EmployeeLink>(),
                        PayPeriodStartDate = flatEvent.PayPeriodStart,
                        PayPeriodEndDate = flatEvent.PayPeriodEnd,
                        PaymentDate = flatEvent.PaymentDate,
                        ChequeNumber = flatEvent.ChequeNumber,
                        NetPay = flatEvent.NetPay,
                        DateOfBirth = flatEvent.DateOfBirth,
                        PayFrequency = flatEvent.PayFrequency,
                        AnnualSalary = flatEvent.CurrentAnnualSalary,
                        HourlyRate = flatEvent.CurrentHourlyRate,
                        SuperannuationFund = flatEvent.SuperannuationFundId.HasValue ? superannuationFundLinks[flatEvent.SuperannuationFundId.Value] : null,
                        EmploymentClassification = flatEvent.EmploymentClassificationId.HasValue ? employmentClassificationLinks[flatEvent.EmploymentClassificationId.Value] : null,

                        Lines = t.FlatEventLines
                            .Select(l => new { PayrollCategory = payrollCategoryLinks[l.LinePayrollCategoryId], Line = l })
                            .Where(l => l.PayrollCategory.PrintOnPayAdvice.GetValueOrDefault(true)).Select(l =>
                                {
                                    // Amounts of hourly based entitlements are hidden, so those
                                    // lines carry hours only, and no rate is calculated for them.
                                    // Other amounts get the category's sign multiplier.
                                    var line = l.Line;
                                    var shouldHideAmount = l.PayrollCategory.Type == PayrollCategoryType.HourlyBasedEntitlement;
                                    var amount = shouldHideAmount ? (decimal?)null : line.LineAmount * l.PayrollCategory.SignMultiplier;

                                    return new EmployeePayrollAdviceLine()
                                    {
                                        PayrollCategory = GetPayrollCategoryLink(l.PayrollCategory),
                                        Amount = amount,
                                        Hours = line.LineHours,
                                        CalculationRate = ((line.LineHours ?? 0M) != 0M && amount.HasValue) ? Math.Round(amount.Value / line.LineHours.Value, 6, MidpointRounding.AwayFromZero) : (decimal?)null,
                                        YearToDate = GetYTD(payrollCategoryRegisters, remainingTransactionsByPayrollCategoryId, accruals, flatEvent.PaymentDate, line, l.PayrollCategory, shouldHideAmount),
                                    };
                                }).ToList(),
                    };
                    // Gross pay is the sum of visible income lines only. Lines removed by
                    // PrintOnPayAdvice or with hidden amounts do not contribute.
                    advice.GrossPay = advice.Lines.Where(l => l.PayrollCategory.Type == API.Version2.Contracts.PayrollCategoryType.Income && l.Amount.HasValue).Sum(l => l.Amount.Value);
                    return advice;
                });
            }
        }

        /// <summary>
        /// Returns later transactions grouped by employee id. With no employees it returns an empty
        /// dictionary without querying.
        /// </summary>
        private Dictionary<int, List<PayrollAdviceFlatLightDto>> GetAllTransactionsByEmployeeId(
            ApiAdapter adapter, IEnumerable<PayrollAdviceFlatDto> payrollAdviceDtos, DateTime from, DateTime to)
        {
            var remainingTransactions = new Dictionary<int, List<PayrollAdviceFlatLightDto>>();
            var employeeIds = payrollAdviceDtos.Select(t => t.EmployeeId).Distinct().ToArray();

            if (employeeIds.Any())
            {
                // The query starts on the day after the earliest payment, because transactions on
                // a payment's own date are already part of that payment's view.
                remainingTransactions = adapter.FetchQuery<PayrollAdviceFlatLightDto>(EmployeePayrollAdviceQuery(from.AddDays(1).Date, to.Date, employeeIds))
                    .GroupBy(t => t.EmployeeId).ToDictionary(k => k.Key, v => v.ToList());
            }

            return remainingTransactions;
        }

        /// <summary>
        /// For example, registers of 1000 through month end, 200 in later transactions that month
        /// and a carry-over of 50 give 1000 + 50 - 200 = 850, rounded to two places with midpoints
        /// away from zero.
        /// </summary>
        private decimal GetYTD(Dictionary<EmployeePayrollCategoryRegisterKey, List<EmployeePayrollCategoryRegisterDto>> registers,
            Dictionary<int, List<PayrollAdviceFlatLightDto>> remainingTransactionsByPayrollCategoryId, IEnumerable<EntitlementAccrualDto> accruals,
            DateTime paymentDate, PayrollAdviceFlatDto line, PayrollCategoryLinkDto payrollCategory, bool isEntitlement)
        {
            var endOfMonth = DateUtility.GetMonthEnd(paymentDate).Date;
            var carryOver = GetCarryOver(accruals, line);
            var yearToCurrentMonth = GetYearToCurrentMonthValue(registers, paymentDate, endOfMonth, line, payrollCategory);
            var remainingTransactionsOfCurrentMonth = GetEndOfMonthRemainingValue(remainingTransactionsByPayrollCategoryId, line, payrollCategory, isEntitlement);

            return Math.Round(carryOver + yearToCurrentMonth - remainingTransactionsOfCurrentMonth, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Carry-over is summed over every accrual for the line's payroll category. It is zero when
        /// no accrual matches.
        /// </summary>
        private decimal GetCarryOver(IEnumerable<EntitlementAccrualDto> accruals, PayrollAdviceFlatDto line) =>
            accruals.Where(t => t.EntitlementPayrollCategoryId == line.LinePayrollCategoryId).Sum(t => t.CarryOver);

        /// <summary>
        /// For entitlements the later transactions are summed as signed hours, and for other
        /// categories as signed amounts. Null values count as zero.
        /// </summary>
        private decimal GetEndOfMonthRemainingValue(Dictionary<int, List<PayrollAdviceFlatLightDto>> remainingTransactionsByPayrollCategoryId,
            PayrollAdviceFlatDto line, PayrollCategoryLinkDto payrollCategory, bool isEntitlement)
        {
            var total = remainingTransactionsByPayrollCategoryId
                .GetValueOr(line.LinePayrollCategoryId, () => new List<PayrollAdviceFlatLightDto>())
                .Sum(isEntitlement
                    ? (Func<PayrollAdviceFlatLightDto, decimal>)(t => (t.LineHours * payrollCategory.SignMultiplier) ?? 0M)
                    : (t => (t.LineAmount * payrollCategory.SignMultiplier) ?? 0M));

            return total;
        }

        /// <summary>
        /// Registers are monthly entries per payroll details record and payroll category. Those
        /// from the start of the payment's payroll year through its month end are summed with the
        /// category's sign.
        /// </summary>
        private decimal GetYearToCurrentMonthValue(Dictionary<EmployeePayrollCategoryRegisterKey, List<EmployeePayrollCategoryRegisterDto>> payrollCategoryRegisters,
            DateTime paymentDate, DateTime endOfMonth, PayrollAdviceFlatDto line, PayrollCategoryLinkDto payrollCategory)
        {
            var currentPayrollYearStart = DateUtility.PayrollYearStartDate(DateUtility.GetPayrollYear(paymentDate));
            var key = new EmployeePayrollCategoryRegisterKey(line.EmployeePayrollDetailsRecordId, line.LinePayrollCategoryId);

            return payrollCategoryRegisters.GetValueOr(key, () => new List<EmployeePayrollCategoryRegisterDto>())
                .Where(t => t.RegisterYearMonth.Date >= currentPayrollYearStart.Date && t.RegisterYearMonth.Date <= endOfMonth.Date)
                .Sum(t => t.Amount * payrollCategory.SignMultiplier);
        }

        /// <summary>
        /// Converts the internal category type to the contract enum exposed on an advice line.
        /// </summary>
        private PayrollCategoryLink GetPayrollCategoryLink(PayrollCategoryLinkDto dto) => new PayrollCategoryLink()
        {
            UID = dto.UID,
            Name = dto.Name,
            Type = dto.Type.GetPayrollCategoryType(),
        };

        /// <summary>
        /// Holds per-category data needed while building lines. SignMultiplier is applied to
        /// amounts, hours and register totals, and a null PrintOnPayAdvice is treated as printable.
        /// </summary>
        private class PayrollCategoryLinkDto
        {
            public Guid UID { get; set; }
            public string Name { get; set; }
            public PayrollCategoryType Type { get; set; }
            public bool? PrintOnPayAdvice { get; set; }
            public int SignMultiplier { get; set; }
        }

        /// <summary>
        /// Returns false for accrued expense adjustments, hourly and salary based entitlements and
        /// bonuses, and true for every other category type.
        /// </summary>
        private static bool ShowInvertedAmountSign(PayrollCategoryType payrollCategoryType) =>
            payrollCategoryType != PayrollCategoryType.AccruedExpenseAdjustment &&
            payrollCategoryType != PayrollCategoryType.HourlyBasedEntitlement &&
            payrollCategoryType != PayrollCategoryType.SalaryBasedEntitlement && payrollCategoryType != PayrollCategoryType.Bonus;

        /// <summary>
        /// Registers how each filterable OData property of an advice resolves to an aliased
        /// database field. The entries for superannuation fund and employment classification also
        /// add the left join they need.
        /// </summary>
        static EmployeePayrollAdviceRepositoryQueryHelper()
        {
            PropertyMapCache[GetFullODataPropertyPathName<EmployeePayrollAdvice>(i => i.Employee.UID)] = new PropertyMapEntry(
                field: CardFields.Uid.SetObjectAlias(AliasEmployee));

            PropertyMapCache[GetFullODataPropertyPathName<EmployeePayrollAdvice>(i => i.Employee.DisplayID)] = new PropertyMapEntry(
                field: CardFields.CardIdentifier.SetObjectAlias(AliasEmployee));

            // The left join is added only when this property is filtered on, and it links the fund
            // to the employee payroll details row aliased EPD. Being a left join, it keeps
            // employees that have no fund.
            PropertyMapCache[GetFullODataPropertyPathName<EmployeePayrollAdvice>(i => i.SuperannuationFund.UID)] = new PropertyMapEntry(
                field: SuperannuationFundFields.Uid.SetObjectAlias(AliasSuperannuationFund),
                appendJoinClauses: (factory, query) => query.LeftJoin(factory.SuperannuationFund.As(AliasSuperannuationFund)).On(
                    SuperannuationFundFields.RecordId.SetObjectAlias(AliasSuperannuationFund) == EmployeePayrollDetailFields.SuperannuationFundId.SetObjectAlias(AliasEPD)));

            PropertyMapCache[GetFullODataPropertyPathName<EmployeePayrollAdvice>(i => i.EmploymentClassification.UID)] = new PropertyMapEntry(
                field: EmploymentClassificationFields.Uid.SetObjectAlias(AliasEmploymentClassification),
                appendJoinClauses: (factory, query) => query.LeftJoin(factory.EmploymentClassification.As(AliasEmploymentClassification)).On(
                    EmploymentClassificationFields.RecordId.SetObjectAlias(AliasEmploymentClassification) == EmployeePayrollDetailFields.EmploymentClassificationId.SetObjectAlias(AliasEPD)));

            PropertyMapCache[GetFullODataPropertyPathName<EmployeePayrollAdvice>(i => i.PaymentDate)] = new PropertyMapEntry(
                field: BusinessEventFields.DateOccurred.SetObjectAlias(AliasPaymentEvent));

            // Filter values for pay frequency are converted from their string form to the
            // PayFrequency enum and then to the mapped stored type before comparison.
            PropertyMapCache[GetFullODataPropertyPathName<EmployeePayrollAdvice>(i => i.PayFrequency)] =
                new PropertyMapEntry(EmployeePayrollDetailFields.PayFrequency.SetObjectAlias(AliasEPD),
                    o => ((PayFrequency)Converters.StringToEnum<PayFrequency>()(o)).GetMappedTypeOrDefault());
        }

        /// <summary>
        /// These names tie field references to table aliases in the query. A field tagged with an
        /// alias resolves only where a table is joined under the same name.
        /// </summary>
        private const string AliasPaymentEventLine = "EPEL";
        private const string AliasEPD = "EPD";
        private const string AliasEmployee = "Employee";
        private const string AliasPaymentEvent = "PayrollEvent";
        private const string AliasEmploymentClassification = "EmploymentClassification";
        private const string AliasSuperannuationFund = "SuperannuationFund";

        /// <summary>
        /// Single-entity lookup by id is not supported here, matching GetPrimaryKeyQuery.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id) => throw new NotSupportedException();
    }
}

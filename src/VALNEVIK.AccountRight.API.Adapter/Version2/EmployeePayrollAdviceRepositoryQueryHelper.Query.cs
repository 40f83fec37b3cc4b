/*
 * Builds the payroll advice data from pay lines. PayLines joins each PayLine to its business
 * event, to the event's card as the employee and to that card's payroll details, and IsPay keeps
 * only events of type EmployeePayEventType. The full EmployeePayrollAdviceQuery returns one flat
 * row per line carrying pay and employee fields. The lookup methods then take those rows and an
 * open ApiAdapter to fetch the employment classifications, superannuation funds and payroll
 * categories they reference, each keyed by record ID. The light overload serves date ranges for
 * given employees, while the accrual and register methods read figures for a span of payroll
 * years.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Utilities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The pays a pay advice is made of: a pay is a business event of the employee pay type (its employee the event's card),
    /// its lines the PayLine rows that name it. The payroll category registers (an employee's amounts of a payroll category
    /// by month; hours for an entitlement) are summed from the employee's pay lines.
    /// </summary>
    internal partial class EmployeePayrollAdviceRepositoryQueryHelper
    {
        /// <summary>The lines of the pays the filter selects, each with its pay, employee and payroll details.</summary>
        private DynamicQuery<PayrollAdviceFlatDto> EmployeePayrollAdviceQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The lines come from PayLines plus whatever AppendODataRelatedJoins adds. IsPay is
            // applied here because PayLines itself does not filter by event type. Rows are ordered
            // by the pay's DateOccurred, with ties broken by the line's RecordId. Each row repeats
            // the pay's fields and the payroll details, so one pay with three lines gives three
            // rows with identical net pay, period and cheque number.
            var query = factory.Create()
                .From(PayLines(factory).Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new PayrollAdviceFlatDto
                {
                    EmployeePayrollDetailsRecordId = EmployeePayrollDetailFields.RecordId.SetObjectAlias(AliasEPD).ToValue<int>(),
                    EmployeePaymentEventUID = BusinessEventFields.Uid.SetObjectAlias(AliasPaymentEvent).ToValue<Guid>(),
                    EmployeePaymentEventRecordId = BusinessEventFields.RecordId.SetObjectAlias(AliasPaymentEvent).ToValue<int>(),
                    Employee = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasEmployee).ToValue<Guid?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasEmployee).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasEmployee).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasEmployee).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasEmployee).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasEmployee).ToValue<string>()
                    },
                    PayPeriodStart = BusinessEventFields.PayPeriodStart.SetObjectAlias(AliasPaymentEvent).ToValue<DateTime>(),
                    PayPeriodEnd = BusinessEventFields.PayPeriodEnd.SetObjectAlias(AliasPaymentEvent).ToValue<DateTime>(),
                    NetPay = BusinessEventFields.CachedAmount.SetObjectAlias(AliasPaymentEvent).ToValue<decimal>(),
                    ChequeNumber = BusinessEventFields.Description.SetObjectAlias(AliasPaymentEvent).ToValue<string>(),
                    DateOfBirth = EmployeePayrollDetailFields.DateOfBirth.SetObjectAlias(AliasEPD).ToValue<DateTime?>(),
                    PayFrequency = EmployeePayrollDetailFields.PayFrequency.SetObjectAlias(AliasEPD).ToValue<PayFrequency>(),
                    CurrentAnnualSalary = EmployeePayrollDetailFields.AnnualSalary.SetObjectAlias(AliasEPD).ToValue<decimal>(),
                    CurrentHourlyRate = EmployeePayrollDetailFields.HourlyRate.SetObjectAlias(AliasEPD).ToValue<decimal>(),
                    EmploymentClassificationId = EmployeePayrollDetailFields.EmploymentClassificationId.SetObjectAlias(AliasEPD).ToValue<int?>(),
                    SuperannuationFundId = EmployeePayrollDetailFields.SuperannuationFundId.SetObjectAlias(AliasEPD).ToValue<int?>(),
                    EmployeeId = CardFields.RecordId.SetObjectAlias(AliasEmployee).ToValue<int>(),
                    PaymentDate = BusinessEventFields.DateOccurred.SetObjectAlias(AliasPaymentEvent).ToValue<DateTime>(),
                    LineHours = PayLineFields.Hours.SetObjectAlias(AliasPaymentEventLine).ToValue<decimal?>(),
                    LineAmount = PayLineFields.Amount.SetObjectAlias(AliasPaymentEventLine).ToValue<decimal?>(),
                    LinePayrollCategoryId = PayLineFields.PayrollCategoryId.SetObjectAlias(AliasPaymentEventLine).ToValue<int>()
                })
                .Where(IsPay)
                .OrderBy(BusinessEventFields.DateOccurred.SetObjectAlias(AliasPaymentEvent).Ascending(),
                    PayLineFields.RecordId.SetObjectAlias(AliasPaymentEventLine).Ascending());
            query.AndWhere(filterPredicate);
            // The caller's filter is ANDed after IsPay, and the OData where filter is applied last
            // to the combined query.
            return AppendODataRelatedWhereFilter(query);
        }

        /// <summary>The lines of the employees' pays paid from one date to another (both included).</summary>
        private DynamicQuery<PayrollAdviceFlatLightDto> EmployeePayrollAdviceQuery(DateTime from, DateTime to, int[] employeeIds)
        {
            var factory = new QueryFactory();
            // A lighter variant with no OData joins or filters and no ordering; it selects only
            // the employee, the date and the line figures. Both bounds compare DateOccurred
            // inclusively, so a pay whose DateOccurred equals from or to is included.
            return factory.Create()
                .From(PayLines(factory))
                .Select(() => new PayrollAdviceFlatLightDto
                {
                    EmployeeId = CardFields.RecordId.SetObjectAlias(AliasEmployee).ToValue<int>(),
                    PaymentDate = BusinessEventFields.DateOccurred.SetObjectAlias(AliasPaymentEvent).ToValue<DateTime>(),
                    LineHours = PayLineFields.Hours.SetObjectAlias(AliasPaymentEventLine).ToValue<decimal?>(),
                    LineAmount = PayLineFields.Amount.SetObjectAlias(AliasPaymentEventLine).ToValue<decimal?>(),
                    LinePayrollCategoryId = PayLineFields.PayrollCategoryId.SetObjectAlias(AliasPaymentEventLine).ToValue<int>()
                })
                .Where(IsPay & CardFields.RecordId.SetObjectAlias(AliasEmployee).In(employeeIds)
                       & BusinessEventFields.DateOccurred.SetObjectAlias(AliasPaymentEvent) >= from
                       & BusinessEventFields.DateOccurred.SetObjectAlias(AliasPaymentEvent) <= to);
        }

        /// <summary>The type of the business event of an employee's pay (BusinessEvent.Type).</summary>
        internal const int EmployeePayEventType = 28;

        /// <summary>The business events that are pays.</summary>
        private static Predicate IsPay => BusinessEventFields.Type.SetObjectAlias(AliasPaymentEvent) == EmployeePayEventType;

        /// <summary>The lines of business events, each joined to its event, the event's employee and the employee's payroll details.</summary>
        private static IJoinOperand PayLines(QueryFactory factory)
        {
            // Every join is inner. A pay with no lines, an event with no matching card and a card
            // with no payroll details row all yield no rows, and a card with more than one payroll
            // details row repeats each line once per row. Every entity is aliased, so callers
            // refer to them through SetObjectAlias with AliasPaymentEvent, AliasPaymentEventLine,
            // AliasEmployee or AliasEPD.
            return factory.BusinessEvent.As(AliasPaymentEvent)
                .InnerJoin(factory.PayLine.As(AliasPaymentEventLine))
                    .On(PayLineFields.BusinessEventId.SetObjectAlias(AliasPaymentEventLine) == BusinessEventFields.RecordId.SetObjectAlias(AliasPaymentEvent))
                .InnerJoin(factory.Card.As(AliasEmployee))
                    .On(CardFields.RecordId.SetObjectAlias(AliasEmployee) == BusinessEventFields.CardId.SetObjectAlias(AliasPaymentEvent))
                .InnerJoin(factory.EmployeePayrollDetail.As(AliasEPD))
                    .On(EmployeePayrollDetailFields.EmployeeId.SetObjectAlias(AliasEPD) == CardFields.RecordId.SetObjectAlias(AliasEmployee));
        }

        /// <summary>
        /// Maps each employment classification referenced by the flat rows to a link holding its
        /// UID and description. An id with no matching classification row has no entry, so a lookup
        /// by that id finds nothing.
        /// </summary>
        private Dictionary<int, EmploymentClassificationLink> GetEmploymentClassificationsById(ApiAdapter adapter, IEnumerable<PayrollAdviceFlatDto> flatEvents)
        {
            // Rows with no classification are skipped and duplicates are removed before the In
            // query. For ids 3, 3, null and 5, the query asks for [3, 5] and returns at most two
            // entries.
            var ids = flatEvents.Where(t => t.EmploymentClassificationId.HasValue).Select(t => t.EmploymentClassificationId.Value).Distinct().ToArray();
            var factory = new QueryFactory();
            return adapter.FetchQuery(factory.Create()
                    .From(factory.EmploymentClassification)
                    .Select(() => new
                    {
                        RecordId = EmploymentClassificationFields.RecordId.ToValue<int>(),
                        Link = new EmploymentClassificationLink
                        {
                            UID = EmploymentClassificationFields.Uid.ToValue<Guid>(),
                            Name = EmploymentClassificationFields.Description.ToValue<string>()
                        }
                    })
                    .Where(EmploymentClassificationFields.RecordId.In(ids)))
                .ToDictionary(t => t.RecordId, t => t.Link);
        }

        /// <summary>
        /// Follows the same pattern for superannuation funds. The distinct non-null
        /// SuperannuationFundId values of the rows are fetched in one query and keyed by record ID,
        /// with UID and description as the link.
        /// </summary>
        private Dictionary<int, SuperannuationFundLink> GetSuperannuationFundsById(ApiAdapter adapter, IEnumerable<PayrollAdviceFlatDto> flatEvents)
        {
            var ids = flatEvents.Where(t => t.SuperannuationFundId.HasValue).Select(t => t.SuperannuationFundId.Value).Distinct().ToArray();
            var factory = new QueryFactory();
            return adapter.FetchQuery(factory.Create()
                    .From(factory.SuperannuationFund)
                    .Select(() => new
                    {
                        RecordId = SuperannuationFundFields.RecordId.ToValue<int>(),
                        Link = new SuperannuationFundLink
                        {
                            UID = SuperannuationFundFields.Uid.ToValue<Guid>(),
                            Name = SuperannuationFundFields.Description.ToValue<string>()
                        }
                    })
                    .Where(SuperannuationFundFields.RecordId.In(ids)))
                .ToDictionary(t => t.RecordId, t => t.Link);
        }

        /// <summary>
        /// The payroll categories of the lines. A line's amount is kept as a positive figure; the pay advice shows what is
        /// taken from the pay (deductions and tax) as negative.
        /// </summary>
        private Dictionary<int, PayrollCategoryLinkDto> GetPayrollCategoriesById(ApiAdapter adapter, IEnumerable<PayrollAdviceFlatDto> flatEvents)
        {
            // LinePayrollCategoryId is a non-nullable int, so every row contributes an id and no
            // HasValue check is needed; duplicates are removed before the In query.
            var ids = flatEvents.Select(t => t.LinePayrollCategoryId).Distinct().ToArray();
            var factory = new QueryFactory();
            // SignMultiplier comes from the category type. A caller multiplying a Tax line of 120
            // by its multiplier of -1 gets -120, while a category that IsTakenFromPay rejects
            // keeps 1 and stays at 120.
            return adapter.FetchQuery(factory.Create()
                    .From(factory.PayrollCategory)
                    .Select(() => new
                    {
                        RecordId = PayrollCategoryFields.RecordId.ToValue<int>(),
                        UID = PayrollCategoryFields.Uid.ToValue<Guid>(),
                        Name = PayrollCategoryFields.Description.ToValue<string>(),
                        Type = PayrollCategoryFields.Type.ToValue<PayrollCategoryType>(),
                        PrintOnPayAdvice = PayrollCategoryFields.PrintOnPayAdvice.ToValue<bool?>()
                    })
                    .Where(PayrollCategoryFields.RecordId.In(ids)))
                .ToDictionary(t => t.RecordId, t => new PayrollCategoryLinkDto
                {
                    UID = t.UID,
                    Name = t.Name,
                    Type = t.Type,
                    PrintOnPayAdvice = t.PrintOnPayAdvice,
                    SignMultiplier = IsTakenFromPay(t.Type) ? -1 : 1
                });
        }

        /// <summary>
        /// True only for Deduction, PreTaxDeduction, PostTaxDeduction and Tax; any other
        /// PayrollCategoryType returns false and so gets a multiplier of 1.
        /// </summary>
        private static bool IsTakenFromPay(PayrollCategoryType type) =>
            type == PayrollCategoryType.Deduction || type == PayrollCategoryType.PreTaxDeduction ||
            type == PayrollCategoryType.PostTaxDeduction || type == PayrollCategoryType.Tax;

        /// <summary>The entitlement accruals of the payroll details in the payroll years, by payroll details and year.</summary>
        private Dictionary<int, Dictionary<int, List<EntitlementAccrualDto>>> GetEntitlementAccrualsByEmployeePayrollDetailsIdAndPayrollCategoryId(
            ApiAdapter adapter, int[] employeePayrollDetailsIds, int minPayrollYear, int maxPayrollYear)
        {
            // Both year bounds are inclusive. Rows are grouped first by payroll details id and
            // then by PayrollYear, so the inner key is the year and each list holds that year's
            // accruals of every payroll category. For details 7 with two categories accrued in
            // year Y, result[7][Y] has two entries. Details with no accrual in the range have no
            // outer entry.
            var factory = new QueryFactory();
            return adapter.FetchQuery(factory.Create()
                    .From(factory.EntitlementAccrual)
                    .Select(() => new EntitlementAccrualDto
                    {
                        EmployeePayrollDetailsId = EntitlementAccrualFields.EmployeePayrollDetailId.ToValue<int>(),
                        EntitlementPayrollCategoryId = EntitlementAccrualFields.PayrollCategoryId.ToValue<int>(),
                        PayrollYear = EntitlementAccrualFields.PayrollYear.ToValue<int>(),
                        CarryOver = EntitlementAccrualFields.CarryOver.ToValue<decimal>()
                    })
                    .Where(EntitlementAccrualFields.EmployeePayrollDetailId.In(employeePayrollDetailsIds)
                           & EntitlementAccrualFields.PayrollYear >= minPayrollYear & EntitlementAccrualFields.PayrollYear <= maxPayrollYear))
                .GroupBy(t => t.EmployeePayrollDetailsId)
                .ToDictionary(g => g.Key, g => g.GroupBy(t => t.PayrollYear).ToDictionary(y => y.Key, y => y.ToList()));
        }

        /// <summary>
        /// The payroll category registers of the payroll details in the payroll years: the amounts (hours for an entitlement)
        /// of their pays' lines by payroll category and month.
        /// </summary>
        private Dictionary<EmployeePayrollCategoryRegisterKey, List<EmployeePayrollCategoryRegisterDto>> GetRegisters(
            ApiAdapter adapter, int[] employeePayrollDetailsIds, int minPayrollYear, int maxPayrollYear)
        {
            var factory = new QueryFactory();
            // Lines are inner joined to PayrollCategory to read its Type, which later decides
            // whether hours or amounts are summed. The date range runs from the start of
            // minPayrollYear up to, but not including, the start of maxPayrollYear + 1, so it
            // covers whole payroll years from the first to the last, both included.
            var lines = adapter.FetchQuery(factory.Create()
                .From(PayLines(factory)
                    .InnerJoin(factory.PayrollCategory).On(PayrollCategoryFields.RecordId == PayLineFields.PayrollCategoryId.SetObjectAlias(AliasPaymentEventLine)))
                .Select(() => new
                {
                    EmployeePayrollDetailsId = EmployeePayrollDetailFields.RecordId.SetObjectAlias(AliasEPD).ToValue<int>(),
                    PayrollCategoryId = PayrollCategoryFields.RecordId.ToValue<int>(),
                    Type = PayrollCategoryFields.Type.ToValue<PayrollCategoryType>(),
                    PaymentDate = BusinessEventFields.DateOccurred.SetObjectAlias(AliasPaymentEvent).ToValue<DateTime>(),
                    Hours = PayLineFields.Hours.SetObjectAlias(AliasPaymentEventLine).ToValue<decimal>(),
                    Amount = PayLineFields.Amount.SetObjectAlias(AliasPaymentEventLine).ToValue<decimal>()
                })
                .Where(IsPay & EmployeePayrollDetailFields.RecordId.SetObjectAlias(AliasEPD).In(employeePayrollDetailsIds)
                       & BusinessEventFields.DateOccurred.SetObjectAlias(AliasPaymentEvent) >= DateUtility.PayrollYearStartDate(minPayrollYear)
                       & BusinessEventFields.DateOccurred.SetObjectAlias(AliasPaymentEvent) < DateUtility.PayrollYearStartDate(maxPayrollYear + 1)));

            // Groups lines by payroll details, category, payroll year and month index, then
            // regroups them by the register key. The month index is (calendar month + 5) % 12:
            // July gives 12 % 12 = 0, December 5, January 6 and June 11. An entitlement category
            // sums hours and any other category sums amounts, so two entitlement lines of 7.6 and
            // 4 hours in one month give 11.6. Months with no lines get no entry, and since the
            // fetch sets no order, each list follows the order in which its groups first appear
            // among the fetched lines.
            return lines
                .GroupBy(t => new
                {
                    t.EmployeePayrollDetailsId,
                    t.PayrollCategoryId,
                    Year = DateUtility.GetPayrollYear(t.PaymentDate),
                    Month = (t.PaymentDate.Month + 5) % 12
                })
                .GroupBy(g => new EmployeePayrollCategoryRegisterKey(g.Key.EmployeePayrollDetailsId, g.Key.PayrollCategoryId))
                .ToDictionary(k => k.Key, k => k
                    .Select(g => new EmployeePayrollCategoryRegisterDto(g.Key.Year, g.Key.Month, g.Sum(t => t.Type == PayrollCategoryType.Entitlement ? t.Hours : t.Amount)))
                    .ToList());
        }
    }
}

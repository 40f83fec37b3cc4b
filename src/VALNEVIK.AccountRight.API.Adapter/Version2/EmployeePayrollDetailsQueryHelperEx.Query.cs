/*
 * Builds the LLBLGen QuerySpec queries that read employee payroll details. The main query returns
 * each record with its employee, classification, wages account, superannuation fund and tax table;
 * the others return the payroll categories from standard pay lines and two entitlement accrual
 * summaries for a payroll year. Every query starts from PayrollDetails and passes its join chain
 * through AppendODataRelatedJoins. Each then ANDs a Uid-not-null rule and the caller's filter, so
 * a filter can refer to any joined table. The secondary queries return rows keyed by
 * EmployeePayrollDetailsId and PayrollCategoryId, which lets callers match them to the records
 * from the main query.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class EmployeePayrollDetailsQueryHelperEx
    {
        /// <summary>
        /// The Card table is joined under this alias, so the employee link's fields read that
        /// joined card row.
        /// </summary>
        private const string AliasEmployee = "alias_employee";

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws for a malformed key. No separate Uid-not-null test is needed,
            // because an equality match on Uid already rules out a null.
            return Common.Extensions.PrimaryKeyQuery<EmployeePayrollDetailEntity>(EmployeePayrollDetailFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>The payroll details (rows with a Uid) the filter selects, with their employee, classification, wages account, fund and tax table.</summary>
        private DynamicQuery<EmployeePayrollDetailsDto> GetEntitiesQuery(IPredicate filterPredicate)
        {
            // A fresh factory is used per query; the join chain and the projection both come from
            // it.
            var factory = new QueryFactory();
            // The employee card is an inner join, so payroll details whose EmployeeId matches no
            // card are left out. The other tables are left-joined, so a missing classification,
            // account, fund or tax table does not drop the row.
            var query = factory.Create()
                .From(PayrollDetails(factory)
                    .InnerJoin(factory.Card.As(AliasEmployee)).On(CardFields.RecordId.SetObjectAlias(AliasEmployee) == EmployeePayrollDetailFields.EmployeeId)
                    .LeftJoin(factory.EmploymentClassification).On(EmploymentClassificationFields.RecordId == EmployeePayrollDetailFields.EmploymentClassificationId)
                    .LeftJoin(factory.Account).On(AccountFields.RecordId == EmployeePayrollDetailFields.WagesExpenseAccountId)
                    .LeftJoin(factory.SuperannuationFund).On(SuperannuationFundFields.RecordId == EmployeePayrollDetailFields.SuperannuationFundId)
                    .LeftJoin(factory.TaxTable).On(TaxTableFields.RecordId == EmployeePayrollDetailFields.TaxTableId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new EmployeePayrollDetailsDto
                {
                    RecordID = EmployeePayrollDetailFields.RecordId.ToValue<int>(),
                    UID = EmployeePayrollDetailFields.Uid.ToValue<Guid>(),
                    ChangeCtr = EmployeePayrollDetailFields.ChangeCtr.ToValue<byte[]>(),
                    Employee = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasEmployee).ToValue<Guid?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasEmployee).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasEmployee).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasEmployee).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasEmployee).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasEmployee).ToValue<string>()
                    },
                    DateOfBirth = EmployeePayrollDetailFields.DateOfBirth.ToValue<DateTime?>(),
                    StartDate = EmployeePayrollDetailFields.StartDate.ToValue<DateTime?>(),
                    TerminationDate = EmployeePayrollDetailFields.TerminationDate.ToValue<DateTime?>(),
                    Gender = EmployeePayrollDetailFields.Gender.ToValue<Gender>(),
                    EmploymentBasis = EmployeePayrollDetailFields.EmploymentBasis.ToValue<EmploymentType>(),
                    EmploymentCategory = EmployeePayrollDetailFields.EmploymentCategory.ToValue<EmploymentCategory>(),
                    EmploymentStatus = EmployeePayrollDetailFields.EmploymentStatus.ToValue<EmploymentStatus>(),
                    EmploymentClassificationUid = EmploymentClassificationFields.Uid.ToValue<Guid?>(),
                    EmloymentClassificationName = EmploymentClassificationFields.Description.ToValue<string>(),
                    PaySlipDelivery = EmployeePayrollDetailFields.PaySlipDelivery.ToValue<PaySlipDeliveryOptions>(),
                    PaySlipEmail = EmployeePayrollDetailFields.PaySlipEmail.ToValue<string>(),
                    PayBasis = EmployeePayrollDetailFields.PayBasis.ToValue<EmployeePayBasis>(),
                    AnnualSalary = EmployeePayrollDetailFields.AnnualSalary.ToValue<decimal>(),
                    HourlyRate = EmployeePayrollDetailFields.HourlyRate.ToValue<decimal>(),
                    PayFrequency = EmployeePayrollDetailFields.PayFrequency.ToValue<FrequencyOfPay>(),
                    HoursInWeeklyPayPeriod = EmployeePayrollDetailFields.WeeklyPayPeriodHours.ToValue<decimal>(),
                    WagesAccountUID = AccountFields.Uid.ToValue<Guid>(),
                    WagesAccountName = AccountFields.AccountName.ToValue<string>(),
                    WagesAccountIdentifier = AccountFields.Identifier.ToValue<string>(),
                    SuperannuationFundUID = SuperannuationFundFields.Uid.ToValue<Guid?>(),
                    SuperannuationName = SuperannuationFundFields.Description.ToValue<string>(),
                    SuperfundEmployeeMembershipNumber = EmployeePayrollDetailFields.SuperannuationFundMembershipNumber.ToValue<string>(),
                    TaxFileNumber = EmployeePayrollDetailFields.TaxFileNumber.ToValue<string>(),
                    WithholdingVariationRate = EmployeePayrollDetailFields.WithholdingVariationRate.ToValue<decimal>(),
                    TotalRebatesPerYear = EmployeePayrollDetailFields.TotalRebates.ToValue<decimal>(),
                    ExtraTaxPerPay = EmployeePayrollDetailFields.ExtraTax.ToValue<decimal>(),
                    TaxTableUid = TaxTableFields.Uid.ToValue<Guid>(),
                    TaxTableName = TaxTableFields.Description.ToValue<string>(),
                    BillingRate = EmployeePayrollDetailFields.BillingRate.ToValue<decimal>(),
                    CostPerHour = EmployeePayrollDetailFields.CostPerHour.ToValue<decimal>(),
                    OriginCountry = EmployeePayrollDetailFields.OriginCountry.ToValue<string>(),
                    IncomeStream = EmployeePayrollDetailFields.IncomeStream.ToValue<IncomeStreamOptions?>()
                });
            // Both conditions are ANDed, so the caller's filter can only narrow the result and can
            // never bring back rows without a Uid.
            query.AndWhere(EmployeePayrollDetailFields.Uid.IsNotNull());
            query.AndWhere(filterPredicate);
            // Only this query goes through AppendODataRelatedWhereFilter; the category-map and
            // entitlement queries return after the caller's filter.
            return AppendODataRelatedWhereFilter(query);
        }

        /// <summary>The payroll categories assigned to the payroll details the filter selects: those of their standard pays' lines.</summary>
        private DynamicQuery<EmployeePayrollDetailsPayrollCategoryMapDto> GetEmployeePayrollDetailsPayrollCategoryIdMapQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Standard pay lines are inner-joined, so records with no lines return nothing. There
            // is one row per line with no de-duplication, so a category on two lines of the same
            // record appears twice.
            var query = factory.Create()
                .From(PayrollDetails(factory)
                    .InnerJoin(factory.EmployeeStandardPayLine).On(EmployeeStandardPayLineFields.EmployeePayrollDetailId == EmployeePayrollDetailFields.RecordId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new EmployeePayrollDetailsPayrollCategoryMapDto
                {
                    EmployeePayrollDetailsId = EmployeeStandardPayLineFields.EmployeePayrollDetailId.ToValue<int>(),
                    PayrollCategoryId = EmployeeStandardPayLineFields.PayrollCategoryId.ToValue<int>()
                });
            // Same Uid rule and caller filter as the main query, so the map covers the same set of
            // payroll details.
            query.AndWhere(EmployeePayrollDetailFields.Uid.IsNotNull());
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>The entitlement hours carried over into the payroll year.</summary>
        private DynamicQuery<EntitlementSummaryCarryOverDto> GetEntitlementSummariesForCarryOverQuery(IPredicate filterPredicate, int payrollYear)
        {
            // Only accruals for the given payroll year are read. Records with no accrual in that
            // year return no rows.
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(EntitlementAccruals(factory))
                .Select(() => new EntitlementSummaryCarryOverDto
                {
                    EmployeePayrollDetailsId = EntitlementAccrualFields.EmployeePayrollDetailId.ToValue<int>(),
                    PayrollCategoryId = EntitlementAccrualFields.PayrollCategoryId.ToValue<int>(),
                    CarryOver = EntitlementAccrualFields.CarryOver.ToValue<decimal>()
                })
                .Where(EntitlementAccrualFields.PayrollYear == payrollYear);
            // The caller's filter can name EmployeePayrollDetailFields because EntitlementAccruals
            // starts from the payroll details table.
            query.AndWhere(EmployeePayrollDetailFields.Uid.IsNotNull());
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>The entitlement hours accrued (less those taken) in the payroll year so far.</summary>
        private DynamicQuery<EntitlementSummaryForYearToDateDto> GetEntitlementSummariesForYearToDateQuery(IPredicate filterPredicate, int payrollYear)
        {
            // Same source, year filter and conditions as the carry-over query. Only the projected
            // YearToDate column differs, so the two results can be matched on the pair of
            // EmployeePayrollDetailsId and PayrollCategoryId.
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(EntitlementAccruals(factory))
                .Select(() => new EntitlementSummaryForYearToDateDto
                {
                    EmployeePayrollDetailsId = EntitlementAccrualFields.EmployeePayrollDetailId.ToValue<int>(),
                    PayrollCategoryId = EntitlementAccrualFields.PayrollCategoryId.ToValue<int>(),
                    YearToDate = EntitlementAccrualFields.YearToDate.ToValue<decimal>()
                })
                .Where(EntitlementAccrualFields.PayrollYear == payrollYear);
            query.AndWhere(EmployeePayrollDetailFields.Uid.IsNotNull());
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>The payroll details rows (those saved as payroll details have a Uid).</summary>
        private static IJoinOperand PayrollDetails(QueryFactory factory) => factory.EmployeePayrollDetail;

        /// <summary>
        /// Inner-joins the accruals to the payroll details and then applies the OData joins. Both
        /// entitlement queries therefore share one source and the same filterable tables.
        /// </summary>
        private IJoinOperand EntitlementAccruals(QueryFactory factory)
            => PayrollDetails(factory)
                .InnerJoin(factory.EntitlementAccrual).On(EntitlementAccrualFields.EmployeePayrollDetailId == EmployeePayrollDetailFields.RecordId)
                .Call(x => AppendODataRelatedJoins(factory, x));
    }
}

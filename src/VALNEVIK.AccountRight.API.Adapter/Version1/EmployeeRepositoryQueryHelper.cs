/*
 * Builds the Employee API view by taking the contact-level employees from the shared contact query
 * helper and overlaying payroll fields read from the company file's EmployeePayrollDetail records.
 * The base query runs first and is materialised. A separate QuerySpec fetch then projects each
 * payroll row into a temporary Employee keyed by employee id, and matching rows are copied onto
 * the base list by Id. Only after that merge are Ids replaced with the entered ids, so callers
 * receive entered ids, not internal ones.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    using System.Globalization;
    using System.Linq;
    using System.Web.Http.OData.Query;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;

    /// <summary>
    /// Contact query helper for employee cards; the card-type filter and the payroll overlay are
    /// what it adds.
    /// </summary>
    internal class EmployeeRepositoryQueryHelper : ContactRepositoryQueryHelper<Employee>
    {
        public EmployeeRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Predicate that keeps only cards whose CardType equals the Employee card type.
        /// </summary>
        public override IPredicate IsExpectedCardType()
        {
            return CardFields.CardType.Equal(Huxley.API.Enums.CardType.Employee);
        }
        
        /// <summary>
        /// Returns an in-memory IQueryable over a list, so any operators a caller adds afterwards
        /// run in memory rather than against the database. Employees without a payroll row keep
        /// whatever the base query set. Payroll rows whose id has no base employee are dropped.
        /// </summary>
        public override IQueryable<Employee> GetApiEntities(ApiCompanyFile accountRightCompanyFile, ODataQueryOptions options, IPredicate businessEventFilter = null)
        {
            // Materialised with ToList so that the field assignments below land on the same
            // objects that are returned.
            var availableEmployee = base.GetApiEntities(accountRightCompanyFile, options, businessEventFilter).ToList();
            // Payroll query limited to the listed columns. Its prefetch paths pull only the
            // account type and number, the superannuation fund description and the tax table
            // description that the projection needs. It has no filter of its own, so it reads
            // every payroll detail row in the company file.
            var employeePayrollDetails = new QueryFactory().EmployeePayrollDetail
                                        .Include(EmployeePayrollDetailFields.EmployeeId,
                                                EmployeePayrollDetailFields.DateOfBirth,
                                                EmployeePayrollDetailFields.Gender,
                                                EmployeePayrollDetailFields.WagesExpenseAccountId,
                                                EmployeePayrollDetailFields.StartDate,
                                                EmployeePayrollDetailFields.EmploymentBasis,
                                                EmployeePayrollDetailFields.EmploymentCategory,
                                                EmployeePayrollDetailFields.EmploymentStatus,
                                                EmployeePayrollDetailFields.EmploymentClassificationId,
                                                EmployeePayrollDetailFields.PaySlipDelivery,
                                                EmployeePayrollDetailFields.PaySlipEmail,
                                                EmployeePayrollDetailFields.EmploymentBasis,
                                                EmployeePayrollDetailFields.AnnualSalary,
                                                EmployeePayrollDetailFields.HourlyRate,
                                                EmployeePayrollDetailFields.PayFrequency,
                                                EmployeePayrollDetailFields.WeeklyPayPeriodHours,
                                                EmployeePayrollDetailFields.SuperannuationFundMembershipNumber,
                                                EmployeePayrollDetailFields.TaxFileNumber,
                                                EmployeePayrollDetailFields.WithholdingVariationRate,
                                                EmployeePayrollDetailFields.TotalRebates,
                                                EmployeePayrollDetailFields.ExtraTax,
                                                EmployeePayrollDetailFields.BillingRate,
                                                EmployeePayrollDetailFields.CostPerHour,
                                                EmployeePayrollDetailFields.Memo,
                                                EmployeePayrollDetailFields.IsReportable,
                                                EmployeePayrollDetailFields.Abnnumber)
                                            .WithPath(EmployeePayrollDetailEntity.PrefetchPathAccount.WithInclusions(
                                                AccountFields.AcctType,
                                                AccountFields.AccountNumber))

                                        .WithPath(EmployeePayrollDetailEntity.PrefetchPathSuperannuationFund.WithInclusions(
                                                SuperannuationFundFields.Description))
                                        .WithPath(EmployeePayrollDetailEntity.PrefetchPathTaxTable.WithInclusions(
                                                TaxTableFields.Description));


            IQueryable<Employee> employees;
            // The adapter is opened against the same company file that was passed to the base
            // query, and it is disposed at the end of this block.
            using (var adapter = new VALNEVIK.AccountRight.API.Adapter.Common.ApiAdapter(accountRightCompanyFile))
            {
                // Each row becomes a throwaway Employee whose Id is the numeric EmployeeId as an
                // invariant-culture string, e.g. 42 becomes "42", so it can be compared with base
                // Ids. Integer columns are cast straight to the contract enums; C# does not check
                // such casts, so an undefined stored value passes through as an unnamed enum
                // value. Fund and tax table are exposed by their description text.
                employees =
                    adapter
                        .FetchQueryEntity(employeePayrollDetails)
                        .Select(d => new Employee
                        {
                            Id = d.EmployeeId.ToString(CultureInfo.InvariantCulture),
                            DateOfBirth = d.DateOfBirth,
                            Gender = (Gender)d.Gender,
                            WagesExpenseAccountId = d.Account.Maybe(t => t.ToAccountId()),
                            StartDate = d.StartDate,
                            EmploymentBasis = (EmploymentType) d.EmploymentBasis,
                            EmploymentCategory = (EmploymentCategory) d.EmploymentCategory,
                            EmploymentStatus = (EmploymentStatus) d.EmploymentStatus,
                            EmploymentClassification = string.Empty,
                            PaySlipDelivery = (PaySlipDeliveryOptions) d.PaySlipDelivery,
                            PaySlipEmail = d.PaySlipEmail,
                            EmploymentPayBasis = (EmploymentPayBasis) d.EmploymentBasis,
                            AnnualSalary = d.AnnualSalary,
                            HourlyRate = d.HourlyRate,
                            PayFrequency = (PayFrequency) d.PayFrequency,
                            WeeklyPayPeriodHours = d.WeeklyPayPeriodHours,
                            SuperannuationFundId = d.SuperannuationFund.Maybe(a => a.Description),
                            SuperannuationFundMembershipNumber = d.SuperannuationFundMembershipNumber,
                            TaxFileNumber = d.TaxFileNumber,
                            TaxTable = d.TaxTable.Maybe(a => a.Description),
                            WithholdingVariationRate = d.WithholdingVariationRate,
                            TotalRebates = d.TotalRebates,
                            ExtraTax = d.ExtraTax,
                            BillingRate = d.BillingRate,
                            CostPerHour = d.CostPerHour,
                            EmployeeMemo = d.Memo,
                            IsReportable = d.IsReportable,
                            ABN = d.Abnnumber
                        })
                        .AsQueryable();
            }

            // Matches on the internal Id, which is why this loop must run before the Ids are
            // swapped for entered ids below.
            foreach (var item in employees)
            {
                // SingleOrDefault throws if two base employees share the same Id, and yields null
                // when the payroll row has no base employee.
                var employee = availableEmployee.SingleOrDefault(a => a.Id == item.Id);
                if (employee != null)
                {
                    employee.DateOfBirth = item.DateOfBirth;
                    employee.Gender = item.Gender;
                    employee.WagesExpenseAccountId = item.WagesExpenseAccountId;
                    employee.StartDate = item.StartDate;
                    employee.EmploymentBasis = item.EmploymentBasis;
                    employee.EmploymentCategory = item.EmploymentCategory;
                    employee.EmploymentStatus = item.EmploymentStatus;
                    // Reported as an empty string regardless of the fetched classification id.
                    employee.EmploymentClassification = string.Empty;
                    employee.PaySlipDelivery = item.PaySlipDelivery;
                    employee.PaySlipEmail = item.PaySlipEmail;
                    // Comes from the same EmploymentBasis column as EmploymentBasis, cast to a
                    // different enum type.
                    employee.EmploymentPayBasis = item.EmploymentPayBasis;
                    employee.AnnualSalary = item.AnnualSalary;
                    employee.HourlyRate = item.HourlyRate;
                    employee.PayFrequency = item.PayFrequency;
                    employee.WeeklyPayPeriodHours = item.WeeklyPayPeriodHours;
                    employee.SuperannuationFundId = item.SuperannuationFundId;
                    employee.SuperannuationFundMembershipNumber = item.SuperannuationFundMembershipNumber;
                    employee.TaxFileNumber = item.TaxFileNumber;
                    employee.TaxTable = item.TaxTable;
                    employee.WithholdingVariationRate = item.WithholdingVariationRate;
                    employee.TotalRebates = item.TotalRebates;
                    employee.ExtraTax = item.ExtraTax;
                    employee.BillingRate = item.BillingRate;
                    employee.CostPerHour = item.CostPerHour;
                    employee.EmployeeMemo = item.EmployeeMemo;
                    employee.IsReportable = item.IsReportable;
                    employee.ABN = item.ABN;
                }
            }

            // Swaps every returned Id for EnteredId, including employees that had no payroll row.
            // Example: an entity with Id "42" and EnteredId "E-007" leaves with Id "E-007".
            foreach (var contact in availableEmployee)
            {
                contact.Id = contact.EnteredId;
            }

            return availableEmployee.AsQueryable();
        }

    }
}

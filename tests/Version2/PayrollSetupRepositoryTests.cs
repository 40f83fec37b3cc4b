/*
 * Runs on a version 2 CompanyFileFixture whose payroll data holds categories of every kind, one
 * employee and one superannuation fund. Writes to categories and employee details go through
 * IRepository3 repositories resolved from the fixture and bound to its request context. Reads use
 * the readable repositories, and the fund uses Repository4. Refusals are checked by the exact
 * sequence of ValidationErrorCodes, so both which rules fire and their order matter. Saved
 * standard pay figures are also checked in the fixture's raw EmployeeStandardPayLine rows, not
 * only in the returned contract. The last test calls PayrollSetupValidator directly, with no
 * company file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// The version 2 payroll set-up: payroll categories of each kind, superannuation funds, employment classifications and
    /// the employee's payroll details, payment details and standard pay.
    /// </summary>
    public class PayrollSetupRepositoryTests
    {
        private const string BaseHourly = "c0a8e1f2-3b4c-4d5e-8f60-7182930a4b01";
        private const string UnionFees = "c0a8e1f2-3b4c-4d5e-8f60-7182930a4b05";
        private static readonly AccountLink Wages = new AccountLink { UID = Guid.Parse("a3e1c2d4-6b7f-4a8e-9c0d-1e2f3a4b5c62") };

        /// <summary>
        /// Resolves the three-argument repository from the fixture and wraps it with the fixture's
        /// request context. These repositories are saved through Save with an OperationContext
        /// rather than through SaveByUid.
        /// </summary>
        private static IRepository3<IApiCompanyFile, T, string> Repository3<T>(CompanyFileFixture file)
            => file.WithRequestContext(file.Resolve<IRepository3<IApiCompanyFile, T, string>>());

        [Fact]
        public void ReadsThePayrollCategoriesOfEveryKind()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var categories = file.Readable<PayrollCategory>().GetRange(file.CompanyFile).ToList();
                // The seeded file holds eight categories across all kinds, one of them the Annual
                // Leave Accrual entitlement.
                Assert.Equal(8, categories.Count);
                Assert.Equal(PayrollCategoryType.Entitlement, categories.Single(c => c.Name == "Annual Leave Accrual").Type);

                // Wage and Income name the same type; the API service applies the query to what the repository reads.
                var wages = new ApiODataQueryOptions<PayrollCategory>("$filter=Type eq 'Wage'");
                // The count of Income categories must equal the number of categories that the Wage
                // filter lets through.
                Assert.Equal(categories.Count(c => c.Type == PayrollCategoryType.Income), wages.ApplyTo(file.Readable<PayrollCategory>().GetRange(file.CompanyFile, wages)).Cast<PayrollCategory>().Count());
            }
        }

        [Fact]
        public void CreatesAndUpdatesAnHourlyWageCategory()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var wages = Repository3<PayrollCategoryWage>(file);
                var created = wages.Save(file.CompanyFile, new OperationContext(), new PayrollCategoryWage
                {
                    Name = "Weekend (2x)", WageType = PayrollCategoryWageType.Hourly, OverriddenWagesExpenseAccount = Wages,
                    HourlyDetails = new HourlyDetails { PayRate = HourlyDetailsPayRate.RegularRateMultiplier, RegularRateMultiplier = 2 }
                });
                // The account link is sent by UID only and comes back with its DisplayID, 6-6500.
                // The multiplier 2 survives the round trip.
                Assert.Equal(new[] { "6-6500", "2" }, new[] { created.OverriddenWagesExpenseAccount.DisplayID, created.HourlyDetails.RegularRateMultiplier.ToString() });

                created.HourlyDetails = new HourlyDetails { PayRate = HourlyDetailsPayRate.FixedHourlyRate, FixedHourlyRate = 45 };
                var updated = wages.Save(file.CompanyFile, new OperationContext(), created);
                // The rate was sent as FixedHourlyRate and must read back equal to Fixed, with the
                // fixed rate of 45 kept.
                Assert.Equal(HourlyDetailsPayRate.Fixed, updated.HourlyDetails.PayRate);
                Assert.Equal(45, updated.HourlyDetails.FixedHourlyRate);
                // Three seeded wage categories plus the new one make four.
                Assert.Equal(4, wages.GetRange(file.CompanyFile).Count());
            }
        }

        [Fact]
        public void RefusesAWageCategoryWithATakenNameOrExemptFromADeduction()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var wages = Repository3<PayrollCategoryWage>(file);
                // The name Base Hourly is already taken, so Duplicate is among the errors.
                var duplicate = Assert.Throws<ValidationException>(() => wages.Save(file.CompanyFile, new OperationContext(), new PayrollCategoryWage { Name = "Base Hourly", WageType = PayrollCategoryWageType.FixedSalaryWage }));
                Assert.Contains(duplicate.ValidationResults, r => r.Error.ErrorCode == (int)ValidationErrorCodes.Duplicate);

                var exempt = Assert.Throws<ValidationException>(() => wages.Save(file.CompanyFile, new OperationContext(), new PayrollCategoryWage
                {
                    Name = "Bonus", WageType = PayrollCategoryWageType.FixedSalaryWage,
                    Exemptions = new List<PayrollCategoryLink> { new PayrollCategoryLink { UID = Guid.Parse(UnionFees) }, new PayrollCategoryLink { UID = Guid.NewGuid() } }
                }));
                // The exemptions name the Union Fees deduction and an unknown UID. The expected
                // codes are Invalid_Link first, then PayrollCategoryType_IsNot_Acceptable twice,
                // in exactly that order.
                Assert.Equal(new[] { (int)ValidationErrorCodes.Invalid_Link, (int)ValidationErrorCodes.PayrollCategoryType_IsNot_Acceptable, (int)ValidationErrorCodes.PayrollCategoryType_IsNot_Acceptable },
                    exempt.ValidationResults.Select(r => r.Error.ErrorCode).ToArray());
            }
        }

        [Fact]
        public void ReadsAnEntitlementWithItsAccrualAndLinkedWages()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var leave = file.Readable<PayrollCategoryEntitlement>().GetRange(file.CompanyFile).Single();
                // The single entitlement accrues on a fixed 152 hours, and its linked wages hold
                // only Base Hourly.
                Assert.Equal(PayrollCategoryEntitlementCalculationBasisType.FixedHoursOfHoursWorked, leave.CalculationBasis.Type);
                Assert.Equal(152, leave.CalculationBasis.FixedHoursOf);
                Assert.Equal("Base Hourly", leave.LinkedPayrollCategoryWages.Single().Name);
            }
        }

        [Fact]
        public void ReadsADeductionWithItsLimitAsAPercentageOfACategory()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var fees = file.Readable<PayrollCategoryDeduction>().Get(file.CompanyFile, UnionFees);
                // The deduction is a fixed 5 dollars, limited to 2 percent of the category linked
                // by UID, and it is paid to account 2-2400.
                Assert.Equal(new[] { 5m, 2m }, new[] { fees.CalculationBasis.FixedDollarsOf.Value, fees.Limit.PercentageOf.Value });
                Assert.Equal(Guid.Parse(BaseHourly), fees.Limit.PayrollCategory.UID);
                Assert.Equal("2-2400", fees.PayableAccount.DisplayID);
            }
        }

        [Fact]
        public void ReadsAnExpenseAsAPercentageOfACategory()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var expense = file.Readable<PayrollCategoryExpense>().GetRange(file.CompanyFile).Single();
                // The single expense is 1.5 percent of Base Hourly, limited to a fixed 1000.
                Assert.Equal(1.5m, expense.CalculationBasis.PercentageOf);
                Assert.Equal("Base Hourly", expense.CalculationBasis.PayrollCategory.Name);
                Assert.Equal(1000, expense.Limit.FixedDollarsOf);
            }
        }

        [Fact]
        public void ReadsASuperannuationCategoryWithItsContributionType()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var super = file.Readable<PayrollCategorySuperannuation>().GetRange(file.CompanyFile).Single();
                Assert.Equal(PayrollCategorySuperannuationContributionType.GrossAmount, super.ContributionType);
                // The contribution is on the gross amount at 11.5 percent of Base Salary, with a
                // threshold of 450.
                Assert.Equal(new[] { 11.5m, 450m }, new[] { super.CalculationBasis.PercentageOf.Value, super.Threshold });
                Assert.Equal("Base Salary", super.CalculationBasis.PayrollCategory.Name);
            }
        }

        [Fact]
        public void ReadsTheTaxCategoryWithTheTaxTablesRevisionDate()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var tax = file.Readable<PayrollCategoryTax>().GetRange(file.CompanyFile).Single();
                Assert.Equal(new DateTime(2026, 7, 1), tax.TaxTableRevisionDate);
                // The tax category pays to the same account, 2-2400, as the Union Fees deduction.
                Assert.Equal("2-2400", tax.PayableAccount.DisplayID);
            }
        }

        [Fact]
        public void ReadsTheTaxTables()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var tables = file.Readable<PayrollCategoryTaxTable>();
                var table = tables.GetRange(file.CompanyFile).First();
                // One table is read back by the UID taken from the range, and the file has two
                // tables.
                Assert.Equal("Tax Free Threshold", tables.Get(file.CompanyFile, table.UID.ToString()).Name);
                Assert.Equal(2, tables.GetRange(file.CompanyFile).Count());
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesASuperannuationFund()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var funds = file.Repository4<PayrollSuperannuationFund>();
                var created = funds.SaveByUid(file.CompanyFile, new PayrollSuperannuationFund { Name = "Family Fund", FundType = "SelfManagedSuperFund", EmployerMembershipNumber = "FF-1" }, true);
                // FundType is sent as a name and comes back as "1", the stored form the test
                // expects.
                Assert.Equal("1", created.FundType);

                created.Website = "www.familyfund.example";
                // Changing the website is saved and returned at once.
                Assert.Equal("www.familyfund.example", funds.SaveByUid(file.CompanyFile, created, true).Website);
                // A new fund carrying only the seeded fund's name is refused.
                Assert.Throws<ValidationException>(() => funds.SaveByUid(file.CompanyFile, new PayrollSuperannuationFund { Name = "Harbour Super" }, true));

                funds.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
                // After the delete only the seeded fund is left.
                Assert.Equal(new[] { "Harbour Super" }, funds.GetRange(file.CompanyFile).Select(f => f.Name).ToArray());
            }
        }

        [Fact]
        public void ReadsTheEmploymentClassifications()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                Assert.Equal("Hospitality Award Level 2", file.Readable<PayrollEmploymentClassification>().GetRange(file.CompanyFile).Single().Name);
            }
        }

        [Fact]
        public void UpdatesAnEmployeesPaymentDetailsToSplitThePayOverTwoAccounts()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = Repository3<EmployeePaymentDetails>(file);
                var details = repository.GetRange(file.CompanyFile).Single();
                // The seeded details pay into one account, and the statement text is stored in
                // capitals.
                Assert.Equal(new[] { "062-000", "HARBOUR CAFE PAY" }, new[] { details.BankAccounts.Single().BSBNumber, details.BankStatementText });

                // Splits the pay: 60 percent to the first account and the remainder to the second,
                // with the remainder account last.
                details.BankAccounts = new[]
                {
                    new BankAccount { BSBNumber = "062-000", BankAccountNumber = "12345678", BankAccountName = "Anna Nguyen", Unit = AllocationType.Percent, Value = 60 },
                    new BankAccount { BSBNumber = "033-001", BankAccountNumber = "87654321", BankAccountName = "Anna Nguyen Savings", Unit = AllocationType.Remainder }
                };
                var updated = repository.Save(file.CompanyFile, new OperationContext(), details);
                Assert.Equal(new[] { AllocationType.Percent, AllocationType.Remainder }, updated.BankAccounts.Select(a => a.Unit).ToArray());
                // The account name is stored upper-cased.
                Assert.Equal("ANNA NGUYEN SAVINGS", updated.BankAccounts[1].BankAccountName);

                updated.PaymentMethod = PaymentMethod.Cheque;
                // Switching to cheque leaves no bank accounts on the saved details.
                Assert.Null(repository.Save(file.CompanyFile, new OperationContext(), updated).BankAccounts);
            }
        }

        [Fact]
        public void RefusesElectronicPaymentDetailsWhoseAccountsDoNotShareThePay()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = Repository3<EmployeePaymentDetails>(file);
                var details = repository.GetRange(file.CompanyFile).Single();
                // Sets the accounts on the same details object, saves it and returns the only
                // error code, so each call asserts exactly one refusal.
                ValidationErrorCodes Refusal(params BankAccount[] accounts)
                {
                    details.BankAccounts = accounts;
                    return (ValidationErrorCodes)Assert.Throws<ValidationException>(() => repository.Save(file.CompanyFile, new OperationContext(), details)).ValidationResults.Single().Error.ErrorCode;
                }

                var account = new BankAccount { BSBNumber = "062-000", BankAccountNumber = "1", BankAccountName = "A", Unit = AllocationType.Percent, Value = 50 };
                // A lone account holding a 50 percent share gives BankingDetailsMultipleFailure.
                Assert.Equal(ValidationErrorCodes.BankingDetailsMultipleFailure, Refusal(account));
                // Two accounts both on 50 percent fail because the last one is not a remainder.
                Assert.Equal(ValidationErrorCodes.BankingDetailsMultipleLastAccountRemainder, Refusal(account, account));
                // Four accounts hit the maximum limit, while the three accounts in the last case
                // do not.
                Assert.Equal(ValidationErrorCodes.BankingDetailsMultipleMaximumLimit, Refusal(account, account, account, account));
                // No accounts at all is reported as a missing required field.
                Assert.Equal(ValidationErrorCodes.RequiredFieldMissing, Refusal());
                // Three accounts ending in a remainder avoid the other rules, but a share of 0
                // percent is out of range.
                Assert.Equal(ValidationErrorCodes.ValueOutOfRange, Refusal(new BankAccount { BSBNumber = "062-000", BankAccountNumber = "1", BankAccountName = "A", Unit = AllocationType.Percent, Value = 0 }, account, new BankAccount { BSBNumber = "062-000", BankAccountNumber = "2", BankAccountName = "B", Unit = AllocationType.Remainder }));
            }
        }
        [Fact]
        public void UpdatesAnEmployeesPayrollDetailsAndRecalculatesTheAnnualSalary()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = Repository3<EmployeePayrollDetails>(file);
                var details = repository.GetRange(file.CompanyFile).Single();
                Assert.Equal(new[] { "PAYG Withholding", "Harbour Super" }, new[] { details.Tax.TaxCategory.Name, details.Superannuation.SuperannuationFund.Name });
                // The seeded wages name PAYG Withholding as the tax category and Harbour Super as
                // the fund, and the entitlement total is 98.46.
                Assert.Equal(98.46m, details.Entitlements.Single().Total);

                details.Wage.HourlyRate = 32;
                details.Wage.WageCategories.RemoveAll(c => c.Name == "Overtime (1.5x)");
                details.Entitlements.Single().CarryOver = 30;
                details.PaySlipEmail = "anna.nguyen@example.com";
                details.EmploymentBasis = EmploymentBasis.Casual;
                details.EmploymentCategory = EmploymentCategory.Seasonal;
                var updated = repository.Save(file.CompanyFile, new OperationContext(), details);

                // The annual salary is recalculated from the hourly rate: 32 × 52 × 38 = 63232.
                Assert.Equal(32m * 52 * 38, updated.Wage.AnnualSalary);
                // Removing Overtime (1.5x) leaves only Base Hourly.
                Assert.Equal(new[] { "Base Hourly" }, updated.Wage.WageCategories.Select(c => c.Name).ToArray());
                // Setting the carry-over to 30 lowers the total by 10, from 98.46 to 88.46.
                Assert.Equal(88.46m, updated.Entitlements.Single().Total);
                Assert.Equal("anna.nguyen@example.com", updated.PaySlipEmail);
                Assert.Equal(EmploymentBasis.Casual, updated.EmploymentBasis);
                Assert.Equal(EmploymentCategory.Seasonal, updated.EmploymentCategory);
                // The raw standard pay line for category id 1 is re-priced at the new rate: 32 ×
                // 38 = 1216.
                Assert.Equal(32m * 38, (decimal)file.Rows("EmployeeStandardPayLine").Single(l => (int)l["PayrollCategoryId"] == 1)["Amount"]);
            }
        }

        [Fact]
        public void RefusesPayrollDetailsNamingUnknownOrUnsuitableRecords()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = Repository3<EmployeePayrollDetails>(file);
                var details = repository.GetRange(file.CompanyFile).Single();
                details.Wage.WageCategories.Add(new PayrollCategoryLink { UID = Guid.NewGuid() });
                details.Deductions.Add(new PayrollCategoryLink { UID = Guid.Parse(BaseHourly) });
                details.Tax.TaxTable = new TaxTableLink { UID = Guid.NewGuid() };
                details.OriginCountry = "Atlantis";

                // Four faults are set above, each giving one code in the same order: an unknown
                // wage link, a wage category used as a deduction, an unknown tax table and an
                // unrecognised origin country.
                var refusal = Assert.Throws<ValidationException>(() => repository.Save(file.CompanyFile, new OperationContext(), details));
                Assert.Equal(new[] { ValidationErrorCodes.Invalid_Link, ValidationErrorCodes.PayrollCategoryType_IsNot_Acceptable, ValidationErrorCodes.Invalid_Link, ValidationErrorCodes.InvalidOriginCountry },
                    refusal.ValidationResults.Select(r => (ValidationErrorCodes)r.Error.ErrorCode).ToArray());
            }
        }

        [Fact]
        public void RefusesASalariedEmployeeWithoutTheBaseSalary()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = Repository3<EmployeePayrollDetails>(file);
                var details = repository.GetRange(file.CompanyFile).Single();
                details.Wage.PayBasis = EmploymentPayBasis.Salary;
                details.Wage.AnnualSalary = 70000;

                var refusal = Assert.Throws<ValidationException>(() => repository.Save(file.CompanyFile, new OperationContext(), details));
                // A salaried employee with no base salary wage category fails with this single
                // code.
                Assert.Equal(ValidationErrorCodes.SalariedEmployeesMustBeLinkedToBaseSalaryWageCategory, (ValidationErrorCodes)refusal.ValidationResults.Single().Error.ErrorCode);

                details.Wage.WageCategories.Add(new PayrollCategoryLink { UID = Guid.Parse("c0a8e1f2-3b4c-4d5e-8f60-7182930a4b02") });
                // Adding that wage category link lets the same details save, keeping pay basis
                // Salary.
                Assert.Equal(EmploymentPayBasis.Salary, repository.Save(file.CompanyFile, new OperationContext(), details).Wage.PayBasis);
            }
        }

        [Fact]
        public void UpdatesAStandardPaysHoursAtEachWagesRate()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = Repository3<EmployeeStandardPay>(file);
                var pay = repository.GetRange(file.CompanyFile).Single();
                // The seeded standard pay has seven lines.
                Assert.Equal(7, pay.PayrollCategories.Length);

                var overtime = pay.PayrollCategories.Single(l => l.PayrollCategory.Name == "Overtime (1.5x)");
                overtime.IsCalculated = false;
                // Turning off IsCalculated lets the overtime hours be set by hand.
                overtime.Hours = 4;
                pay.Memo = "Busy week";
                Assert.Equal("Busy week", repository.Save(file.CompanyFile, new OperationContext(), pay).Memo);

                var line = file.Rows("EmployeeStandardPayLine").Single(l => (int)l["PayrollCategoryId"] == 3);
                // The raw row for category id 3 stores 4 hours and an amount of 1.5 × 30 × 4 =
                // 180.
                Assert.Equal(new[] { 4m, 1.5m * 30 * 4 }, new[] { (decimal)line["Hours"], (decimal)line["Amount"] });
            }
        }

        [Fact]
        public void RefusesAStandardPayThatLeavesOutACategoryOrSetsACalculatedAmount()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = Repository3<EmployeeStandardPay>(file);
                var pay = repository.GetRange(file.CompanyFile).Single();
                // Saves the pay as it stands and returns its only error code.
                ValidationErrorCodes Refusal() => (ValidationErrorCodes)Assert.Throws<ValidationException>(() => repository.Save(file.CompanyFile, new OperationContext(), pay)).ValidationResults.Single().Error.ErrorCode;

                var lines = pay.PayrollCategories;
                // Leaving out one of the seven lines gives MissingPayrollCategory.
                pay.PayrollCategories = lines.Take(6).ToArray();
                Assert.Equal(ValidationErrorCodes.MissingPayrollCategory, Refusal());

                // The full lines are restored before the next case, so only one rule breaks at a
                // time.
                pay.PayrollCategories = lines;
                lines.Single(l => l.PayrollCategory.Name == "PAYG Withholding").Amount = 250;
                // The PAYG Withholding line's amount cannot be set, so giving it 250 is refused.
                Assert.Equal(ValidationErrorCodes.PayrollCategoryAmountNotSettable, Refusal());

                lines.Single(l => l.PayrollCategory.Name == "PAYG Withholding").Amount = null;
                // The amount is cleared first, so the negative hours are the only error left.
                lines[0].Hours = -1;
                Assert.Equal(ValidationErrorCodes.ValueOutOfRange, Refusal());
            }
        }

        [Fact]
        public void ReportsWhatThePayrollSetUpLacks()
        {
            // A fully set-up status reports no errors.
            Assert.Empty(PayrollSetupValidator.CheckPayrollSetupStatus(PayrollSetupStatus.Setup));
            // Each status gives exactly one code. A status combining PayrollTaxTableNotLoaded with
            // LinkedAccountsNotSetup still gives a single result, PayrollTaxTableNotLoaded.
            Assert.Equal(new[] { ValidationErrorCodes.PayrollTaxTableNotLoaded, ValidationErrorCodes.StatutoryInformationNotSetup, ValidationErrorCodes.LinkedAccountsNotSetup },
                new[] { PayrollSetupStatus.PayrollTaxTableNotLoaded | PayrollSetupStatus.LinkedAccountsNotSetup, PayrollSetupStatus.StatutoryInformationNotSetup, PayrollSetupStatus.LinkedAccountsNotSetup }
                    .Select(s => (ValidationErrorCodes)PayrollSetupValidator.CheckPayrollSetupStatus(s).Single().Error.ErrorCode).ToArray());
        }
    }
}

/*
 * Tests that read version 2 reports through readable repositories whose request URI carries the
 * report's query string. The reports are checked against totals worked out from the sample data
 * and against each other: the balance sheet must balance, and the profit and loss profit must
 * equal the 3-8000 equity total. Users and system users are written through `IRepository3` wrapped
 * in a request context, and the tests check what the underlying rows hold afterwards. Partner
 * registration runs through an operation repository and is checked against the `CompanyPreference`
 * row.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// The version 2 reports (worked out from the sample's journal and tax rows), users, system users, roles and partner
    /// registration through their registered repositories, then the report query parameter validators' error paths.
    /// </summary>
    public class ReportUserRepositoryTests
    {
        /// <summary>
        /// A full year's period with year-end adjustment off. The profit and loss, tax code and
        /// refusal tests build their queries from it.
        /// </summary>
        private const string Year = "StartDate=2026-07-01&EndDate=2027-06-30&YearEndAdjust=false";
        /// <summary>
        /// Only the UID is set. The create test checks that saving resolves this UID to the role's
        /// name.
        /// </summary>
        private static readonly RoleLink SalesClerk = new RoleLink { UID = Guid.Parse("3a9f0e21-6c4b-4d7a-9e85-1b2c3d4e5f02") };

        /// <summary>
        /// Report parameters are read from the query of the URI set by `WithRequestUri`, not from
        /// OData options. Each report is one object, so `Single` also checks that exactly one is
        /// produced.
        /// </summary>
        private static T Report<T>(CompanyFileFixture file, string query)
            => file.WithRequestUri(file.Resolve<IReadableRepository<IApiCompanyFile, T, string>>(), "http://localhost/accountright/file/report?" + query).GetRange(file.CompanyFile).Single();

        private static IRepository3<IApiCompanyFile, T, string> Repository3<T>(CompanyFileFixture file)
            => file.WithRequestContext(file.Resolve<IRepository3<IApiCompanyFile, T, string>>());

        /// <summary>
        /// Sums `AccountTotal` over the accounts whose display id begins with the prefix. For
        /// example, "1-" totals every 1-xxxx account.
        /// </summary>
        private static decimal Total(System.Collections.Generic.IEnumerable<AccountsBreakdown> lines, string prefix)
            => lines.Where(l => l.Account.DisplayID.StartsWith(prefix)).Sum(l => l.AccountTotal);

        [Fact]
        public void ReadsABalanceSheetThatAddsUpOnEitherBasis()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var accrual = Report<BalanceSheetSummary>(file, "AsOfDate=2027-06-30&YearEndAdjust=false").AccountsBreakdown;
                // On the accrual basis these three accounts hold 5220, 1320 and 1400.
                Assert.Equal(new[] { 5220m, 1320m, 1400m }, new[] { "1-1100", "1-1200", "3-8000" }.Select(id => accrual.Single(l => l.Account.DisplayID == id).AccountTotal));
                // Assets (1-) must equal liabilities (2-) plus equity (3-).
                Assert.Equal(Total(accrual, "1-"), Total(accrual, "2-") + Total(accrual, "3-"));

                var cash = Report<BalanceSheetSummary>(file, "AsOfDate=2027-06-30&YearEndAdjust=false&ReportingBasis=Cash");
                Assert.Equal(ReportingBasis.Cash, cash.ReportingBasis);
                // The 1320 held by 1-1200 on the accrual basis becomes 0 on the cash basis, yet
                // the sheet must still balance.
                Assert.Equal(0, cash.AccountsBreakdown.Single(l => l.Account.DisplayID == "1-1200").AccountTotal);
                Assert.Equal(Total(cash.AccountsBreakdown, "1-"), Total(cash.AccountsBreakdown, "2-") + Total(cash.AccountsBreakdown, "3-"));
            }
        }

        [Fact]
        public void ReadsAProfitAndLossWhoseProfitIsTheBalanceSheetsEarnings()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var accrual = Report<ProfitAndLossSummary>(file, Year + "&ReportingBasis=Accrual").AccountsBreakdown;
                Assert.Equal(new[] { 1500m, 100m }, new[] { "4-4100", "6-6100" }.Select(id => accrual.Single(l => l.Account.DisplayID == id).AccountTotal));
                // Income minus expenses is 1500 − 100 = 1400, the same as the 3-8000 total on the
                // accrual balance sheet.
                Assert.Equal(1400, Total(accrual, "4-") - Total(accrual, "6-"));
                // On the cash basis 4-4100 shows only 300 of the 1500 accrual income.
                Assert.Equal(300, Report<ProfitAndLossSummary>(file, Year + "&ReportingBasis=Cash").AccountsBreakdown.Single(l => l.Account.DisplayID == "4-4100").AccountTotal);
            }
        }

        [Fact]
        public void ReadsTheTaxCodeSummary()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var gst = Report<TaxCodeSummary>(file, Year + "&ReportingBasis=Accrual").TaxCodeBreakdown.Single();
                Assert.Equal("GST", gst.TaxCode.Code);
                // Tax is 10% of each side: 155 on 1550 of sales and 55 on 550 of purchases.
                Assert.Equal(new[] { 1550m, 155m, 550m, 55m }, new[] { gst.SalesTotal, gst.TaxCollected, gst.PurchasesTotal, gst.TaxPaid });
            }
        }

        [Fact]
        public void ReadsThePayrollCategorySummary()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var wages = Report<PayrollCategorySummary>(file, "StartDate=2026-08-01&EndDate=2026-08-20").PayrollCategoryBreakdown.Single(b => b.PayrollCategory.Name == "Base Hourly");
                // 1140 over 38 hours is 30 an hour for the wage category.
                Assert.Equal(new[] { 1140m, 38m }, new[] { wages.Amount, wages.Hours });
                Assert.Equal(PayrollCategoryType.Wage, wages.PayrollCategory.Type);
            }
        }

        [Fact]
        public void ReadsTheNzGstReturnOfANewZealandFileOnly()
        {
            // Unlike the other reports, the parameters are lower case, the basis is "invoice" and
            // `reportingPeriod` is a two-month period.
            const string query = "endDate=2026-09-30&yearEndAdjust=false&reportingPeriod=2m&reportingBasis=invoice";
            // The NZ GST return is offered only once the sample file's compliance region is set to
            // NZ. The second fixture below leaves the region unchanged and is refused.
            using (var file = new CompanyFileFixture(data => data["FileProfile"][0]["ComplianceRegion"] = "NZ", version: 2))
            {
                var report = Report<NZGSTReport>(file, query);
                // A two-month period ending on the end date starts on the first day of the month
                // before that end date's month, which is month 8.
                Assert.Equal(new DateTime(2026, 8, 1), report.StartDate);
                // The GST figures are 3/23 of the amounts, which include tax: 1705 × 3/23 ≈ 222.39
                // and 605 × 3/23 ≈ 78.91. The payment is 222.39 − 78.91 = 143.48.
                Assert.Equal(new[] { 1705m, 222.39m, 605m, 78.91m, 143.48m }, new[] { report.TotalSales, report.TotalGSTCollectedOnSales, report.TotalPurchases, report.TotalGSTCollectedOnPurchases, report.PaymentAmount });
                // Moving the end date back three months puts the period before the file's
                // conversion date, which is reported under its own error code.
                var beforeConversion = Assert.Throws<ValidationException>(() => Report<NZGSTReport>(file, query.Replace("2026-09-30", "2026-06-30")));
                Assert.Contains(beforeConversion.ValidationResults, r => r.Error.ErrorCode == (int)ValidationErrorCodes.ReportDateBeforeConversionDate);
                // A three-month period is refused for this file, while two months is accepted.
                Assert.Throws<ValidationException>(() => Report<NZGSTReport>(file, query.Replace("2m", "3m")));
            }
            using (var file = new CompanyFileFixture(version: 2))
            {
                Assert.Throws<ResourceNotSupportedException>(() => Report<NZGSTReport>(file, query));
            }
        }

        [Fact]
        public void CreatesAndUpdatesAUserWithItsRoles()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var users = Repository3<User>(file);
                var created = users.Save(file.CompanyFile, new OperationContext(), new User { Name = "Bookkeeper", IsActive = true, MYDOTIdentity = "books@harbourtraders.example", Roles = new[] { SalesClerk } });
                // The returned user carries the identity given and the role name resolved from the
                // UID.
                Assert.Equal(new object[] { "books@harbourtraders.example", "Sales Clerk" }, new object[] { created.MYDOTIdentity, created.Roles.Single().Name });

                created.IsActive = false;
                created.Roles = new RoleLink[0];
                var updated = users.Save(file.CompanyFile, new OperationContext(), created);
                Assert.False(updated.IsActive);
                // The role removal is checked through a fresh `Get`, not just the returned object.
                Assert.Empty(users.Get(file.CompanyFile, created.UID.ToString()).Roles);

                updated.Name = "Accounts";
                // Renaming an existing user is refused.
                Assert.Throws<ValidationException>(() => users.Save(file.CompanyFile, new OperationContext(), updated));
                var administrator = users.GetRange(file.CompanyFile).Single(u => u.Name == "Administrator");
                administrator.IsActive = false;
                // The Administrator user cannot be deactivated.
                Assert.Throws<ValidationException>(() => users.Save(file.CompanyFile, new OperationContext(), administrator));
                // A new user without the identity and roles that the first save supplied is
                // refused.
                Assert.Throws<ValidationException>(() => users.Save(file.CompanyFile, new OperationContext(), new User { Name = "Clerk", IsActive = true }));
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesASystemUserOnly()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var systemUsers = Repository3<SystemUser>(file);
                var created = systemUsers.Save(file.CompanyFile, new OperationContext(), new SystemUser { Name = "PayrollService", Password = "s3cret" });
                // The returned password is always the eight-asterisk mask, never the value that
                // was given.
                Assert.Equal("********", created.Password);
                // A system user is stored in the same `User` table as users, with `IsSystem` set.
                Assert.True((bool)file.Rows("User").Single(r => (string)r["UserName"] == "PayrollService")["IsSystem"]);
                // Saving the returned object again, with its masked password, succeeds and keeps
                // the name.
                Assert.Equal("PayrollService", systemUsers.Save(file.CompanyFile, new OperationContext(), created).Name);

                created.Name = "Payroll";
                Assert.Throws<ValidationException>(() => systemUsers.Save(file.CompanyFile, new OperationContext(), created));
                // Administrator is an ordinary user, so the system-user list leaves it out.
                Assert.DoesNotContain(systemUsers.GetRange(file.CompanyFile), u => u.Name == "Administrator");

                systemUsers.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
                Assert.DoesNotContain(file.Rows("User"), r => (string)r["UserName"] == "PayrollService");
                // Deleting an unknown UID throws `ResourceNotFoundException` instead of doing
                // nothing.
                Assert.Throws<ResourceNotFoundException>(() => systemUsers.Delete(file.CompanyFile, new OperationContext(), "7e1c2a40-3b5d-4c6e-8f10-2a3b4c5d6e01"));
            }
        }

        [Fact]
        public void ReadsTheRoles()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var roles = file.Readable<Role>();
                // The roles come back in the order of the sample data.
                Assert.Equal(new[] { "Administrator", "Sales Clerk" }, roles.GetRange(file.CompanyFile).Select(r => r.Name).ToArray());
                Assert.Equal("Sales Clerk", roles.Get(file.CompanyFile, SalesClerk.UID.ToString()).Name);
            }
        }

        [Fact]
        public void SubscribesAndUnsubscribesAnEInvoicePartner()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var registration = file.Resolve<IOperationRepository<IApiCompanyFile, PartnerRegistration, PartnerRegistrationResponse>>();
                Assert.NotNull(registration.Execute(file.CompanyFile, new PartnerRegistration { ServiceCategory = PartnerServiceCategory.EInvoice, Action = RegistrationAction.Subscribe, APIKey = "partner-key-1" }));
                // Subscribing stores the API key in the first `CompanyPreference` row.
                Assert.Equal("partner-key-1", (string)file.Rows("CompanyPreference")[0]["EInvoiceAPPInfo"]);

                registration.Execute(file.CompanyFile, new PartnerRegistration { ServiceCategory = PartnerServiceCategory.EInvoice, Action = RegistrationAction.UnSubscribe, APIKey = "partner-key-1" });
                // Unsubscribing clears the stored key to null.
                Assert.Null((string)file.Rows("CompanyPreference")[0]["EInvoiceAPPInfo"]);
            }
        }

        /// <summary>
        /// The cases are: a missing start date; a start after the end; a range longer than one
        /// financial year; and the Invoice basis, which this report refuses even though the NZ GST
        /// return accepts it.
        /// </summary>
        [Theory]
        [InlineData("EndDate=2027-06-30&ReportingBasis=Accrual&YearEndAdjust=false", ValidationErrorCodes.MandatoryQueryParameterErrorCode)]
        [InlineData("StartDate=2026-09-01&EndDate=2026-08-01&ReportingBasis=Accrual&YearEndAdjust=false", ValidationErrorCodes.InvalidReportDateRange)]
        [InlineData("StartDate=2026-07-01&EndDate=2027-07-31&ReportingBasis=Accrual&YearEndAdjust=false", ValidationErrorCodes.InvalidFinancialYear)]
        [InlineData(Year + "&ReportingBasis=Invoice", ValidationErrorCodes.ReportingBasisInvalidErrorCode)]
        public void RefusesReportParametersThatDoNotMakeAPeriod(string query, ValidationErrorCodes expected)
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var refused = Assert.Throws<ValidationException>(() => Report<ProfitAndLossSummary>(file, query));
                Assert.Contains(refused.ValidationResults, r => r.Error.ErrorCode == (int)expected);
            }
        }
    }
}

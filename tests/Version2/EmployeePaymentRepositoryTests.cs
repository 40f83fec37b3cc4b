/*
 * Tests reach pays and payment summaries through the fixture's registered repositories and through
 * query helpers that look a record up by UID and return its form info. AmendedAfterTheEmployeeLeft
 * edits the sample's first summary and payroll detail, so a fixture built with it holds an amended
 * summary for an employee with a termination date. Finds first checks that a form repository
 * refuses an unknown UID, then asks that form's helper whether it picks the sample summary.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Adapter.Version2.PayrollEmployeePayment;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// The employee's pays (their pay advices and the pay advice document) and payment summaries (the report and the
    /// documents of its forms). The documents are made with WPF, which does not run here: the tests go as far as the record
    /// a document is made for.
    /// </summary>
    public class EmployeePaymentRepositoryTests
    {
        /// <summary>
        /// SecondPay is the sample pay dated 28 Aug 2026; Summary is the sample's payment summary;
        /// Uri is the base address passed to every GetDocument call.
        /// </summary>
        private static readonly Guid SecondPay = Guid.Parse("3f6c2a91-7d4e-4b8a-9c15-2e8f0a6d4b42");
        private static readonly Guid Summary = Guid.Parse("5b8e1d27-c3a9-4f60-8d72-9a4e6c1f0b01");
        private static readonly Uri Uri = new Uri("https://localhost/cf/Payroll/Document");

        private static void AmendedAfterTheEmployeeLeft(JObject data)
        {
            data["EmployeePaymentSummary"][0]["IsAmended"] = true;
            data["EmployeePayrollDetail"][0]["TerminationDate"] = "2026-06-30T00:00:00";
        }

        [Fact]
        public void ReadsThePaysAndFindsThePayOfAPayAdviceDocument()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var pays = file.Repository4<EmployeePayment>();
                // The sample holds two pays.
                Assert.Equal(2, pays.GetRange(file.CompanyFile).Count());
                Assert.Equal(SecondPay, pays.Get(file.CompanyFile, SecondPay.ToString()).UID);
                // The pay repository is cast to IGetDocument to reach GetDocument, which refuses a
                // UID that matches no pay.
                var repository = (IGetDocument<IApiCompanyFile>)pays;
                Assert.Throws<ResourceNotFoundException>(() => repository.GetDocument(file.CompanyFile, Guid.NewGuid(), Uri));
                // The helper maps the pay's UID to its record; the sample row has RecordId 42.
                Assert.Equal(42, new EmployeePaymentRepositoryQueryHelperEx().GetCustomerFormInfo(file.CompanyFile, SecondPay, null).RecordId);
            }
        }

        [Fact]
        public void ReadsThePayAdvicesWithTheirYearToDateFigures()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var advices = file.Readable<EmployeePayrollAdvice>();
                Assert.Equal(2, advices.GetRange(file.CompanyFile).Count());

                // The date filter picks one of the two advices.
                var advice = advices.GetRange(file.CompanyFile, new ApiODataQueryOptions<EmployeePayrollAdvice>("$filter=PaymentDate eq datetime'2026-08-28T00:00:00'")).Single();
                Assert.Equal(new object[] { SecondPay, "1002", 1140m, 960m, "Harbour Traders Pty Ltd" }, new object[] { advice.UID, advice.ChequeNumber, advice.GrossPay, advice.NetPay, advice.Employer.CompanyName });
                // Wages, leave (hours only, the carry over counted) and tax (taken from the pay): this pay's and the year's.
                Assert.Equal(new decimal?[] { 1140, null, -180 }, advice.Lines.Select(l => l.Amount).ToArray());
                // 2280 and -360 are each twice this pay's 1140 and -180; leave has 45.84 hours for
                // the year though no amount in this pay.
                Assert.Equal(new[] { 2280m, 45.84m, -360m }, advice.Lines.Select(l => l.YearToDate).ToArray());
                Assert.Equal(30m, advice.Lines[0].CalculationRate);
            }
        }

        [Fact]
        public void ReadsAnEmployeesPaymentSummaryReport()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var report = file.Readable<EmployeePaymentSummaryReport>().GetRange(file.CompanyFile).Single();
                Assert.Equal("EMP001", report.Employee.DisplayID);
                Assert.Equal(new object[] { 2026, PaymentSummaryStatus.Original }, new object[] { report.EmployeePaymentSummary.Year, report.EmployeePaymentSummary.Status });
            }

            using (var file = new CompanyFileFixture(AmendedAfterTheEmployeeLeft, version: 2))
            {
                // An amended summary is reported with status Amended instead of Original.
                Assert.Equal(PaymentSummaryStatus.Amended, file.Readable<EmployeePaymentSummaryReport>().GetRange(file.CompanyFile).Single().EmployeePaymentSummary.Status);
            }

            using (var file = new CompanyFileFixture(data => data.Remove("EmployeePaymentSummary"), version: 2))
            {
                // With the whole summary table removed the employee's report still comes back,
                // holding a null summary.
                Assert.Null(file.Readable<EmployeePaymentSummaryReport>().GetRange(file.CompanyFile).Single().EmployeePaymentSummary);
            }
        }

        [Fact]
        public void FindsTheOriginalSummaryOfAnEmployedEmployeeOnItsFormsOnly()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // In the unchanged sample the summary is original and the employee has no
                // termination date: the INB, FBT and LH helpers find it, while the amended helpers
                // and both ETP helpers do not.
                Assert.True(Finds(file, new EmployeePaymentSummaryINBQueryHelper()));
                Assert.False(Finds(file, new EmployeePaymentSummaryINBAmendedQueryHelper()));
                Assert.False(Finds(file, new EmployeePaymentSummaryETPQueryHelper()));
                Assert.False(Finds(file, new EmployeePaymentSummaryETPAmendedQueryHelper()));
                Assert.True(Finds(file, new EmployeePaymentSummaryFBTQueryHelper()));
                Assert.False(Finds(file, new EmployeePaymentSummaryFBTAmendedQueryHelper()));
                Assert.True(Finds(file, new EmployeePaymentSummaryLHQueryHelper()));
                Assert.False(Finds(file, new EmployeePaymentSummaryLHAmendedQueryHelper()));
            }
        }

        /// <summary>
        /// Whether the form's query helper finds the sample's summary to print, after the form's registered repository
        /// refused the document of an unknown summary.
        /// </summary>
        private static bool Finds<T>(CompanyFileFixture file, ICustomerFormQueryHelper<T> helper) where T : class, IEntityUid
        {
            // The cast throws InvalidCastException if the repository registered for T is not this
            // document base.
            var repository = (XpsDocumentRepositoryBase4<T, ISAPIEmployeePaymentSummaryService, IEmployeePaymentSummary>)file.Repository4<T>();
            Assert.Throws<ResourceNotFoundException>(() => repository.GetDocument(file.CompanyFile, Guid.NewGuid(), Uri));
            // A null form info means the helper does not select the summary.
            return helper.GetCustomerFormInfo(file.CompanyFile, Summary, null) != null;
        }
    }
}

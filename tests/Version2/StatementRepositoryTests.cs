using System;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// Statements are documents made with WPF, which does not run here (nor does the statement data, which the stand-in
    /// forms engine computes): the tests go as far as the customer's record the document is made for.
    /// </summary>
    public class StatementRepositoryTests
    {
        /// <summary>
        /// The sample file's customer; the form helper maps its UID to record id 1.
        /// </summary>
        private static readonly Guid Customer = Guid.Parse("cd9dcdc2-4e07-5384-a2cb-dbaac171209f");

        [Fact]
        public void FindsTheCustomerOfAnInvoiceStatementAndRefusesAnUnknownOne()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = (StatementInvoiceRepository)file.Repository4<StatementInvoice>();
                // A fresh GUID names no customer, so the document request must end in not-found
                // whatever dates it carries.
                Assert.Throws<ResourceNotFoundException>(() => repository.GetDocument(file.CompanyFile, Guid.NewGuid(),
                    new Uri("https://localhost/cf/Sale/Statement/Invoice/?toDate=2026-03-31")));
                // The helper is built with null and given null, yet finds the record: finding the
                // customer needs only the company file.
                Assert.Equal(1, new StatementRepositoryQueryHelperEx<StatementInvoice>(null).GetCustomerFormInfo(file.CompanyFile, Customer, null).RecordId);
            }
        }

        [Fact]
        public void FindsTheCustomerOfAnActivityStatementAndRefusesAnUnknownOne()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = (StatementActivityRepository)file.Repository4<StatementActivity>();
                // The activity statement carries a from and a to date, yet an unknown customer is
                // refused the same way.
                Assert.Throws<ResourceNotFoundException>(() => repository.GetDocument(file.CompanyFile, Guid.NewGuid(),
                    new Uri("https://localhost/cf/Sale/Statement/Activity/?fromDate=2026-02-01&toDate=2026-04-30")));
                Assert.Equal(1, new StatementRepositoryQueryHelperEx<StatementActivity>(null).GetCustomerFormInfo(file.CompanyFile, Customer, null).RecordId);
            }
        }
    }
}

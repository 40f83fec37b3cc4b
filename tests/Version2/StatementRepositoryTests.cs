using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.RF.API.FormTemplates.Parameters.Statements;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Statements;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// Statements are documents made with WPF, which does not run here: the tests go as far as the customer's record and
    /// the statement data the form is made from.
    /// </summary>
    public class StatementRepositoryTests
    {
        private static readonly Guid Customer = Guid.Parse("cd9dcdc2-4e07-5384-a2cb-dbaac171209f");

        private static CompanyFileFixture FileWithInvoices() => new CompanyFileFixture(data => data["BusinessEvent"] = JArray.Parse(
            "[{RecordId: 1, Type: 6, CardId: 1, DateOccurred: '2026-01-05', CachedAmount: 1200, CachedTaxAmount: 120, AppliedAmount: 20, AllocatedAmount: 0}," +
            " {RecordId: 2, Type: 6, CardId: 1, DateOccurred: '2026-02-10', CachedAmount: 100, CachedTaxAmount: 10, AppliedAmount: 110, AllocatedAmount: 0}," +
            " {RecordId: 3, Type: 6, CardId: 1, DateOccurred: '2026-04-02', CachedAmount: 50, CachedTaxAmount: 5, AppliedAmount: 0, AllocatedAmount: 0}," +
            " {RecordId: 4, Type: 7, CardId: 2, DateOccurred: '2026-02-01', CachedAmount: 200, CachedTaxAmount: 20, AppliedAmount: 0, AllocatedAmount: 0}]"), version: 2);

        [Fact]
        public void ReadsTheUnpaidInvoicesOfTheCustomerForAnInvoiceStatement()
        {
            using (var file = FileWithInvoices())
            {
                var repository = (StatementInvoiceRepository)file.Repository4<StatementInvoice>();
                Assert.Throws<ResourceNotFoundException>(() => repository.GetDocument(file.CompanyFile, Guid.NewGuid(),
                    new Uri("https://localhost/cf/Sale/Statement/Invoice/?toDate=2026-03-31")));

                var statement = ReadStatement(file, new StatementRepositoryQueryHelperEx<StatementInvoice>(null), FormSubCategories.SalesStatementInvoice,
                    recordId => new FormStatementParams(recordId) { IncludeInvoicesUpToStatementDate = true, ToDate = new DateTime(2026, 3, 31) });

                Assert.Equal(new[] { 1 }, statement.Lines.Select(l => l.RecordId));
                Assert.Equal(1300m, statement.AmountDue);
                Assert.Equal("Harbour Cafe", statement.CustomerName);
            }
        }

        [Fact]
        public void ReadsTheActivityOfTheCustomerInTheRangeForAnActivityStatement()
        {
            using (var file = FileWithInvoices())
            {
                Assert.Throws<ResourceNotFoundException>(() => ((StatementActivityRepository)file.Repository4<StatementActivity>()).GetDocument(
                    file.CompanyFile, Guid.NewGuid(), new Uri("https://localhost/cf/Sale/Statement/Activity/?fromDate=2026-02-01&toDate=2026-04-30")));

                var statement = ReadStatement(file, new StatementRepositoryQueryHelperEx<StatementActivity>(null), FormSubCategories.SalesStatementActivity,
                    recordId => new FormStatementParams(recordId) { FromDate = new DateTime(2026, 2, 1), ToDate = new DateTime(2026, 4, 30) });

                Assert.Equal(new[] { 2, 3 }, statement.Lines.Select(l => l.RecordId));
                Assert.Equal(1300m, statement.OpeningBalance);
                Assert.Equal(1355m, statement.AmountDue);
            }
        }

        /// <summary>The customer's record as the repository's query helper finds it, and the statement data the XPS creator reads for it.</summary>
        private static StatementFormModel ReadStatement<T>(CompanyFileFixture file, StatementRepositoryQueryHelperEx<T> queryHelper,
            FormSubCategories subCategory, Func<int, FormStatementParams> parameters) where T : class, VALNEVIK.AccountRight.API.Core.Domain.IEntityUid
        {
            var formInfo = queryHelper.GetCustomerFormInfo(file.CompanyFile, Customer, null);
            var helper = new FormDataModelFactoryHelper();
            helper.FormDataModelFactoryInitialise(((ApiCompanyFile)file.CompanyFile).CompanyFile);
            var template = helper.GetBaseFormTemplateDefinitions(FormCategories.statements, subCategory).Single();
            return (StatementFormModel)helper.GetFormData(template, new[] { parameters(formInfo.RecordId) }).Single().Value;
        }
    }
}

/*
 * Checks the version 2 invoice reads against a fixture company file holding two invoices, one of
 * the service layout and one of the professional layout. The first test reads the whole range,
 * then a filtered, ordered, one-row OData page and a single invoice by UID. The second test reads
 * the service invoice through the generic-line contract, which also carries the company's details.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    public class SaleRepositoryTests
    {
        private const string ServiceInvoice = "6d1e2f3a-4b5c-4d6e-8f70-8192a3b4c5d6";
        private const string ProfessionalInvoice = "6d1e2f3a-4b5c-4d6e-8f70-8192a3b4c5d7";

        [Fact]
        public void ReadsInvoicesOfEveryLayoutWithTheirBalanceAndLastPayment()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Readable<Invoice>();
                // ToDictionary throws on a repeated key, so this line also requires every invoice
                // number in the file to be distinct.
                var invoices = repository.GetRange(file.CompanyFile).ToDictionary(i => i.Number);
                Assert.Equal(new[] { InvoiceLayoutType.Service, InvoiceLayoutType.Professional }, invoices.Values.Select(i => i.InvoiceType.Value).ToArray());
                Assert.Equal(SaleStatus.Open, invoices["00000001"].Status);
                Assert.Equal(1320, invoices["00000001"].BalanceDueAmount);
                Assert.Equal(SaleStatus.Closed, invoices["00000002"].Status);
                Assert.Equal(new DateTime(2026, 8, 20), invoices["00000002"].LastPaymentDate);

                var page = new ApiODataQueryOptions<Invoice>("$filter=Customer/DisplayID eq 'CUS001'&$orderby=Date desc&$top=1");
                // The same query options go to GetRange and are then applied to its result. The
                // single row left shows that 00000002 is the later-dated of the customer's
                // invoices.
                Assert.Equal("00000002", page.ApplyTo(repository.GetRange(file.CompanyFile, page)).Cast<Invoice>().Single().Number);
                Assert.Equal(300, repository.Get(file.CompanyFile, ProfessionalInvoice).Subtotal);
            }
        }

        [Fact]
        public void ReadsAnInvoiceWithItsCompanyAndGenericLines()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The service invoice's one line of 1200, plus 10% tax, matches the 1320 due
                // asserted above.
                var invoice = file.Readable<InvoiceWithGenericLines<InvoiceLineGeneric>>().Get(file.CompanyFile, ServiceInvoice);
                Assert.Equal("Harbour Traders Pty Ltd", invoice.Company.CompanyName);
                Assert.Equal("4-4100", invoice.Lines.Single().Account.DisplayID);
                Assert.Equal(1200, invoice.Lines.Single().Total);
            }
        }
    }
}

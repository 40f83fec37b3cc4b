/*
 * Checks that purchase quotes in a version 2 company file are read only through the quote
 * repository of the quote's layout, with their totals, lines and OData filters, and are kept apart
 * from purchase orders. Each test opens its own fixture in a using block. FileWithQuoteOfLayout
 * edits the sample data before the fixture is built, so the one quote can be read under another
 * layout.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// Purchase quotes (PurchaseOrder rows of status Quote) read through their registered repositories, apart from the
    /// purchase orders.
    /// </summary>
    public class PurchaseQuoteRepositoryTests
    {
        /// <summary>
        /// ServiceOrder is the same order UID that PurchaseRepositoryTests uses.
        /// </summary>
        private const string ServiceQuote = "7e4f5a6b-8c9d-4e0f-a1b2-c3d4e5f6a7b8";
        private const string ServiceOrder = "9c3d4e5f-6071-4b82-8c93-b4c5d6e7f809";

        /// <summary>The sample company file with its quote (PurchaseOrder row 20) in another layout.</summary>
        private static CompanyFileFixture FileWithQuoteOfLayout(int layout)
            => new CompanyFileFixture(data => data["PurchaseOrderProperty"].Single(p => (int)p["RecordId"] == 20)["ValueInt"] = layout, version: 2);

        [Fact]
        public void ReadsTheServiceQuotesAllOneAndFiltered()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var quotes = file.Repository4<PurchaseQuoteService>();
                // Single fails unless exactly one service quote is listed, so the order row is not
                // counted as a quote.
                var quote = quotes.GetRange(file.CompanyFile).Single();
                // A subtotal of 300 plus 30 tax gives 330, and fetching the quote by UID gives the
                // same total.
                Assert.Equal(new[] { 300m, 30m, 330m }, new[] { quote.Subtotal, quote.TotalTax, quote.TotalAmount });
                Assert.Equal(new[] { "00000002", "GST", "Prices held for 30 days" }, new[] { quote.Number, quote.Lines.Single().TaxCode.Code, quote.Comment });
                Assert.Equal(330, quotes.Get(file.CompanyFile, ServiceQuote).TotalAmount);
                Assert.Single(quotes.GetRange(file.CompanyFile, new ApiODataQueryOptions<PurchaseQuoteService>("$filter=Number eq '00000002'")));
                Assert.Empty(quotes.GetRange(file.CompanyFile, new ApiODataQueryOptions<PurchaseQuoteService>("$filter=Supplier/DisplayID eq 'NOBODY'")));
            }
        }

        [Fact]
        public void ReadsTheItemQuotes()
        {
            using (var file = FileWithQuoteOfLayout(2))
            {
                // With layout 2 the quote is listed by the item repository and disappears from the
                // service one.
                Assert.Equal(330, file.Repository4<PurchaseQuoteItem>().GetRange(file.CompanyFile).Single().TotalAmount);
                Assert.Empty(file.Repository4<PurchaseQuoteService>().GetRange(file.CompanyFile));
            }
        }

        [Fact]
        public void ReadsTheProfessionalQuotes()
        {
            using (var file = FileWithQuoteOfLayout(3))
            {
                // Under layout 3 the same UID is found through the professional repository.
                var quote = file.Repository4<PurchaseQuoteProfessional>().Get(file.CompanyFile, ServiceQuote);
                Assert.Equal(300, quote.Lines.Single().Total);
            }
        }

        [Fact]
        public void AQuoteIsNoOrderAndAnUnknownQuoteIsNotFound()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var quotes = file.Repository4<PurchaseQuoteService>();
                // Get returns null, not an exception, for an unknown UID and for an order UID
                // asked of the quote repository; the reverse lookups likewise give null.
                Assert.Null(quotes.Get(file.CompanyFile, Guid.NewGuid().ToString()));
                Assert.Null(quotes.Get(file.CompanyFile, ServiceOrder));
                Assert.Null(file.Repository4<PurchaseOrderService>().Get(file.CompanyFile, ServiceQuote));
                Assert.Null(file.Readable<PurchaseOrderReverseInfo>().Get(file.CompanyFile, ServiceQuote));

                // Document requests instead throw ResourceNotFoundException for both UIDs.
                var documents = (IGetDocument<IApiCompanyFile>)quotes;
                Assert.Throws<ResourceNotFoundException>(() => documents.GetDocument(file.CompanyFile, Guid.NewGuid(), new Uri("https://localhost/cf/Purchase/Quote/Service/")));
                Assert.Throws<ResourceNotFoundException>(() => documents.GetDocument(file.CompanyFile, Guid.Parse(ServiceOrder), new Uri("https://localhost/cf/Purchase/Quote/Service/")));
            }
        }
    }
}

/*
 * Exercises the version 2 sale writes, with a fresh CompanyFileFixture in every test so each
 * starts from the same data. The helpers save through Repository4<T>().SaveByUid, read balances
 * back from the Customer and Account repositories, and delete while asserting the record is gone.
 * Each invoice test creates an invoice, checks the totals the repository computes, changes one
 * line, saves again and deletes. The other tests resolve IOperationRepository by request and
 * response types, or use the attachments repository. The customer starts at a balance of 1320 and
 * the sales account at 1200.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.ARLive.BusinessLayer.Implementation.Services.Notification;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// Invoices of each layout written through their registered repositories (behind the licence check), and the sales
    /// operations.
    /// </summary>
    public class SaleWriteRepositoryTests
    {
        /// <summary>
        /// These are the UIDs of the file's existing service invoice and of a sale order. The
        /// invoice also backs the email, e-invoice and attachment tests.
        /// </summary>
        private const string ServiceInvoice = "6d1e2f3a-4b5c-4d6e-8f70-8192a3b4c5d6";
        private const string SampleOrder = "7e2f3a4b-5c6d-4e7f-8a90-a1b2c3d4e5f6";
        /// <summary>
        /// Most invoices below share these links to the file's customer, sales account and GST
        /// code. Only the UID is set on each.
        /// </summary>
        private static readonly CustomerLink Customer = new CustomerLink { UID = Guid.Parse("cd9dcdc2-4e07-5384-a2cb-dbaac171209f") };
        private static readonly AccountLink Sales = new AccountLink { UID = Guid.Parse("bab1b36d-34d6-5301-bd7f-8ba7794da382") };
        private static readonly TaxCodeLink Gst = new TaxCodeLink { UID = Guid.Parse("fe773b96-8d09-56d7-9890-5df8bcdde110") };

        /// <summary>
        /// Gives the first FileProfile row a CloudDataFileGuid. The email test needs it, because
        /// the same request on a plain fixture is refused.
        /// </summary>
        private static CompanyFileFixture OnlineFile()
            => new CompanyFileFixture(data => data["FileProfile"][0]["CloudDataFileGuid"] = "5b2e8f3c-1a4d-4e6f-8a9b-0c1d2e3f4a5b", version: 2);

        /// <summary>
        /// Saves through the registered repository and returns the saved entity, so totals and
        /// numbers worked out on saving are asserted on the result rather than on the object sent.
        /// </summary>
        private static T Save<T>(CompanyFileFixture file, T invoice) where T : class, IEntityUid
            => file.Repository4<T>().SaveByUid(file.CompanyFile, invoice, true);

        /// <summary>
        /// Read fresh on each call, so it reflects every save and delete made before it.
        /// </summary>
        private static decimal CustomerBalance(CompanyFileFixture file) => file.Repository4<Customer>().Get(file.CompanyFile, Customer.UID.ToString()).CurrentBalance;

        private static void Delete<T>(CompanyFileFixture file, T invoice) where T : class, IEntityUid
        {
            // The Get afterwards must return null, so a delete that leaves the record behind fails
            // here.
            file.Repository4<T>().Delete(file.CompanyFile, new OperationContext(), invoice.UID.ToString());
            Assert.Null(file.Repository4<T>().Get(file.CompanyFile, invoice.UID.ToString()));
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAnItemInvoiceWithItsDiscount()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new InvoiceItem
                {
                    Date = new DateTime(2026, 9, 1), Customer = Customer,
                    Lines = new List<InvoiceItemLine> { new InvoiceItemLine { Type = InvoiceLineType.Transaction, ShipQuantity = 3, UnitPrice = 20, DiscountPercent = 10, Item = new ItemLink { UID = Guid.Parse("4a7c2e10-5b3d-4f61-9e82-0c1d2e3f4b01") }, TaxCode = Gst } }
                });
                // The line is 3 × 20 = 60, less the 10% discount, giving 54. 10% GST on 54 is 5.4,
                // so the invoice totals 54 + 5.4 = 59.4.
                Assert.Equal(new[] { 54m, 5.4m, 59.4m }, new[] { created.Lines.Single().Total, created.TotalTax, created.TotalAmount });

                // The quantity goes to 4 and the line total is zeroed. The saved total of 72 is 4
                // × 20 less 10%, so the line total comes from quantity, price and discount, not
                // from the zeroed field.
                created.Lines.Single().ShipQuantity = 4;
                created.Lines.Single().Total = 0;
                Assert.Equal(72, Save(file, created).Lines.Single().Total);
                Delete(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesATaxInclusiveServiceInvoiceWithFreight()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The invoice is tax-inclusive, so the 110 line and the 11 freight already hold
                // their GST of 10 and 1.
                var created = Save(file, new InvoiceService
                {
                    Date = new DateTime(2026, 9, 1), Customer = Customer, IsTaxInclusive = true, Freight = 11, FreightTaxCode = Gst,
                    Lines = new List<InvoiceServiceLine> { new InvoiceServiceLine { Type = InvoiceLineType.Transaction, Description = "Catering", Total = 110, Account = Sales, TaxCode = Gst } }
                });
                // Subtotal and freight stay at their inclusive 110 and 11. Tax is 10 + 1 = 11, and
                // the total is 110 + 11 = 121, with no tax added on top.
                Assert.Equal(new[] { 110m, 11m, 11m, 121m }, new[] { created.Subtotal, created.Freight, created.TotalTax, created.TotalAmount });

                created.Lines.Single().Total = 220;
                // With the line at 220 the tax becomes 20 + 1 = 21.
                Assert.Equal(21, Save(file, created).TotalTax);
                // The sales account rises from 1200 by the line's 200 net of tax plus the
                // freight's 10 net of tax, so the freight posts to this account as well.
                Assert.Equal(1200 + 200 + 10, file.Repository4<Account>().Get(file.CompanyFile, Sales.UID.ToString()).CurrentBalance);
                // The customer owes the full inclusive 220 + 11 = 231 on top of the starting 1320.
                Assert.Equal(1320 + 231, CustomerBalance(file));
                Delete(file, created);
                // After the delete both balances are back at their starting values, so the delete
                // reverses the postings checked above.
                Assert.Equal(1200, file.Repository4<Account>().Get(file.CompanyFile, Sales.UID.ToString()).CurrentBalance);
                Assert.Equal(1320, CustomerBalance(file));
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAProfessionalInvoice()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new InvoiceProfessional
                {
                    Date = new DateTime(2026, 9, 1), Customer = Customer,
                    Lines = new List<InvoiceProfessionalLine> { new InvoiceProfessionalLine { Type = InvoiceLineType.Transaction, Date = new DateTime(2026, 8, 30), Description = "Advice", Total = 300, Account = Sales, TaxCode = Gst } }
                });
                // 300 plus 10% GST gives 330.
                Assert.Equal(330, created.TotalAmount);
                created.Lines.Single().Description = "Menu advice";
                Assert.Equal("Menu advice", Save(file, created).Lines.Single().Description);
                Delete(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAMiscellaneousInvoiceAndRefusesAnUnknownAccount()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new InvoiceMiscellaneous
                {
                    Date = new DateTime(2026, 9, 1), Customer = Customer,
                    Lines = new List<InvoiceMiscellaneousLine> { new InvoiceMiscellaneousLine { Type = InvoiceLineType.Transaction, Description = "Hire", Total = 33.33m, Account = Sales, TaxCode = Gst } }
                });
                // 10% of 33.33 is 3.333, which the saved invoice holds as 3.33. That gives a total
                // of 33.33 + 3.33 = 36.66.
                Assert.Equal(new[] { 3.33m, 36.66m }, new[] { created.TotalTax, created.TotalAmount });
                created.Lines.Single().Total = 60;
                // 60 plus 6 GST gives 66.
                Assert.Equal(66, Save(file, created).TotalAmount);

                created.Lines.Single().Account = new AccountLink { UID = Guid.NewGuid() };
                // An account UID the file does not hold fails validation on saving.
                Assert.Throws<ValidationException>(() => Save(file, created));
                Delete(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesATimeBillingInvoiceAtTheActivitysRate()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = Save(file, new InvoiceTimeBilling
                {
                    Date = new DateTime(2026, 9, 1), Customer = Customer,
                    Lines = new List<InvoiceTimeBillingLine> { new InvoiceTimeBillingLine { Type = InvoiceLineType.Transaction, Date = new DateTime(2026, 8, 30), Hours = 2, Activity = new ActivityLink { UID = Guid.Parse("4a7c2e10-5b3d-4f61-9e82-0c1d2e3f4a01") }, TaxCode = Gst } }
                });
                // No price or total is sent. 2 hours give 240, so the line is priced from the
                // activity at 120 an hour, and 3 hours give 360 when saved again.
                Assert.Equal(240, created.Lines.Single().Total);
                created.Lines.Single().Hours = 3;
                Assert.Equal(360, Save(file, created).Lines.Single().Total);
                Delete(file, created);
            }
        }

        [Fact]
        public void MakesAnInvoiceFromAnOrderWhichItNamesAndPairs()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Builds a new invoice naming the sample order on each call, so the second call
                // makes a second invoice rather than a resave.
                InvoiceService FromOrder() => new InvoiceService
                {
                    Date = new DateTime(2026, 9, 1), Customer = Customer, Order = new SaleOrderLink { UID = Guid.Parse(SampleOrder) },
                    Lines = new List<InvoiceServiceLine> { new InvoiceServiceLine { Type = InvoiceLineType.Transaction, Description = "Catering, September", Total = 500, Account = Sales, TaxCode = Gst } }
                };
                var created = Save(file, FromOrder());
                // The saved invoice keeps its link to the order.
                Assert.Equal(Guid.Parse(SampleOrder), created.Order.UID);
                created.Lines.Single().Total = 600;
                // The resave at 600 gives 600 + 60 GST = 660.
                Assert.Equal(660, Save(file, created).TotalAmount);
                // A second new invoice naming the same order is refused while the first one
                // stands.
                Assert.Throws<ValidationException>(() => Save(file, FromOrder()));
            }
        }

        [Fact]
        public void RefusesAnInvoiceOfAnUnknownCustomerOrTaxCodeOrWithAnInconsistentLine()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Builds a service line of 10 with the given customer and tax code. Each refusal
                // below then differs from Invoice(Customer, Gst) in one link only.
                InvoiceService Invoice(CustomerLink customer, TaxCodeLink taxCode) => new InvoiceService
                {
                    Date = new DateTime(2026, 9, 1), Customer = customer,
                    Lines = new List<InvoiceServiceLine> { new InvoiceServiceLine { Type = InvoiceLineType.Transaction, Total = 10, Account = Sales, TaxCode = taxCode } }
                };
                Assert.Throws<ValidationException>(() => Save(file, Invoice(new CustomerLink { UID = Guid.NewGuid() }, Gst)));
                Assert.Throws<ValidationException>(() => Save(file, Invoice(Customer, new TaxCodeLink { UID = Guid.NewGuid() })));

                // A unit count of 3 at 5 with no discount makes 15, which disagrees with the
                // line's total of 10, so the save is refused.
                var inconsistent = Invoice(Customer, Gst);
                inconsistent.Lines.Single().UnitCount = 3;
                inconsistent.Lines.Single().UnitPrice = 5;
                inconsistent.Lines.Single().DiscountPercent = 0;
                Assert.Throws<ValidationException>(() => Save(file, inconsistent));
                // The file still holds its two invoices, so none of the three refused saves left a
                // record.
                Assert.Equal(2, file.Readable<Invoice>().GetRange(file.CompanyFile).Count());
            }
        }

        [Fact]
        public void EmailsAnInvoiceOfAnOnlineFileAndRefusesALocalOne()
        {
            // One request serves both files. It names the existing service invoice and the Invoice
            // form template.
            var request = new SaleEmail
            {
                EntityUid = Guid.Parse(ServiceInvoice), FormTemplate = "Invoice", Subject = "Invoice 00000001", Message = "Attached.",
                From = new EmailContact { Name = "Office", Email = "office@harbourtraders.example" },
                To = new List<EmailContact> { new EmailContact { Name = "Harbour Cafe", Email = "cafe@example.com" } }
            };
            using (var file = OnlineFile())
            {
                // NotificationService.Pending is a static call, so the queue may already hold
                // items. The test compares against the count taken just before executing, not
                // against zero.
                var queued = NotificationService.Pending("OnlineEmail").Count;
                file.Resolve<IOperationRepository<IApiCompanyFile, SaleEmail, SaleEmailResponse>>().Execute(file.CompanyFile, request);
                Assert.Equal(queued + 1, NotificationService.Pending("OnlineEmail").Count);
            }
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The same request on a file without a CloudDataFileGuid is refused.
                Assert.Throws<ValidationException>(() => file.Resolve<IOperationRepository<IApiCompanyFile, SaleEmail, SaleEmailResponse>>().Execute(file.CompanyFile, request));
            }
        }

        [Fact]
        public void ReadsTheEmailContentOfAnInvoice()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The email content is looked up by the invoice's UID and carries it back.
                Assert.Equal(Guid.Parse(ServiceInvoice), file.Readable<EmailContent>().Get(file.CompanyFile, ServiceInvoice).UID);
            }
        }

        [Fact]
        public void SetsTheOnlinePaymentMethodOfTheUnpaidInvoicesFromTheCutoffDate()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Resolve<IOperationRepository<IApiCompanyFile, InvoiceOnlinePaymentMethodUpdate, InvoiceOnlinePaymentMethodUpdateResponse>>();
                // Setting Charges from the 2026-07-01 cutoff reports exactly one affected invoice
                // in this file. BSB with the same cutoff is refused.
                Assert.Equal(1, repository.Execute(file.CompanyFile, new InvoiceOnlinePaymentMethodUpdate { OnlinePaymentMethod = OnlinePaymentOption.Charges, CutoffDate = new DateTime(2026, 7, 1) }).AffectedCount);
                Assert.Throws<ValidationException>(() => repository.Execute(file.CompanyFile, new InvoiceOnlinePaymentMethodUpdate { OnlinePaymentMethod = OnlinePaymentOption.BSB, CutoffDate = new DateTime(2026, 7, 1) }));
            }
        }

        [Fact]
        public void RecordsAnEInvoiceEventAndRefusesAnUnknownStatus()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Resolve<IOperationRepository<IApiCompanyFile, EInvoiceEventEntity, EInvoiceEventResponse>>();
                // An AP status code is stored as the only row of the EInvoiceEvent table. An
                // unknown code such as XX is refused.
                repository.Execute(file.CompanyFile, new EInvoiceEventEntity { InvoiceUid = ServiceInvoice, APPDevKey = "key", StatusCode = "AP" });
                Assert.Equal("AP", (string)file.Rows("EInvoiceEvent").Single()["StatusCode"]);
                Assert.Throws<ValidationException>(() => repository.Execute(file.CompanyFile, new EInvoiceEventEntity { InvoiceUid = ServiceInvoice, APPDevKey = "key", StatusCode = "XX" }));
            }
        }

        [Fact]
        public void AttachesReadsAndDeletesADocumentOfASale()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<AttachmentsData>();
                // Attachments are saved against the invoice's UID. The single saved attachment
                // gets a UID of its own, which the delete below uses.
                var saved = repository.SaveByUid(file.CompanyFile, new AttachmentsData
                {
                    UID = Guid.Parse(ServiceInvoice),
                    Attachments = new List<AttachmentData> { new AttachmentData { OriginalFileName = "receipt.pdf", FileBase64Content = Convert.ToBase64String(new byte[] { 37, 80, 68, 70 }) } }
                }, true).Attachments.Single();
                Assert.Equal("receipt.pdf", repository.Get(file.CompanyFile, ServiceInvoice).Attachments.Single().OriginalFileName);

                repository.Delete(file.CompanyFile, new OperationContext(), saved.UID.ToString());
                // After the delete, Get may return null or an empty list. The null-coalescing
                // counts either one as empty.
                Assert.Empty(repository.Get(file.CompanyFile, ServiceInvoice)?.Attachments ?? new List<AttachmentData>());
                // A text attachment with empty content is refused.
                Assert.Throws<ValidationException>(() => repository.SaveByUid(file.CompanyFile, new AttachmentsData { UID = Guid.Parse(ServiceInvoice), Attachments = new List<AttachmentData> { new AttachmentData { OriginalFileName = "notes.txt", FileBase64Content = "" } } }, true));

                var pdfAndText = new List<AttachmentData> { new AttachmentData { OriginalFileName = "receipt.pdf", FileBase64Content = Convert.ToBase64String(new byte[] { 37, 80, 68, 70 }) }, new AttachmentData { OriginalFileName = "notes.txt", FileBase64Content = "" } };
                // A batch of one valid and one refused attachment fails as a whole. Nothing is
                // stored afterwards, not even the valid PDF.
                Assert.Throws<ValidationException>(() => repository.SaveByUid(file.CompanyFile, new AttachmentsData { UID = Guid.Parse(ServiceInvoice), Attachments = pdfAndText }, true));
                Assert.Empty(repository.Get(file.CompanyFile, ServiceInvoice)?.Attachments ?? new List<AttachmentData>());
            }
        }

        [Fact]
        public void RefusesTheDocumentOfAnUnknownInvoice()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The cast reaches GetDocument on the concrete repository. An unknown invoice UID
                // raises ResourceNotFoundException.
                var repository = (InvoiceServiceRepository)file.Repository4<InvoiceService>();
                Assert.Throws<ResourceNotFoundException>(() => repository.GetDocument(file.CompanyFile, Guid.NewGuid(), new Uri("https://localhost/cf/Sale/Invoice/Service/")));
            }
        }
    }
}

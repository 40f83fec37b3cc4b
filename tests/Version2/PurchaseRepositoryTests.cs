/*
 * Exercises bills and purchase orders of a version 2 company file from end to end. Each test opens
 * its own fixture, creates a document through the helpers, checks the totals the repository
 * computes, updates the document and deletes it. Bills are saved and deleted through Repository3
 * and orders through Repository4, and both delete helpers confirm that Get then returns null.
 * Further tests read every layout through the Readable views and refuse unknown suppliers,
 * accounts and orders. They also cover bill attachments, reverse info after an order is billed,
 * form documents of unknown records, and the static BillValidator checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// Bills and purchase orders through their registered repositories (writes behind the licence check),
    /// the purchase line calculation and the bill validator.
    /// </summary>
    public class PurchaseRepositoryTests
    {
        /// <summary>
        /// UIDs of the sample service bill and service purchase order, which several tests read or
        /// link to.
        /// </summary>
        private const string ServiceBill = "8b2c3d4e-5f60-4a71-9b82-a3b4c5d6e7f8";
        private const string ServiceOrder = "9c3d4e5f-6071-4b82-8c93-b4c5d6e7f809";
        /// <summary>
        /// Records of the sample file shared by the create tests: the supplier, an expense account,
        /// the GST tax code and an item.
        /// </summary>
        private static readonly SupplierLink Supplier = new SupplierLink { UID = Guid.Parse("5c0f1cdd-5014-5105-ad05-4025fb605132") };
        private static readonly AccountLink OfficeSupplies = new AccountLink { UID = Guid.Parse("08b0869c-f9bf-5b4e-b9f5-e9e4469f39e2") };
        private static readonly TaxCodeLink Gst = new TaxCodeLink { UID = Guid.Parse("fe773b96-8d09-56d7-9890-5df8bcdde110") };
        private static readonly ItemLink Beans = new ItemLink { UID = Guid.Parse("4a7c2e10-5b3d-4f61-9e82-0c1d2e3f4b01") };

        /// <summary>
        /// The same Save call creates and updates a bill; the returned bill carries the computed
        /// totals and the UID that later steps reuse.
        /// </summary>
        private static T SaveBill<T>(CompanyFileFixture file, T bill) => file.Repository3<T>().Save(file.CompanyFile, new OperationContext(), bill);

        private static void DeleteBill<T>(CompanyFileFixture file, T bill) where T : IEntityUid
        {
            // Checking that Get returns null afterwards proves the delete took effect.
            file.Repository3<T>().Delete(file.CompanyFile, new OperationContext(), bill.UID.ToString());
            Assert.Null(file.Repository3<T>().Get(file.CompanyFile, bill.UID.ToString()));
        }

        /// <summary>
        /// The shared supplier's current balance, used to watch a bill's total enter and then leave
        /// it.
        /// </summary>
        private static decimal SupplierBalance(CompanyFileFixture file) => file.Repository4<Supplier>().Get(file.CompanyFile, Supplier.UID.ToString()).CurrentBalance;

        /// <summary>
        /// Orders go through SaveByUid on Repository4 rather than Save; the same call both creates
        /// and updates.
        /// </summary>
        private static T SaveOrder<T>(CompanyFileFixture file, T order) => file.Repository4<T>().SaveByUid(file.CompanyFile, order, true);

        private static void DeleteOrder<T>(CompanyFileFixture file, T order) where T : IEntityUid
        {
            file.Repository4<T>().Delete(file.CompanyFile, new OperationContext(), order.UID.ToString());
            Assert.Null(file.Repository4<T>().Get(file.CompanyFile, order.UID.ToString()));
        }

        [Fact]
        public void ReadsTheBillsOfEveryLayout()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Readable<Bill> lists bills of every layout together. This one must show 200 plus
                // 20 tax, a balance due equal to its 220 total, the Service layout and Open
                // status.
                var bill = file.Readable<Bill>().GetRange(file.CompanyFile).Single(b => b.UID == Guid.Parse(ServiceBill));
                Assert.Equal(new[] { 200m, 20m, 220m, 220m }, new[] { bill.Subtotal, bill.TotalTax, bill.TotalAmount, bill.BalanceDueAmount });
                Assert.Equal(BillLayoutType.Service, bill.BillType);
                Assert.Equal(PurchaseStatus.Open, bill.Status);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesATaxInclusiveServiceBill()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Tax inclusive: the line total of 110 already holds the tax, so the subtotal and
                // total both stay 110 and the tax is 10, an eleventh of it.
                var created = SaveBill(file, new BillService
                {
                    Date = new DateTime(2026, 9, 1), Supplier = Supplier, IsTaxInclusive = true,
                    Lines = new List<BillServiceLine> { new BillServiceLine { Description = "Paper", Total = 110, Account = OfficeSupplies, TaxCode = Gst } }
                });
                Assert.Equal(new[] { 110m, 10m, 110m }, new[] { created.Subtotal, created.TotalTax, created.TotalAmount });
                // No number was sent, and the new bill comes back numbered 00000004.
                Assert.Equal("00000004", created.Number);

                created.Lines.Single().Total = 220;
                // Raising the line to 220 raises the tax to 20 by the same eleventh.
                Assert.Equal(20, SaveBill(file, created).TotalTax);
                // The supplier's balance of 406 grows by the updated 220 and drops back to 406
                // once the bill is deleted.
                Assert.Equal(406 + 220, SupplierBalance(file));
                DeleteBill(file, created);
                Assert.Equal(406, SupplierBalance(file));
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesATaxExclusiveItemBill()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Tax exclusive item line: 3 at 20 is 60, less 10 percent discount gives 54. Tax
                // of 5.4 is added on top, so the total is 59.4.
                var created = SaveBill(file, new BillItem
                {
                    Date = new DateTime(2026, 9, 1), Supplier = Supplier,
                    Lines = new List<BillItemLine> { new BillItemLine { Item = Beans, BillQuantity = 3, UnitPrice = 20, DiscountPercent = 10, TaxCode = Gst } }
                });
                var line = created.Lines.Single();
                Assert.Equal(new[] { 3m, 54m, 5.4m, 59.4m }, new[] { line.BillQuantity, line.Total, created.TotalTax, created.TotalAmount });
                Assert.Equal(Beans.UID, line.Item.UID);

                line.BillQuantity = 4;
                // The line is sent with a Total of 0 yet comes back as 72, which is 4 at 20 less
                // 10 percent, so the total is worked out again from quantity, price and discount.
                line.Total = 0;
                Assert.Equal(72, SaveBill(file, created).Lines.Single().Total);
                // The item bill must not be visible through the service bill repository, either by
                // UID or in the listing.
                Assert.Null(file.Repository3<BillService>().Get(file.CompanyFile, created.UID.ToString()));
                Assert.DoesNotContain(created.UID, file.Repository3<BillService>().GetRange(file.CompanyFile).Select(b => b.UID));
                DeleteBill(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAProfessionalBill()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = SaveBill(file, new BillProfessional
                {
                    Date = new DateTime(2026, 9, 1), Supplier = Supplier,
                    Lines = new List<BillProfessionalLine> { new BillProfessionalLine { Description = "Design", Date = new DateTime(2026, 8, 30), Total = 300, Account = OfficeSupplies, TaxCode = Gst } }
                });
                // A professional line keeps its own date apart from the bill date, and 300 plus
                // tax gives 330.
                Assert.Equal(new DateTime(2026, 8, 30), created.Lines.Single().Date);
                Assert.Equal(330, created.TotalAmount);

                created.Comment = "Thanks";
                Assert.Equal("Thanks", SaveBill(file, created).Comment);
                DeleteBill(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAMiscellaneousBill()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = SaveBill(file, new BillMiscellaneous
                {
                    Date = new DateTime(2026, 9, 1), Supplier = Supplier,
                    Lines = new List<BillMiscellaneousLine> { new BillMiscellaneousLine { Description = "Sundries", Total = 50, Account = OfficeSupplies } }
                });
                // The total follows the single line: 50 on create and 60 after the update.
                Assert.Equal(50, created.TotalAmount);

                created.Lines.Single().Total = 60;
                Assert.Equal(60, SaveBill(file, created).TotalAmount);
                DeleteBill(file, created);
            }
        }

        [Fact]
        public void RefusesABillOfAnUnknownSupplierOrAccount()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // A supplier UID that is not in the file, and then a line account that is not,
                // each make the save throw ValidationException.
                Assert.Throws<ValidationException>(() => SaveBill(file, new BillService { Date = new DateTime(2026, 9, 1), Supplier = new SupplierLink { UID = Guid.NewGuid() } }));
                Assert.Throws<ValidationException>(() => SaveBill(file, new BillService
                {
                    Date = new DateTime(2026, 9, 1), Supplier = Supplier,
                    Lines = new List<BillServiceLine> { new BillServiceLine { Total = 10, Account = new AccountLink { UID = Guid.NewGuid() } } }
                }));
            }
        }

        [Fact]
        public void ReadsWhetherABillIsReversed()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The sample service bill has not been reversed, so there is no reversing bill
                // UID.
                var info = file.Readable<BillReverseInfo>().Get(file.CompanyFile, ServiceBill);
                Assert.False(info.BillIsReversed);
                Assert.Null(info.ReversingBillUid);
            }
        }

        [Fact]
        public void AttachesReadsAndDeletesAFileOfABill()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The attachment repository depends on the request URI set through
                // WithRequestContext, which names this bill's Service layout and its UID.
                var repository = file.WithRequestContext(file.Repository4<BillAttachmentsData>(), new Uri($"https://localhost/accountright/cf/Purchase/Bill/Service/{ServiceBill}/Attachment"));
                // The save returns the bill's attachments; the saved one has a UID of its own,
                // which is used below to delete it.
                var saved = repository.SaveByUid(file.CompanyFile, new BillAttachmentsData
                {
                    UID = Guid.Parse(ServiceBill),
                    Attachment = new BillAttachmentData { OriginalFileName = "receipt.pdf", FileBase64Content = Convert.ToBase64String(new byte[] { 37, 80, 68, 70 }) }
                }, true).Attachments.Single();
                Assert.Equal("receipt.pdf", repository.Get(file.CompanyFile, ServiceBill).Attachments.Single().OriginalFileName);

                // The fallback to an empty list lets the check pass whether Get then returns null
                // or a bill without attachments.
                repository.Delete(file.CompanyFile, new OperationContext(), saved.UID.ToString());
                Assert.Empty(repository.Get(file.CompanyFile, ServiceBill)?.Attachments ?? new List<BillAttachmentData>());

                // One file has content and one has empty content. The whole save is refused, and
                // the next check shows that the good file was not stored either.
                var pdfAndText = new List<BillAttachmentData> { new BillAttachmentData { OriginalFileName = "receipt.pdf", FileBase64Content = Convert.ToBase64String(new byte[] { 37, 80, 68, 70 }) }, new BillAttachmentData { OriginalFileName = "notes.txt", FileBase64Content = "" } };
                Assert.Throws<ValidationException>(() => repository.SaveByUid(file.CompanyFile, new BillAttachmentsData { UID = Guid.Parse(ServiceBill), Attachments = pdfAndText }, true));
                Assert.Empty(repository.Get(file.CompanyFile, ServiceBill)?.Attachments ?? new List<BillAttachmentData>());

                // A URI naming the Item layout for this service bill makes Get throw
                // ValidationException, and so does an unknown bill UID.
                var ofAnotherLayout = file.WithRequestContext(file.Repository4<BillAttachmentsData>(), new Uri($"https://localhost/accountright/cf/Purchase/Bill/Item/{ServiceBill}/Attachment"));
                Assert.Throws<ValidationException>(() => ofAnotherLayout.Get(file.CompanyFile, ServiceBill));
                Assert.Throws<ValidationException>(() => repository.Get(file.CompanyFile, Guid.NewGuid().ToString()));
            }
        }

        [Fact]
        public void ReadsThePurchaseOrdersOfEveryLayout()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Single requires exactly one listed order, so the quote row is not among them;
                // this order has 500 plus 50 tax.
                var order = file.Readable<PurchaseOrder>().GetRange(file.CompanyFile).Single();
                Assert.Equal(new[] { 500m, 50m, 550m }, new[] { order.Subtotal, order.TotalTax, order.TotalAmount });
                Assert.Equal(OrderLayoutType.Service, order.OrderType);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAServicePurchaseOrder()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = SaveOrder(file, new PurchaseOrderService
                {
                    Date = new DateTime(2026, 9, 1), Supplier = Supplier, Freight = 10, FreightTaxCode = Gst,
                    Lines = new[] { new PurchaseOrderServiceLine { Type = OrderLineType.Service, Description = "Toner", Total = 100, Account = OfficeSupplies, TaxCode = Gst } }
                });
                // The line of 100 plus freight of 10 gives a subtotal of 100. Tax is 10 on the
                // line and 1 on the freight, so total tax is 11 and the total is 121.
                Assert.Equal(new[] { 100m, 10m, 11m, 121m }, new[] { created.Subtotal, created.Freight.Value, created.TotalTax, created.TotalAmount });

                created.Comment = "Urgent";
                // Sending an empty line array removes the saved lines, while the comment change is
                // kept.
                created.Lines = new PurchaseOrderServiceLine[0];
                var updated = SaveOrder(file, created);
                Assert.Equal("Urgent", updated.Comment);
                Assert.Empty(updated.Lines);
                DeleteOrder(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAnItemPurchaseOrder()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = SaveOrder(file, new PurchaseOrderItem
                {
                    Date = new DateTime(2026, 9, 1), Supplier = Supplier,
                    Lines = new[] { new PurchaseOrderItemLine { Type = OrderLineType.Item, Item = Beans, BillQuantity = 2, UnitPrice = 15, TaxCode = Gst } }
                });
                // 2 at 15 gives a line of 30, tax of 3 and a total of 33.
                Assert.Equal(new[] { 30m, 3m, 33m }, new[] { created.Lines.Single().Total, created.TotalTax, created.TotalAmount });

                // An order's saved lines cannot be changed, only removed: the update sends a new line in their place.
                created.JournalMemo = "Beans for the cafe";
                created.Lines = new[] { new PurchaseOrderItemLine { Type = OrderLineType.Item, Item = Beans, BillQuantity = 4, UnitPrice = 15, TaxCode = Gst } };
                var updated = SaveOrder(file, created);
                Assert.Equal("Beans for the cafe", updated.JournalMemo);
                // The replacement line of 4 at 15 comes back with a total of 60.
                Assert.Equal(60, updated.Lines.Single().Total);
                DeleteOrder(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAProfessionalPurchaseOrder()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = SaveOrder(file, new PurchaseOrderProfessional
                {
                    Date = new DateTime(2026, 9, 1), Supplier = Supplier,
                    Lines = new[] { new PurchaseOrderProfessionalLine { Type = OrderLineType.OriginalProduct, Description = "Audit", Date = new DateTime(2026, 9, 2), Total = 400, Account = OfficeSupplies, TaxCode = Gst } }
                });
                // 400 plus tax gives 440, and the line keeps its own date.
                Assert.Equal(440, created.TotalAmount);
                Assert.Equal(new DateTime(2026, 9, 2), created.Lines.Single().Date);

                created.PromisedDate = new DateTime(2026, 9, 30);
                // The lines are cleared here too, and the promised date must survive the update.
                created.Lines = new PurchaseOrderProfessionalLine[0];
                Assert.Equal(new DateTime(2026, 9, 30), SaveOrder(file, created).PromisedDate);
                DeleteOrder(file, created);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAMiscellaneousPurchaseOrder()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var created = SaveOrder(file, new PurchaseOrderMiscellaneous
                {
                    Date = new DateTime(2026, 9, 1), Supplier = Supplier,
                    Lines = new[] { new PurchaseOrderMiscellaneousLine { Type = OrderLineType.Miscellaneous, Description = "Sundries", Total = 25, Account = OfficeSupplies } }
                });
                Assert.Equal(27.5m, created.TotalAmount); // a line without a tax code takes the default tax code

                created.JournalMemo = "Petty";
                created.Lines = new PurchaseOrderMiscellaneousLine[0];
                Assert.Equal("Petty", SaveOrder(file, created).JournalMemo);
                DeleteOrder(file, created);
                // A line carrying only a total, with no description or account, is refused.
                Assert.Throws<ValidationException>(() => SaveOrder(file, new PurchaseOrderMiscellaneous
                {
                    Date = new DateTime(2026, 9, 1), Supplier = Supplier,
                    Lines = new[] { new PurchaseOrderMiscellaneousLine { Type = OrderLineType.Miscellaneous, Total = 25 } }
                }));
            }
        }

        [Fact]
        public void MakesABillFromAPurchaseOrderWhichTheReverseInfoThenNames()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Linking the bill to the sample service order converts that order.
                var bill = SaveBill(file, new BillService
                {
                    Date = new DateTime(2026, 9, 1), Supplier = Supplier, Order = new PurchaseOrderLink { UID = Guid.Parse(ServiceOrder) },
                    Lines = new List<BillServiceLine> { new BillServiceLine { Description = "Toner", Total = 500, Account = OfficeSupplies, TaxCode = Gst } }
                });
                Assert.Equal(Guid.Parse(ServiceOrder), bill.Order.UID);

                // Once the bill is saved, the order's reverse info reports it Closed and names
                // this bill as its converted event of type Bill.
                var info = file.Readable<PurchaseOrderReverseInfo>().Get(file.CompanyFile, ServiceOrder);
                Assert.Equal("Closed", info.PurchaseOrderStatus);
                Assert.Equal(bill.UID, info.ConvertedEventUid);
                Assert.Equal("Bill", info.ConvertedEventType);
                // A bill linked to an order UID the file lacks is refused.
                Assert.Throws<ValidationException>(() => SaveBill(file, new BillService { Date = new DateTime(2026, 9, 1), Supplier = Supplier, Order = new PurchaseOrderLink { UID = Guid.NewGuid() } }));
            }
        }

        [Fact]
        public void RefusesTheFormDocumentOfAnUnknownBillOrPurchaseOrder()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Both repositories give form documents through IGetDocument, and an unknown UID
                // throws ResourceNotFoundException instead of giving null.
                var bills = (IGetDocument<IApiCompanyFile>)file.Repository3<BillService>();
                Assert.Throws<ResourceNotFoundException>(() => bills.GetDocument(file.CompanyFile, Guid.NewGuid(), new Uri("https://localhost/cf/Purchase/Bill/Service/")));
                var orders = (IGetDocument<IApiCompanyFile>)file.Repository4<PurchaseOrderService>();
                Assert.Throws<ResourceNotFoundException>(() => orders.GetDocument(file.CompanyFile, Guid.NewGuid(), new Uri("https://localhost/cf/Purchase/Order/Service/")));
            }
        }

        [Fact]
        public void TheBillValidatorFindsAnAssociatedRecordThatDoesNotExist()
        {
            var unknown = new BillLink { UID = Guid.NewGuid() };
            // The lookup returns null for every UID, so a given link counts as missing and yields
            // one AssociatedEntityNotFound error; a null link yields no error.
            Assert.Equal((int)ValidationErrorCodes.AssociatedEntityNotFound, BillValidator.NonNullBillExists(unknown, uid => null, "DebitFromBill.UID").Single().Error.ErrorCode);
            Assert.Empty(BillValidator.NonNullBillExists(null, uid => null, "DebitFromBill.UID"));
            // NonNullPurchaseExists reports a missing purchase in the same way.
            Assert.Equal((int)ValidationErrorCodes.AssociatedEntityNotFound, BillValidator.NonNullPurchaseExists(new PurchaseLink { UID = Guid.NewGuid() }, uid => null, "Purchase.UID").Single().Error.ErrorCode);
            // The looked up record id 3 differs from the expected 2, so exactly one error comes
            // back.
            Assert.Single(BillValidator.NonNullContactMatchBillContact(2, unknown, uid => new CardLinkDto { RecordId = 3 }, "DebitFromBill.UID", "Another supplier's bill"));
        }
    }
}

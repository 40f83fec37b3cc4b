/*
 * Exercises the version 2 card repositories against a CompanyFileFixture seeded with one personal
 * card, one employee, one customer and one supplier. Personal cards, employees, customers,
 * suppliers and contact photos go through create, read, update and delete. The remaining tests
 * check the past-due figures derived from business events and the rule that a salesperson link
 * must point to an employee. Each test builds and disposes its own fixture in a using block.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    public class CardRepositoryTests
    {
        [Fact]
        public void CreatesReadsUpdatesAndDeletesAPersonalCard()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<PersonalCard>();
                // With returnEntity true the stored card comes back, and its UID keys every later
                // read, update and delete.
                var created = repository.SaveByUid(file.CompanyFile, new PersonalCard { DisplayID = "PER002", IsIndividual = true, LastName = "Brown", FirstName = "Kim", IsActive = true }, true);
                Assert.Equal("Brown", repository.Get(file.CompanyFile, created.UID.ToString()).LastName);

                created.Notes = "Neighbour";
                // Saving an entity that already carries a UID updates that card rather than
                // creating a second one.
                repository.SaveByUid(file.CompanyFile, created, true);
                Assert.Equal("Neighbour", repository.Get(file.CompanyFile, created.UID.ToString()).Notes);

                repository.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
                // Once the new card is deleted, only the seeded PER001 remains.
                Assert.Equal(new[] { "PER001" }, repository.GetRange(file.CompanyFile).Select(c => c.DisplayID).ToArray());
            }
        }

        [Fact]
        public void CreatesAndReadsAnEmployee()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<Employee>();
                var created = repository.SaveByUid(file.CompanyFile, new Employee { DisplayID = "EMP002", IsIndividual = true, LastName = "Lee", FirstName = "Sam", IsActive = true }, true);
                Assert.Equal("Sam", repository.Get(file.CompanyFile, created.UID.ToString()).FirstName);
                // Two employees: the seeded one and EMP002.
                Assert.Equal(2, repository.GetRange(file.CompanyFile).Count());
            }
        }

        [Fact]
        public void SetsReadsAndRemovesAContactPhoto()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The customer is found through the general Contact reader, and its UID then keys
                // the photo, because a contact photo shares the UID of its card.
                var customer = file.Readable<Contact>().GetRange(file.CompanyFile).Single(c => c.DisplayID == "CUS001");
                var photos = file.Repository4<ContactPhoto>();
                // A one-pixel PNG image.
                var image = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
                photos.SaveByUid(file.CompanyFile, new ContactPhoto { UID = customer.UID, Data = image }, false);
                // The photo is read back through the same UID, with its bytes taken from the
                // card's image.
                Assert.NotEmpty(photos.Get(file.CompanyFile, customer.UID.ToString()).Data);

                // Data that is not an image is refused and leaves the photo in place.
                Assert.ThrowsAny<ArgumentException>(() => photos.SaveByUid(file.CompanyFile, new ContactPhoto { UID = customer.UID, Data = new byte[] { 1, 2, 3 } }, false));
                // The refused save threw before the delete ran, so the first image is still there.
                Assert.NotEmpty(photos.Get(file.CompanyFile, customer.UID.ToString()).Data);

                photos.Delete(file.CompanyFile, new OperationContext(), customer.UID.ToString());
                // Once the image is removed, the card maps to null rather than to an empty photo.
                Assert.Null(photos.Get(file.CompanyFile, customer.UID.ToString()));
            }
        }

        [Fact]
        public void ReadsPastDueAmountsFromTheOverdueUnpaidInvoicesAndBills()
        {
            // Replaces the fixture's BusinessEvent rows with four events. The JSON uses unquoted
            // names and single quotes, which JArray.Parse accepts.
            using (var file = new CompanyFileFixture(data => data["BusinessEvent"] = JArray.Parse(
                "[{RecordId: 1, Type: 6, CardId: 1, DateOccurred: '2026-01-05', TermsId: 1, CachedAmount: 1200, CachedTaxAmount: 120, AppliedAmount: 0, AllocatedAmount: 0}," +
                $"{{RecordId: 2, Type: 6, CardId: 1, DateOccurred: '{DateTime.Today:yyyy-MM-dd}', TermsId: 1, CachedAmount: 500, CachedTaxAmount: 50, AppliedAmount: 0, AllocatedAmount: 0}}," +
                " {RecordId: 3, Type: 6, CardId: 1, DateOccurred: '2026-01-06', TermsId: 1, CachedAmount: 100, CachedTaxAmount: 10, AppliedAmount: 110, AllocatedAmount: 0}," +
                " {RecordId: 4, Type: 7, CardId: 2, DateOccurred: '2026-02-01', TermsId: 2, CachedAmount: 200, CachedTaxAmount: 20, AppliedAmount: 20, AllocatedAmount: 0}]"), version: 2))
            {
                var customer = file.Repository4<Customer>().GetRange(file.CompanyFile).Single();
                // Of card 1's events only record 1 counts: 1200 plus 120 tax gives 1320. Record 2,
                // dated today, adds nothing, and record 3 has 110 applied against 100 plus 10 tax,
                // so nothing on it is unpaid.
                Assert.Equal(1320, customer.SellingDetails.Credit.PastDue);
                Assert.Equal(30, customer.SellingDetails.Terms.BalanceDueDate);
                // The supplier's figure is record 4's 200 plus 20 tax, less the 20 applied, giving
                // 200.
                Assert.Equal(200, file.Repository4<Supplier>().GetRange(file.CompanyFile).Single().BuyingDetails.Credit.PastDue);
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesACustomerAndASupplier()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var customers = file.Repository4<Customer>();
                var customer = customers.SaveByUid(file.CompanyFile, new Customer { DisplayID = "CUS002", CompanyName = "Bay Bakery", IsActive = true, SellingDetails = new CustomerSellingDetails { Credit = new CustomerCredit { Limit = 800 } } }, true);
                customer.SellingDetails.Credit.Limit = 900;
                // The returned customer is changed and saved again, which updates the credit limit
                // from 800 to 900.
                customers.SaveByUid(file.CompanyFile, customer, true);
                Assert.Equal(900, customers.Get(file.CompanyFile, customer.UID.ToString()).SellingDetails.Credit.Limit);
                customers.Delete(file.CompanyFile, new OperationContext(), customer.UID.ToString());
                // Deleting the new customer leaves only the seeded CUS001.
                Assert.Equal(new[] { "CUS001" }, customers.GetRange(file.CompanyFile).Select(c => c.DisplayID).ToArray());

                var suppliers = file.Repository4<Supplier>();
                var supplier = suppliers.SaveByUid(file.CompanyFile, new Supplier { DisplayID = "SUP002", CompanyName = "Ink Co", IsActive = true, BuyingDetails = new SupplierBuyingDetails { Credit = new SupplierCredit { Limit = 300 } } }, true);
                var read = suppliers.Get(file.CompanyFile, supplier.UID.ToString());
                Assert.Equal(300, read.BuyingDetails.Credit.Limit);
                read.CompanyName = "Ink & Toner Co";
                // The rename is saved on a freshly read supplier, and the returned entity carries
                // no refund payment details.
                Assert.Null(suppliers.SaveByUid(file.CompanyFile, read, true).PaymentDetails?.Refund);
                // The seeded supplier plus SUP002.
                Assert.Equal(2, suppliers.GetRange(file.CompanyFile).Count());
            }
        }

        [Fact]
        public void LinksACustomersSalespersonOnlyToAnEmployeeCard()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var employee = file.Repository4<Employee>().GetRange(file.CompanyFile).Single();
                var customers = file.Repository4<Customer>();
                var customer = customers.GetRange(file.CompanyFile).Single();

                // Points the salesperson at the customer's own card, which is not an employee, so
                // the save is refused.
                customer.SellingDetails.SalesPerson = new EmployeeLink { UID = customer.UID };
                Assert.Throws<ValidationException>(() => customers.SaveByUid(file.CompanyFile, customer, true));

                customer.SellingDetails.SalesPerson = new EmployeeLink { UID = employee.UID };
                customers.SaveByUid(file.CompanyFile, customer, true);
                // The link is saved by UID only and read back with the employee's DisplayID filled
                // in.
                Assert.Equal(employee.DisplayID, customers.Get(file.CompanyFile, customer.UID.ToString()).SellingDetails.SalesPerson.DisplayID);
            }
        }
    }
}

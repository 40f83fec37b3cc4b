/*
 * Checks the card repositories for customers, suppliers, employees and personal cards through one
 * shared round trip of create, count, rename, update by URI id and delete. It also checks the
 * read-only contact view over all cards, the ABN check, the stale row version conflict and
 * deleting an unknown card. The fixture holds one card of each kind, which is why every call to
 * the helper passes 1.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version1
{
    public class CardRepositoryTests
    {
        /// <summary>Creates the card, reads it back, renames it with the row version read, deletes it.</summary>
        private static T CreateUpdateDelete<T>(CompanyFileFixture file, T card, int cardsOfTheKind) where T : Contact
        {
            var repository = file.Repository<T>();
            var created = repository.Save(file.CompanyFile, card);
            // The saved card's Id comes from its EnteredId, so the same string names the card for
            // Get, Save and Delete.
            Assert.Equal(card.EnteredId, created.Id);
            // A new card raises the count of its kind by one; for example the fixture's single
            // customer plus this one gives 2.
            Assert.Equal(cardsOfTheKind + 1, repository.GetRange(file.CompanyFile).Count());

            created.CoLastName = "Renamed";
            // The object returned by the first save carries the row version that this update
            // needs.
            repository.Save(file.CompanyFile, created);
            var read = repository.Get(file.CompanyFile, card.EnteredId);
            Assert.Equal("Renamed", read.CoLastName);
            // Every card of the kind, the fixture's own included, reads back with Id equal to
            // EnteredId.
            Assert.All(repository.GetRange(file.CompanyFile), c => Assert.Equal(c.EnteredId, c.Id));

            // The id of the request's URI names the card to update when the body has none.
            read.Id = null;
            repository.Save(file.CompanyFile, read, card.EnteredId);
            // The count stays at cardsOfTheKind + 1, which shows the save by URI id updated the
            // card and did not insert another.
            Assert.Equal(cardsOfTheKind + 1, repository.GetRange(file.CompanyFile).Count());

            repository.Delete(file.CompanyFile, card.EnteredId);
            Assert.Null(repository.Get(file.CompanyFile, card.EnteredId));
            // The card returned was read after the rename, so callers can check fields that
            // survived both saves.
            return read;
        }

        [Fact]
        public void CreatesReadsUpdatesAndDeletesACustomer()
        {
            using (var file = new CompanyFileFixture())
            {
                var read = CreateUpdateDelete(file, new Customer
                {
                    EnteredId = "CUS002", CoLastName = "Corner Bakery", IsActive = true, TaxCodeId = "GST", FreightTaxCodeId = "FRE",
                    CreditLimit = 2500, ABN = "51824753556",
                    Addresses = new List<Address> { new Address { Index = 1, Street = "2 Main St", City = "Perth" } }
                }, 1);
                // Credit limit, freight tax code, ABN and the one address all survive the round
                // trip.
                Assert.Equal(2500, read.CreditLimit);
                Assert.Equal("FRE", read.FreightTaxCodeId);
                Assert.Equal("51824753556", read.ABN);
                Assert.Equal("Perth", read.Addresses.Single().City);
            }
        }

        [Fact]
        public void CreatesReadsUpdatesAndDeletesASupplier()
        {
            using (var file = new CompanyFileFixture())
            {
                var read = CreateUpdateDelete(file, new Supplier { EnteredId = "SUP002", CoLastName = "Ink World", IsActive = true, TaxCodeId = "GST", Memo = "Monthly" }, 1);
                Assert.Equal("GST", read.TaxCodeId);
                Assert.Equal("Monthly", read.Memo);
            }
        }

        [Fact]
        public void CreatesReadsUpdatesAndDeletesAnEmployee()
        {
            using (var file = new CompanyFileFixture())
            {
                var read = CreateUpdateDelete(file, new Employee { EnteredId = "EMP002", IsIndividual = true, CoLastName = "Lee", FirstName = "Sam", IsActive = true }, 1);
                Assert.Equal("Sam", read.FirstName);
                Assert.True(read.IsIndividual);
            }
        }

        [Fact]
        public void CreatesReadsUpdatesAndDeletesAPersonalCard()
        {
            using (var file = new CompanyFileFixture())
            {
                var read = CreateUpdateDelete(file, new PersonalCard { EnteredId = "PER002", IsIndividual = true, CoLastName = "Brown", FirstName = "Kim", Description = "Neighbour" }, 1);
                Assert.Equal("Neighbour", read.Description);
                // IsActive was never set on the personal card, and it reads back false.
                Assert.False(read.IsActive);
            }
        }

        [Fact]
        public void ContactsSpanEveryKindOfCard()
        {
            using (var file = new CompanyFileFixture())
            {
                var contacts = file.Readable<Contact>().GetRange(file.CompanyFile).ToList();
                // Contacts come back in a fixed order by kind: customer, supplier, employee, then
                // personal contact.
                Assert.Equal(new[] { ContactType.Customer, ContactType.Supplier, ContactType.Employee, ContactType.PersonalContact }, contacts.Select(c => c.Type).ToArray());
                var customer = file.Readable<Contact>().Get(file.CompanyFile, "CUS001");
                Assert.Equal("Harbour Cafe", customer.CoLastName);
                // The fixture's customer CUS001 already has a balance of 1320 and one address in
                // Sydney.
                Assert.Equal(1320, customer.CurrentBalance);
                Assert.Equal("Sydney", customer.Addresses.Single().City);
            }
        }

        [Fact]
        public void RefusesASupplierWithAnInvalidAbn()
        {
            using (var file = new CompanyFileFixture())
            {
                // This ABN differs from the customer test's accepted one only in its last digit.
                var supplier = new Supplier { EnteredId = "SUP003", CoLastName = "Bad Abn", ABN = "51824753557" };
                Assert.Throws<ValidationException>(() => file.Repository<Supplier>().Save(file.CompanyFile, supplier));
                // The raw Card rows are searched by CardIdentifier to show that nothing was
                // written before the refusal.
                Assert.DoesNotContain(file.Rows("Card"), r => (string)r["CardIdentifier"] == "SUP003");
            }
        }

        [Fact]
        public void RefusesAStaleRowVersionAndAnUnknownCard()
        {
            using (var file = new CompanyFileFixture())
            {
                var repository = file.Repository<Customer>();
                var customer = repository.Get(file.CompanyFile, "CUS001");
                customer.CoLastName = "First change";
                // This save succeeds, but customer still holds the row version it was read with,
                // not the one the save produced.
                repository.Save(file.CompanyFile, customer);

                customer.CoLastName = "Second change";
                // Saving the same object again sends that old row version, so the repository
                // reports a conflict instead of overwriting the first change.
                Assert.Throws<DataChangedConflictException>(() => repository.Save(file.CompanyFile, customer));
                // Deleting a card that does not exist throws instead of doing nothing.
                Assert.Throws<ResourceNotFoundException>(() => repository.Delete(file.CompanyFile, "CUS999"));
            }
        }
    }
}

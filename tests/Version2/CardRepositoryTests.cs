using System;
using System.Linq;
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
                var created = repository.SaveByUid(file.CompanyFile, new PersonalCard { DisplayID = "PER002", IsIndividual = true, LastName = "Brown", FirstName = "Kim", IsActive = true }, true);
                Assert.Equal("Brown", repository.Get(file.CompanyFile, created.UID.ToString()).LastName);

                created.Notes = "Neighbour";
                repository.SaveByUid(file.CompanyFile, created, true);
                Assert.Equal("Neighbour", repository.Get(file.CompanyFile, created.UID.ToString()).Notes);

                repository.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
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
                Assert.Equal(2, repository.GetRange(file.CompanyFile).Count());
            }
        }

        [Fact]
        public void SetsReadsAndRemovesAContactPhoto()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var customer = file.Readable<Contact>().GetRange(file.CompanyFile).Single(c => c.DisplayID == "CUS001");
                var photos = file.Repository4<ContactPhoto>();
                // A one-pixel PNG image.
                var image = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
                photos.SaveByUid(file.CompanyFile, new ContactPhoto { UID = customer.UID, Data = image }, false);
                Assert.NotEmpty(photos.Get(file.CompanyFile, customer.UID.ToString()).Data);

                photos.Delete(file.CompanyFile, new OperationContext(), customer.UID.ToString());
                Assert.Null(photos.Get(file.CompanyFile, customer.UID.ToString()));
            }
        }
    }
}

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
    }
}

/*
 * Checks the tax code repository: a tax code with both its collected and paid accounts is created,
 * its rate is changed, and it is deleted, leaving the fixture's three tax codes.
 */
using System.Linq;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version1
{
    public class TaxCodeRepositoryTests
    {
        [Fact]
        public void CreatesReadsUpdatesAndDeletesATaxCode()
        {
            using (var file = new CompanyFileFixture())
            {
                var repository = file.Repository<TaxCode>();
                var created = repository.Save(file.CompanyFile, new TaxCode
                {
                    Id = "LUX", Description = "Luxury car tax", TaxCodeType = (TaxCodeType)1, Rate = 33, TaxCollectedAccountId = "2-2310", TaxPaidAccountId = "2-2330"
                });
                Assert.Equal(33, created.Rate);
                Assert.Equal("2-2310", created.TaxCollectedAccountId);

                created.Rate = 30;
                repository.Save(file.CompanyFile, created);
                // Lowering the rate from 33 to 30 is read back through Get by id.
                Assert.Equal(30, repository.Get(file.CompanyFile, "LUX").Rate);

                repository.Delete(file.CompanyFile, "LUX");
                // After the delete only the fixture's own three tax codes remain.
                Assert.Equal(3, repository.GetRange(file.CompanyFile).Count());
            }
        }
    }
}

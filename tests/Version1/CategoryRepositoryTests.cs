/*
 * Checks the category repository: a category is created, renamed and deleted, and one without a
 * name is refused with a validation error that names the field. The fixture starts with three
 * categories, so one new category brings the count to 4.
 */
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version1
{
    public class CategoryRepositoryTests
    {
        [Fact]
        public void CreatesReadsUpdatesAndDeletesACategory()
        {
            using (var file = new CompanyFileFixture())
            {
                var repository = file.Repository<Category>();

                var created = repository.Save(file.CompanyFile, new Category { Id = "NORTH", Name = "North", Description = "North branch", IsActive = true });
                Assert.Equal("North", created.Name);
                Assert.Equal(4, repository.GetRange(file.CompanyFile).Count());

                created.Name = "Northern";
                var updated = repository.Save(file.CompanyFile, created);
                Assert.Equal("Northern", repository.Get(file.CompanyFile, "NORTH").Name);
                // Each update gives the category a new row version, so the one on created no
                // longer matches the stored row.
                Assert.NotEqual(created.RowVersion, updated.RowVersion);

                repository.Delete(file.CompanyFile, "NORTH");
                Assert.Null(repository.Get(file.CompanyFile, "NORTH"));
                // The raw Category rows are keyed by CategoryNumber, which holds the category's
                // Id.
                Assert.DoesNotContain(file.Rows("Category"), r => (string)r["CategoryNumber"] == "NORTH");
            }
        }

        [Fact]
        public void RefusesACategoryWithoutAName()
        {
            using (var file = new CompanyFileFixture())
            {
                var error = Assert.Throws<ValidationException>(() => file.Repository<Category>().Save(file.CompanyFile, new Category { Id = "EAST" }));
                // The validation results are matched by their text, which must mention the Name
                // field.
                Assert.Contains(error.ValidationResults, r => r.ToString().Contains("Name"));
            }
        }
    }
}

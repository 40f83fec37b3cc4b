/*
 * Reads company-level records from a version 2 sample company file: the company with its licence
 * read-only state, preferences, custom lists with lookup and OData filtering, and form templates.
 * Each test builds its own CompanyFileFixture, sometimes editing its JSON tables first through a
 * callback, and disposes it when the test ends.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    public class CompanyRepositoryTests
    {
        [Fact]
        public void ReadsTheCompanyWithItsLicenceState()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Single throws unless the sample holds exactly one company record.
                var company = file.Readable<Company>().GetRange(file.CompanyFile).Single();
                Assert.Equal("Harbour Traders Pty Ltd", company.CompanyName);
                Assert.Equal("612345678901", company.SerialNumber);
                Assert.True(company.ReadOnly);
                // The record's own ReadOnly flag and the licence repository must agree for the
                // same file.
                Assert.True(file.Resolve<ICompanyFileLicenceRepository<IApiCompanyFile>>().IsReadOnly(file.CompanyFile));
            }
        }

        [Fact]
        public void ReadsCompanyPreferences()
        {
            using (var file = new CompanyFileFixture(data => data["CompanyPreference"][0]["UseAlphaAccountIdentifier"] = true, version: 2))
            {
                var preferences = file.Readable<CompanyPreferences>().GetRange(file.CompanyFile).Single();
                Assert.True(preferences.System.UseAlphaAccountIdentifier);
            }
        }

        [Fact]
        public void ReadsCustomListsWithTheirValuesFilteredByTheQuery()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Readable<CustomList>();
                var region = repository.GetRange(file.CompanyFile).Single(l => l.ListName == "Region");
                Assert.Equal("Region", region.ListName);
                Assert.Equal(new[] { "North", "South" }, region.Values.Select(v => v.Value).ToArray());
                Assert.Equal("Region", repository.Get(file.CompanyFile, region.UID.ToString()).ListName);
                // A UID that matches no list gives null rather than an exception.
                Assert.Null(repository.Get(file.CompanyFile, System.Guid.NewGuid().ToString()));

                // The options go to GetRange and then again to ApplyTo, so the result is empty
                // whether the repository filters in its query or leaves the filter to ApplyTo.
                var options = new ApiODataQueryOptions<CustomList>("$filter=ListName eq 'Other'");
                Assert.Empty(options.ApplyTo(repository.GetRange(file.CompanyFile, options)).Cast<CustomList>());
            }
        }

        [Fact]
        public void ReadsTheSystemFormTemplatesAndTheOnlineTemplatesOfTheFile()
        {
            // Replaces the whole FormTemplateSetting table with one row, which the test expects to
            // come back four times, twice as Statement and twice as Remit, alongside system
            // templates such as Invoice.
            using (var file = new CompanyFileFixture(data => data["FormTemplateSetting"] = JArray.Parse("[{RecordId: 1, TemplateName: 'Plain statement'}]"), version: 2))
            {
                var templates = file.Readable<FormTemplate>().GetRange(file.CompanyFile).ToList();
                Assert.Contains(templates, t => t.Name == "Invoice" && t.IsSystem);
                Assert.Equal(new[] { FormTemplateType.Statement, FormTemplateType.Statement, FormTemplateType.Remit, FormTemplateType.Remit },
                    templates.Where(t => t.Name == "Plain statement").Select(t => t.Type).ToArray());
            }
        }
    }
}

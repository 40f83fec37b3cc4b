/*
 * Checks that the licence repository reports the fixture company file as read-only and returns its
 * serial number.
 */
using VALNEVIK.AccountRight.API.Core.Interfaces;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version1
{
    public class CompanyFileLicenceRepositoryTests
    {
        [Fact]
        public void TheLicenceNeverAllowsWrites()
        {
            using (var file = new CompanyFileFixture())
            {
                var licence = file.Resolve<ICompanyFileLicenceRepository<IApiCompanyFile>>();
                Assert.True(licence.IsReadOnly(file.CompanyFile));
                Assert.Equal("612345678901", licence.GetSerialNumber(file.CompanyFile));
            }
        }
    }
}

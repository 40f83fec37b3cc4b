using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests
{
    public class ODataQueryOptionsTests
    {
        [Fact]
        public void AppliesFilterOrderSkipAndTopToARepositorysRange()
        {
            using (var file = new CompanyFileFixture())
            {
                var options = new ODataQueryOptions("$filter=CurrentAccountBalance gt 0 or startswith(AccountName,'GST')&$orderby=AccountName desc&$skip=1&$top=1", typeof(Account));
                var accounts = options.ApplyTo(file.Repository<Account>().GetRange(file.CompanyFile, options)).Cast<Account>().ToList();
                Assert.Equal(new[] { "GST Paid" }, accounts.Select(a => a.AccountName).ToArray());
            }
        }
    }
}

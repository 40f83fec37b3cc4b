/*
 * Maps keys sent with a general journal to record ids in the company file: category numbers become
 * category RecordIds and job identifiers become job RecordIds. Each map comes from one query that
 * fetches only the key and id columns of the matching rows.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    public partial class GeneralJournalRepositoryCommandHelper
    {
        public IDictionary<string, int> GetCategoriesKeysMap(ApiCompanyFile accountRightCompanyFile, string[] rgCategorySurrogateKey)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var query = new QueryFactory()
                    .Category
                    .Where(CategoryFields.CategoryNumber.In(rgCategorySurrogateKey))
                    .Include(CategoryFields.RecordId, CategoryFields.CategoryNumber);

                // ToDictionary runs inside the using block, so the rows are fetched before the
                // adapter is disposed. A key with no matching row is simply absent from the map,
                // and two rows with the same key would make ToDictionary throw.
                return adapter.FetchQueryEntity(query).ToDictionary(k => k.CategoryNumber, v => v.RecordId);
            }
        }

        public IDictionary<string, int> GetJobsKeysMap(ApiCompanyFile accountRightCompanyFile, string[] rgJobSurrogateKey)
        {
            using (var adapter = new ApiAdapter(accountRightCompanyFile))
            {
                var query = new QueryFactory()
                    .Job
                    .Where(JobFields.Identifier.In(rgJobSurrogateKey))
                    .Include(JobFields.RecordId, JobFields.Identifier);

                return adapter.FetchQueryEntity(query).ToDictionary(k => k.Identifier, v => v.RecordId);
            }
        }
    }
}

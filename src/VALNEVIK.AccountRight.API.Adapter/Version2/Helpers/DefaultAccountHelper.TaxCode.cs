/*
 * Finds the UID of the tax code an account refers to, using one inner join of Account to TaxCode
 * by record id, filtered to that account.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public partial class DefaultAccountHelper
    {
        /// <summary>
        /// The UID of the account's tax code; Guid.Empty when the account has none.
        /// </summary>
        public Guid GetAccountTaxCode(ApiCompanyFile companyFile, int accountId)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var factory = new QueryFactory();
                var query = factory.Create()
                    .From(factory.Account.InnerJoin(factory.TaxCode).On(TaxCodeFields.RecordId == AccountFields.TaxCodeRecordId))
                    .Select(() => new TaxCodeDto { UID = TaxCodeFields.Uid.ToValue<Guid>() })
                    .Where(AccountFields.RecordId == accountId);

                // An unknown account, or one whose TaxCodeRecordId matches no tax code, gives no
                // row because of the inner join, so SingleOrDefault yields Guid.Empty. It throws
                // if more than one row comes back.
                return adapter.FetchQuery(query).Select(t => t.UID).SingleOrDefault();
            }
        }
    }
}

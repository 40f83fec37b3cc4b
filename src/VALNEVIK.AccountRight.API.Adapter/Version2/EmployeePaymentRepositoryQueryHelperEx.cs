/*
 * Maps the query helper contract for employee payments onto Pays and PayRecordId. Lists call Pays
 * with a null id, single reads call Pays with an id, and key lookups call PayRecordId.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Linq;

namespace  VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class EmployeePaymentRepositoryQueryHelperEx : ICustomerFormQueryHelper<EmployeePayment>
    {
        public int? GetPrimaryKeyValue(ApiCompanyFile accountRightCompanyFile, string surrogateKey)
        {
            // A surrogate key that does not parse as a Guid yields null without any record lookup.
            return Guid.TryParse(surrogateKey, out var uid) ? PayRecordId(accountRightCompanyFile, uid) : null;
        }

        public IQueryable<EmployeePayment> GetEntities(ApiCompanyFile apiCompanyFile, System.Web.Http.OData.Query.ODataQueryOptions options = null)
        {
            return Pays(apiCompanyFile, null).AsQueryable();
        }

        public EmployeePayment GetEntity(ApiCompanyFile apiCompanyFile, Guid id, System.Web.Http.OData.Query.ODataQueryOptions options = null)
        {
            // SingleOrDefault gives null when nothing matches and throws if Pays yields more than
            // one payment.
            return Pays(apiCompanyFile, id).SingleOrDefault();
        }

        public IApiRequestContext ApiRequestContext { get; set; }
    }
}

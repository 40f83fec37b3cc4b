/*
 * Repository for entitlement payroll categories built on ReadableRepositoryEx; the constructor
 * builds a PayrollCategoryEntitlementRepositoryQueryHelperEx with the same log writer and passes
 * both to the base.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PayrollCategoryEntitlementRepository : ReadableRepositoryEx<PayrollCategoryEntitlement>
    {
        public PayrollCategoryEntitlementRepository(IApiRequestLogWriter requestLogWriter)
            : base(new PayrollCategoryEntitlementRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }
}

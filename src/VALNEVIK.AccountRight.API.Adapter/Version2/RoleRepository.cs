/*
 * Read-only repository for roles. The public constructor builds the default role query helper,
 * while the internal constructor accepts any query helper from code in the same assembly.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class RoleRepository : ReadableRepositoryEx<Role>
    {
        public RoleRepository(IApiRequestLogWriter requestLogWriter)
            : this(new RoleRepositoryQueryHelper(requestLogWriter), requestLogWriter)
        {
        }

        internal RoleRepository(IQueryHelperEx<Role> queryHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, requestLogWriter)
        {
        }
    }
}

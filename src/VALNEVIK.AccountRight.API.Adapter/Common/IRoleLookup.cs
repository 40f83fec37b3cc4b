/*
 * A lookup that also carries a role's system role id and system flag.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface IRoleLookup : ILookup
    {
        SystemRoleId? SystemRoleId { get; set; }

        bool IsSystem { get; set; }
    }
}

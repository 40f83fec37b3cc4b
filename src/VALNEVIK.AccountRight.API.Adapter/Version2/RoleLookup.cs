/*
 * Extends the shared lookup with an optional system role identifier and a system flag.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class RoleLookup : Lookup, IRoleLookup
    {
        public SystemRoleId? SystemRoleId { get; set; }
        public bool IsSystem { get; set; }
    }
}

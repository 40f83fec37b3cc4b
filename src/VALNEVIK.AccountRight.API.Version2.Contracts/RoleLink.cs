/*
 * Refers to a role by UID and carries the role's Name beside it.
 */
using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class RoleLink
    {
        public Guid UID { get; set; }

        public string Name { get; set; }
    }
}

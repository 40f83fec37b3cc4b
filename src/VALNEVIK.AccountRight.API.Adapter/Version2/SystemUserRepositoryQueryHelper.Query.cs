/*
 * Builds queries over the user table restricted to system users: a primary-key lookup by UID
 * string, and a projection of UID, change counter and user name sorted by name, with a caller
 * filter added on top.
 */
using System;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class SystemUserRepositoryQueryHelper
    {
        /// <summary>
        /// Shared by both queries so neither can return a user that is not a system user.
        /// </summary>
        private static readonly IPredicate IsSystemUser = UserFields.IsSystem == true;

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws a FormatException for a key that is not a GUID; a valid UID of a
            // non-system user matches nothing because of the AND.
            return Common.Extensions.PrimaryKeyQuery<UserEntity>(UserFields.Uid == Guid.Parse(surrogateKey) & IsSystemUser);
        }

        private static DynamicQuery<SystemUserDto> SystemUserQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.User)
                .Where(IsSystemUser)
                .Select(() => new SystemUserDto
                {
                    Uid = UserFields.Uid.ToValue<Guid>(),
                    ChangeCtr = UserFields.ChangeCtr.ToValue<byte[]>(),
                    UserName = UserFields.UserName.ToValue<string>()
                })
                .OrderBy(UserFields.UserName.Ascending());
            // AndWhere narrows the fixed system-user condition rather than replacing it.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}

/*
 * Builds the queries that read the company file's users: a lookup by UID, the list of users
 * ordered by user name, and their roles ordered by role name. Every query applies PersonUser, so
 * system users are left out of each result whatever the caller filters on.
 */
using System;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class UserRepositoryQueryHelper
    {
        /// <summary>The users of the company file that people log in as (not the system users).</summary>
        private static readonly IPredicate PersonUser = UserFields.IsSystem != true;

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // A malformed key makes Guid.Parse throw. A system user's UID matches nothing because
            // PersonUser is part of the condition.
            return Common.Extensions.PrimaryKeyQuery<UserEntity>(UserFields.Uid == Guid.Parse(surrogateKey) & PersonUser);
        }

        private static DynamicQuery<UserDto> UserQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.User)
                .Where(PersonUser)
                .Select(() => new UserDto
                {
                    Uid = UserFields.Uid.ToValue<Guid>(),
                    RecordId = UserFields.RecordId.ToValue<int>(),
                    ChangeCtr = UserFields.ChangeCtr.ToValue<byte[]>(),
                    UserName = UserFields.UserName.ToValue<string>(),
                    MydotIdentity = UserFields.MydotIdentity.ToValue<string>(),
                    IsInactive = UserFields.IsInactive.ToValue<bool>(),
                    IsAdvisor = UserFields.IsAdvisor.ToValue<bool>()
                })
                .OrderBy(UserFields.UserName.Ascending());
            // The filter is combined with PersonUser, so it cannot widen the result to system
            // users.
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>The roles of the users that pass the predicate.</summary>
        private static DynamicQuery<RoleLinkDto> UserRolesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The inner joins drop a user who has no role and give one row per role a user holds.
            // UserRecordId carries the user's RecordId so each role row can be matched to a user
            // from UserQuery.
            var query = factory.Create()
                .From(factory.User
                    .InnerJoin(factory.UserRole).On(UserRoleFields.UserId == UserFields.RecordId)
                    .InnerJoin(factory.Role).On(RoleFields.RecordId == UserRoleFields.RoleId))
                .Where(PersonUser)
                .Select(() => new RoleLinkDto
                {
                    UserRecordId = UserFields.RecordId.ToValue<int>(),
                    Uid = RoleFields.Uid.ToValue<Guid>(),
                    RecordId = RoleFields.RecordId.ToValue<int>(),
                    Name = RoleFields.Name.ToValue<string>()
                })
                .OrderBy(RoleFields.Name.Ascending());
            // The predicate can name fields of the user, the user role or the role, because all
            // three are joined.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}

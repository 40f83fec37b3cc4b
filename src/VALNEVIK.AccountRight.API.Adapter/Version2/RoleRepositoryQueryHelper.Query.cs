/*
 * Defines the QuerySpec queries for roles: a key query that locates one role by UID, and a listing
 * query that projects each role to a RoleDto.
 */
using System;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class RoleRepositoryQueryHelper
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws FormatException on a key that is not a GUID.
            return Common.Extensions.PrimaryKeyQuery<RoleEntity>(RoleFields.Uid == Guid.Parse(surrogateKey));
        }

        private static DynamicQuery<RoleDto> RoleQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Ordered by name, so listings come back alphabetically whatever the caller's
            // predicate selects.
            var query = factory.Create()
                .From(factory.Role)
                .Select(() => new RoleDto
                {
                    UID = RoleFields.Uid.ToValue<Guid>(),
                    RecordID = RoleFields.RecordId.ToValue<int>(),
                    ChangeCtr = RoleFields.ChangeCtr.ToValue<byte[]>(),
                    Name = RoleFields.Name.ToValue<string>()
                })
                .OrderBy(RoleFields.Name.Ascending());
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}

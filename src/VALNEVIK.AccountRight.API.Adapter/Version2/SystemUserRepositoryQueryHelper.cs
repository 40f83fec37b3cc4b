/*
 * Reads system users from the company file and shapes them into SystemUser contracts. The static
 * constructor maps the OData UID and Name properties to the Uid and UserName columns, so filters
 * on them can be translated. Single-entity lookups match on Uid. GetEntities projects rows into
 * SystemUserDto through SystemUserQuery, then copies each row into a contract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class SystemUserRepositoryQueryHelper : QueryHelperEx<SystemUser>
    {
        public SystemUserRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        static SystemUserRepositoryQueryHelper()
        {
            PropertyMapCache[GetFullODataPropertyPathName<SystemUser>(i => i.UID)] = new PropertyMapEntry(UserFields.Uid);
            PropertyMapCache[GetFullODataPropertyPathName<SystemUser>(i => i.Name)] = new PropertyMapEntry(UserFields.UserName);
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return UserFields.Uid == id;
        }

        protected override IEnumerable<SystemUser> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // Rows are materialized while the adapter is still open, before the using block
                // disposes it.
                var users = adapter.FetchQuery<SystemUserDto>(SystemUserQuery(filterPredicate))
                    .ToList();
                return users.Select(x =>
                {
                    var user = new SystemUser();
                    user.UID = x.Uid;
                    user.Name = x.UserName;
                    // The stored password is never returned; every user carries the same mask.
                    user.Password = "********";
                    // The change-counter bytes become a long row version, which Update turns back
                    // into bytes.
                    user.RowVersion = x.ChangeCtr.ToLong();
                    return user;
                }).ToList();
            }
        }
    }
}

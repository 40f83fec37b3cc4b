/*
 * Reads users for the API from the company file through LLBLGen queries. GetEntities fetches user
 * rows and role rows with the same filter inside one adapter and groups the role rows by user
 * record id. It then builds each User from its UserDto plus the matching RoleLinkDtos. The static
 * constructor registers which OData property paths map to database fields, and
 * GetSingleEntityPredicate selects one user by UID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities.Cryptography;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class UserRepositoryQueryHelper : QueryHelperEx<User>
    {
        public UserRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return UserFields.Uid == id;
        }

        protected override IEnumerable<User> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            Dictionary<int, List<RoleLinkDto>> roleLinkDtos;
            List<UserDto> dtos;
            // Both queries receive the same filter predicate, and the adapter is disposed before
            // any mapping happens.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                dtos = adapter.FetchQuery(UserQuery(filterPredicate)).ToList();
                roleLinkDtos = adapter.FetchQuery(UserRolesQuery(filterPredicate))
                    .GroupBy(r => r.UserRecordId)
                    .ToDictionary(g => g.Key, g => g.ToList());
            }

            // The key provider is built from the company file's key data and is needed to decode
            // each stored identity.
            var keyProvider = new DatabaseKeyProvider(((ISAPICompanyFile)apiCompanyFile.CompanyFile).FileKeyData);

            return dtos.Select(x =>
            {
                // Users with no role rows get an empty Roles array.
                var roleDtos = roleLinkDtos.GetListFromDictionaryOrEmpty(x.RecordId);
                // The identity is decoded with a per-user value derived from the user name, and
                // string.Empty is the Maybe default for a null stored value; ChangeCtr becomes
                // RowVersion through ToLong.
                return new User
                {
                    UID = x.Uid,
                    Name = x.UserName,
                    IsActive = !x.IsInactive,
                    MYDOTIdentity = x.MydotIdentity.Maybe(m => CryptographyHelper.DecodeText(keyProvider.GetEmailValue(x.UserName), m), string.Empty),
                    IsAdvisor = x.IsAdvisor,
                    Roles = roleDtos.Select(r => new RoleLink
                    {
                        UID = r.Uid,
                        Name = r.Name
                    }).ToArray(),
                    RowVersion = x.ChangeCtr.ToLong()
                };
            }).ToList();
        }

        /// <summary>
        /// Only UID, Name and IsAdvisor get OData path mappings here.
        /// </summary>
        static UserRepositoryQueryHelper()
        {
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.UID)] = new PropertyMapEntry(UserFields.Uid);
            PropertyMapCache[GetFullODataPropertyPathName<string>(i => i.Name)] = new PropertyMapEntry(UserFields.UserName);
            PropertyMapCache[GetFullODataPropertyPathName<bool>(i => i.IsAdvisor)] = new PropertyMapEntry(UserFields.IsAdvisor);
        }
    }

    public class UserDto
    {
        public Guid Uid { get; set; }
        /// <summary>
        /// Matched against RoleLinkDto.UserRecordId when role rows are joined to users.
        /// </summary>
        public int RecordId { get; set; }
        public byte[] ChangeCtr { get; set; }
        public string UserName { get; set; }
        public string MydotIdentity { get; set; }
        public bool IsInactive { get; set; }
        public bool IsAdvisor { get; set; }
    }

    public class RoleLinkDto
    {
        /// <summary>
        /// Record id of the owning user, used as the grouping key for role rows.
        /// </summary>
        public int UserRecordId { get; set; }
        public Guid Uid { get; set; }
        public int RecordId { get; set; }
        public string Name { get; set; }
    }
}

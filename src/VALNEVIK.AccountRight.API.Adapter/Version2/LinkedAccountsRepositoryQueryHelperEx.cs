/*
 * Reads linked accounts from CompanyDefaultAccount. Rows and all account links are fetched while
 * one adapter is open; afterwards they are turned into LinkedAccount objects in memory. The
 * AccountIndex stores the DefaultAccountSettingType value, which serves both for the lookup by
 * kind and for the Description text. ChangeCtr is returned as RowVersion, which the command side
 * turns back into bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Reads the company file's linked (default) accounts: one per CompanyDefaultAccount row, its account as a link.
    /// </summary>
    internal class LinkedAccountsRepositoryQueryHelperEx : QueryHelperEx<LinkedAccount>
    {
        public LinkedAccountsRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// The linked account of the given kind, or null when the company file has none.
        /// </summary>
        public LinkedAccount GetByDescription(ApiCompanyFile apiCompanyFile, DefaultAccountSettingType type)
        {
            // The filter compares the stored index with the enum's integer value. FirstOrDefault
            // gives null when no row matches.
            return GetEntities(apiCompanyFile, CompanyDefaultAccountFields.AccountIndex == (int)type).FirstOrDefault();
        }

        protected override IEnumerable<LinkedAccount> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // These are declared outside the using block so the adapter can close before the
            // in-memory mapping.
            List<LinkedAccountDto> rows;
            Dictionary<int, AccountLink> accountLinks;
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                var query = new QueryFactory().Create()
                    .Select(() => new LinkedAccountDto
                    {
                        AccountIndex = CompanyDefaultAccountFields.AccountIndex.ToValue<int>(),
                        AccountRecordId = CompanyDefaultAccountFields.AccountRecordId.ToValue<int?>(),
                        Uid = CompanyDefaultAccountFields.Uid.ToValue<Guid?>(),
                        ChangeCtr = CompanyDefaultAccountFields.ChangeCtr.ToValue<byte[]>()
                    });
                // The caller's predicate is the only filter, whether it selects a kind, a UID or
                // anything else.
                query.AndWhere(filterPredicate);
                rows = apiAdapter.FetchQuery(query);
                // Every account link of the company file is loaded and then looked up by record
                // id.
                accountLinks = AdapterLinkHelpers.GetAccountLinks(apiAdapter);
            }

            // A null Uid becomes Guid.Empty. An index that is not an enum value gives an empty
            // Description. A missing or unknown account record gives a null Account. For example,
            // index 3, if defined, gives that value's name.
            return rows.Select(r => new LinkedAccount
            {
                UID = r.Uid.GetValueOrDefault(),
                Description = Enum.IsDefined(typeof(DefaultAccountSettingType), r.AccountIndex)
                    ? ((DefaultAccountSettingType)r.AccountIndex).ToString()
                    : string.Empty,
                Account = r.AccountRecordId.HasValue && accountLinks.ContainsKey(r.AccountRecordId.Value)
                    ? accountLinks[r.AccountRecordId.Value]
                    : null,
                RowVersion = r.ChangeCtr.ToLong()
            }).ToList();
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            // This selects the single linked account whose row UID matches.
            return CompanyDefaultAccountFields.Uid == id;
        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws on a key that is not a GUID.
            return Common.Extensions.PrimaryKeyQuery<CompanyDefaultAccountEntity>(CompanyDefaultAccountFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The nullable properties let rows without an account or UID be read.
        /// </summary>
        private class LinkedAccountDto
        {
            public int AccountIndex { get; set; }

            public int? AccountRecordId { get; set; }

            public Guid? Uid { get; set; }

            public byte[] ChangeCtr { get; set; }
        }
    }
}

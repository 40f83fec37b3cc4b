/*
 * Query helper that reads roles for a company file and turns the fetched rows into Role contract
 * objects. A static constructor registers how OData property paths map to role columns.
 * Single-role lookups filter on the Uid column. List reads run RoleQuery with the given filter
 * predicate and project each RoleDto row into a Role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class RoleRepositoryQueryHelper : QueryHelperEx<Role> 
    {
        public RoleRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        static RoleRepositoryQueryHelper()
        {
            // Runs once for the type, before first use. The OData paths for UID and Name then
            // resolve through these cache entries to the Uid and Name columns.
            PropertyMapCache[GetFullODataPropertyPathName(i => i.UID)] =
                new PropertyMapEntry(RoleFields.Uid, false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Name)] =
                new PropertyMapEntry(RoleFields.Name, false, false);
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            // LLBLGen's == overload on a field builds a comparison predicate rather than a bool,
            // so this returns a Uid = id filter.
            return RoleFields.Uid == id;
        }

        protected override IEnumerable<Role> GetEntities(ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            List<RoleDto> result;
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // ToList runs the fetch while the adapter is still open, and the using block
                // disposes the adapter right after the fetch.
                result = adapter.FetchQuery(RoleQuery(filterPredicate)).ToList();
            }

            // The Select is lazy but runs over the in-memory list, so each enumeration builds
            // fresh Role objects. The ChangeCtr bytes become RowVersion through ToLong.
            return result.Select(x =>
                new Role()
                {
                    UID = x.UID,
                    Name = x.Name,
                    RowVersion = x.ChangeCtr.ToLong()
                }
            );
        }
    }
}

using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.InterfaceAdapters;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.DataAdapters;
using VALNEVIK.AccountRight.API.Adapter.Common.HelperLayer;
using VALNEVIK.AccountRight.API.Adapter.Common.DomainAdapters.QueryAdapters;
using VALNEVIK.AccountRight.API.Core.Interfaces.Query;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Core.Domain.Queries;
using VALNEVIK.AccountRight.API.Adapter.Common.Query;
using VALNEVIK.AccountRight.API.Core.DomainAdapters;
using VALNEVIK.AccountRight.API.Core.Queries;
using VALNEVIK.AccountRight.API.Core.Query.Dynamic;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts.Query.Dynamic;
using VALNEVIK.AccountRight.API.Core.Query.Filter;
using VALNEVIK.Huxley.Service.Factory.Server;
using VALNEVIK.AccountRight.API.Adapter.Common.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class CustomListRepositoryQueryHelperEx
        : QueryHelperEx<CustomList>
    {
        public CustomListRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        protected override IEnumerable<CustomList> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            List<CustomListsDto> list;
            using (var repository = new ApiAdapter(apiCompanyFile))
            {
                list = repository.FetchQuery<CustomListsDto>(CustomListsQuery(filterPredicate)).ToList();
            }

            return from d in list.GroupBy(d => new { d.RecordId, d.IsSystem, d.ListIndex, d.ListName, d.ListType })
                   select
                   new CustomList()
                   {
                       ListId = d.Key.RecordId,
                       IsSystem = d.Key.IsSystem,
                       ListIndex = d.Key.ListIndex,
                       ListName = d.Key.ListName,
                       ListType = (CustomListsType)d.Key.ListType,
                       Values = d.Select(v => v.Value).Any(v => v != null)
                       ? d.Select
                       (v =>
                           new CustomListValue
                           {
                               Value = v.Value,
                           }
                       ).ToList()
                       : new List<CustomListValue>()
                   };
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return null;
        }
    }

    public class CustomListsDto
    {
        public int RecordId { get; set; }

        public bool IsSystem { get; set; }

        public int ListIndex { get; set; }

        public string ListName { get; set; }

        public int ListType { get; set; }

        public string Value { get; set; }

    }
}

/*
 * Reads custom lists together with their values. CustomListsQuery left-joins each list to its
 * values, giving one row per value, or one row with a null Value for a list that has none. The
 * rows are filtered by the caller's predicate and ordered by ListType then ListIndex. GetEntities
 * materialises them inside the adapter scope and groups them back into one CustomList per list.
 */
#region Using Statements

using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

#endregion Using Statements

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Contains methods for selecting data from the repository.
    /// </summary>
    public class CustomListRepository : ReadableRepositoryEx<CustomList>
    {

        public CustomListRepository(IApiRequestLogWriter requestLogWriter) 
            : base(new CustomListRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }

    public partial class CustomListRepositoryQueryHelperEx
        : QueryHelperEx<CustomList>
    {
        public CustomListRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        /// <summary>
        /// ToList runs the query before the adapter is disposed, because the grouping below works
        /// on the fetched rows.
        /// </summary>
        protected override IEnumerable<CustomList> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            List<CustomListsDto> list;
            using (var repository = new ApiAdapter(apiCompanyFile))
            {
                list = repository.FetchQuery<CustomListsDto>(CustomListsQuery(filterPredicate)).ToList();
            }

            // The group key holds every list column, so all rows of one list fall into one group,
            // and GroupBy keeps first-appearance order, preserving the query's sort. For example,
            // a list with values "A" and "B" arrives as two rows and becomes one CustomList with
            // two values.
            return from d in list.GroupBy(d => new { d.RecordId, d.Uid, d.IsSystem, d.ListIndex, d.ListName, d.ListType })
                   select
                   new CustomList()
                   {
                       // Values is empty only when every row's Value is null, as in the single
                       // joined row of a list with no values; ListType is cast directly to
                       // CustomListsType.
                       UID = d.Key.Uid,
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

        /// <summary>
        /// Single-record lookups match on the custom list's Uid.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return CustomListFields.Uid == id;
        }
    }

    /// <summary>
    /// Flat row from CustomListsQuery: the list's own columns repeated on each row plus one joined
    /// Value.
    /// </summary>
    public class CustomListsDto
    {
        public int RecordId { get; set; }

        public Guid Uid { get; set; }

        public bool IsSystem { get; set; }

        public int ListIndex { get; set; }

        public string ListName { get; set; }

        public int ListType { get; set; }

        public string Value { get; set; }

    }

    public partial class CustomListRepositoryQueryHelperEx
    {
        /// <summary>
        /// Guid.Parse throws FormatException when surrogateKey is not a GUID.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Common.Extensions.PrimaryKeyQuery<CustomListEntity>(CustomListFields.Uid == Guid.Parse(surrogateKey));
        }

        private DynamicQuery<CustomListsDto> CustomListsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.CustomList.LeftJoin(factory.CustomListValue).On(CustomListValueFields.CustomListRecordId == CustomListFields.RecordId))
                .Select(() => new CustomListsDto
                {
                    RecordId = CustomListFields.RecordId.ToValue<int>(),
                    Uid = CustomListFields.Uid.ToValue<Guid>(),
                    IsSystem = CustomListFields.IsSystem.ToValue<bool>(),
                    ListIndex = CustomListFields.ListIndex.ToValue<int>(),
                    ListName = CustomListFields.ListName.ToValue<string>(),
                    ListType = CustomListFields.ListType.ToValue<int>(),
                    Value = CustomListValueFields.Value.ToValue<string>()
                })
                .OrderBy(CustomListFields.ListType.Ascending(), CustomListFields.ListIndex.Ascending());
            // The filter applies to the joined rows, so a predicate that excludes some value rows
            // leaves a list with fewer values rather than removing the whole list.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}

/*
 * Turns link-query rows fetched through an ApiAdapter into dictionaries that map a record id to a
 * link object. Each public method builds a query, runs it with FetchQuery and projects every row
 * into a link keyed by its id. It then adds an entry under key 0, so a lookup for id 0 returns
 * null (or an empty tax code entry) instead of throwing. The methods that take an id array pass it
 * through ExecuteByParameterBlockSizeBatch, which splits it into groups of at most 200 and runs
 * one query per group. The methods without ids fetch every row their query returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Dto
{
    internal static partial class AdapterLinkHelpers
    {
        /// <summary>
        /// Unlike the other helpers, key 0 gets a TaxCodeLinkAndType whose TaxCodeLink is null and
        /// whose type is CZZZNone, not null. The stored int is cast straight to TaxCodeType, and C#
        /// does not check that the value is a defined member of the enum.
        /// </summary>
        public static Dictionary<int, TaxCodeLinkAndType> GetTaxCodeLinks(this ApiAdapter adapter)
        {
            var query = TaxCodeLinkQuery();
            var result = adapter.FetchQuery<TaxCodeLinkQueryDto>(query)
                                .ToDictionary(t => t.RecordId, t => new TaxCodeLinkAndType
                                    {
                                        TaxCodeLink = new TaxCodeLink
                                        {
                                            UID = t.Uid,
                                            Code = t.Code
                                        },
                                        TaxCodeType = (TaxCodeType)t.TaxCodeType
                                    });

            // Add throws ArgumentException if a fetched row already has RecordId 0, and the same
            // holds for every key-0 insert in this class.
            result.Add(0, new TaxCodeLinkAndType());
            return result;
        }

        /// <summary>
        /// The batched queries are deferred and run while ToDictionary enumerates them. An empty
        /// ids array runs no query and returns a dictionary holding only the key-0 null entry.
        /// ToDictionary throws if any RecordId comes back twice, whether within one batch or across
        /// batches.
        /// </summary>
        public static Dictionary<int, JobLink> GetJobLinks(this ApiAdapter adapter, int[] ids)
        {
            Func<int[], IList<JobLinkQueryDto>> func = batch => adapter.FetchQuery<JobLinkQueryDto>(JobLinkQuery(batch));

            var jobLinkQueryDtos = ExecuteByParameterBlockSizeBatch(ids, func);
            var result = jobLinkQueryDtos.ToDictionary(entry => entry.RecordId,
                                                       entry => new JobLink
                                                                    {
                                                                        UID = entry.Uid,
                                                                        Name = entry.Name,
                                                                        Number = entry.Number
                                                                    });
            result.Add(0, null);
            return result;
        }

        public static Dictionary<int, LocationLink> GetLocationLinks(this ApiAdapter adapter, int[] ids)
        {
            // Function returns a function to limit parameters to block size of 200 each run.
            Func<int[],IList<LocationLinkQueryDto>> func = batch => adapter.FetchQuery<LocationLinkQueryDto>(LocationLinkQuery(batch));

            var LocationLinkQueryDtos = ExecuteByParameterBlockSizeBatch(ids,func);
            var result = LocationLinkQueryDtos.ToDictionary(entry => entry.RecordId,
                                                       entry => new LocationLink
                                                       {
                                                           UID = entry.Uid,
                                                           Name = entry.Name,
                                                           Identifier = entry.Identifier
                                                       });
            result.Add(0, null);
            return result;
        }

        /// <summary>
        /// Follows the GetJobLinks pattern, copying UID, Name and Number from each row into an
        /// ItemLink.
        /// </summary>
        public static Dictionary<int, ItemLink> GetItemLinks(this ApiAdapter adapter, int[] ids)
        {
            Func<int[], IList<ItemLinkQueryDto>> func = batch => adapter.FetchQuery<ItemLinkQueryDto>(ItemLinkQuery(batch));

            var ItemLinkQueryDtos = ExecuteByParameterBlockSizeBatch(ids, func);
            var result = ItemLinkQueryDtos.ToDictionary(entry => entry.RecordId,
                                                        entry => new ItemLink
                                                        {
                                                            UID = entry.Uid,
                                                            Name = entry.Name,
                                                            Number = entry.Number
                                                        });
            result.Add(0, null);
            return result;
        }

        public static Dictionary<int, AccountLink> GetAccountLinks(this ApiAdapter adapter, int[] ids)
        {
            Func<int[], IList<AccountLinkQueryDto>> func = batch => adapter.FetchQuery<AccountLinkQueryDto>(AccountLinkQuery(batch));

            var AccountLinkQueryDtos = ExecuteByParameterBlockSizeBatch(ids, func);
            // The row's Identifier is stored as the link's DisplayID.
            var result = AccountLinkQueryDtos.ToDictionary(entry => entry.RecordId,
                                                       entry => new AccountLink
                                                       {
                                                           UID = entry.Uid,
                                                           Name = entry.Name,
                                                           DisplayID = entry.Identifier
                                                       });
            result.Add(0, null);
            return result;
        }

        /// <summary>
        /// Follows the GetJobLinks pattern, but ActivityLink gets only UID and Name from each row.
        /// </summary>
        public static Dictionary<int, ActivityLink> GetActivityLinks(this ApiAdapter adapter, int[] ids)
        {
            Func<int[], IList<ActivityLinkQueryDto>> func = batch => adapter.FetchQuery<ActivityLinkQueryDto>(ActivityLinkQuery(batch));

            var ActivityLinkQueryDtos = ExecuteByParameterBlockSizeBatch(ids, func);
            var result = ActivityLinkQueryDtos.ToDictionary(entry => entry.RecordId,
                                                        entry => new ActivityLink
                                                        {
                                                            UID = entry.Uid,
                                                            Name = entry.Name
                                                        });
            result.Add(0, null);
            return result;
        }

        /// <summary>
        /// Groups by position, not by value: index / 200 puts positions 0–199 in group 0, 200–399
        /// in group 1, and so on. So 450 ids give three calls to func with 200, 200 and 50 ids, in
        /// input order. The returned sequence is deferred, so func runs only when the caller
        /// enumerates it, and again on every further enumeration. ids must not be null, because
        /// ids.Count is read at once.
        /// </summary>
        private static IEnumerable<T> ExecuteByParameterBlockSizeBatch<T>(IList<int> ids, Func<int[], IList<T>> func)
        {
            // Group these entity ids into chunks of at most block size.
            var batches = Enumerable.Range(0, ids.Count)
                                    .GroupBy(index => index / 200,
                                             index => ids[index]);

            // Run the batched queries.
            var docQueryDtos = batches.SelectMany(batch => func(batch.ToArray()));
            return docQueryDtos;
        }

        /// <summary>
        /// Fetches every account link without an id filter and hands the rows to the list overload
        /// below, which builds the dictionary.
        /// </summary>
        public static Dictionary<int, AccountLink> GetAccountLinks(this ApiAdapter adapter)
        {
            var query = AccountLinkQuery();
            return GetAccountLinks(adapter, adapter.FetchQuery<AccountLinkQueryDto>(query));
        }

        /// <summary>
        /// Builds the dictionary from rows that were already fetched. An empty list yields only the
        /// key-0 null entry.
        /// </summary>
        public static Dictionary<int, AccountLink> GetAccountLinks(this ApiAdapter adapter, List<AccountLinkQueryDto> query)
        {
            var result = query.ToDictionary(t => t.RecordId, t => new AccountLink
                            {
                                UID = t.Uid,
                                Name = t.Name,
                                DisplayID = t.Identifier
                            });

            result.Add(0, null);
            return result;
        }

        /// <summary>
        /// Uid.Value throws InvalidOperationException for any row whose Uid is null, which aborts
        /// building the whole dictionary.
        /// </summary>
        public static Dictionary<int, CategoryLink> GetCategoryLinks(this ApiAdapter adapter)
        {
            var query = CategoryLinkQuery();
            var result = adapter.FetchQuery<CategoryLinkQueryDto>(query)
                .ToDictionary(
                    t => t.RecordId,
                    t => new CategoryLink
                    {
                        UID = t.Uid.Value,
                        DisplayID = t.DisplayID,
                        Name = t.Name
                    });
            result.Add(0, null);
            return result;
        }

        /// <summary>
        /// As in GetCategoryLinks, a row with a null Uid makes Uid.Value throw.
        /// </summary>
        public static Dictionary<int, CurrencyLink> GetCurrencyLinks(this ApiAdapter adapter)
        {
            var query = CurrencyLinkQuery();
            var result = adapter.FetchQuery<CurrencyLinkQueryDto>(query)
                .ToDictionary(
                    t => t.RecordId,
                    t => new CurrencyLink
                    {
                        UID = t.Uid.Value,
                        Code = t.Code,
                        Name = t.Name
                    });
            result.Add(0, null);
            return result;
        }

        /// <summary>
        /// Keyed by PayrollCategoryId rather than RecordId; the link's UID comes from
        /// ExemptCategoryUid and its Name from Description.
        /// </summary>
        public static Dictionary<int, PayrollCategoryLink> GetPayrollCategoryLinks(this ApiAdapter adapter)
        {
            var query = PayrollCategoryLinkQuery();

            var result = adapter.FetchQuery<PayrollCategoryLinkDto>(query)
                .ToDictionary(t => t.PayrollCategoryId,
                              t => new PayrollCategoryLink
                              {
                                  UID = t.ExemptCategoryUid,
                                  Name = t.Description,
                                  Type = t.Type.GetPayrollCategoryType(),
                              });

            result.Add(0, null);
            return result;
        }
    }
}

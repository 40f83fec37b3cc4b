/*
 * Serves job register queries for a company file by mapping OData property paths on JobRegister to
 * database fields and projecting fetched rows into JobRegister contracts. The static constructor
 * fills PropertyMapCache once per type. Activity and YearEndActivity map to computed sums of three
 * fields, and the Account.UID and Job.UID paths add an inner join. GetEntities runs the filtered
 * query and loads account links inside a single ApiAdapter scope, then projects the rows outside
 * it.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Common;
    using Core.Utilities.Extensions;
    using Dto;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;
    using VALNEVIK.AccountRight.API.Version2.Contracts;

    /// <summary>
    /// Query helper class to support querying on JobRegister resources
    /// </summary>
    /// <seealso cref="VALNEVIK.AccountRight.API.Adapter.Common.QueryHelperEx{VALNEVIK.AccountRight.API.Version2.Contracts.JobRegister}" />
    internal partial class JobRegisterRepositoryQueryHelperEx : QueryHelperEx<JobRegister>
    {
        /// <summary>
        /// Computed expression fields, built once in the static constructor so the Activity
        /// property paths can be filtered and sorted like ordinary columns.
        /// </summary>
        private static readonly IEntityField2 ActivityEntity;
        private static readonly IEntityField2 YearEndActivityEntity;

        /// <summary>
        /// Filled by each GetEntities call and read lazily by its projection, so an enumeration
        /// sees whatever dictionary the field holds at that moment.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;

        public JobRegisterRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        static JobRegisterRepositoryQueryHelperEx()
        {
            // Activity is Cost + Expense + Income as a single expression, so a row with 100, 20
            // and 5 gives 125.
            ActivityEntity = new EntityField2("Activity", (JobRegisterFields.Cost + JobRegisterFields.Expense + JobRegisterFields.Income));
            // Same sum built from the 13th-period columns.
            YearEndActivityEntity = new EntityField2("YearEndActivity", (JobRegisterFields.Cost13Period + JobRegisterFields.Expense13Period + JobRegisterFields.Income13Period));

            PropertyMapCache[GetFullODataPropertyPathName((JobRegister i) => i.UID)] = new PropertyMapEntry(JobRegisterFields.Uid, false);
            PropertyMapCache[GetFullODataPropertyPathName((JobRegister i) => i.Year)] = new PropertyMapEntry(JobRegisterFields.Year, false);
            PropertyMapCache[GetFullODataPropertyPathName((JobRegister i) => i.Month)] = new PropertyMapEntry(JobRegisterFields.Month, false);
            PropertyMapCache[GetFullODataPropertyPathName((JobRegister i) => i.Activity)] = new PropertyMapEntry(ActivityEntity, false);
            PropertyMapCache[GetFullODataPropertyPathName((JobRegister i) => i.YearEndActivity)] = new PropertyMapEntry(YearEndActivityEntity, false);
            // A filter or sort on Account.UID needs the Account table, which is joined on its
            // RecordId matching the register's AccountId.
            PropertyMapCache[GetFullODataPropertyPathName((JobRegister i) => i.Account.UID)] =
                new PropertyMapEntry(AccountFields.Uid, (factory, query) => query.InnerJoin(factory.Account).On(AccountFields.RecordId == JobRegisterFields.AccountId));
            // Job.UID is resolved the same way, joining Job on RecordId = JobId.
            PropertyMapCache[GetFullODataPropertyPathName((JobRegister i) => i.Job.UID)] =
                new PropertyMapEntry(JobFields.Uid, (factory, query) => query.InnerJoin(factory.Job).On(JobFields.RecordId == JobRegisterFields.JobId));
        }

        protected override IPredicate GetSingleEntityPredicate(System.Guid id)
        {
            return JobRegisterFields.Uid == id;
        }

        protected override IEnumerable<JobRegister> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            IEnumerable<JobRegisterDto> dtos;
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                // ToList forces the fetch while the adapter is still open; a deferred query would
                // otherwise run after disposal.
                dtos = apiAdapter
                    .FetchQuery(JobRegistersQuery(filterPredicate))
                    .ToList();

                // Account links are loaded with the same adapter before it is disposed; every
                // DTO's AccountId must be a key here, or the indexer below throws
                // KeyNotFoundException.
                _accountLinks = AdapterLinkHelpers.GetAccountLinks(apiAdapter);
            }

            // The projection is deferred, so each JobRegister is created only when the caller
            // enumerates the result.
            return dtos.Select(x =>
                new JobRegister
                {
                    RowVersion = x.ChangeCtr.ToLong(),
                    UID = x.UID,
                    Account = _accountLinks[x.AccountId],
                    Activity = x.Activity,
                    Job = x.Job.ConvertToJobLink(),
                    Month = x.Month,
                    Year = x.Year,
                    YearEndActivity = x.YearEndActivity
                }
            );
        }
    }
}

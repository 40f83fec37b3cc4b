/*
 * Turns OData requests for Job resources into LLBLGen queries and maps the fetched rows to Job
 * contracts. The static constructor fills the shared PropertyMapCache so that each filterable
 * OData property path resolves to a database field. When that field sits on another table, the
 * entry also adds a join. The base class uses GetSingleEntityPredicate to look up one job by UID.
 * It passes filter predicates to GetEntities, which runs JobsQuery with them and projects each
 * JobDto into a Job.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class JobRepositoryQueryHelperEx : QueryHelperEx<Job>
    {
        public JobRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// The alias lets the Job table be joined to itself for the parent job. Without it, the
        /// parent's fields would clash with the fields of the main Job row.
        /// </summary>
        private const string AliasParentJob = "AliasParentJob";

        /// <summary>
        /// Runs once for the type, before it is first used, so every instance shares these
        /// mappings. Each key is the OData path built from the lambda.
        /// </summary>
        static JobRepositoryQueryHelperEx()
        {
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.UID)] =
                new PropertyMapEntry(JobFields.Uid);
            PropertyMapCache[GetFullODataPropertyPathName<bool?>(i => i.IsActive)] =
                new PropertyMapEntry(JobFields.IsActive);
            PropertyMapCache[GetFullODataPropertyPathName<String>(i => i.Description)] =
                new PropertyMapEntry(JobFields.Description);
            // The contract's Number maps to the Identifier column, and FinishDate maps to EndDate
            // further down. Filters use these column names, not the contract names.
            PropertyMapCache[GetFullODataPropertyPathName<String>(i => i.Number)] =
                new PropertyMapEntry(JobFields.Identifier);
            PropertyMapCache[GetFullODataPropertyPathName<DateTime?>(i => i.StartDate)] =
                new PropertyMapEntry(JobFields.StartDate);
            PropertyMapCache[GetFullODataPropertyPathName<DateTime?>(i => i.FinishDate)] =
                new PropertyMapEntry(JobFields.EndDate);
            // ParentJob.UID reads Uid from the aliased copy of Job, matched on ParentPtr. A left
            // join keeps top-level jobs that have no matching parent row.
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.ParentJob.UID)] =
                new PropertyMapEntry(JobFields.Uid.SetObjectAlias(AliasParentJob), (factory, query) =>
                    query.LeftJoin(factory.Job.As(AliasParentJob)).On(JobFields.RecordId.SetObjectAlias(AliasParentJob) == JobFields.ParentPtr)
                );
            // Related Entity fields
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.LinkedCustomer.UID)] =
                new PropertyMapEntry(CardFields.Uid, (factory, query) =>
                    query.InnerJoin(factory.Card)
                        .On(CardFields.RecordId == JobFields.CustomerCardId)
            );
            // Both customer paths add the same inner join to Card. A filter on either one drops
            // any job whose CustomerCardId matches no card.
            PropertyMapCache[GetFullODataPropertyPathName<string>(i => i.LinkedCustomer.DisplayID)] =
                new PropertyMapEntry(CardFields.CardIdentifier, (factory, query) =>
                    query.InnerJoin(factory.Card)
                        .On(CardFields.RecordId == JobFields.CustomerCardId)
            );
        }

        /// <summary>
        /// Matches on the public UID, not on RecordId.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id) => JobFields.Uid == id;

        protected override IEnumerable<Job> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            List<JobDto> jobs;

            // The results are copied into a list inside the using block, so the adapter is
            // disposed before the deferred Select below runs.
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                jobs = apiAdapter.FetchQuery<JobDto>(JobsQuery(filterPredicate)).ToList();
            }

            // The Select is lazy, so each Job is built only when the caller enumerates it.
            // ChangeCtr is converted to a long RowVersion, and Customer and ParentJob become link
            // objects.
            return jobs
                .Select(x => new Job
                {
                    UID = x.UID,
                    RowVersion = x.ChangeCtr.ToLong(),
                    Contact = x.Contact,
                    Description = x.Description,
                    FinishDate = x.EndDate,
                    IsActive = x.IsActive,
                    IsHeader = x.IsHeader,
                    LinkedCustomer = x.Customer.ConvertToCardLink<CustomerLink>(),
                    Manager = x.Manager,
                    Name = x.Name,
                    Number = x.Identifier,
                    ParentJob = x.ParentJob.ConvertToJobLink(),
                    PercentComplete = x.PercentCompleted,
                    StartDate = x.StartDate,
                    TrackReimbursables = x.IsTrackReimbursements,
                    LastModified = x.LastModified
                });
        }
    }
}

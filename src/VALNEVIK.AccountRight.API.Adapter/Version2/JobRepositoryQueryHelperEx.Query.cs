/*
 * Builds the queries that read jobs: one finds a job by its UID, and the other lists jobs with
 * their parent job and customer card flattened into link objects. The job table is joined to
 * itself, so its second copy is told apart by an alias, and the customer card gets an alias of its
 * own. Callers pass a predicate on job fields, which is added to the query unchanged.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class JobRepositoryQueryHelperEx
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws on a key that is not a GUID, and only the job's UID column is
            // compared.
            return Common.Extensions.PrimaryKeyQuery<JobEntity>(JobFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// Names the second copy of the job table; without it, the parent's fields could not be
        /// told apart from the job's own.
        /// </summary>
        private const string AliasJobParent = "JobParent";
        /// <summary>
        /// Names the customer card join; every customer field in the projection must use this alias
        /// to read from that join.
        /// </summary>
        private const string AliasJobCustomer = "JobCustomer";

        /// <summary>
        /// The jobs, each with its parent job and its linked customer (both left joined: either may be missing).
        /// </summary>
        private static DynamicQuery<JobDto> JobsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Unaliased JobFields refer to the main job. For example, a top-level job has no
            // record matching its ParentPtr, so the left join still keeps it and its ParentJob
            // members come back null. That is why the parent and customer fields are read as
            // nullable types.
            var query = factory.Create()
                .From(factory.Job
                    .LeftJoin(factory.Job.As(AliasJobParent)).On(JobFields.RecordId.SetObjectAlias(AliasJobParent) == JobFields.ParentPtr)
                    .LeftJoin(factory.Card.As(AliasJobCustomer)).On(CardFields.RecordId.SetObjectAlias(AliasJobCustomer) == JobFields.CustomerCardId))
                .Select(() => new JobDto
                {
                    RecordId = JobFields.RecordId.ToValue<int>(),
                    UID = JobFields.Uid.ToValue<Guid>(),
                    ChangeCtr = JobFields.ChangeCtr.ToValue<byte[]>(),
                    Identifier = JobFields.Identifier.ToValue<string>(),
                    Name = JobFields.Name.ToValue<string>(),
                    IsHeader = JobFields.IsHeader.ToValue<bool>(),
                    Description = JobFields.Description.ToValue<string>(),
                    PercentCompleted = JobFields.PercentCompleted.ToValue<double>(),
                    StartDate = JobFields.StartDate.ToValue<DateTime?>(),
                    EndDate = JobFields.EndDate.ToValue<DateTime?>(),
                    Contact = JobFields.Contact.ToValue<string>(),
                    Manager = JobFields.Manager.ToValue<string>(),
                    IsActive = JobFields.IsActive.ToValue<bool>(),
                    IsTrackReimbursements = JobFields.IsTrackReimbursements.ToValue<bool>(),
                    LastModified = JobFields.LastModified.ToValue<DateTime>(),
                    ParentJob = new JobLinkDto
                    {
                        UID = JobFields.Uid.SetObjectAlias(AliasJobParent).ToValue<Guid?>(),
                        Number = JobFields.Identifier.SetObjectAlias(AliasJobParent).ToValue<string>(),
                        Name = JobFields.Name.SetObjectAlias(AliasJobParent).ToValue<string>()
                    },
                    Customer = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasJobCustomer).ToValue<Guid?>(),
                        RecordId = CardFields.RecordId.SetObjectAlias(AliasJobCustomer).ToValue<int?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasJobCustomer).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasJobCustomer).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasJobCustomer).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasJobCustomer).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasJobCustomer).ToValue<string>()
                    }
                });
            // Any field in the filter that carries no alias applies to the main job, not to its
            // parent.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}

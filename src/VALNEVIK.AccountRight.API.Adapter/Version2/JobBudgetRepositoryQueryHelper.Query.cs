/*
 * Builds the queries that read job budgets: one finds a job by its UID, and the other lists the
 * budget lines of the jobs a filter picks.
 */
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class JobBudgetRepositoryQueryHelper
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws on a key that is not a GUID, so a malformed id fails here rather
            // than matching nothing.
            return Common.Extensions.PrimaryKeyQuery<JobEntity>(JobFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The budget lines of the jobs the filter (on the job) selects.
        /// </summary>
        private static DynamicQuery<JobBudgetDto> JobBudgetQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The inner join with the job lets the filter test job columns, and it leaves out any
            // budget line whose JobId matches no job record.
            var query = factory.Create()
                .From(factory.JobBudget.InnerJoin(factory.Job).On(JobBudgetFields.JobId == JobFields.RecordId))
                .Select(() => new JobBudgetDto
                {
                    JobId = JobBudgetFields.JobId.ToValue<int>(),
                    AccountId = JobBudgetFields.AccountId.ToValue<int>(),
                    Amount = JobBudgetFields.Budget.ToValue<decimal>(),
                    ChangeCtr = JobBudgetFields.ChangeCtr.ToValue<byte[]>()
                });
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}

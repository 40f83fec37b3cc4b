/*
 * Builds the queries behind job registers: a lookup of one register by its UID, and a list of
 * registers. Each register carries its period, account, activity figures and a link to its job.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class JobRegisterRepositoryQueryHelperEx
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws on a key that is not a GUID, so a malformed id fails before any
            // query runs.
            return Common.Extensions.PrimaryKeyQuery<JobRegisterEntity>(JobRegisterFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The job registers with their job; the activity is the month's cost, expense and income together.
        /// </summary>
        private static DynamicQuery<JobRegisterDto> JobRegistersQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The inner join keeps only registers whose JobId matches a job record, and it lets
            // the filter test job columns as well as register ones.
            var query = factory.Create()
                .From(factory.JobRegister.InnerJoin(factory.Job).On(JobFields.RecordId == JobRegisterFields.JobId))
                .Select(() => new JobRegisterDto
                {
                    RecordId = JobRegisterFields.RecordId.ToValue<int>(),
                    UID = JobRegisterFields.Uid.ToValue<Guid>(),
                    ChangeCtr = JobRegisterFields.ChangeCtr.ToValue<byte[]>(),
                    Year = JobRegisterFields.Year.ToValue<int>(),
                    Month = JobRegisterFields.Month.ToValue<int>(),
                    AccountId = JobRegisterFields.AccountId.ToValue<int>(),
                    Job = new JobLinkDto
                    {
                        UID = JobFields.Uid.ToValue<Guid?>(),
                        Number = JobFields.Identifier.ToValue<string>(),
                        Name = JobFields.Name.ToValue<string>()
                    },
                    Activity = ActivityEntity.ToValue<decimal>(),
                    YearEndActivity = YearEndActivityEntity.ToValue<decimal>()
                });
            // AndWhere adds the caller's filter to the query with AND. The two activity values
            // come from the class's ActivityEntity and YearEndActivityEntity expressions, not from
            // plain columns.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}

/*
 * Reads and writes all of one job's per-account budget amounts as a single resource, keyed by the
 * job's UID. The query helper fetches budget rows, groups them by job, and builds one JobBudget
 * per job. Each carries job and account links and an aggregate row version made from the rows'
 * change counters. On insert or update, the command helper resolves the job and accounts,
 * validates the body, and checks the posted row version against the current rows. It then inserts,
 * updates and deletes rows so the stored set matches the posted budgets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class JobBudgetRepository : RepositoryEx4<JobBudget, IJobBudgetService, IJobBudget>
    {
        /// <summary>
        /// Builds the default query and command helpers, giving the command helper a new
        /// CommandContext.
        /// </summary>
        public JobBudgetRepository(IApiRequestLogWriter requestLogWriter)
            : this(new JobBudgetRepositoryQueryHelper(requestLogWriter), new JobBudgetRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// Takes the helpers as arguments, so callers can supply other implementations.
        /// </summary>
        internal JobBudgetRepository(IQueryHelperEx<JobBudget> queryHelper, IRepositoryCommandHelper4<IJobBudget, JobBudget, IJobBudgetService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }

    public partial class JobBudgetRepositoryCommandHelper : CommandHelperBase4<IJobBudget, JobBudget, IJobBudgetService, ICommandContext>
    {
        private class DependentData
        {
            public Func<IDictionary<Guid, ILookup>> GetJobs { get; private set; }
            public Func<IDictionary<Guid, IAccountLookup>> GetAccounts { get; private set; }

            /// <summary>
            /// Both lookups go through Memoize. The job map is asked for the one resolved
            /// identifier only. The account map covers the distinct account UIDs in the posted
            /// budgets, and a null Budgets counts as empty.
            /// </summary>
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, JobBudget budget)
            {
                GetJobs = Extensions.Memoize(() => commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile, new[] { GetIdentifier(budget) }));
                GetAccounts = Extensions.Memoize(() => commandContext.SurrogateKeyHelper.GetAccountLookup(apiCompanyFile, (budget.Budgets ?? new JobAccountBudget[0]).Select(b => b.Account.UID).Distinct().ToArray()));
            }
        }

        /// <summary>
        /// Replaced on every insert or update call; Validate and the account helper methods read
        /// it, so it must be set before they run.
        /// </summary>
        private DependentData Data { get; set; }

        public JobBudgetRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        protected override void DeleteInternal(ApiCompanyFile apiCompanyFile, OperationContext operationContext, string surrogateKey, IRepositoryQueryHelper queryHelper)
        {
            // A surrogate key that resolves to no primary key is reported as a missing job.
            var jobKey = queryHelper.GetPrimaryKeyValue(apiCompanyFile, surrogateKey);
            if (!jobKey.HasValue)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.JobRecordNotFound);
            }

            var jobBudgetService = apiCompanyFile.CreateService<IJobBudgetService>();
            // Deletes every budget row of the job; only budget row ids are passed to DeleteItems.
            var jobBudgetIdsToDelete = jobBudgetService.GetJobBudgetsByJobId(jobKey.Value).Select(x => x.Id);
            jobBudgetService.DeleteItems(jobBudgetIdsToDelete);
        }

        protected override JobBudget InsertInternal(
            IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile,
            JobBudget apiEntity,
            OperationContext context,
            Func<IApiCompanyFile, string, JobBudget> getEntityFromSurrogateKeyFunc,
            Func<IJobBudgetService, IJobBudget> newItemFactory = null,
            params object[] args)
        {
            // Saves the budgets, then re-reads the saved resource through the supplied function,
            // using the returned job UID as the key.
            return MapJobBudget(companyFile, apiCompanyFile, apiEntity, getEntityFromSurrogateKeyFunc);
        }

        protected override JobBudget UpdateInternal(
            IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile,
            JobBudget apiEntity,
            OperationContext context,
            int primaryKey,
            Func<IApiCompanyFile, string, JobBudget> getEntityFromSurrogateKeyFunc,
            params object[] args)
        {
            return MapJobBudget(companyFile, apiCompanyFile, apiEntity, getEntityFromSurrogateKeyFunc);
        }

        /// <summary>
        /// Insert and update run the same logic, because MapJobBudget creates missing rows and
        /// changes existing ones.
        /// </summary>
        protected override Guid InsertInternal(
            ApiCompanyFile apiCompanyFile,
            JobBudget apiEntity,
            OperationContext context,
            Func<IJobBudgetService, IJobBudget> newItemFactory = null,
            params object[] args)
        {
            return MapJobBudget(apiCompanyFile, apiEntity);
        }

        protected override Guid UpdateInternal(ApiCompanyFile apiCompanyFile, JobBudget apiEntity, OperationContext context, int primaryKey, params object[] args)
        {
            return MapJobBudget(apiCompanyFile, apiEntity);
        }

        private static Guid GetIdentifier(JobBudget budget)
        {
            // A body UID of Guid.Empty falls back to the UID of the linked Job.
            return budget.UID != Guid.Empty ? budget.UID : budget.Job.Maybe(a => a.UID);
        }

        private JobBudget MapJobBudget(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, JobBudget apiEntity, Func<IApiCompanyFile, string, JobBudget> getEntityFromSurrogateKeyFunc)
        {
            return getEntityFromSurrogateKeyFunc(companyFile, MapJobBudget(apiCompanyFile, apiEntity).ToString());
        }

        private Guid MapJobBudget(ApiCompanyFile apiCompanyFile, JobBudget apiEntity)
        {
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);
            // Lookups are set up first because the job and account validators read them.
            var validationErrors = Validate(apiEntity).ToList();
            if (validationErrors.Any())
            {
                throw new ValidationException(validationErrors);
            }

            var identifier = GetIdentifier(apiEntity);
            var jobBudgetService = apiCompanyFile.CreateService<IJobBudgetService>();

            // Indexes the job map by identifier, so it relies on validation having already
            // rejected an unknown job.
            var jobBudgets = jobBudgetService.GetJobBudgetsByJobId(Data.GetJobs()[identifier].Id).ToList();

            // Uses the same aggregate as the read side, so a resource fetched and posted back
            // unchanged passes this check. Any row changed, added or removed since that read gives
            // a different version and a conflict.
            var rowversion = jobBudgets.Select(b => b.ChangeCtr.ToArray()).CreateAggregateRowVersion();

            if (apiEntity.RowVersion != rowversion)
            {
                throw new DataChangedConflictException();
            }

            // The job map was requested for one key, so Single expects exactly one entry.
            var jobId = Data.GetJobs().Single().Value.Id;

            // Example: the posted budgets are A=100 and B=50, and the stored rows are for accounts
            // A and C. Row A is set to 100, a new row is made for B, and C is deleted below. A
            // repeated account finds the row added earlier, so its last amount wins.
            foreach (var item in apiEntity.Budgets ?? new JobAccountBudget[0])
            {
                var accountId = Data.GetAccounts()[item.Account.UID].Id;
                var jobBudget = jobBudgets.SingleOrDefault(b => b.AccountId == accountId);
                if (jobBudget == null)
                {
                    jobBudget = jobBudgetService.GetNewJobBudget(jobId, accountId);
                    jobBudgets.Add(jobBudget);
                }
                jobBudget.Budget.Value = item.Amount;
            }

            // Account ids come from the resolved lookup. With an empty or null Budgets this list
            // is empty, so every stored row is deleted.
            var accountIds = Data.GetAccounts().Values.Select(a => a.Id).ToArray();
            var deletedIds = jobBudgets
                .Where(b => !b.IsNew)
                .Where(jobBudget => !accountIds.Contains(jobBudget.AccountId))
                .Select(jobBudget => jobBudget.Id)
                .ToList();
            // Rows created in the loop are inserted, and kept existing rows are updated with their
            // new amounts. Existing rows whose accounts were not posted are deleted.
            jobBudgetService.InsertItems(jobBudgets.Where(b => b.IsNew));
            jobBudgetService.UpdateItems(jobBudgets.Where(b => !b.IsNew).Where(b => !deletedIds.Contains(b.Id)));
            jobBudgetService.DeleteItems(deletedIds);
            return identifier;
        }

        private IEnumerable<ValidationResult> Validate(JobBudget budget)
        {
            // Collects all errors rather than stopping at the first. An unknown job counts as
            // non-header, so only the existence check reports it.
            return Enumerable.Empty<ValidationResult>()
                .Concat(JobValidator.ValidateNonNullJobExists(budget.Job, Data.GetJobs(), JSonPath.PathFor<JobBudget, Guid>(j => j.Job.UID)))
                .Concat(JobValidator.ValidateJobIsNonHeader(budget.Job, g => Data.GetJobs().ContainsKey(g) && ((IJobLookup)Data.GetJobs()[g]).IsHeader, JSonPath.PathFor<JobBudget, Guid>(j => j.Job.UID)))
                .Concat((budget.Budgets ?? new JobAccountBudget[0]).SelectMany<JobAccountBudget, ValidationResult>(ValidateAccountBudget));
        }

        private int? AccountIsHeader(Guid g)
        {
            // Returns 1 whenever the account UID resolved and null otherwise; IsHeader is not
            // read.
            return Data.GetAccounts().ContainsKey(g) ? 1 : (int?)null;
        }

        private bool? CheckIfAccountIsHeader(Guid g)
        {
            // An unresolved account gives false rather than null.
            return Data.GetAccounts().ContainsKey(g) && Data.GetAccounts()[g].IsHeader;
        }

        private int? AccountTypeId(Guid g)
        {
            // An unresolved account gives 0.
            return Data.GetAccounts().ContainsKey(g) ? Data.GetAccounts()[g].Type : 0;
        }
    }

    internal partial class JobBudgetRepositoryQueryHelper : QueryHelperEx<JobBudget>
    {
        public JobBudgetRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        static JobBudgetRepositoryQueryHelper()
        {
            // Filters on either UID or Job.UID both translate to the job's UID column, since a
            // budget's UID is its job's UID.
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.UID)] = new PropertyMapEntry(JobFields.Uid, false, false);
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Job.UID)] = new PropertyMapEntry(JobFields.Uid, false, false);
        }

        protected override IEnumerable<JobBudget> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            Dictionary<int, List<JobBudgetDto>> jobBudgets;
            Dictionary<int, JobLink> jobs;
            Dictionary<int, AccountLink> accounts;

            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                // Each group holds every budget row of one job, keyed by JobId.
                jobBudgets = apiAdapter
                    .FetchQuery<JobBudgetDto>(JobBudgetQuery(filterPredicate))
                    .GroupBy(j => j.JobId)
                    .ToDictionary(g => g.Key, g => g.ToList());

                // Account links are fetched without a filter, while job links are fetched only for
                // the jobs that have budget rows.
                accounts = AdapterLinkHelpers.GetAccountLinks(apiAdapter);
                jobs = AdapterLinkHelpers.GetJobLinks(apiAdapter, jobBudgets.Keys.Select(x => x).ToArray());
            }

            // Indexing assumes every JobId and AccountId in the rows has a link; a missing one
            // throws KeyNotFoundException.
            return jobBudgets.Select(jb => new JobBudget
            {
                UID = jobs[jb.Key].UID,
                Job = jobs[jb.Key],
                Budgets = jb.Value.Select(jbv => new JobAccountBudget
                {
                    Account = accounts[jbv.AccountId],
                    Amount = jbv.Amount
                }).ToArray(),
                RowVersion = jb.Value.Select(x => x.ChangeCtr).CreateAggregateRowVersion()
            });
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            // A single resource is looked up by its job's UID.
            return JobFields.Uid == id;
        }
    }
}

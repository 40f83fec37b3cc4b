// Stand-in for Huxley's job budget and account budget services. Rows (field names as the adapter's budget queries read them):
//   JobBudget     {RecordId, Uid, ChangeCtr, LastModified, JobId (a detail job), AccountId (a detail account), Budget}
//   AccountBudget {RecordId, ChangeCtr, AccountId (a detail account), Year, Month, Amount}   (one per account and month)
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class JobBudgetService : BusinessObjectService<IJobBudget, JobBudgetObject>, IJobBudgetService
    {
        public JobBudgetService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "JobBudget";

        protected override string ObjectName => "job budget";

        public override IJobBudget GetNewItem() => new JobBudgetObject();

        public IJobBudget GetNewJobBudget(int jobId, int accountId) => new JobBudgetObject { JobId = jobId, AccountId = accountId };

        public IEnumerable<IJobBudget> GetJobBudgetsByJobId(int jobId)
        {
            lock (Store.SyncRoot)
                return ObjectRows.Where(r => r.GetInt("JobId") == jobId).Select(Load).ToList<IJobBudget>();
        }

        public void InsertItems(IEnumerable<IJobBudget> items)
        {
            foreach (var item in items.ToList())
                InsertItem(item);
        }

        public void UpdateItems(IEnumerable<IJobBudget> items)
        {
            foreach (var item in items.ToList())
                UpdateItem(item);
        }

        public void DeleteItems(IEnumerable<int> ids)
        {
            foreach (var id in ids.ToList())
                DeleteItem(id);
        }

        protected override JobBudgetObject Load(JObject row)
        {
            var budget = Identify(new JobBudgetObject(), row);
            budget.JobId = row.GetInt("JobId") ?? 0;
            budget.AccountId = row.GetInt("AccountId") ?? 0;
            budget.Budget = new Money(row.GetDecimal("Budget"));
            return budget;
        }

        protected override void Validate(JobBudgetObject budget, JObject existingRow, ValidationErrors errors)
        {
            var job = Rows.ById(Store, "Job", budget.JobId);
            if (job == null || job.GetBool("IsHeader"))
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(IJobBudget.JobId), $"There is no detail job {budget.JobId}.");
            var account = Rows.ById(Store, "Account", budget.AccountId);
            if (account == null || account.GetBool("IsHeader"))
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(IJobBudget.AccountId), $"There is no detail account {budget.AccountId}.");
        }

        protected override void Write(JobBudgetObject budget, JObject row, bool isNew)
        {
            row.Set("JobId", budget.JobId);
            row.Set("AccountId", budget.AccountId);
            row.Set("Budget", budget.Budget.Value);
        }
    }

    internal sealed class AccountBudgetService : IAccountBudgetService
    {
        private readonly CompanyFile _companyFile;

        public AccountBudgetService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        private CompanyFileStore Store => _companyFile.Store;

        public IEnumerable<IAccountBudget> GetAllBalanceSheetItemsByDateRange(int fromYear, int fromMonth, int toYear, int toMonth)
            => Budgets(true, new DateTime(fromYear, fromMonth, 1), new DateTime(toYear, toMonth, 1));

        public IEnumerable<IAccountBudget> GetAllProfitAndLossItemsByDateRange(int fromYear, int fromMonth, int toYear, int toMonth)
            => Budgets(false, new DateTime(fromYear, fromMonth, 1), new DateTime(toYear, toMonth, 1));

        public void Update(IEnumerable<IAccountBudget> budgets)
        {
            lock (Store.SyncRoot)
            {
                foreach (var budget in budgets.Cast<AccountBudgetObject>())
                {
                    var row = Rows.ById(Store, "AccountBudget", budget.Id) ?? Rows.New(Store, "AccountBudget");
                    row.Set("AccountId", budget.AccountId);
                    row.Set("Year", budget.Year);
                    row.Set("Month", budget.Month);
                    row.Set("Amount", budget.Amount);
                    row.Set("ChangeCtr", ChangeCounters.Next());
                }
                Store.Save();
            }
        }

        /// <summary>The saved or new budget of each detail account of the kind (balance sheet: asset, liability, equity) for each month.</summary>
        private List<IAccountBudget> Budgets(bool balanceSheet, DateTime from, DateTime to)
        {
            lock (Store.SyncRoot)
            {
                var saved = Store.Rows("AccountBudget").ToList();
                var budgets = new List<IAccountBudget>();
                foreach (var account in Store.Rows("Account").Where(a => !a.GetBool("IsHeader") && (a.GetInt("AcctType") <= 3) == balanceSheet))
                {
                    var accountId = account.GetInt("RecordId").Value;
                    for (var month = from; month <= to; month = month.AddMonths(1))
                    {
                        var row = saved.FirstOrDefault(r => r.GetInt("AccountId") == accountId && r.GetInt("Year") == month.Year && r.GetInt("Month") == month.Month);
                        budgets.Add(new AccountBudgetObject
                        {
                            Id = row?.GetInt("RecordId") ?? 0, AccountId = accountId, Year = month.Year, Month = month.Month,
                            Amount = row?.GetDecimal("Amount") ?? 0m
                        });
                    }
                }
                return budgets;
            }
        }
    }
}

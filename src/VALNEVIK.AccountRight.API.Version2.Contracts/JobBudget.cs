using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A job's budget: an amount for each account the job is budgeted on. Its UID is the job's.
    /// </summary>
    public class JobBudget : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public JobLink Job { get; set; }

        public IList<JobAccountBudget> Budgets { get; set; }
    }
}

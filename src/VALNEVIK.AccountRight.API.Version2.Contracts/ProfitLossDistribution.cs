using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How the company's profit or loss is distributed to partners' or owners' accounts.
    /// </summary>
    public class ProfitLossDistribution : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public ProfitLossDistributionEntityType Entity { get; set; }

        public IList<ProfitLossDistributionAccount> ProfitLossDistributionAccounts { get; set; }
    }
}

using System;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class PayrollSuperannuationFundRepositoryCommandHelper
    {
        /// <summary>The UID a new fund was saved with, by which the insert reads it back.</summary>
        protected override Guid? GetUidFromAggregate(ISuperannuationFund huxleyAggregate) => huxleyAggregate.UID;
    }
}

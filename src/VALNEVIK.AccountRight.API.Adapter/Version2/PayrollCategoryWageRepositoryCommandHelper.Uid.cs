using System;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class PayrollCategoryWageRepositoryCommandHelper
    {
        /// <summary>The UID a new wage category was saved with, by which the insert reads it back.</summary>
        protected override Guid? GetUidFromAggregate(IWagesPayrollCategory huxleyAggregate) => huxleyAggregate.UID;
    }
}

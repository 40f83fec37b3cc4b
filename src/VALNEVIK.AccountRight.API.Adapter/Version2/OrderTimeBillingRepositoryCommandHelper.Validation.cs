using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class OrderTimeBillingRepositoryCommandHelper
    {
        /// <summary>
        /// A time billing line bills an activity (chargeable) or an item; what it names is the company file's.
        /// </summary>
        private IEnumerable<ValidationResult> bfa(OrderTimeBillingLine line, int index)
            => line == null ? Enumerable.Empty<ValidationResult>()
                : SaleLineValidation.ValidateRequired(line.Type == OrderLineType.Transaction, (object)line.Activity ?? line.Item, $"Lines[{index}].Activity.UID")
                    .Concat(ActivityValidator.ValidateNonNullActivityExists(line.Activity, Data.GetActivities.Value, $"Lines[{index}].Activity.UID"))
                    .Concat(ActivityValidator.ValidateActivityIsChargeable(line.Activity, Data.GetActivities.Value, $"Lines[{index}].Activity.UID"))
                    .Concat(ItemValidator.ValidateNonNullItemExists(line.Item, Data.GetItems.Value, $"Lines[{index}].Item.UID"))
                    .Concat(JobValidator.ValidateNonNullJobExists(line.Job, Data.GetJobs.Value, $"Lines[{index}].Job.UID"));
    }
}

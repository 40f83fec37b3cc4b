using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class InvoiceTimeBillingRepositoryCommandHelper
    {
        /// <summary>
        /// The item of a line and its activity, which must be chargeable, must be the company file's.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLineSurrogateKeys(InvoiceTimeBillingLine line, int index)
        {
            // All three checks run and are joined, so one response lists every failing item and
            // activity. index is the line's zero-based request position.
            return ItemValidator.ValidateNonNullItemExists(line.Item, _itemsMap, $"Lines[{index}].Item.UID")
                .Concat(ActivityValidator.ValidateNonNullActivityExists(line.Activity, _activitiesMap, $"Lines[{index}].Activity.UID"))
                .Concat(ActivityValidator.ValidateActivityIsChargeable(line.Activity, _activitiesMap, $"Lines[{index}].Activity.UID"));
        }
    }
}

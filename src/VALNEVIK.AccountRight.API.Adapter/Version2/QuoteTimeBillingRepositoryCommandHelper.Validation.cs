/*
 * Checks one time billing quote line against the company file's activities, items and jobs, and
 * gives validation results whose paths point at that line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class QuoteTimeBillingRepositoryCommandHelper
    {
        /// <summary>
        /// Line entityIndex of the quote bills an activity (chargeable) or an item; what it names is the company file's.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLines(QuoteTimeBilling appEntity, ISaleQuote huxleyEntity, int entityIndex, string propertyName)
        {
            // entityIndex must be a valid index into appEntity.Lines, or this throws; a null entry
            // there yields no results.
            var line = appEntity.Lines[entityIndex];
            // With propertyName Lines and entityIndex 2 the path is Lines[2], so an activity error
            // names Lines[2].Activity.UID.
            var path = $"{propertyName}[{entityIndex}]";
            // On a TimeBilling line either an activity or, when there is none, an item meets the
            // required check. The activity must also exist and be chargeable, and the item and job
            // must exist.
            return line == null ? Enumerable.Empty<ValidationResult>()
                : SaleLineValidation.ValidateRequired(line.Type == QuoteLineType.TimeBilling, (object)line.Activity ?? line.Item, path + ".Activity.UID")
                    .Concat(ActivityValidator.ValidateNonNullActivityExists(line.Activity, Data.GetActivities.Value, path + ".Activity.UID"))
                    .Concat(ActivityValidator.ValidateActivityIsChargeable(line.Activity, Data.GetActivities.Value, path + ".Activity.UID"))
                    .Concat(ItemValidator.ValidateNonNullItemExists(line.Item, Data.GetItems.Value, path + ".Item.UID"))
                    .Concat(JobValidator.ValidateNonNullJobExists(line.Job, Data.GetJobs.Value, path + ".Job.UID"));
        }
    }
}

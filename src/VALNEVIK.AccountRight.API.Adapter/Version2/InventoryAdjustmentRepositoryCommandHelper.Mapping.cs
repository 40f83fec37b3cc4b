/*
 * Turns an API inventory adjustment into the Huxley adjustment event in stages that must run in
 * order. Entity and line-link errors are thrown together first, so no line is calculated unless
 * its item, account and job resolve. Each line is then completed by CalculateLine, and the
 * completed amounts and accounts are validated in a second throw. Only then are the header fields
 * and lines copied. ItemData is instance state that is replaced at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class InventoryAdjustmentRepositoryCommandHelper
    {
        /// <summary>
        /// Checks the adjustment and the links of its lines, works out each line's missing unit cost or amount, checks the
        /// lines' amounts and accounts, then maps the adjustment onto the Huxley one.
        /// </summary>
        public override IInventoryAdjustmentEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, InventoryAdjustment apiEntity,
            IInventoryAdjustmentEvent huxleyAggregate, params object[] args)
        {
            // This is set before any validation, so a reused helper never carries the previous
            // request's item data.
            ItemData = new ItemDependentData(CommandContext, apiCompanyFile, apiEntity);
            // Null Lines are treated as an empty list: no line errors, and MapLines receives no
            // lines.
            var lines = apiEntity.Lines ?? new List<InventoryAdjustmentLine>();

            // The entity checks and every line's link checks are gathered into one
            // ValidationException, so the caller sees all of them at once.
            ThrowIfAny(Validate(apiCompanyFile, apiEntity, huxleyAggregate.Lines)
                .Concat(lines.SelectMany((line, index) => ValidateLineLinks(apiCompanyFile, line, index))));

            foreach (var line in lines)
            {
                // This runs only after the link checks pass, and before the amount checks, so
                // those checks see the values as calculated.
                CalculateLine(apiCompanyFile, line);
            }

            // Paths carry the line index, for example "Lines[1].Amount" and "Lines[1].Account".
            ThrowIfAny(lines.SelectMany((line, index) =>
                InventoryAdjustmentLineValidator.ValidateAmount(line, $"Lines[{index}].Amount")
                    .Concat(InventoryAdjustmentLineValidator.ValidateAccount(line, $"Lines[{index}].Account"))));

            // RowVersion is a number on the API side and is turned back into the change-counter
            // bytes. The query helpers read it with ToLong.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.Description = apiEntity.InventoryJournalNumber;
            huxleyAggregate.DateOccurred = apiEntity.Date;
            // IsYearEndAdjustment is stored as the 13th-period flag of the occurrence date.
            huxleyAggregate.DateOccurredIs13Period = apiEntity.IsYearEndAdjustment;
            huxleyAggregate.Memo = apiEntity.Memo;
            // The category is optional. Null gives a null CategoryId; otherwise its UID is
            // resolved to the company file's id.
            huxleyAggregate.CategoryId = apiEntity.Category == null ? null : CommandContext.SurrogateKeyHelper.GetCategoryId(apiCompanyFile, apiEntity.Category.UID);
            // Lines are mapped last, after both validation passes have succeeded.
            MapLines(apiCompanyFile, huxleyAggregate.Lines, lines);
            return huxleyAggregate;
        }

        protected override Guid? GetUidFromAggregate(IInventoryAdjustmentEvent huxleyAggregate)
        {
            return huxleyAggregate.UID;
        }

        /// <summary>
        /// A line names an item, and the item, account and job it names are the company file's.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLineLinks(ApiCompanyFile apiCompanyFile, InventoryAdjustmentLine line, int index)
        {
            // A missing item is reported as ItemNotFound at the Item path, not as a Required
            // error.
            var itemRequired = line.Item == null
                ? new[] { new ValidationResult(ValidationErrorCodes.ItemNotFound, $"Lines[{index}].Item") }
                : Enumerable.Empty<ValidationResult>();
            // The account and job UIDs are resolved through SurrogateKeyHelper for this company
            // file. The sequence is lazy and runs when ThrowIfAny lists it.
            return itemRequired
                .Concat(ItemValidator.ValidateNonNullItemExists(line.Item, _itemKeysMap, $"Lines[{index}].Item.UID"))
                .Concat(AccountValidator.ValidateNonNullAccountExists(line.Account, uid => CommandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, uid), $"Lines[{index}].Account.UID"))
                .Concat(JobValidator.ValidateNonNullJobExists(line.Job, uid => CommandContext.SurrogateKeyHelper.GetJobId(apiCompanyFile, uid), $"Lines[{index}].Job.UID"));
        }

        private static void ThrowIfAny(IEnumerable<ValidationResult> validationResults)
        {
            // Listing once makes each lazy lookup run a single time. An empty list returns
            // quietly; otherwise all results go into one exception.
            var results = validationResults.ToList();
            if (results.Any())
            {
                throw new ValidationException(results);
            }
        }
    }
}

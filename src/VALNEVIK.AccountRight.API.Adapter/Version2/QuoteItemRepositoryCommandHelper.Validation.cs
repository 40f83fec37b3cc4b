using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class QuoteItemRepositoryCommandHelper
    {
        /// <summary>
        /// A transaction line sells an item or (a service line) to an account; what it names is the company file's.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLine(QuoteItemLine line, int index)
            => line == null ? Enumerable.Empty<ValidationResult>()
                : SaleLineValidation.ValidateRequired(line.Type == QuoteLineType.Transaction && line.HybridType == HybridType.Default, line.Item, $"Lines[{index}].Item.UID")
                    .Concat(ItemValidator.ValidateNonNullItemExists(line.Item, Data.GetItems.Value, $"Lines[{index}].Item.UID"))
                    .Concat(AccountValidator.ValidateNonNullAccountExists(line.Account, Data.GetAccounts.Value, $"Lines[{index}].Account.UID"))
                    .Concat(JobValidator.ValidateNonNullJobExists(line.Job, Data.GetJobs.Value, $"Lines[{index}].Job.UID"));
    }
}

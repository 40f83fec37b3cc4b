using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class OrderMiscellaneousRepositoryCommandHelper
    {
        /// <summary>
        /// The path of line number index of the order.
        /// </summary>
        private static string GetLinePropertyPath(int index) => $"Lines[{index}]";

        /// <summary>
        /// The account and job a line names are the company file's (ValidateLine checks that a miscellaneous line names its account).
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateLineLinks(OrderMiscellaneousLine line, int index)
            => SaleLineValidation.ValidateAccountAndJob(false, line.Account, line.Job, Data.GetAccounts.Value, Data.GetJobs.Value, index);
    }

    /// <summary>
    /// What a line is checked as: a line of its parent order (ParentObject).
    /// </summary>
    public enum ValidationContext
    {
        /// <summary>
        /// The only context. ValidateLine does not branch on it.
        /// </summary>
        ParentObject
    }

    /// <summary>
    /// A null line yields no results. The account is required only when the line's type is
    /// Miscellaneous, reported at a path such as "Lines[2].Account.UID".
    /// </summary>
    public static class OrderMiscellaneousLineValidation
    {
        /// <summary>
        /// A miscellaneous line of its order names its account.
        /// </summary>
        public static IEnumerable<ValidationResult> ValidateLine(this OrderMiscellaneousLine line, ValidationContext context, string path)
            => line == null ? Enumerable.Empty<ValidationResult>()
                : SaleLineValidation.ValidateRequired(line.Type == OrderLineType.Miscellaneous, line.Account, path + ".Account.UID");
    }
}

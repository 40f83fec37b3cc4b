using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a service purchase order: an amount to an account.
    /// </summary>
    public class PurchaseOrderServiceLine : OrderLine
    {
        public AccountLink Account { get; set; }

        /// <summary>
        /// The line's own checks, before it is mapped onto the order: a service line needs its account.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(object[] context)
        {
            if (Type == OrderLineType.Service && Account == null)
                yield return new ValidationResult(ValidationErrorCodes.MissingValue, nameof(Account), Severity.Error);
        }
    }
}

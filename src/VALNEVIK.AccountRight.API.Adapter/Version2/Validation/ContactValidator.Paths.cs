using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public partial class ContactValidator
    {
        /// <summary>
        /// The card check of a supplier payment to record, the card's path named by an expression.
        /// </summary>
        public static IEnumerable<Core.Base.ValidationResult> ValidateNonNullCardExists(
            CardLink link, Func<Guid, int?> getCardId, Expression<Func<SupplierPaymentRecordWithDiscountsAndFees, Guid>> path)
        {
            // The expression becomes a JSON path string, to which the shared check appends
            // "/DisplayID".
            return ValidateNonNullCardExists(link, getCardId, JSonPath.PathFor(path));
        }
    }
}

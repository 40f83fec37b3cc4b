/*
 * Two static checks on a PayrollCategoryLink, each returning an empty sequence for a pass or a
 * single result at fullPath. The first only tests whether the link's UID is a key of a lazily
 * built category map. The second resolves the category through a delegate and also requires its
 * type to pass an In check against the allowed types. Both checks pass a null link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Utilities.General;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public partial class PayrollCategoryValidator
    {
        public static IEnumerable<ValidationResult> ValidateNonNullPayrollCategoryExists(PayrollCategoryLink link, Lazy<IDictionary<Guid, IPayrollCategoryLookup>> payrollCategoryKeysMap, string fullPath)
        {
            // The && short-circuit means a null link never forces the Lazy map to be built.
            if (link != null && !payrollCategoryKeysMap.Value.ContainsKey(link.UID))
            {
                var payrollCategoryWasNotFoundError = new[] { new ValidationResult(ValidationErrorCodes.Invalid_Link, fullPath) }.AsEnumerable();
                return payrollCategoryWasNotFoundError;
            }

            return Enumerable.Empty<ValidationResult>();
        }

        public static IEnumerable<ValidationResult> ValidatePayrollCategoryIsAcceptable(PayrollCategoryLink link, Func<Guid, IPayrollCategoryLookup> payrollCategoryKeysMap, PayrollCategoryType[] types, string fullPath)
        {
            if (link != null)
            {
                var payrollCategory = payrollCategoryKeysMap(link.UID);
                // An unresolved UID and a category whose type is not allowed both report the same
                // PayrollCategoryType_IsNot_Acceptable code, not Invalid_Link.
                if (payrollCategory == null || 
                    payrollCategory.Type.In(types) == false)
                {
                    var payrollCategoryWasNotFoundError = new[] { new ValidationResult(ValidationErrorCodes.PayrollCategoryType_IsNot_Acceptable, fullPath) }.AsEnumerable();
                    return payrollCategoryWasNotFoundError;
                }
            }

            return Enumerable.Empty<ValidationResult>();
        }
    }
}

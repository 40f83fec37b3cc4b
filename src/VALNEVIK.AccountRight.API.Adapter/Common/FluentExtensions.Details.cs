using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public static partial class FluentExtensions
    {
        /// <summary>The error with the path of the value it is about as its details (as AndDetails).</summary>
        public static Error WithAdditionalData(this Error error, string propertyPath)
        {
            return error.AndDetails(propertyPath);
        }

        /// <summary>The results of the line of the index, their paths made relative to the request (Lines[index].path).</summary>
        public static IEnumerable<ValidationResult> WithMemberPrefix(this IEnumerable<ValidationResult> results, int index)
        {
            return results.Select(result =>
            {
                var error = result.Error;
                // Mutates the shared Error and runs lazily, so enumerate once, since every pass
                // prefixes again. Empty details give "Lines[2]", and "Amount" gives
                // "Lines[2].Amount".
                error.AdditionalDetails = string.IsNullOrEmpty(error.AdditionalDetails) ? $"Lines[{index}]" : $"Lines[{index}].{error.AdditionalDetails}";
                return result;
            });
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal static class HuxleyValidationResultExtensions
    {
        /// <summary>Raises the results that stop a save (errors, and warnings when they count as errors) as Huxley does.</summary>
        public static void ProcessResults(this IEnumerable<IValidationResult> results, bool warningsAsErrors)
        {
            // ToArray evaluates the filter once, so the exception gets a fixed set. Empty input
            // throws nothing, and results that are neither errors nor warnings never stop a save.
            var failures = results.Where(r => r.Severity == Severity.Error || (warningsAsErrors && r.Severity == Severity.Warning)).ToArray();
            if (failures.Any())
            {
                throw new HuxleyValidationException(failures);
            }
        }
    }
}

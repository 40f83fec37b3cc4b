using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Core.Base
{
    /// <summary>
    /// Raised when a request fails validation; carries every validation result but the suppressed ones
    /// (ValidationResult.Suppressed: a translator's way of saying that another result reports the same fault).
    /// </summary>
    public class ValidationException : Exception, IValidationException
    {
        public ValidationException(params ValidationResult[] validationResults)
            : this((IEnumerable<ValidationResult>)validationResults)
        {
        }

        public ValidationException(IEnumerable<ValidationResult> validationResults)
            : base(BuildMessage(validationResults))
        {
            ValidationResults = validationResults.Where(r => r != ValidationResult.Suppressed).ToArray();
        }

        public IEnumerable<ValidationResult> ValidationResults { get; }

        IEnumerable<IValidationResult> IValidationException.ValidationResults => ValidationResults;

        private static string BuildMessage(IEnumerable<ValidationResult> validationResults)
        {
            validationResults.EnsureArgumentNotNull(nameof(validationResults));
            return "Validation failed: " + string.Join("; ", validationResults.Where(r => r != ValidationResult.Suppressed).Select(r => r.ToString()));
        }
    }
}

/*
 * Exception that carries a set of validation results, built either from API-side results used as
 * given or from Huxley results filtered to errors and wrapped.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common.Validation
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    using VALNEVIK.AccountRight.API.Core.Domain;
    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using Huxley = VALNEVIK.Huxley.API.Core.Validation;

    #endregion

    [Serializable]
    [Obsolete("Only required for backward compatibility support of 2013.0")]
    public class ValidationException : Exception, IValidationException
    {
        #region Constructors

        /// <summary>
        /// This constructor does not restore ValidationResults, so a deserialized instance has it
        /// null.
        /// </summary>
        protected ValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ValidationException(IList<IValidationResult> validationResults)
        {
            validationResults.EnsureArgumentNotNull("validationResults");

            // The list is stored as passed, not copied, so later changes to it by the caller show
            // through ValidationResults.
            ValidationResults = validationResults;
        }

        public ValidationException(Huxley.IValidationResult[] huxleyValidationResults)
        {
            huxleyValidationResults.EnsureArgumentNotNull("huxleyValidationResults");

            // Only Error-severity Huxley results are kept, each wrapped in ValidationResult;
            // warnings and other severities are dropped, so the array can end up empty.
            ValidationResults =
                huxleyValidationResults
                    .Where(t => t.Severity == Huxley.Severity.Error)
                    .Select(t => new ValidationResult(t))
                    .ToArray();
        }

        #endregion

        #region Public properties

        public IEnumerable<IValidationResult> ValidationResults { get; private set; }

        #endregion
    }
}

/*
 * Wraps one validation failure as an Error named ValidationError, holding the numeric code, a
 * description as Message and the property name as AdditionalDetails. All three constructors funnel
 * into SetProperties; the first two replace a null description or property name with placeholder
 * text, the Huxley one does not.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common.Validation
{
    #region

    using System;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Domain;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using Huxley = VALNEVIK.Huxley.API.Core.Validation;

    #endregion

    [Obsolete("Only required for backward compatibility support of 2013.0")]
    public class ValidationResult : IValidationResult
    {
        #region Constructors

        /// <summary>
        /// The description is the enum member's name, for example TaxCodeNotFound; a value with no
        /// named member gives its number as text.
        /// </summary>
        public ValidationResult(ValidationErrorCodes errorCodes, string propertyName)
        {
            if (propertyName == null)
            {
                propertyName = "<< Unknown Property Name >>";
            }
            SetProperties((int) errorCodes, errorCodes.ToString(), propertyName);
        }

        public ValidationResult(int code, string description, string propertyName)
        {
            if (description == null)
            {
                description = "<< Unknown Description >>";
            }

            if (propertyName == null)
            {
                propertyName = "<< Unknown Property Name >>";
            }

            SetProperties(code, description, propertyName);
        }

        /// <summary>
        /// The Huxley code's member name becomes the description and the property name is passed
        /// through as given, with no placeholder for null.
        /// </summary>
        public ValidationResult(Huxley.IValidationResult huxleyValidationResult)
        {
            huxleyValidationResult.EnsureArgumentNotNull("huxleyValidationResult");

            SetProperties((int) huxleyValidationResult.Code, huxleyValidationResult.Code.ToString(),
                huxleyValidationResult.PropertyName);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Public setter, so callers may replace the Error built by the constructor.
        /// </summary>
        public Error Error { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each call builds a new Error, and the Name is ValidationError whatever the code.
        /// </summary>
        private void SetProperties(int code, string description, string propertyName)
        {
            Error = new Error
            {
                ErrorCode = code,
                Name = "ValidationError",
                Message = description,
                AdditionalDetails = propertyName
            };
        }

        #endregion
    }
}

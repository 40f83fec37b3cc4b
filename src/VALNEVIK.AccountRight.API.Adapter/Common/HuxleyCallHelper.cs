/*
 * Runs a call and turns failures it throws into API exceptions. Validation failures become one
 * ValidationException of translated results, with their messages logged when a log writer is
 * given. A data-changed conflict becomes DataChangedConflictException, and an invalid layout
 * amount becomes a validation error. Any other exception passes through unchanged.
 */
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using Severity = VALNEVIK.Huxley.API.Core.Validation.Severity;
using System;
using System.Collections.Generic;
using System.Linq;
using ValidationResult = VALNEVIK.AccountRight.API.Core.Base.ValidationResult;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <summary>
    /// Handles some overhead around AccountRight calls, translating exceptions and validation errors
    /// </summary>
    internal class HuxleyCallHelper
    {
        /// <summary>
        /// For callers with no entity type: BaseEntity2 stands in for it, no object is passed, and
        /// the translator always receives default(T) instead of an entity.
        /// </summary>
        public static T Call<T>(Func<T> func,
            Func<IValidationResult, T, ValidationResult> validationResultTranslator,
            IApiRequestLogWriter requestLogWriter = null)
            => Call<BaseEntity2, T>(func, (i, e) => validationResultTranslator(i, default(T)), null, requestLogWriter);

        public static T Call<TApiEntity, T>(Func<T> func,
            Func<IValidationResult, TApiEntity, ValidationResult> validationResultTranslator = null,
            TApiEntity passedObject = default(TApiEntity),
            IApiRequestLogWriter requestLogWriter = null)
        {
            try
            {
                return func();
            }
            catch (HuxleyValidationException e)
            {
                // The general translator is used when the caller supplies none.
                var translator = validationResultTranslator ??
                    GeneralHuxleyValidationTranslator.Translate;

                // Duplicates are removed before filtering, and Distinct keeps the first
                // occurrence. So an Info result followed by an Error with the same code and
                // property name leaves nothing for that pair. Errors and warnings are both
                // reported here, with no warnings-as-errors check.
                var validationErrors = e.ValidationResults
                    .Distinct(new ValidationResultComparer())
                    .Where(t => t.Severity == Severity.Error || t.Severity == Severity.Warning)
                    .Select(x => translator(x, passedObject))
                    .ToArray();

                // Only results named by the general translator are logged, joined with commas.
                // Nothing is logged when there are none.
                if (requestLogWriter != null)
                {
                    var validationMessages = string.Join(",", validationErrors.Where(t => t.Name == GeneralHuxleyValidationTranslator.HuxleyValidationErrorName).Select(t => t.Message));

                    if (!string.IsNullOrWhiteSpace(validationMessages))
                    {
                        requestLogWriter.LogInformation(SplunkFormatHelper.FormatKeyValuePair(LogItem.HuxleyValidationError, validationMessages));
                    }
                }

                throw new ValidationException(validationErrors);
            }
            catch (HuxleyDataChangedConflictException e)
            {
                // Other codes on this exception are rethrown as they are.
                if (e.ExceptionCode == ExceptionCode.huxleyError_DataChangedConflict)
                {
                    throw new DataChangedConflictException(e.Message);
                }

                throw;
            }
            catch (HuxleyDataException e)
            {
                // Only the invalid layout amount code is translated, and it keeps the original
                // exception message.
                if (e.ExceptionCode == ExceptionCode.huxleyError_NotValidLayoutAmount)
                {
                    throw new ValidationException(ValidationErrorCodes.HuxleyError.AsError().WithMessage(e.Message).AsResult());
                }

                throw;
            }
        }

        /// <summary>
        /// Two results count as equal when their codes and property names match. A missing code
        /// compares as NoValidationError.
        /// </summary>
        private class ValidationResultComparer : IEqualityComparer<IValidationResult>
        {
            public bool Equals(IValidationResult x, IValidationResult y)
            {
                if (x == null && y == null)
                {
                    return true;
                }

                if (x.Maybe(a => a.Code, ValidationCodes.NoValidationError) != y.Maybe(a => a.Code, ValidationCodes.NoValidationError))
                {
                    return false;
                }

                return x.Maybe(a => a.PropertyName) == y.Maybe(a => a.PropertyName);
            }

            public int GetHashCode(IValidationResult obj)
            {
                // Every result hashes to 0, so Distinct decides duplicates through Equals alone.
                return 0;
            }
        }
    }
}

/*
 * Turns validation error codes into the messages callers read. ToMessage looks a code up in
 * Messages; for a code not listed there, it builds a message from the code's name with SplitWords.
 * The {0} slot then takes the property path or, when there is none, is filled and trimmed so that
 * the message reads on its own.
 */
using System.Collections.Generic;
using System.Text;

namespace VALNEVIK.AccountRight.API.Core.Base
{
    /// <summary>
    /// The messages of validation error codes.
    /// </summary>
    public static class ValidationCodeExtension
    {
        // Messages with a {0} name the property at fault.
        private static readonly IDictionary<ValidationErrorCodes, string> Messages = new Dictionary<ValidationErrorCodes, string>
        {
            { ValidationErrorCodes.InvalidValue, "The value of {0} is invalid." },
            { ValidationErrorCodes.ValueIsInvalid, "The value of {0} is invalid." },
            { ValidationErrorCodes.ReferenceIsInvalid, "{0} does not name an existing resource." },
            { ValidationErrorCodes.TaxCodeNotFound, "{0} does not name an existing tax code." },
            { ValidationErrorCodes.StringLengthExceeded, "The value of {0} is too long." },
            { ValidationErrorCodes.MissingField, "{0} is required." },
            { ValidationErrorCodes.ParentAccountHasChildWithSameNumber, "The parent account {0} already has a child account with the same number." },
            { ValidationErrorCodes.ParentAccountInUseByTransaction, "The parent account {0} is used by transactions." },
            { ValidationErrorCodes.AccountNumberAlreadyExists, "An account with the same number already exists ({0})." },
            { ValidationErrorCodes.ParentAccountCannotBeHeader, "A header account cannot be used as {0}." },
            { ValidationErrorCodes.FOREIGN_CURRENCY_FIELDS_INVALID, "Foreign currency fields are not allowed in a company file without multi-currency ({0})." },
            { ValidationErrorCodes.FIELD_REQUIRED_FOR_UPDATE, "{0} is required when updating." },
            { ValidationErrorCodes.VALUE_NOT_POSITIVE, "The value of {0} must be greater than zero." },
            { ValidationErrorCodes.INVALID_CURRENCY, "{0} does not name an existing currency." }
        };

        /// <summary>
        /// The message of the error code, naming the property at <paramref name="propertyPath"/> when one is given.
        /// </summary>
        /// <summary>The code's number.</summary>
        public static int AsInt(this ValidationErrorCodes errorCode) => (int)errorCode;

        /// <summary>
        /// With a path, {0} takes it: MissingField and "Name" give "Name is required.". Without a
        /// path, {0} becomes "the value", a trailing " (the value)" is cut and the first letter is
        /// raised: MissingField gives "The value is required.".
        /// </summary>
        public static string ToMessage(this ValidationErrorCodes errorCode, string propertyPath = null)
        {
            if (!Messages.TryGetValue(errorCode, out var message))
            {
                // A code that is not listed gets its name's words plus a bracket for the path: a
                // name such as VALUE_NOT_POSITIVE would read "Value not positive ({0})", and
                // without a path just "Value not positive".
                message = SplitWords(errorCode.ToString()) + " ({0})";
            }

            if (!string.IsNullOrEmpty(propertyPath))
            {
                return string.Format(message, propertyPath);
            }

            var text = string.Format(message, "the value").Replace(" (the value)", string.Empty);
            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// Makes an enum name a sentence: an underscore becomes a space, a capital after a
        /// lower-case letter starts a new word, and the first letter is upper case while the rest
        /// are lower. ParentAccountHasChild gives "Parent account has child".
        /// </summary>
        private static string SplitWords(string name)
        {
            var words = new StringBuilder();
            for (var i = 0; i < name.Length; i++)
            {
                var c = name[i];
                if (c == '_')
                {
                    words.Append(' ');
                    continue;
                }

                if (i > 0 && char.IsUpper(c) && char.IsLower(name[i - 1]))
                {
                    words.Append(' ');
                }

                words.Append(words.Length == 0 ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c));
            }

            return words.ToString();
        }
    }
}

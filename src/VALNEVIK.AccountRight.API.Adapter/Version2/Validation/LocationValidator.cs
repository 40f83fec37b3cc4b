/*
 * Location checks for document lines, each returning an empty sequence or one ValidationResult
 * built by Error.CreateAPIError with status "400" and a message naming Lines[index].Location.
 * Lookup-based checks force the lazy lookup only after deciding a location is specified. The two
 * Wrapper methods take the same parameters as the lookup-based checks but ignore the lookup.
 * Messages always use the name GeneralJournalLine.Location, which is just "Location", whatever the
 * line type.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public static class LocationValidator
    {
        public static IEnumerable<ValidationResult> ValidateLocationIfSpecified(
            LocationLink location,
            Lazy<IDictionary<Guid, ILocationLookup>> lookup,
            int index,
            string fullPath)
        {
            // A null link or an empty UID counts as unspecified and returns before the lookup is
            // built.
            if (location == null || location.UID == default(Guid))
            {
                return Enumerable.Empty<ValidationResult>();
            }


            // For index 3, an unknown UID produces "Lines[3].Location is not a valid location".
            if (!lookup.Value.ContainsKey(location.UID))
            {
                var validationErrors = Error.CreateAPIError(ValidationErrorCodes.XBRLValueNotInExpectedDomain,
                    ValidationErrorCodes.XBRLValueNotInExpectedDomain.ToString(),
                    entityIdentifier: fullPath,
                    message: string.Format("Lines[{0}].{1} is not a valid location", index, nameof(GeneralJournalLine.Location)),
                    severity: Severity.Auto,
                    debugDetails: ValidationErrorCodes.XBRLValueNotInExpectedDomain.ToString(),
                    errorCode: "400");
                return new[] { new ValidationResult(validationErrors) };
            }

            // Reached only for known UIDs, so the indexer finds an entry; a location that is not
            // visible is treated as inactive.
            if (!lookup.Value[location.UID].IsVisible)
            {
                var validationErrors = Error.CreateAPIError(ValidationErrorCodes.InactiveLocationUsed,
                    ValidationErrorCodes.InactiveLocationUsed.ToString(),
                    entityIdentifier: fullPath,
                    message: string.Format("Inactive location cannot be used at Lines[{0}].{1}", index, nameof(GeneralJournalLine.Location)),
                    severity: Severity.Auto,
                    debugDetails: ValidationErrorCodes.InactiveLocationUsed.ToString(),
                    errorCode: "400");
                return new[] { new ValidationResult(validationErrors) };
            }

            return Enumerable.Empty<ValidationResult>();
        }

        public static IEnumerable<ValidationResult> ValidateSaleLocationIfSpecified(
            LocationLink location,
            Lazy<IDictionary<Guid, ILocationLookup>> lookup,
            int index,
            string fullPath)
        {
            if (location == null || location.UID == default(Guid))
            {
                return Enumerable.Empty<ValidationResult>();
            }

            // An unknown UID passes here; ValidateLocationIfSpecified is the check that reports
            // it.
            if (lookup.Value.ContainsKey(location.UID))
            {
                // The location exists but has CanSell false, so the sale is rejected.
                if (!lookup.Value[location.UID].CanSell)
                {
                    var validationErrors = Error.CreateAPIError(ValidationErrorCodes.LocationCannotSell,
                        ValidationErrorCodes.LocationCannotSell.ToString(),
                        entityIdentifier: fullPath,
                        message: $"Items cannot be sold or shipped from this location: Lines[{index}].Location",
                        severity: Severity.Auto,
                        debugDetails: ValidationErrorCodes.LocationCannotSell.ToString(),
                        errorCode: "400");
                    return new[] { new ValidationResult(validationErrors) };
                }
            }

            return Enumerable.Empty<ValidationResult>();
        }

        public static IEnumerable<ValidationResult> ValidateLocationIsRequiredWrapper(
            LocationLink location,
            Lazy<IDictionary<Guid, ILocationLookup>> lookup,
            int index,
            string fullPath)
        {
            // The lookup argument is not used; requiredness depends only on the link itself.
            return ValidateLocationIsRequired(location, index, fullPath);
        }

        public static IEnumerable<ValidationResult> ValidateLocationIsRequired(
            LocationLink location,
            int index,
            string fullPath)
        {
            var errorCode = ValidationErrorCodes.RequiredField;
            // An empty UID counts as missing, the same as null.
            if (location == null || location.UID == default(Guid))
            {
                var validationErrors = Error.CreateAPIError(errorCode,
                    errorCode.ToString(),
                    entityIdentifier: fullPath,
                    message: $"Lines[{index}].{nameof(GeneralJournalLine.Location)} must be specified for inventoried item",
                    severity: Severity.Auto,
                    debugDetails: errorCode.ToString(),
                    errorCode: "400");

                return new[] { new ValidationResult(validationErrors) };
            }

            return Enumerable.Empty<ValidationResult>();
        }

        public static IEnumerable<ValidationResult> ValidateLocationMustNotBeSpecifiedForNonInventoriedItemWrapper(
            LocationLink location,
            Lazy<IDictionary<Guid, ILocationLookup>> lookup,
            int index,
            string fullPath)
        {
            // The lookup argument is not used.
            return ValidateLocationMustNotBeSpecifiedForNonInventoriedItem(location, index, fullPath);
        }

        public static IEnumerable<ValidationResult> ValidateLocationMustNotBeSpecifiedForNonInventoriedItem(
            LocationLink location,
            int index,
            string fullPath)
        {
            var errorCode = ValidationErrorCodes.LocationNotAllowedAtNonInventoried;
            // Any non-null link fails, even one with an empty UID, unlike the other checks, which
            // treat that as unspecified.
            if (location != null)
            {
                var validationErrors = Error.CreateAPIError(errorCode,
                    errorCode.ToString(),
                    entityIdentifier: fullPath,
                    message: $"Lines[{index}].{nameof(GeneralJournalLine.Location)} must not be specified for non-inventoried item",
                    severity: Severity.Auto,
                    debugDetails: errorCode.ToString(),
                    errorCode: "400");

                return new[] { new ValidationResult(validationErrors) };
            }

            return Enumerable.Empty<ValidationResult>();
        }
    }
}

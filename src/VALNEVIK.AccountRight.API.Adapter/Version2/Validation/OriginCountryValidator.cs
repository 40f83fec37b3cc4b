using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    /// <summary>
    /// Validates origin country input.
    /// Uses Huxley.Core's centralized CountryResourceHelper for valid country names.
    /// </summary>
    public static class OriginCountryValidator
    {
        /// <summary>
        /// Returns validation result only when origin country is specified and not a valid country.
        /// When not specified, returns no errors (no origin country set).
        /// </summary>
        public static IEnumerable<ValidationResult> Validate(string originCountry, bool originCountrySpecified, string fullPath)
        {
            // Specified but blank counts the same as unspecified: no error.
            if (!originCountrySpecified || string.IsNullOrWhiteSpace(originCountry))
            {
                return Enumerable.Empty<ValidationResult>();
            }

            // Only exact names are accepted here. Country codes that NormalizeForApiResponse would
            // resolve are still reported as invalid.
            if (TryGetCanonicalCountryName(originCountry, out _))
            {
                return Enumerable.Empty<ValidationResult>();
            }

            return new[]
            {
                new ValidationResult(
                    ValidationErrorCodes.InvalidOriginCountry,
                    fullPath)
            };
        }

        /// <summary>
        /// Validates and returns the canonical country name if valid.
        /// Uses case-insensitive comparison against Huxley.Core.Utilities.CountryResourceHelper.ValidCountryNames.
        /// </summary>
        public static bool TryGetCanonicalCountryName(string originCountry, out string canonicalName)
        {
            // canonicalName is null on every false return.
            canonicalName = null;

            if (string.IsNullOrWhiteSpace(originCountry))
            {
                return false;
            }

            // Trimming lets surrounding whitespace pass. The returned value is the list's
            // spelling, so if the list holds "Australia", the input " australia " yields
            // "Australia".
            var trimmed = originCountry.Trim();
            // Linear scan in which the first case-insensitive match wins.
            canonicalName = Huxley.Core.Utilities.CountryResourceHelper.ValidCountryNames
                .FirstOrDefault(name => string.Equals(name, trimmed, StringComparison.OrdinalIgnoreCase));

            return canonicalName != null;
        }

        /// <summary>
        /// Normalizes an origin country for API response. Uses the centralized Huxley CountryResourceHelper.
        /// Returns canonical country name, resolves a country code via CountryResourceHelper, or echoes as-is for API backward compatibility.
        /// </summary>
        public static string NormalizeForApiResponse(string originCountry)
        {
            // Blank input becomes null, not an empty string.
            if (string.IsNullOrWhiteSpace(originCountry))
            {
                return null;
            }

            // 1. Try to find valid canonical name (case-insensitive)
            if (TryGetCanonicalCountryName(originCountry, out string canonicalName))
            {
                return canonicalName;
            }

            // 2. Try to resolve as a country code via Huxley CountryResourceHelper
            if (TryGetCanonicalCountryName(Huxley.Core.Utilities.CountryResourceHelper.GetCountryName(originCountry), out canonicalName))
            {
                return canonicalName;
            }

            // 3. Keep user-provided value as-is (backward compatibility).
            return originCountry.Trim();
        }
    }
}

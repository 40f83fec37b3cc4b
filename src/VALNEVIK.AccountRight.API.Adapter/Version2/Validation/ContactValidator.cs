/*
 * Checks that a card or contact link resolves to a known card, first by UID and then by display ID
 * when the UID is empty. The overloads all lead to the four-argument CardLink method. Along the
 * way, dictionaries become presence checks, and where no display-ID source is given, one that
 * never matches is supplied. Errors from lookups that throw ValidationException are returned as
 * results instead of propagating.
 */
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    using Common.DTOs;

    public partial class ContactValidator
    {
        public static IEnumerable<Core.Base.ValidationResult> ValidateNonNullCardExists(
            ContactLink link, Lazy<IDictionary<Guid, CardDetailsDto>> lookupUid, string fullPath)
        {
            // An empty display-ID dictionary is passed in, so a link with an empty UID can never
            // be resolved through this overload.
            return ValidateNonNullCardExists(
                link,
                lookupUid,
                new Lazy<IDictionary<string, CardDetailsDto>>(() => new Dictionary<string, CardDetailsDto>()),
                fullPath);
        }

        public static IEnumerable<Core.Base.ValidationResult> ValidateNonNullCardExists(
            ContactLink link,
            Lazy<IDictionary<Guid, CardDetailsDto>> lookupUid,
            Lazy<IDictionary<string, CardDetailsDto>> lookupId,
            string fullPath)
        {
            return ValidateNonNullCardExists(
                link,
                guid => lookupUid.Value.ContainsKey(guid) ? 1 : (int?)null,
                displayId => lookupId.Value.ContainsKey(displayId ?? string.Empty) ? 1 : (int?)null,
                fullPath);
        }

        public static IEnumerable<Core.Base.ValidationResult> ValidateNonNullCardExists(
            CardLink link, Func<Guid, int?> getCardId, string fullPath)
        {
            // The display-ID function always returns null, so a link whose UID is Guid.Empty is
            // always reported missing.
            return ValidateNonNullCardExists(link, getCardId, s => null, fullPath);
        }

        /// <summary>
        /// At this point we don't know whether user will use DisplayID or UID, so we need to check
        /// existence of both
        /// </summary>
        public static IEnumerable<Core.Base.ValidationResult> ValidateNonNullCardExists(
            CardLink link, Func<Guid, int?> getCardIdByUid, Func<string, int?> getCardIdByDisplayId, string fullPath)
        {
            // The suffix applies to every error this method returns, including UID failures and
            // rewritten exception results. Example: a fullPath of "Card" becomes "Card/DisplayID".
            fullPath += "/DisplayID";
            try
            {
                if (link != null)
                {
                    int? cardID = getCardIdByUid(link.UID);
                    if (cardID == null)
                    {
                        // The display ID is consulted only when the UID is empty. A non-empty UID
                        // that is unknown fails even if the display ID would match.
                        if (link.UID == Guid.Empty)
                        {
                            cardID = getCardIdByDisplayId(link.DisplayID);
                            if (cardID != null)
                            {
                                return Enumerable.Empty<Core.Base.ValidationResult>();
                            }
                        }

                        return new[]
                                                  {
                                                      new Core.Base.ValidationResult(ValidationErrorCodes.AssociatedEntityNotFound, fullPath, Severity.Error)
                                                  };
                    }
                }
                return Enumerable.Empty<Core.Base.ValidationResult>();
            }
            catch (ValidationException ve)
            {
                // The results are materialised with ToList so that the severity and details
                // changes land on the same result objects that are returned.
                var errors = ve.ValidationResults.ToList();
                foreach (var result in errors)
                {
                    result.Error.Severity = Severity.Error;
                    result.Error.AdditionalDetails = fullPath;
                }
                return errors;
            }
        }

    }
}

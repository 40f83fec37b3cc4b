/*
 * Checks that bill and purchase links resolve to ids through lookups the caller supplies. It also
 * checks that a payment's supplier card matches the card recorded on the linked bill. Each method
 * is an iterator that yields at most one error, and the lookups run only when the results are
 * enumerated.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Core.Base;


namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class BillValidator
    {
        public static IEnumerable<Core.Base.ValidationResult> NonNullBillExists(
            BillLink link, Func<Guid, int?> getBillId, string fullPath)
        {
            if (link != null)
            {
                if (!getBillId(link.UID).HasValue)
                    yield return new Core.Base.ValidationResult(ValidationErrorCodes.AssociatedEntityNotFound, fullPath,
                                               Severity.Error);
            }
            else
                yield break;
        }

        /// <summary>
        /// Applies the same rule as NonNullBillExists to purchase links: a null link yields
        /// nothing, and a missing id yields one error.
        /// </summary>
        public static IEnumerable<Core.Base.ValidationResult> NonNullPurchaseExists(
            PurchaseLink link, Func<Guid, int?> getPurchaseId, string fullPath)
        {
            if (link != null)
            {
                if (!getPurchaseId(link.UID).HasValue)
                    yield return new Core.Base.ValidationResult(ValidationErrorCodes.AssociatedEntityNotFound, fullPath,
                                               Severity.Error);
            }
            else
                yield break;
        }

        /// <summary>
        /// When no supplier card id is given, the check is skipped. Otherwise billLink must be
        /// non-null, because its UID is read directly. A card that cannot be found for the bill
        /// counts as a mismatch. Example: supplierCardId 12 against a bill card with RecordId 15
        /// yields one error, carrying the caller's errorMessage and fullPath as details.
        /// </summary>
        public static IEnumerable<Core.Base.ValidationResult> NonNullContactMatchBillContact(
            int? supplierCardId, BillLink billLink, Func<Guid, CardLinkDto> getCardByBusinessEventUid, string fullPath, string errorMessage)
        {
            if (supplierCardId.HasValue)
            {
                var billSupplierCardDto = getCardByBusinessEventUid(billLink.UID);
                if (billSupplierCardDto == null || supplierCardId != billSupplierCardDto.RecordId)
                    yield return
                        ValidationErrorCodes.PaymentReceivedWithDifferentSupplierCardWouldBeAppliedToBill.AsError()
                                            .WithMessage(errorMessage)
                                            .AndDetails(fullPath)
                                            .WithSeverity(Severity.Error)
                                            .AsResult();

            }
        }
    }
}

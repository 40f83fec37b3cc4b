/*
 * Static checks on invoice-related input, each yielding either nothing or one ValidationResult:
 * whether a linked invoice or sale resolves to a record id, whether a contact's card id matches
 * the card behind an invoice, and whether a sale order's customer and layout agree with the
 * invoice. Lookups come in as delegates, so the caller owns data access and these methods only
 * compare. Every method is an iterator, so no delegate runs until the caller enumerates the
 * result.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class InvoiceValidator
    {
        /// <summary>
        /// A null link counts as absent and passes. Otherwise getInvoiceId must map the link's UID
        /// to a record id, and a null id yields LinkNotFound at fullPath.
        /// </summary>
        public static IEnumerable<ValidationResult> NonNullInvoiceExists(InvoiceLink link, Func<Guid, int?> getInvoiceId, string fullPath)
        {
            if (link != null)
            {
                if (getInvoiceId(link.UID) == null)
                {
                    yield return new ValidationResult(
                        ValidationErrorCodes.LinkNotFound,
                        fullPath);
                }
            }
        }

        /// <summary>
        /// Same rule as NonNullInvoiceExists, applied to a sale link through getSaleId.
        /// </summary>
        public static IEnumerable<ValidationResult> NonNullSaleExists(SaleLink link, Func<Guid, int?> getSaleId, string fullPath)
        {
            if (link != null)
            {
                if (getSaleId(link.UID) == null)
                {
                    yield return new ValidationResult(
                        ValidationErrorCodes.LinkNotFound,
                        fullPath);
                }
            }
        }

        /// <summary>
        /// Check credit settlement Sale customer matches the invoice customer
        /// </summary>
        /// <param name="customerLink">Credit settlement customer link</param>
        /// <param name="invoiceLink">Invoice link</param>
        /// <param name="getCardByBusinessEventUid">Gets the card of the invoice</param>
        /// <param name="cardId">Card id to compare with the invoice card</param>
        /// <param name="fullPath">Path of credit settlement property</param>
        public static IEnumerable<ValidationResult> NonNullContactMatchInvoiceContact(
            CustomerLink customerLink,
            InvoiceLink invoiceLink,
            Func<Guid, Common.DTOs.CardLinkDto> getCardByBusinessEventUid,
            int? cardId,
            string fullPath)
        {
            // Without a customer link there is nothing to compare, so the sequence ends empty and
            // the card lookup never runs.
            if (customerLink != null)
            {
                var msgMismatchedApplicationCustomer =
                    "Customer on credit settlement must match customer on Invoice";

                // If no card is found for the invoice UID, control falls through to the mismatch
                // error rather than passing.
                var invoiceCardLinkDto = getCardByBusinessEventUid(invoiceLink.UID);
                if (invoiceCardLinkDto != null)
                {
                    // Example: a cardId of 5 against a card with RecordId 5 ends the sequence with
                    // no results, while a cardId of 6 yields the mismatch error.
                    if (cardId == invoiceCardLinkDto.RecordId)
                    {
                        yield break;
                    }
                }

                yield return ValidationErrorCodes.MismatchedApplicationCustomer
                    .AsError()
                    .WithMessage(msgMismatchedApplicationCustomer)
                    .AndDetails(fullPath)
                    .WithSeverity(Severity.Error)
                    .AsResult();
            }
        }

        /// <summary>
        /// Overload without a customer link. It always runs the card comparison and reports a
        /// mismatch with the caller's errorMessage, still under the MismatchedApplicationCustomer
        /// code.
        /// </summary>
        public static IEnumerable<ValidationResult> NonNullContactMatchInvoiceContact(
            InvoiceLink invoiceLink,
            Func<Guid, Common.DTOs.CardLinkDto> getCardByBusinessEventUid,
            int? cardId,
            string fullPath,
            string errorMessage)
        {
            var msgMismatchedCustomer = errorMessage;

            var invoiceCardLinkDto = getCardByBusinessEventUid(invoiceLink.UID);
            if (invoiceCardLinkDto != null)
            {
                if (cardId == invoiceCardLinkDto.RecordId)
                {
                    yield break;
                }
            }

            yield return ValidationErrorCodes.MismatchedApplicationCustomer
                .AsError()
                .WithMessage(msgMismatchedCustomer)
                .AndDetails(fullPath)
                .WithSeverity(Severity.Error)
                .AsResult();
        }

        /// <summary>
        /// Compares customer UIDs only when Maybe reports a mismatch. Its fallback argument is
        /// false, so a false result yields nothing. Example: an order for customer A and an invoice
        /// for customer B give one error, placed at the invoice's Order.UID path.
        /// </summary>
        public static IEnumerable<ValidationResult>
            ValidateOrderAndInvoiceCustomerMatches<TInvoice, TInvoiceLine>(TInvoice invoice,
                Common.DTOs.SaleOrderDto saleOrderDto)
            where TInvoice : InvoiceWithLines<TInvoiceLine>
            where TInvoiceLine : InvoiceLine, new()
        {
            // Check the correct contact is selected
            if (saleOrderDto
                .Maybe(t => t.Customer.UID != invoice.Customer.UID, false))
            {
                yield return new ValidationResult(ValidationErrorCodes.MismatchedApplicationCustomer,
                    JSonPath.PathFor<TInvoice, Guid>(r => r.Order.UID),
                    details: "Customer on source invoice must match customer on Order/Invoice");
            }
        }

        /// <summary>
        /// The order's layout falls back to Service when it has no value. It is then mapped to an
        /// order layout type and from that to an invoice layout type before being compared with
        /// invoiceType. So an order with no layout must match whatever Service maps to.
        /// </summary>
        public static IEnumerable<ValidationResult> ValidateOrderAndInvoiceLayoutMatches<TInvoice, TInvoiceLine>(
            Common.DTOs.SaleOrderDto saleOrderDto, InvoiceLayoutType invoiceType)
            where TInvoice : InvoiceWithLines<TInvoiceLine>
            where TInvoiceLine : InvoiceLine, new()
        {
            if (saleOrderDto
                .Maybe(t => (t.LayoutValue.GetValueOrDefault(Huxley.API.Enums.LayoutType.Service)).MapToOrderLayoutType().MapToInvoiceLayoutType() != invoiceType,
                    false))
            {
                // TInvoice is used only to build the error path. The layout check itself reads no
                // invoice.
                yield return new ValidationResult(ValidationErrorCodes.InvoiceLayoutTypeMismatchExpected,
                    JSonPath.PathFor<TInvoice, Guid>(r => r.Order.UID),
                    details: "Order and Invoice should be of the same layout type");
            }
        }
    }
}

/*
 * Validates a credit settlement, in which credit from one invoice is applied to lines that are
 * invoices or order deposits. Checks on the whole settlement cover the deposits linked account, a
 * non-zero total, enough credit on the source invoice, its credit status and foreign currency.
 * Checks on each line cover the line type, invoice status, converted orders and foreign sales.
 * Each method is an iterator that yields at most one error, so balance and order lookups run only
 * when the results are enumerated. Facts about accounts and currency come from
 * CreditSettlementDataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;


namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class CreditSettlementValidator
    {
        public static IEnumerable<Core.Base.ValidationResult> WhenOrdersThenDepositCollectedLinkedAccountIsSet(
            CreditSettlementDataContext context, CreditSettlement creditSettlement)
        {
            // Lines is enumerated directly, so it must be non-null here. Any Deposits line
            // requires the deposits collected linked account. The resulting error has an empty
            // path and a fixed message.
            if (creditSettlement.Lines.Any(t => t.Type == CreditSettlementLineType.Deposits))
            {
                if (!context.IsDespositsCollectedLinkedAccountSet())
                    yield return
                        new Core.Base.ValidationResult(ValidationErrorCodes.CollectedDepositsNotSet, string.Empty, Severity.Error,
                                      "Deposits collected linked account must be set to apply payments on orders");
            }
        }

        public static IEnumerable<Core.Base.ValidationResult> LineTypeIsSupported(CreditSettlementLine line, string fullPath)
        {
            if (line != null)
            {
                // Every line type other than Invoice and Deposits is rejected under the
                // purged-document error code. A null line yields nothing.
                if (line.Type != CreditSettlementLineType.Invoice && line.Type != CreditSettlementLineType.Deposits)
                    yield return
                        ValidationErrorCodes.ApplyingPurgedDocumentIsNotSupported.AsError()
                            .WithMessage("Credit Settlement does not support settlement using Purged")
                            .AndDetails(fullPath)
                            .WithSeverity(Severity.Error)
                            .AsResult();
            }
        }

        public static IEnumerable<Core.Base.ValidationResult> TotalAppliedAmountMustGreaterThanZero(
            CreditSettlement cs,
            string fullPath)
        {
            // Compares the sum of AmountApplied across all lines with zero, passing false to Maybe
            // as the fallback. Example: lines of 40 and -40 sum to zero and give
            // CreditSettlmentTotalIsZero.
            if (cs
                  .Maybe(t => t.Lines)
                  .Maybe(t => t.Sum(line => line.AmountApplied) == decimal.Zero, false))
            {
                yield return new Core.Base.ValidationResult(ValidationErrorCodes.CreditSettlmentTotalIsZero, fullPath, Severity.Error);
            }
        }

        public static IEnumerable<Core.Base.ValidationResult> SufficientInvoiceAmountToSettleTotalAppliedAmount(
            CreditSettlement cs,
            Func<Guid, decimal?> getInvoiceBalance,
            string fullPath)
        {
            // The source balance is taken as an absolute value because a source in credit has a
            // negative balance (see SourceBillIsInCreditStatus). A null balance counts as zero, so
            // any positive total then fails. Example: amounts of 70 and 50 sum to 120, which is
            // above |-100|, so one error is yielded.
            if (cs
                 .Maybe(t => t.Lines)
                 .Maybe(t => t.Sum(line => line.AmountApplied) > Math.Abs(getInvoiceBalance(cs.CreditFromInvoice.UID).GetValueOrDefault()), false))
            {
                yield return
                    ValidationErrorCodes.CreditSettlementAmountAppliedIsGreaterThanCreditOfSourceDocument.AsError()
                        .WithMessage("Amount applied must be less than or equal to Credit available on Invoice")
                        .AndDetails(fullPath)
                        .WithSeverity(Severity.Error)
                        .AsResult();
            }
        }

        public static IEnumerable<Core.Base.ValidationResult> SourceBillIsInCreditStatus(
            CreditSettlement cs,
            Func<Guid, decimal?> getBillBalance,
            string fullPath)
        {
            // getBillBalance is called with the CreditFromInvoice UID. A balance of zero or more
            // is not credit status, and neither is a null balance, which reads as zero. Example:
            // -30 passes, 0 fails.
            if (getBillBalance(cs.CreditFromInvoice.UID).GetValueOrDefault() >= decimal.Zero)
            {
                yield return
                    ValidationErrorCodes.CreditSettlementInvoiceNotInOpenStatus.AsError()
                        .WithMessage("Credit from Invoice must be in credit status")
                        .AndDetails(fullPath)
                        .WithSeverity(Severity.Error)
                        .AsResult();
            }
        }

        public static IEnumerable<Core.Base.ValidationResult> InvoiceStatusIsOpenOrClosed(
            CreditSettlementLine line,
            Func<Guid, decimal?> getInvoiceBalance,
            string fullPath)
        {
            if (line != null)
            {
                // Only Invoice lines are checked. A negative balance marks a credit rather than an
                // open or closed invoice. A null balance reads as zero and passes.
                if (line.Type == CreditSettlementLineType.Invoice)
                {
                    if (getInvoiceBalance(line.Sale.UID).GetValueOrDefault() < decimal.Zero)
                    {
                        yield return
                            ValidationErrorCodes.CreditSettlementInvoiceNotInOpenStatus.AsError()
                                .WithMessage("Invoice must be in open or closed status")
                                .AndDetails(fullPath)
                                .WithSeverity(Severity.Error)
                                .AsResult();
                    }
                }
            }
        }

        public static IEnumerable<Core.Base.ValidationResult> OrderIsNotConvertedToInvoice(
            CreditSettlementLine line, Func<Guid, Common.DTOs.SaleOrderDto> getSaleOrderDto, string fullPath)
        {
            // The Maybe steps go from the line to its Sale, then to the sale order found for that
            // UID, then to its status, with false as the fallback. Only a status of
            // ConvertedToInvoice produces an error.
            if (line.Maybe(t => t.Sale)
                       .Maybe(t => getSaleOrderDto(t.UID))
                       .Maybe(t => t.Status == SaleOrderStatus.ConvertedToInvoice, false))
            {
                yield return
                    ValidationErrorCodes.CreditSettlementCanNotBeAppliedOnConvertedOrders.AsError()
                        .WithMessage("Cannot apply credit settlement on order with 'status: ConvertedToInvoice'")
                        .AndDetails(fullPath)
                        .WithSeverity(Severity.Error)
                        .AsResult();
            }
        }


        public static IEnumerable<Core.Base.ValidationResult> CreditSettlementIsNotForeign(
            CreditSettlementDataContext context,
            string fullPath)
        {
            if (context.IsForeignBusinessEvent())
            {
                var foreignSaleValidationError = ValidationErrorCodes.VendorCurrencyNotSetForForeignSale;
                // The error is built with CreateError, passing the numeric code, its message, the
                // path, the code as text and "400". SaleIsNotForeign builds the same error for
                // each line.
                yield return new Core.Base.ValidationResult
                    (Core.Base.Error.CreateError(
                        (int)foreignSaleValidationError,
                        null,
                        foreignSaleValidationError.ToMessage(null),
                        fullPath,
                        Severity.Error,
                        ((int)foreignSaleValidationError).ToString(),
                        "400"
                    )
                );
            }
        }

        public static IEnumerable<Core.Base.ValidationResult> SaleIsNotForeign(
            CreditSettlementLine line,
            CreditSettlementDataContext context,
            string fullPath)
        {
            // Whether the line's sale is foreign is decided by the context. A foreign sale gets
            // the same VendorCurrencyNotSetForForeignSale error as CreditSettlementIsNotForeign.
            if (context.IsForeignSale(line))
            {
                var foreignSaleValidationError = ValidationErrorCodes.VendorCurrencyNotSetForForeignSale;
                yield return new Core.Base.ValidationResult
                    (Core.Base.Error.CreateError(
                        (int)foreignSaleValidationError,
                        null,
                        foreignSaleValidationError.ToMessage(null),
                        fullPath,
                        Severity.Error,
                        ((int)foreignSaleValidationError).ToString(),
                        "400"
                    )
                );
            }
        }
    }
}

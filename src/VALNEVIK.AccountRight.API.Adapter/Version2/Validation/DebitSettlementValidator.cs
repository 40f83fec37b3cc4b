/*
 * Checks a debit settlement and its lines against rules on line type, total amount applied, the
 * balance of the bill being debited from, the balances of bills on lines, and foreign currency.
 * Balances and foreign status come from delegates the caller passes in, keyed by UID, so the
 * methods share no state and can run in any order. Each public method yields at most one error.
 * Each is an iterator, so nothing is evaluated until the caller enumerates the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using VALNEVIK.AccountRight.API.Adapter.Common;
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class DebitSettlementValidator
    {
        /// <summary>
        /// A null line yields nothing. A line of any type other than Bill or Order yields one
        /// UnsupportedSettlementType error.
        /// </summary>
        public static IEnumerable<ValidationResult> LineTypeIsBillOrOrder(DebitSettlementLine line, string fullPath)
        {
            if (line is not null && line.Type != DebitSettlementLineType.Bill && line.Type != DebitSettlementLineType.Order)
            {
                yield return ValidationErrorCodes.UnsupportedSettlementType
                    .AsError().WithMessage(
                        "Debit Settlement does not support settlement using Purged")
                    .AndDetails(fullPath).WithSeverity(Severity.Error).AsResult();
            }
        }

        /// <summary>
        /// AmountApplied is summed across all lines through Maybe. For example, lines of 50 and -50
        /// sum to 0 and give an error, while 50 and -20 sum to 30 and pass.
        /// </summary>
        public static IEnumerable<ValidationResult> NonZeroTotalAmountApplied(DebitSettlement cs, string fullPath)
        {
            if (cs.Maybe(t => t.Lines).Maybe(t => t.Sum(line => line.AmountApplied) == 0))
            {
                yield return ValidationErrorCodes.InvalidAmountApplied
                    .AsError().WithMessage(
                        "Total Amount Applied must be a non-zero number")
                    .AndDetails(fullPath).WithSeverity(Severity.Error).AsResult();
            }
        }

        /// <summary>
        /// The summed amount applied is compared with the absolute balance of the debit-from bill,
        /// and a null balance counts as 0. For example, lines totalling 10 against a balance of -8
        /// compare 10 &gt; 8 and give an error. DebitFromBill is dereferenced to build the delegate
        /// argument.
        /// </summary>
        public static IEnumerable<ValidationResult> SufficientBillAmountToSettleTotalAppliedAmount(DebitSettlement cs,
            Func<Guid, decimal?> getBillBalance, string fullPath)
        {
            if (cs.Maybe(t => t.Lines)
                .Maybe(t => t.Sum(line => line.AmountApplied) > Math.Abs(getBillBalance(cs.DebitFromBill.UID) ?? 0)))

            {
                yield return ValidationErrorCodes.CannotApplyMoreThanBillAmount
                    .AsError().WithMessage(
                        "Amount applied must be less than or equal to debit available on Bill")
                    .AndDetails(fullPath).WithSeverity(Severity.Error).AsResult();
            }
        }

        public static IEnumerable<ValidationResult> SourceBillIsInDebitStatus(DebitSettlement cs,
            Func<Guid, decimal?> getBillBalance, string fullPath)
        {
            // A null balance reads as 0 and fails, so only a strictly negative balance passes. For
            // example, -120 passes and 0 fails.
            if (getBillBalance(cs.DebitFromBill.UID).GetValueOrDefault() >= 0)
            {
                yield return ValidationErrorCodes.BillBalanceLessThanZero
                    .AsError().WithMessage("Debit from Bill must be in Debit status")
                    .AndDetails(fullPath).WithSeverity(Severity.Error).AsResult();
            }
        }

        public static IEnumerable<ValidationResult> BillStatusIsOpenOrClosed(DebitSettlementLine line,
            Func<Guid, decimal?> getBillBalance, string fullPath)
        {
            // Only Bill lines are checked here, so Order lines and null lines yield nothing.
            if (line is {Type: DebitSettlementLineType.Bill})
            {
                // This is a lifted comparison: a null balance compares false with 0, so a bill
                // with no known balance passes, unlike the GetValueOrDefault check on the source
                // bill.
                if (getBillBalance(line.Purchase.UID) < 0)
                {
                    yield return ValidationErrorCodes.BillBalanceLessThanZero
                        .AsError().WithMessage("Bill must be in Open or Closed status")
                        .AndDetails(fullPath).WithSeverity(Severity.Error).AsResult();
                }
            }
        }

        public static IEnumerable<ValidationResult> ForeignDebitNote(DebitSettlement ds, Func<Guid, bool> isForeignDebitNote, string fullPath)
        {
            if (isForeignDebitNote(ds.DebitFromBill.UID))
            {
                yield return ForeignDebitSettlementError(fullPath);
            }
        }

        public static IEnumerable<ValidationResult> ForeignPurchaseLine(DebitSettlementLine line, Func<Guid, DebitSettlementLineType, bool> isForeignPurchase, string fullPath)
        {
            // The line type is passed along with the UID so the delegate can tell which kind of
            // purchase the UID refers to.
            if (isForeignPurchase(line.Purchase.UID, line.Type))
            {
                yield return ForeignDebitSettlementError(fullPath);
            }
        }

        /// <summary>
        /// Both foreign-currency checks share this error. The code is passed as a number and again
        /// as a string, with HTTP 400 as the status string.
        /// </summary>
        private static ValidationResult ForeignDebitSettlementError(string fullPath)
        {
            return Error
                .CreateError(70018, "CannotCreateForeignDebitSettlement", "Cannot create a debit settlement with a foreign currency applied", fullPath, Severity.Error, 70018.ToString(), ((int)HttpStatusCode.BadRequest).ToString())
                .AsResult();
        }
    }
}

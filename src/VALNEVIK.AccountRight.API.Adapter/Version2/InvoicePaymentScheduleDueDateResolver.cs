using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Resolves the Terms.DueDate of an Invoice from its PaymentSchedules.
    ///
    /// This resolver keeps Terms.DueDate on the API Invoice consistent with
    /// the PaymentSchedule as the authoritative source.
    /// </summary>
    internal static class InvoicePaymentScheduleDueDateResolver
    {
        /// <summary>
        /// Overrides Terms.DueDate with the effective due date from PaymentSchedules.
        /// No-op if the invoice has no Terms or no schedules carry a due date.
        /// </summary>
        public static void Apply(Invoice invoice)
        {
            // PaymentSchedules may be null. Schedules without a DueDate are dropped before
            // resolving.
            var schedulesWithDueDate = invoice.PaymentSchedules?
                .Where(ps => ps.DueDate.HasValue)
                .ToList();

            // When nothing qualifies, Terms is left untouched, so any existing DueDate survives.
            if (schedulesWithDueDate == null || schedulesWithDueDate.Count == 0 || invoice.Terms == null)
                return;

            // Resolve returns null when no schedule is Pending, PartPayment or Paid, and in that
            // case Terms.DueDate is cleared.
            invoice.Terms.DueDate = Resolve(schedulesWithDueDate);
        }

        /// <summary>
        /// Selects the effective due date from a collection of schedules:
        ///   1. Active schedule (Pending / PartPayment) with the lowest InstallmentNumber.
        ///   2. Fully-Paid schedule with the highest InstallmentNumber (last fallback).
        /// Returns null if no schedule with a non-null DueDate is supplied.
        /// </summary>
        public static DateTime? Resolve(IEnumerable<InvoicePaymentSchedule> schedulesWithDueDate)
        {
            // For example, from Paid #1 (Jan), PartPayment #2 (Feb) and Pending #3 (Mar), #2 gives
            // Feb. The ordering is stable, so with equal installment numbers the earlier input
            // wins.
            var active = schedulesWithDueDate
                .Where(ps => ps.Status == InvoicePaymentScheduleStatus.Pending
                          || ps.Status == InvoicePaymentScheduleStatus.PartPayment)
                .OrderBy(ps => ps.InstallmentNumber)
                .FirstOrDefault();

            if (active != null)
                return active.DueDate;

            // Only reached when nothing is active. From Paid #1 (Jan) and Paid #2 (Feb), this
            // gives Feb; schedules with other statuses are ignored.
            var lastPaid = schedulesWithDueDate
                .Where(ps => ps.Status == InvoicePaymentScheduleStatus.Paid)
                .OrderByDescending(ps => ps.InstallmentNumber)
                .FirstOrDefault();

            return lastPaid?.DueDate;
        }
    }
}

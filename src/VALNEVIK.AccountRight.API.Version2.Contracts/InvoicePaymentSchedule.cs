/*
 * Describes one instalment: its number and payment type, the amount receivable and the amount
 * received so far, a due date that may be absent, and its state.
 */
using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An instalment of an invoice's payment schedule.
    /// </summary>
    public class InvoicePaymentSchedule
    {
        public int InstallmentNumber { get; set; }

        public string Description { get; set; }

        public InvoicePaymentScheduleType PaymentType { get; set; }

        public decimal ReceivableAmount { get; set; }

        public decimal ReceivedAmount { get; set; }

        public DateTime? DueDate { get; set; }

        public InvoicePaymentScheduleStatus Status { get; set; }
    }
}

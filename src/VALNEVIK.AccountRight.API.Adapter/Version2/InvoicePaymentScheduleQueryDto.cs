/*
 * Flat query row for one payment schedule installment of an invoice, linked to it by
 * InvoiceRecordId; status and payment type stay raw integers.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InvoicePaymentScheduleQueryDto
    {
        public int InvoiceRecordId { get; set; }
        public string Description { get; set; }
        public DateTime? DueDate { get; set; }
        public int InstallmentNumber { get; set; }
        public int PaymentType { get; set; }
        public decimal ReceivableAmount { get; set; }
        public decimal ReceivedAmount { get; set; }
        public int Status { get; set; }
    }
}

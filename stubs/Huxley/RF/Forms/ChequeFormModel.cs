// Stand-in for the form data model of Huxley's cheque form (VALNEVIK.Huxley.RF.Data.Models): a spend money
// transaction (cash payment) as printed on a cheque: its number, date, payee, memo and amount.
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Base;

namespace VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Banking
{
    public class ChequeFormModel : FormBaseModel, IUidable
    {
        /// <summary>The payment's UID.</summary>
        public Guid Uid { get; set; }

        public int RecordId { get; set; }

        /// <summary>The cheque (payment) number.</summary>
        public string Number { get; set; }

        public DateTime? Date { get; set; }

        public string PayeeName { get; set; }

        /// <summary>The payee's address as the payment holds it.</summary>
        public string PayeeAddress { get; set; }

        public string Memo { get; set; }

        /// <summary>The amount paid, tax included.</summary>
        public decimal Amount { get; set; }

        public override string ToString() => $"Cheque {Number} {Date:d} to {PayeeName}: {Amount:0.00} {Memo}";
    }
}

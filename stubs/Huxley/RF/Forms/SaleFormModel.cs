// Stand-in for the form data model of Huxley's sales forms (VALNEVIK.Huxley.RF.Data.Models): a sale (an invoice) as
// printed: its number, date, customer, lines, totals and balance due.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Base;

namespace VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Sales
{
    public class SaleFormModel : FormBaseModel, IUidable
    {
        /// <summary>The sale's UID.</summary>
        public Guid Uid { get; set; }

        public int RecordId { get; set; }

        /// <summary>The invoice number.</summary>
        public string Number { get; set; }

        public DateTime? Date { get; set; }

        public string CustomerName { get; set; }

        public string ShipToAddress { get; set; }

        public IList<SaleFormLine> Lines { get; } = new List<SaleFormLine>();

        /// <summary>The tax exclusive total.</summary>
        public decimal Subtotal { get; set; }

        public decimal Tax { get; set; }

        public decimal Total { get; set; }

        public decimal BalanceDue { get; set; }

        public override string ToString()
            => $"Invoice {Number} {Date:d} to {CustomerName}: total {Total:0.00} (tax {Tax:0.00}), balance due {BalanceDue:0.00}"
               + string.Concat(Lines.Select(l => Environment.NewLine + l));
    }

    /// <summary>A line of a sale as printed; a header has no amount.</summary>
    public class SaleFormLine
    {
        public string Description { get; set; }

        public decimal? Amount { get; set; }

        public decimal? Tax { get; set; }

        public override string ToString() => Amount == null ? Description : $"{Description} {Amount:0.00} {Tax:0.00}";
    }
}

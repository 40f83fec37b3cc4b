// Stand-in for the form data model of Huxley's purchase forms (VALNEVIK.Huxley.RF.Data.Models): a bill or purchase order
// as printed: its number, date, supplier, lines (as a sale's lines print) and totals.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Base;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Sales;

namespace VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Purchases
{
    public class PurchaseFormModel : FormBaseModel, IUidable
    {
        public Guid Uid { get; set; }

        public int RecordId { get; set; }

        /// <summary>The bill or order number.</summary>
        public string Number { get; set; }

        public DateTime? Date { get; set; }

        public string SupplierName { get; set; }

        public IList<SaleFormLine> Lines { get; } = new List<SaleFormLine>();

        public decimal Subtotal { get; set; }

        public decimal Tax { get; set; }

        public decimal Total => Subtotal + Tax;

        public override string ToString()
            => $"Purchase {Number} {Date:d} from {SupplierName}: total {Total:0.00} (tax {Tax:0.00})" + string.Concat(Lines.Select(l => Environment.NewLine + l));
    }
}

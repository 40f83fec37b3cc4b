// Stand-in for the form data model of Huxley's statement forms (VALNEVIK.Huxley.RF.Data.Models): the customer, the
// statement's dates, its lines (the customer's invoices) and the amount due.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Base;

namespace VALNEVIK.Huxley.RF.Data.Models.FormsDataModels.Statements
{
    public class StatementFormModel : FormBaseModel, IUidable
    {
        /// <summary>The customer card's UID.</summary>
        public Guid Uid { get; set; }

        public int CardRecordId { get; set; }

        public string CustomerName { get; set; }

        /// <summary>The start of an activity statement's range; null for an invoice statement.</summary>
        public DateTime? FromDate { get; set; }

        public DateTime ToDate { get; set; }

        /// <summary>What the customer owed before the activity statement's range.</summary>
        public decimal OpeningBalance { get; set; }

        public IList<StatementFormLine> Lines { get; } = new List<StatementFormLine>();

        public decimal AmountDue { get; set; }

        public override string ToString()
            => $"Statement of {CustomerName}: amount due {AmountDue:0.00}" + string.Concat(Lines.Select(l => Environment.NewLine + l));
    }

    /// <summary>An invoice on a statement: its total and what is still due of it.</summary>
    public class StatementFormLine
    {
        public int RecordId { get; set; }

        public Guid? Uid { get; set; }

        public DateTime? Date { get; set; }

        public decimal Amount { get; set; }

        public decimal BalanceDue { get; set; }

        public override string ToString() => $"{Date:d} {Amount:0.00} {BalanceDue:0.00}";
    }
}

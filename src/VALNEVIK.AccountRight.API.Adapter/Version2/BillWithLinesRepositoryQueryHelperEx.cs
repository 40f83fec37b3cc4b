/*
 * Fills the typed line list of bills that carry lines, for the generic helpers that derive from
 * this base.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal abstract partial class BillWithLinesRepositoryQueryHelperEx<TBill, TLine> : BillRepositoryQueryHelperBaseEx<TBill, TLine>, ICustomerFormQueryHelper<TBill>
        where TBill : BillWithLines<TLine>, new()
        where TLine : BillLine, new()
    {
        protected BillWithLinesRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        protected override void MapLines(TBill bill, IList<BillLineQueryDto> lines)
        {
            // Rows of Type 16 are dropped and the rest are sorted by LineNumber. For Service, Item
            // or zero layouts, BuildLine is also told whether the bill has a foreign currency.
            var invoiceLines = lines.Where(x => x.Type != 16)
                .OrderBy(x => x.LineNumber)
                .Select(line =>(
                    bill.BillType == BillLayoutType.Service || bill.BillType == BillLayoutType.Item || bill.BillType == 0
                        ? BuildLine(line, bill.IsTaxInclusive, bill.ForeignCurrency != null)
                        : BuildLine(line, bill.IsTaxInclusive))
                ).ToList();
            // An empty result leaves Lines null rather than an empty list, so a bill whose only
            // rows were type 16 reports no lines.
            bill.Lines = invoiceLines.Count == 0 ? null : invoiceLines;
        }
    }
}

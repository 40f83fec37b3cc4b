using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A bill of one layout with its lines; TLine is the layout's line.
    /// </summary>
    public abstract class BillWithLines<TLine> : Bill
        where TLine : BillLine
    {
        /// <summary>
        /// Lines of the bill's own layout only, as TLine fixes.
        /// </summary>
        public IList<TLine> Lines { get; set; }
    }
}

namespace VALNEVIK.AccountRight.API.Adapter
{
    /// <summary>
    /// The type codes of the lines of a debit settlement (a settle purchase return) in the company file, as the lines' Type
    /// holds them: a line applying the debit to a bill, or to a purchase order.
    /// </summary>
    public enum HuxleyDebitSettlementLineType
    {
        /// <summary>
        /// These values are stored codes, so renumbering them changes how existing lines read.
        /// </summary>
        Bill = 48,
        Order = 49
    }
}

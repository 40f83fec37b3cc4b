namespace VALNEVIK.AccountRight.API.Adapter
{
    /// <summary>
    /// The type codes of the lines of a bill (purchase) in the company file, as the lines' Type holds them: an item bill's
    /// lines are item lines (13), the freight of any bill its miscellaneous layout line (16).
    /// </summary>
    public enum HuxleyBillLineType
    {
        /// <summary>
        /// Item is 13 here but 1 on invoices, so values don't carry across the line enums.
        /// </summary>
        Item = 13,
        Service = 2,
        Professional = 3,
        Miscellaneous = 4,
        PreConversion = 5,
        MiscellaneousLayout = 16,
        Header = 7,
        /// <summary>
        /// Heading and Subtotal are aliases. ToString on 7 or 8 may give either name.
        /// </summary>
        Heading = Header,
        SubTotal = 8,
        Subtotal = SubTotal,
        Footer = 9,
        Comment = 10
    }

    /// <summary>
    /// The type code of a bill (purchase) event in the company file, as its BusinessEvent.Type holds it.
    /// </summary>
    public enum HuxleyBillEventType
    {
        Bill = 7
    }

    /// <summary>
    /// The type codes of the lines of an invoice (sale) in the company file, as the lines' Type holds them.
    /// </summary>
    public enum HuxleyInvoiceLineType
    {
        Item = 1,
        Service = 2,
        Professional = 3,
        Miscellaneous = 4,
        PreConversion = 5,
        TimeBilling = 6,
        Header = 7,
        SubTotal = 8,
        Subtotal = SubTotal,
        Footer = 9,
        /// <summary>
        /// Bill Comment also uses 10. NoteLine below takes its value from this member.
        /// </summary>
        Freight = 10
    }

    /// <summary>
    /// The type code of the note line that carries a sale's freight, which the API shows as the invoice's Freight and leaves
    /// out of its lines.
    /// </summary>
    public static class LineType
    {
        public const int NoteLine = (int)HuxleyInvoiceLineType.Freight;
    }
}

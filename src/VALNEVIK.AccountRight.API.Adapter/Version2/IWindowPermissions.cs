namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Preferences Howuse timesheets enum
    /// </summary>
    public enum PreferencesHowUseTimesheets
    {
        /// <summary>
        /// Howusetimesheets Time billing and Payroll
        /// </summary>
        TimeBillingAndPayroll = 0,

        /// <summary>
        /// Preferences Howuse timesheets Payroll
        /// </summary>
        Payroll = 1,
    }

    /// <summary>
    /// Window Identifier
    /// </summary>
    public enum WindowID
    {
        /// <summary>
        /// Make a deposit window
        /// </summary>
        MakeaDepositwindow = 23,

        /// <summary>
        /// Settle Returns and debits window
        /// </summary>
        SettleReturnsandDebits = 33,

        /// <summary>
        /// Enter purchase window
        /// </summary>
        EnterPurchases = 27,

        /// <summary>
        /// Enter sale window
        /// </summary>
        EnterSales = 26,

        /// <summary>
        /// Purge closed bills window
        /// </summary>
        PurgeClosedBills = 79,

        /// <summary>
        /// Purge closed invoices window
        /// </summary>
        PurgeClosedInvoices = 78,

        /// <summary>
        /// Spend Money window
        /// </summary>
        SpendMoney = 22

    }
}

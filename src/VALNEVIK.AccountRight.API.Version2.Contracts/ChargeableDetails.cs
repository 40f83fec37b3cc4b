namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How a chargeable activity is charged: the income account and tax code of its sales, and where its rate comes from.
    /// </summary>
    public class ChargeableDetails
    {
        public bool UseDescriptionOnSales { get; set; }

        /// <summary>
        /// Sales of the activity go to this income account.
        /// </summary>
        public AccountLink IncomeAccount { get; set; }

        public TaxCodeLink TaxCode { get; set; }

        /// <summary>
        /// Where the charge rate comes from; only PerActivity takes ActivityRateExcludingTax.
        /// </summary>
        public ChargeableDetailsRate Rate { get; set; }

        /// <summary>The activity's own rate (excluding tax); set only when the rate is PerActivity.</summary>
        public decimal? ActivityRateExcludingTax { get; set; }
    }
}

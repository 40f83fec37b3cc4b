using System;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <summary>
    /// Record id and UID of a company file row, as looked up from its surrogate key.
    /// </summary>
    public class Lookup : ILookup
    {
        public int Id { get; set; }

        public Guid UID { get; set; }
    }

    /// <summary>
    /// Adds the header flag and the account type to the id and UID.
    /// </summary>
    public class AccountLookup : Lookup, IAccountLookup
    {
        public bool IsHeader { get; set; }

        public int Type { get; set; }
    }

    public class JobLookup : Lookup, IJobLookup
    {
        public bool IsHeader { get; set; }
    }

    public class TaxLookup : Lookup, ITaxLookup
    {
        public string TaxCode { get; set; }
    }

    /// <summary>
    /// Purchase, inventory and sale settings of an item, with its default accounts and locations.
    /// The nullable ids stay null when the row has none.
    /// </summary>
    public class ItemLookup : Lookup, IItemLookup
    {
        public bool IsPurchased { get; set; }

        public bool IsInventoried { get; set; }

        public int? InventoriedItemRecordId { get; set; }

        public bool TaxablePurchase { get; set; }

        public int? TaxablePurchaseTaxCodeId { get; set; }

        public bool TaxableSale { get; set; }

        public int? TaxableSaleTaxCodeId { get; set; }

        /// <summary>
        /// The item's purchase tax code differs from the tax code of its expense account.
        /// </summary>
        public bool TaxablePurchaseOverride { get; set; }

        public int? IncomeAccountId { get; set; }

        public int? PurchaseAccountId { get; set; }

        public int? DefaultSaleLocationId { get; set; }

        public int? DefaultReceiveLocationId { get; set; }
    }

    /// <summary>
    /// Rate and IncomeAccountId are nullable, so callers must handle an activity that has neither.
    /// </summary>
    public class ActivityLookup : Lookup, IActivityLookup
    {
        public int? IncomeAccountId { get; set; }

        public bool Chargeable { get; set; }

        public decimal? Rate { get; set; }

        public int RateToUse { get; set; }

        public bool IsVisible { get; set; }
    }
}

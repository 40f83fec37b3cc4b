namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// When and from whom a bought item is ordered again.
    /// </summary>
    public class RestockingInformation
    {
        public double? MinimumLevelForRestockingAlert { get; set; }

        public SupplierLink Supplier { get; set; }

        public string SupplierItemNumber { get; set; }

        public double DefaultOrderQuantity { get; set; }
    }
}

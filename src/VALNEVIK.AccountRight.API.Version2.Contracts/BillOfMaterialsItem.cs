namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A component of a bill of materials.
    /// </summary>
    public class BillOfMaterialsItem
    {
        public ItemLink Item { get; set; }

        /// <summary>
        /// A double, so the item's quantity may be fractional.
        /// </summary>
        public double Quantity { get; set; }
    }
}

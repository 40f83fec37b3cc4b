namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What an inventoried item is built from: Quantity of the item from the quantities of the component items.
    /// </summary>
    public class BillOfMaterials
    {
        public double Quantity { get; set; }

        public BillOfMaterialsItem[] Items { get; set; }
    }
}

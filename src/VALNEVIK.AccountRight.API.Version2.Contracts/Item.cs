using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An item of the company file: bought, sold and inventoried as its flags say, with its accounts, buying and selling
    /// details, quantities and value on hand, custom lists and fields. BoughtSoldInventoried says whether the caller
    /// understands those flags and details (a write maps them only then).
    /// </summary>
    public class Item : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }

        public bool UseDescription { get; set; }

        public bool HasPhoto { get; set; }

        public bool IsBought { get; set; }

        public bool IsSold { get; set; }

        public bool IsInventoried { get; set; }

        public ContractExtension BoughtSoldInventoried { get; set; } = new ContractExtension();

        public AccountLink ExpenseAccount { get; set; }

        public AccountLink CostOfSalesAccount { get; set; }

        public AccountLink IncomeAccount { get; set; }

        public AccountLink AssetAccount { get; set; }

        public double QuantityOnHand { get; set; }

        public decimal QuantityCommitted { get; set; }

        public decimal QuantityOnOrder { get; set; }

        public decimal QuantityAvailable { get; set; }

        public decimal AverageCost { get; set; }

        public decimal CurrentValue { get; set; }

        public decimal BaseSellingPrice { get; set; }

        public ItemLocationDetails[] LocationDetails { get; set; }

        public LocationLink DefaultSellLocation { get; set; }

        public LocationLink DefaultReceiveLocation { get; set; }

        public ItemSellingDetails SellingDetails { get; set; }

        public ItemBuyingDetails BuyingDetails { get; set; }

        public BillOfMaterials BillOfMaterials { get; set; }

        public Identifier CustomList1 { get; set; }

        public Identifier CustomList2 { get; set; }

        public Identifier CustomList3 { get; set; }

        public Identifier CustomField1 { get; set; }

        public Identifier CustomField2 { get; set; }

        public Identifier CustomField3 { get; set; }

        public DateTime LastModified { get; set; }
    }
}

// Stand-in for Huxley's entity enumerations in VALNEVIK.Huxley.API.Entities: card types as V2 names them, allocation,
// purchase order status, custom field and custom list types (the numbers the company file's rows hold).
namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>The kind of a card, as stored in Card.CardType (the same numbers as VALNEVIK.Huxley.API.Enums.CardType).</summary>
    public enum CardType
    {
        Customer = 15,
        Supplier = 16,
        Employee = 17,
        Personal = 18,
        Other = Personal,
        // The stand-in keeps individual and company cards apart by Card.IsIndividual, not by their type.
        IndividualCustomer = Customer,
        CompanyCustomer = Customer,
        IndividualSupplier = Supplier,
        CompanySupplier = Supplier,
        // The kinds of card a link asks for: a job's customer, a tax code's supplier, an electronic payment's supplier,
        // a sale's salesperson.
        CustomerPurchasesAndJob = Customer,
        Tax = Supplier,
        eSupplier = Supplier,
        Salesperson = Employee
    }

    public enum AllocationType
    {
        None = 0,
        Equally = 1,
        Proportionally = 2
    }

    /// <summary>
    /// The status of a purchase order (PurchaseOrder.Status): Closed once a bill is made from it; Quote for a purchase quote,
    /// which is kept as a PurchaseOrder row not yet placed as an order.
    /// </summary>
    public enum PurchaseOrderStatus
    {
        Open = 1,
        Closed = 2,
        Deleted = 3,
        Quote = 4
    }

    /// <summary>The cards a custom field is for (CustomField.Type): the card type's number; or items.</summary>
    public enum CustomFieldType
    {
        None = 0,
        Customer = CardType.Customer,
        Supplier = CardType.Supplier,
        Employee = CardType.Employee,
        Personal = CardType.Personal,
        Item = 100
    }

    /// <summary>The cards (or items) a custom list is for (CustomList.ListType).</summary>
    public enum CustomListType
    {
        CustomerCustom = 1,
        SupplierCustom = 2,
        EmployeeCustom = 3,
        PersonalCustom = 4,
        InventoryItemCustomList = 5
    }
}

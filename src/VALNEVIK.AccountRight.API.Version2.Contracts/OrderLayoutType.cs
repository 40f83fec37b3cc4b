namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The layout of an order (a sale or a purchase order), carried as the company file's layout code; Item and ProductOrder are the item and
    /// service layouts as the command helpers name them, the ...WithSeparateFreight members the layouts that carry a
    /// freight line (service, item, professional).
    /// </summary>
    public enum OrderLayoutType
    {
        NotSpecified = 0,
        Service = 1,
        Itemised = 2,
        Professional = 3,
        TimeBilling = 4,
        Miscellaneous = 5,
        Item = Itemised,
        ProductOrder = Service,
        Timebilling = TimeBilling,
        ServiceWithSeparateFreight = Service,
        ItemWithSeparateFreight = Itemised,
        ProfessionalWithSeparateFreight = Professional
    }
}

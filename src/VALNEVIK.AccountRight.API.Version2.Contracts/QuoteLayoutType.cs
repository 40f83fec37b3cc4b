namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The layout of a sale quote, carried as the company file's layout code; Item is the item layout as the command
    /// helpers name it. Quote, Order and Invoice are the layouts that carry a freight line (service, item, professional).
    /// </summary>
    public enum QuoteLayoutType
    {
        Service = 1,
        Itemised = 2,
        Professional = 3,
        TimeBilling = 4,
        Miscellaneous = 5,
        Item = Itemised,
        Quote = Service,
        Order = Itemised,
        Invoice = Professional
    }
}

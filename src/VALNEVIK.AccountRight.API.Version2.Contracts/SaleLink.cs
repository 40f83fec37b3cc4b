namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a sale (an invoice, order or quote).
    /// </summary>
    public class SaleLink : BaseLink
    {
        public string Number { get; set; }

        /// <summary>A sale link checked as a card link: the existence check of a link reads its UID only.</summary>
        public static implicit operator CardLink(SaleLink link) => link == null ? null : new CardLink { UID = link.UID };
    }
}

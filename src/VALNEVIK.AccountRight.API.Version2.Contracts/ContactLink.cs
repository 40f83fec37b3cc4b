/*
 * Adds the card's kind, Customer through Other, to a card link.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public class ContactLink : CardLink
    {
        public ContactType Type { get; set; }
    }
}

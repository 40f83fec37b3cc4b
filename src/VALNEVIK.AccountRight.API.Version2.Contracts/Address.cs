/*
 * Holds one address of a card, with its phones, fax, email, website and the person to reach there.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An address; Location is its index among a contact's addresses (1 to 5).
    /// </summary>
    public class Address
    {
        /// <summary>
        /// An int, so an unset Location reads 0, outside the 1 to 5 range.
        /// </summary>
        public int Location { get; set; }

        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostCode { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// Three phone slots sit side by side, each a free string.
        /// </summary>
        public string Phone1 { get; set; }

        public string Phone2 { get; set; }

        public string Phone3 { get; set; }

        public string Fax { get; set; }

        public string Email { get; set; }

        public string Website { get; set; }

        public string ContactName { get; set; }

        public string Salutation { get; set; }
    }
}

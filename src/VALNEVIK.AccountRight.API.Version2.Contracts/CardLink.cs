using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a card (contact); RecordId is the card's record id in the company file.
    /// </summary>
    public class CardLink
    {
        public Guid UID { get; set; }

        public string Name { get; set; }

        public string DisplayID { get; set; }

        public int RecordId { get; set; }
    }
}

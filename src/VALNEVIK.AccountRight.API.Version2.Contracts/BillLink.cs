using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a bill (a purchase).
    /// </summary>
    public class BillLink
    {
        public Guid UID { get; set; }

        /// <summary>
        /// The bill's own number, alongside the UID that identifies it.
        /// </summary>
        public string Number { get; set; }
    }
}

using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Header data of a miscellaneous quote.
    /// </summary>
    public class MiscellaneousQuoteDto : QuoteDto
    {
        public string Comment { get; set; }

        /// <summary>
        /// Null means no promised date was given.
        /// </summary>
        public DateTime? PromisedDate { get; set; }

        /// <summary>
        /// Not nullable, so it defaults to the enum's zero value when unset.
        /// </summary>
        public DocumentAction DeliveryIntention { get; set; }
    }
}

using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Line data of a miscellaneous quote.
    /// </summary>
    public class MiscellaneousQuoteLineDto : QuoteLineDto
    {
        /// <summary>
        /// Null when the line has no account set.
        /// </summary>
        public int? AccountId { get; set; }

        /// <summary>
        /// Null when the line has no job linked.
        /// </summary>
        public Guid? JobUid { get; set; }

        public string JobName { get; set; }

        public string JobNumber { get; set; }
    }
}

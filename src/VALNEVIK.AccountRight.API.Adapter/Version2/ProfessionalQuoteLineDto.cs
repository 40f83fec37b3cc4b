/*
 * Extends the quote line DTO with an optional account id, optional job UID, job name and number,
 * and an optional date.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;

    public class ProfessionalQuoteLineDto : QuoteLineDto
    {
        public int? AccountId { get; set; }
        public Guid? JobUid { get; set; }
        public string JobName { get; set; }
        public string JobNumber { get; set; }
        public DateTime? Date { get; set; }
    }
}

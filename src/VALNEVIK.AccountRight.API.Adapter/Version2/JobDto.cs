/*
 * Holds one job record as plain settable properties, including its optional dates, its flags and
 * links to a parent job and a customer card.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using Common.DTOs;
    using Dto;

    /// <summary>
    /// Job data proxy.
    /// </summary>
    public class JobDto
    {
        public int RecordId { get; set; }
        public Guid UID { get; set; }
        /// <summary>
        /// Raw change counter bytes; the helpers below convert such counters to and from the API's
        /// long RowVersion with ToLong and ToBytes.
        /// </summary>
        public byte[] ChangeCtr { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public bool IsHeader { get; set; }
        public string Description { get; set; }
        public double PercentCompleted { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Contact { get; set; }
        public string Manager { get; set; }
        public bool IsActive { get; set; }
        public bool IsTrackReimbursements { get; set; }
        public DateTime LastModified { get; set; }
        public JobLinkDto ParentJob { get; set; }
        public CardLinkDto Customer { get; set; }
    }
}

/*
 * Holds the flat query rows for professional-layout purchase orders and their lines, adding
 * delivery, promised date, account and job fields to the base DTOs.
 */
using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderProfessionalDto : PurchaseOrderDto
    {
        // DTO objects do not carry validation information
        public String Comment { get; set; }
        public DateTime? PromisedDate { get; set; }
        public DocumentAction DeliveryIntention { get; set; }
    }

    public class PurchaseOrderProfessionalLineDto : PurchaseOrderLineDto
    {
        /// <summary>
        /// AccountId and the job fields are nullable because a line may have no account or job.
        /// </summary>
        public int? AccountId { get; set; }
        public Guid? JobUid { get; set; }
        public String JobName { get; set; }
        public String JobNumber { get; set; }
        public DateTime? Date { get; set; }
    }
}

/*
 * Holds a job record. It includes a link to its parent job, an optional linked customer, progress
 * as a percentage with optional start and finish dates, and contact and manager names.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A job of the company file, which transactions can be tracked by; a header job groups others.
    /// </summary>
    public class Job : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        /// <summary>
        /// IsHeader, IsActive and TrackReimbursables are nullable, unlike PercentComplete, so a job
        /// can leave these flags unset.
        /// </summary>
        public bool? IsHeader { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Points to the enclosing job through a JobLink, so jobs nest under one another.
        /// </summary>
        public JobLink ParentJob { get; set; }

        public CustomerLink LinkedCustomer { get; set; }

        public double PercentComplete { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? FinishDate { get; set; }

        public string Contact { get; set; }

        public string Manager { get; set; }

        public bool? IsActive { get; set; }

        public bool? TrackReimbursables { get; set; }

        public DateTime? LastModified { get; set; }
    }
}

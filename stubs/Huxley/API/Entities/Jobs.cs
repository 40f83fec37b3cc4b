// Stand-in for Huxley's job business object.
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface IJob : IAggregateRoot
    {
        /// <summary>The UID of the job's row; set on a new job to choose its UID.</summary>
        Guid? UID { get; set; }

        /// <summary>The job number the user enters.</summary>
        string Identifier { get; set; }

        string Name { get; set; }

        string Description { get; set; }

        double PercentCompleted { get; set; }

        DateTime? StartDate { get; set; }

        DateTime? EndDate { get; set; }

        /// <summary>The contact (a name), free text.</summary>
        string Contact { get; set; }

        /// <summary>The manager (a name), free text.</summary>
        string Manager { get; set; }

        bool IsHeader { get; set; }

        /// <summary>True for an active job.</summary>
        bool IsVisible { get; set; }

        bool IsTrackingReimbursements { get; set; }

        /// <summary>Record id of the customer card linked to the job; null for none.</summary>
        int? CustomerCardId { get; set; }

        /// <summary>Record id of the parent (header) job; null for a top level job.</summary>
        int? ParentJobId { get; set; }
    }
}

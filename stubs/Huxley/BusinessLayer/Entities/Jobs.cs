// Stand-in for Huxley's job business object.
using System;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class JobObject : BusinessObjectBase, IJob
    {
        public string Identifier { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public double PercentCompleted { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string Contact { get; set; }

        public string Manager { get; set; }

        public bool IsHeader { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool IsTrackingReimbursements { get; set; }

        public int? CustomerCardId { get; set; }

        public int? ParentJobId { get; set; }
    }
}

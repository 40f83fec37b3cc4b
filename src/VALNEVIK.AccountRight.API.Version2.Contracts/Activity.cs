using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A time billing activity: work or goods that activity slips record and time billing invoices charge for.
    /// </summary>
    public class Activity : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string DisplayID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }

        public ActivityType Type { get; set; }

        /// <summary>"Hour" for a time activity, else the unit the activity is counted in.</summary>
        public string UnitOfMeasurement { get; set; }

        public ActivityStatus Status { get; set; }

        /// <summary>How a chargeable activity is charged; null for a non-chargeable one.</summary>
        public ChargeableDetails ChargeableDetails { get; set; }

        public DateTime? LastModified { get; set; }
    }
}

// Stand-in for Huxley's linked (default) account business object.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Services.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class LinkedAccountObject : BusinessObjectBase, ISAPILinkedAccount
    {
        public DefaultAccountSettingType AccountType { get; set; }

        public int? AccountId { get; set; }

        /// <summary>Whether the company file needs this linked account set (IsNeeded); true for a new one.</summary>
        public bool IsNeeded { get; set; } = true;
    }
}

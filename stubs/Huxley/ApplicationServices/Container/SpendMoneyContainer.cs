// Stand-in for Huxley's spend money container (a cash payment to save) and its container service.
using System;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>A cash payment to insert (record id 0) or update.</summary>
    public class SpendMoneyContainer
    {
        public ICashPaymentEvent CashPaymentEvent { get; set; }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISpendMoneyContainerService
    {
        /// <summary>Saves the container's cash payment (validation errors throw a HuxleyValidationException): its record id,
        /// payment number and UID (savedLifecycleUid is the UID too).</summary>
        void ProcessContainer(SpendMoneyContainer container, bool warningsAsErrors, out int? updatedId, out string eventId, out Guid? updateUid, out Guid savedLifecycleUid);
    }
}

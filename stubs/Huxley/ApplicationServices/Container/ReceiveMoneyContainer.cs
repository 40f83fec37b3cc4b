// Stand-in for Huxley's receive money container (a cash receipt to save) and its container service.
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>A cash receipt to insert (record id 0) or update.</summary>
    public class ReceiveMoneyContainer
    {
        public ICashReceiptEvent CashReceiptEvent { get; set; }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IReceiveMoneyContainerService
    {
        /// <summary>Saves the container's cash receipt (validation errors throw a HuxleyValidationException): its record id
        /// and receipt number.</summary>
        void ProcessContainer(ReceiveMoneyContainer container, bool warningsAsErrors, out int? updatedId, out string eventId);
    }
}

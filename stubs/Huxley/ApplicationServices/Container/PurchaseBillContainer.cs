// Stand-in for Huxley's purchase bill container (a bill to save, with what is paid on it today and the order it is made
// from) and the purchase container service.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public interface IPurchaseBillContainer
    {
        IPurchaseEvent PurchaseEvent { get; set; }

        /// <summary>The supplier of the bill, as the card service reads it.</summary>
        ISupplier SelectedSupplier { get; set; }
    }

    /// <summary>A bill to insert (record id 0) or update; a bill made from a purchase order names the order.</summary>
    public class PurchaseBillContainer : IPurchaseBillContainer
    {
        public bool IsCalledFromApi { get; set; }

        public IPurchaseEvent PurchaseEvent { get; set; }

        public ISupplier SelectedSupplier { get; set; }

        /// <summary>The purchase order the bill is made from; null for none.</summary>
        public IPurchaseOrder ConvertedFromOrder { get; set; }

        /// <summary>What is paid on the bill when it is recorded (the stand-in records no payment: it must be what the
        /// order had paid, or 0).</summary>
        public decimal PaidToday { get; set; }

        public decimal? PaidTodayForeign { get; set; }

        public bool IsBankAccount { get; set; }

        public int BankAccountId { get; set; }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseContainerService
    {
        /// <summary>Saves the container's bill (validation errors throw a HuxleyValidationException): its record id, UID,
        /// number and row version as saved, and the warnings of the save (none in the stand-in).</summary>
        void ProcessContainer(IPurchaseBillContainer container, bool warningsAsErrors, out int savedId, out Guid savedUid,
            out string eventId, out byte[] changeCtr, out IList<IValidationResult> warnings);

        /// <summary>A container of a new bill prepared as the reset parameters ask (for a bill from a purchase order: the
        /// order's supplier, terms and currency, and the order as its source), started from the bill given (null:
        /// a new bill).</summary>
        CompositeObjectContainer<PurchaseBillContainer> GetCompositeObjectNewPurchaseBillContainer(IPurchaseEvent purchaseEvent, PurchaseEventResetParameters resetParameters);
    }
}

// Stand-in for Huxley's sale event container (a sale to save), the composite container a new sale is prepared in, and
// the sale container service.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>A sale to insert (record id 0) or update.</summary>
    public class SaleEventContainer
    {
        public ISaleEvent SaleEvent { get; set; }
    }

    /// <summary>An object container prepared by a container service, with what its preparation found.</summary>
    public class CompositeObjectContainer<TContainer>
    {
        public CompositeObjectContainer(TContainer objectContainer)
        {
            ObjectContainer = objectContainer;
        }

        public TContainer ObjectContainer { get; }

        public IList<IValidationResult> ValidationResults { get; } = new List<IValidationResult>();
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISaleContainerService
    {
        /// <summary>Saves the container's sale (validation errors throw a HuxleyValidationException): its record id, UID,
        /// invoice number and row version as saved.</summary>
        void ProcessContainer(SaleEventContainer container, out int savedSaleId, out Guid savedSaleUid, out string eventId, out byte[] changeCtr);

        /// <summary>A container of a new sale prepared as the reset parameters ask (for an invoice from a sale order: the
        /// order's customer, terms and currency, and the order as its source), started from the sale given (null: a new
        /// sale).</summary>
        CompositeObjectContainer<SaleEventContainer> GetCompositeObjectNewSaleEventContainer(ISaleEvent saleEvent, SaleEventResetParameters resetParameters);
    }
}

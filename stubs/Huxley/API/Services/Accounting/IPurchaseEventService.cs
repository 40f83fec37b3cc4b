// Stand-in for Huxley's purchase event (bill) services: the purchase event service, with the tax of a line worked out
// locally, and its internal face that attachment repositories name.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IPurchaseEventService : IBusinessObjectService<IPurchaseEvent>
    {
        /// <summary>A new, empty service line.</summary>
        IPurchaseEventLine GetNewLine();

        IPurchaseEventItemLine GetNewItemLine();

        IPurchaseEventProfessionalLine GetNewProfessionalLine();

        IPurchaseEventMiscellaneousLine GetNewMiscellaneousLine();

        IPurchaseEventFreightLine GetNewFreightLine();

        IPurchaseEventHeaderLine GetNewHeaderLine();

        IPurchaseEventSubTotalLine GetNewSubTotalLine();
    }

    public interface IPurchaseEventServiceLocalTax : IPurchaseEventService, ITaxLocalOnlyService<IPurchaseEvent>
    {
    }

    /// <summary>The purchase event service as Huxley's own layers see it.</summary>
    public interface IIntPurchaseEventService : IPurchaseEventService
    {
    }
}

// Stand-in for Huxley's sale event (invoice) business object and its service, as the repositories of customer forms
// name them.
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface ISaleEvent : IAggregateRoot
    {
    }
}

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ISaleEventService : IBusinessObjectService<ISaleEvent>
    {
    }
}

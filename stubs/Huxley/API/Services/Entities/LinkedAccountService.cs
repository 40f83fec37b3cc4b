// Stand-in for Huxley's linked (default) account service interface.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface ILinkedAccountService : IBusinessObjectService<ILinkedAccount>
    {
    }
}

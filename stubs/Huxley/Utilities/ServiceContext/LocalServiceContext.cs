// Stand-in for Huxley's local service context: services run here against a local company file.
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.Utilities.ServiceContext
{
    public sealed class LocalServiceContext : IServiceContext
    {
        public bool IsLocal => true;
    }
}

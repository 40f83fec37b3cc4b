// Stand-in for Huxley's service context: where a company file's services run.
namespace VALNEVIK.Huxley.Utilities.Context
{
    public interface IServiceContext
    {
        /// <summary>True when services run on this machine against a local company file.</summary>
        bool IsLocal { get; }
    }
}

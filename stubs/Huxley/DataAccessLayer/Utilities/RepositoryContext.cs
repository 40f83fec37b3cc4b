// Stand-in for Huxley's repository context: what Huxley's data repositories need of a company file to reach its data.
namespace VALNEVIK.Huxley.DataAccessLayer.Utilities
{
    public interface IRepositoryContext
    {
        /// <summary>The connection string of the company file (for a JSON company file, its full path).</summary>
        string ConnectionString { get; }
    }
}

/*
 * Exposes Job resources through the shared RepositoryEx4 base. The base is given a query helper
 * that handles reads and a command helper that handles writes.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using Common;
    using Core;
    using Core.Interfaces;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using Huxley.API.Entities;
    using Huxley.API.Services.Entities;
    using SD.LLBLGen.Pro.ORMSupportClasses;
    using Core.Domain;

    /// <summary>
    /// Provides support for reading <see cref="Job"/> resources.
    /// </summary>
    public class JobRepository : RepositoryEx4<Job, IJobService, IJob>
    {
        /// <summary>
        /// The same request log writer goes to both helpers and to the base. Each repository
        /// instance gives its command helper a new CommandContext of its own.
        /// </summary>
        public JobRepository(Core.Utilities.Extensions.IApiRequestLogWriter requestLogWriter) : base(new JobRepositoryQueryHelperEx(requestLogWriter), new JobRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter) { }
    }
}

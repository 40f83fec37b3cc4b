/*
 * Exposes activities through the shared version-2 repository base. The base receives a query
 * helper for reads, a command helper for writes, and the request log writer.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version1;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ActivityRepository : RepositoryEx2<Activity, IActivityService, IActivity>
    {
        /// <summary>
        /// The public constructor builds the default helpers, gives each the same log writer, and
        /// gives the command helper a new command context.
        /// </summary>
        public ActivityRepository(IApiRequestLogWriter requestLogWriter)
            : this(new ActivityRepositoryQueryHelperEx(requestLogWriter), new ActivityRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
            
        }

        internal ActivityRepository(IQueryHelperEx<Activity> queryHelper, IRepositoryCommandHelper2<IActivity, Activity, IActivityService> commandHelper, IApiRequestLogWriter requestLogWriter) : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}

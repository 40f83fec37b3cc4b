/*
 * Command helper for the statement repositories. It binds the generic command base to sale events,
 * ISaleEventService and an ICommandContext for the given statement entity type. It adds no
 * behaviour and passes the log writer and context to the base.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class StatementRepositoryCommandHelper<TEntity> : CommandHelperBase4<ISaleEvent, TEntity, ISaleEventService,ICommandContext>
        where TEntity : class, IEntityUid
    {
        public StatementRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) :
            base(requestLogWriter, commandContext)
        {
        }
    }
}

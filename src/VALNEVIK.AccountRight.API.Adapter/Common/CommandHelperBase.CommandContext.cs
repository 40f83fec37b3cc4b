/*
 * Names no members of its own: its type parameters and constraints are passed through to
 * CommandHelperBase4 as they stand.
 */
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <summary>
    /// The command helper base as the helpers that name their command context type call it: CommandHelperBase4.
    /// </summary>
    public abstract class CommandHelperBase<THuxleyAggregate, TApiEntity, TIHuxleyAggregateService, TICommandContext> :
        CommandHelperBase4<THuxleyAggregate, TApiEntity, TIHuxleyAggregateService, TICommandContext>
        where THuxleyAggregate : class, IAggregateRoot
        where TIHuxleyAggregateService : IBusinessObjectService<THuxleyAggregate>
        where TApiEntity : class, IEntityUid
        where TICommandContext : ICommandContext
    {
        /// <summary>
        /// Protected, so only derived helpers can build it; the request log writer and command
        /// context go to the base constructor unchanged.
        /// </summary>
        protected CommandHelperBase(IApiRequestLogWriter requestLogWriter, TICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }
    }
}

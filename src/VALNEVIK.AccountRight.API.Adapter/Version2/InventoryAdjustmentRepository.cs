/*
 * Exposes inventory adjustment contracts through the RepositoryEx4 base class, typed with the
 * inventory adjustment event service and event entity; this class adds only constructors, so all
 * querying and command behaviour comes from the base. The public constructor builds a default
 * InventoryAdjustmentRepositoryQueryHelperEx and an InventoryAdjustmentRepositoryCommandHelper
 * with a fresh CommandContext. It gives the same request log writer to both helpers and then
 * chains to the internal constructor. That constructor hands the helpers and the log writer
 * unchanged to the base.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;
using Entities = VALNEVIK.Huxley.API.Entities;
using EventService = VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Provides repository functionality for <see cref="Contracts.InventoryAdjustment"/>.
    /// </summary>
    public class InventoryAdjustmentRepository : RepositoryEx4<Contracts.InventoryAdjustment, EventService.IInventoryAdjustmentEventService, Entities.IInventoryAdjustmentEvent>
    {
        #region Public methods

        #region Construction

        /// <summary>
        /// Initialises a new instance of the <see cref="InventoryAdjustmentRepository"/> class.
        /// </summary>
        /// <param name="requestLogWriter">Instance of <see cref="IApiRequestLogWriter"/>.</param>
        public InventoryAdjustmentRepository(IApiRequestLogWriter requestLogWriter)
        : this(new InventoryAdjustmentRepositoryQueryHelperEx(requestLogWriter),
               new InventoryAdjustmentRepositoryCommandHelper(requestLogWriter, new CommandContext()),
               requestLogWriter)
        {
        }

        #endregion

        #endregion

        #region Internal methods

        #region Constructors

        /// <summary>
        /// Lets code in this assembly supply its own query and command helpers in place of the
        /// defaults; the public constructor also ends up here.
        /// </summary>
        internal InventoryAdjustmentRepository(IQueryHelperEx<Contracts.InventoryAdjustment> queryHelper,
                                                 IRepositoryCommandHelper4<Entities.IInventoryAdjustmentEvent, Contracts.InventoryAdjustment, EventService.IInventoryAdjustmentEventService> commandHelper,
                                                 IApiRequestLogWriter requestLogWriter)
        : base(queryHelper, commandHelper, requestLogWriter)
        {
        }

        #endregion

        #endregion
    }
}

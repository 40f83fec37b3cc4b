/*
 * Exposes debit settlements through the generic RepositoryEx4 base. It pairs a query helper for
 * reads with a command helper over the settle-purchase-return service. The public constructor
 * builds the default helpers around a new CommandContext.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class DebitSettlementRepository
        : RepositoryEx4<DebitSettlement, IIntSettlePurchaseReturnEventService, ISettlePurchaseReturnEvent>
    {
        public DebitSettlementRepository(IApiRequestLogWriter requestLogWriter)
            : this(new DebitSettlementRepositoryQueryHelperEx(requestLogWriter), new DebitSettlementRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// Takes any helper implementations, so reads and commands can be swapped independently of
        /// the defaults.
        /// </summary>
        internal DebitSettlementRepository(IQueryHelperEx<DebitSettlement> queryHelper, IRepositoryCommandHelper4<ISettlePurchaseReturnEvent, DebitSettlement, IIntSettlePurchaseReturnEventService> commandHelper, IApiRequestLogWriter requestLogWriter) : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}

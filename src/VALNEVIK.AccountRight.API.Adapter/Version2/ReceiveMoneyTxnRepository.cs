/*
 * Exposes money-received transactions through RepositoryEx2, typed by the cash receipt service and
 * cash receipt event. The public constructor creates the query helper and the command helper from
 * one log writer and a new CommandContext. The internal constructor accepts ready-made helpers
 * from code in the same assembly.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ReceiveMoneyTxnRepository : RepositoryEx2<ReceiveMoneyTxn, ICashReceiptService, ICashReceiptEvent>
    {
        public ReceiveMoneyTxnRepository(IApiRequestLogWriter requestLogWriter) :
            this(new ReceiveMoneyTxnRepositoryQueryHelper(requestLogWriter),
                new ReceiveMoneyTxnRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        { }

        /// <summary>
        /// The command helper's type ties cash receipt events and the cash receipt service to the
        /// ReceiveMoneyTxn contract.
        /// </summary>
        internal ReceiveMoneyTxnRepository(IQueryHelperEx<ReceiveMoneyTxn> queryHelper,
            IRepositoryCommandHelper2<ICashReceiptEvent, ReceiveMoneyTxn, ICashReceiptService> commandHelper,
            IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}

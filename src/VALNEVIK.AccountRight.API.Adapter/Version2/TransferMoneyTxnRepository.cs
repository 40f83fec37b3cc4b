/*
 * Wires the transfer money transaction repository to its query and command helpers, which the base
 * RepositoryEx4 receives together with the request log writer. The public constructor builds the
 * default helpers, and the internal one takes helpers that are already built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class TransferMoneyTxnRepository : RepositoryEx4<TransferMoneyTxn, ITransferMoneyEventService, ITransferMoneyEvent>
    {
        /// <summary>
        /// Both default helpers get the same request log writer, and the command helper also gets a
        /// new CommandContext of its own for each repository built this way.
        /// </summary>
        public TransferMoneyTxnRepository(IApiRequestLogWriter requestLogWriter)
            : this(new TransferMoneyTxnRepositoryQueryHelper(requestLogWriter), new TransferMoneyTxnRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {          
        }

        /// <summary>
        /// Lets code in this assembly pass its own query and command helpers in place of the
        /// default ones.
        /// </summary>
        internal TransferMoneyTxnRepository(IQueryHelperEx<TransferMoneyTxn> queryHelper, IRepositoryCommandHelper4<ITransferMoneyEvent, TransferMoneyTxn, ITransferMoneyEventService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}

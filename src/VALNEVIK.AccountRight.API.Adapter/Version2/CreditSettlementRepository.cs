/*
 * Exposes credit settlements through RepositoryEx4. The repository pairs a query helper that reads
 * settlements with a command helper that writes them through ISettleSaleReturnEventService, and
 * all three share one request log writer.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System.Linq.Expressions;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;

    using SD.LLBLGen.Pro.ORMSupportClasses;

    public class CreditSettlementRepository : RepositoryEx4<CreditSettlement, ISettleSaleReturnEventService, ISettleSaleReturnEvent>
    {
        /// <summary>
        /// The public constructor builds the default helpers itself, each sharing the given log
        /// writer. The command helper gets a new CommandContext.
        /// </summary>
        public CreditSettlementRepository(IApiRequestLogWriter requestLogWriter) : this(
            new CreditSettlementRepositoryQueryHelperEx(requestLogWriter),
            new CreditSettlementRepositoryCommandHelper(requestLogWriter, new CommandContext()),
            requestLogWriter)
        {
        }

        /// <summary>
        /// Accepts any query and command helper implementations and passes them, with the log
        /// writer, straight to the base class.
        /// </summary>
        internal CreditSettlementRepository(
            IQueryHelperEx<CreditSettlement> queryHelper,
            IRepositoryCommandHelper4<ISettleSaleReturnEvent, CreditSettlement, ISettleSaleReturnEventService>
                commandHelper,
            IApiRequestLogWriter requestLogWriter) : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}

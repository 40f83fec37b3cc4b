/*
 * Exposes general journals through the shared AccountRight repository base, using business-event
 * entities for reads and the general accounting service for commands.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

    public class GeneralJournalRepository : AccountRightRepository<IGeneralAccountingEvent, IRepositoryCommandHelper<IGeneralAccountingEvent, GeneralJournal, IGeneralAccountingService>, IGeneralAccountingService, BusinessEventEntity, GeneralJournal>
    {
        /// <summary>
        /// Builds the journal query and command helpers, each given the same request log writer
        /// that is also passed to the base.
        /// </summary>
        public GeneralJournalRepository(IApiRequestLogWriter requestLogWriter) : this(new GeneralJournalRepositoryQueryHelper(requestLogWriter),
            new GeneralJournalRepositoryCommandHelper(requestLogWriter),
            requestLogWriter)
        {
        }

        /// <summary>
        /// Accepts already-built helpers, so either one can be replaced without changing the base
        /// wiring.
        /// </summary>
        internal GeneralJournalRepository(IRepositoryQueryHelper<BusinessEventEntity, GeneralJournal> queryHelper,
            IRepositoryCommandHelper<IGeneralAccountingEvent, GeneralJournal, IGeneralAccountingService> commandHelper,
            IApiRequestLogWriter requestLogWriter) : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}

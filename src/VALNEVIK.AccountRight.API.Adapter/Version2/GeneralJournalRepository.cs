/*
 * Builds a Version2 general journal repository by passing a query helper, a command helper and a
 * request log writer to the RepositoryEx4 base class, adding no members of its own.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class GeneralJournalRepository : RepositoryEx4<GeneralJournal, IGeneralAccountingService, IGeneralAccountingEvent>
    {
        /// <summary>
        /// Creates both helpers from the same log writer, gives the command helper a new
        /// CommandContext for each repository, then chains to the internal constructor.
        /// </summary>
        public GeneralJournalRepository(IApiRequestLogWriter requestLogWriter)
            : this(
                new GeneralJournalRepositoryQueryHelperEx(requestLogWriter),
                new GeneralJournalRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                requestLogWriter)
        {
        }

        /// <summary>
        /// Takes the helpers as interfaces, so callers inside this assembly can supply other
        /// implementations in place of the defaults.
        /// </summary>
        internal GeneralJournalRepository(
            IQueryHelperEx<GeneralJournal> queryHelper,
            IRepositoryCommandHelper4<IGeneralAccountingEvent, GeneralJournal, IGeneralAccountingService> commandHelper,
            IApiRequestLogWriter requestLogWriter)
            : base(
                queryHelper,
                commandHelper,
                requestLogWriter)
        {
        }
    }
}

using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Performs CRUD actions on Journal Transaction resources.
    /// </summary>
    public class JournalTransactionRepository : ReadableRepositoryEx<JournalTransaction>
    {
        /// <summary>
        /// Initializes a new instance of the JournalTransactionRepository class.
        /// </summary>
        /// <param name="requestLogWriter">Writes request logs.</param>
        public JournalTransactionRepository(IApiRequestLogWriter requestLogWriter) :
            this(new JournalTransactionRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        { }

        /// <summary>
        /// Lets another query helper be passed in. This repository is read-only and takes no
        /// command helper.
        /// </summary>
        internal JournalTransactionRepository(IQueryHelperEx<JournalTransaction> queryHelper,
            IApiRequestLogWriter requestLogWriter) :
            base(queryHelper, requestLogWriter)
        { }
    }
}

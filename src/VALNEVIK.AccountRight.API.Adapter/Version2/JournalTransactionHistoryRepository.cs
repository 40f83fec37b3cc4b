/*
 * Repository that exposes journal transaction history as a read-only API resource. It runs queries
 * through the ReadableRepositoryEx base class and a query helper for this type.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SortOperator = SD.LLBLGen.Pro.ORMSupportClasses.SortOperator;
using EntityType = VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.EntityType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class JournalTransactionHistoryRepository : ReadableRepositoryEx<JournalTransactionHistory>
    {
        /// <summary>
        /// The public constructor builds the standard query helper from the same log writer it
        /// passes to the base class.
        /// </summary>
        public JournalTransactionHistoryRepository(IApiRequestLogWriter requestLogWriter) :
            this(new JournalTransactionHistoryRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// The internal constructor accepts any IQueryHelperEx for this type, so a different helper
        /// can be supplied inside the assembly.
        /// </summary>
        internal JournalTransactionHistoryRepository(IQueryHelperEx<JournalTransactionHistory> queryHelper, IApiRequestLogWriter requestLogWriter) : base(queryHelper, requestLogWriter)
        {
        }
    }
}

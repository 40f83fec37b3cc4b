/*
 * Exposes bank reconciliation reports as a read-only repository built on ReadableRepositoryEx. The
 * public constructor builds the default query helper from the request log writer, a
 * BankReconciliationReportValidator and a SurrogateKeyHelper. The internal constructor takes any
 * IQueryHelperEx, so a different helper can be supplied.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using Common;
    using Core.Base;
    using Core.Interfaces.DTOs;
    using Core.Domain;
    using Core.Utilities.Extensions;

    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
    using VALNEVIK.Huxley.Utilities;

    public class BankReconciliationReportRepository : ReadableRepositoryEx<BankReconciliationReport>
    {
        /// <summary>
        /// Passes the same request log writer to both the default query helper and the base
        /// repository.
        /// </summary>
        public BankReconciliationReportRepository(IApiRequestLogWriter requestLogWriter)
            : this(new BankReconciliationReportQueryHelper(requestLogWriter, new BankReconciliationReportValidator(), new SurrogateKeyHelper()), requestLogWriter)
        {
        }

        internal BankReconciliationReportRepository(IQueryHelperEx<BankReconciliationReport> queryHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, requestLogWriter)
        {
        }
    }
}

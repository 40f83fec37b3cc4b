using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The Profit Loss repository.
    /// </summary>
    public class ProfitLossDistributionRepository : ReadableRepositoryEx<ProfitLossDistribution>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProfitLossDistributionRepository" /> class.
        /// </summary>
        /// <param name="requestLogWriter">The instance of request log writer.</param>
        public ProfitLossDistributionRepository(IApiRequestLogWriter requestLogWriter) :
            this(new ProfitLossDistributionRepositoryQueryHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfitLossDistributionRepository" /> class.
        /// </summary>
        /// <param name="queryHelper">The instance of query helper.</param>
        /// <param name="requestLogWriter">The instance of request log writer.</param>
        internal ProfitLossDistributionRepository(IQueryHelperEx<ProfitLossDistribution> queryHelper, IApiRequestLogWriter requestLogWriter) : base(queryHelper, requestLogWriter)
        {
        }
    }
}

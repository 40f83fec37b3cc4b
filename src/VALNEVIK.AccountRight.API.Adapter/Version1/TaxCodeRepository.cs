/*
 * Exposes tax codes through the generic AccountRight repository by handing it the tax-code query
 * helper, the tax-code command helper and the request log writer.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    #region

    using System.Linq.Expressions;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Utilities;
    using VALNEVIK.Huxley.Domain.LLBLGen;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

    using SD.LLBLGen.Pro.QuerySpec;

    using TaxCodeType = VALNEVIK.AccountRight.API.Version1.Contracts.TaxCodeType;

    #endregion

    public class TaxCodeRepository : AccountRightRepository<ITaxCode, IRepositoryCommandHelper<ITaxCode, TaxCode, ITaxCodeService>, ITaxCodeService, TaxCodeEntity, TaxCode>
    {
        #region Constructors and Destructors

        /// <summary>
        /// Creates the default query and command helpers, passes the same log writer to each, and
        /// then chains to the internal constructor.
        /// </summary>
        public TaxCodeRepository(IApiRequestLogWriter requestLogWriter) 
            : this(new TaxCodeRepositoryQueryHelper(requestLogWriter), new TaxCodeRepositoryCommandHelper(requestLogWriter), requestLogWriter)
        {
        }

        /// <summary>
        /// Takes the helpers as interfaces, so code inside this assembly can pass its own query or
        /// command helper to the base repository.
        /// </summary>
        internal TaxCodeRepository(
            IRepositoryQueryHelper<TaxCodeEntity, TaxCode> queryHelper, 
            IRepositoryCommandHelper<ITaxCode, TaxCode, ITaxCodeService> commandHelper, 
            IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }

        #endregion
    }
}

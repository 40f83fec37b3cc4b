/*
 * Tax code repository for the version 2 API; it binds AccountRightRepository4 to the tax code
 * contract, service, entity and helper types. The public constructor builds a
 * TaxCodeRepositoryQueryHelper and a TaxCodeRepositoryCommandHelper, and both share the given
 * request log writer. The internal constructor accepts any query and command helpers, so code in
 * the same assembly can pass its own.
 */
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using System.Linq.Expressions;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.API.Services;
using AC = VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.DataAccessLayer;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class TaxCodeRepository : AccountRightRepository4<
                                            ITaxCode,
                                            IRepositoryCommandHelper4<ITaxCode, AC.TaxCode, ITaxCodeService>,
                                            ITaxCodeService,
                                            TaxCodeEntity,
                                            AC.TaxCode>
    {
        /// <summary>
        /// Each repository built this way gets a fresh CommandContext for its command helper.
        /// </summary>
        public TaxCodeRepository(IApiRequestLogWriter requestLogWriter)
            : this(new TaxCodeRepositoryQueryHelper(requestLogWriter),
                   new TaxCodeRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                   requestLogWriter)
        { }

        /// <summary>
        /// Hands both helpers and the log writer straight to the base repository, which does all
        /// the work.
        /// </summary>
        internal TaxCodeRepository(IRepositoryQueryHelper2<TaxCodeEntity, AC.TaxCode> queryHelper,
                                IRepositoryCommandHelper4<ITaxCode, AC.TaxCode, ITaxCodeService> commandHelper,
                                IApiRequestLogWriter requestLogWriter )
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
    }
}

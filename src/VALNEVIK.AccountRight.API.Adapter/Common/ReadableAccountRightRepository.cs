/*
 * Read-only repository that forwards every call to an IRepositoryQueryHelper. ExecuteOperation on
 * the IApiCompanyFile supplies the concrete company file to each call. The repository adds no
 * filtering of its own. The request log writer is given to the constructor, and
 * SetApiRequestContext later writes the request context into it.
 */
using System.Web.Http.OData.Query;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public abstract class ReadableAccountRightRepository<TIAccountRightEntity, THuxleyLLBLEntity, TApiEntity>
        : IReadableRepository<IApiCompanyFile, TApiEntity, string>, IApiRequestContextSupport
        where TIAccountRightEntity : class, IBusinessObject
        where THuxleyLLBLEntity : IEntityCore
        where TApiEntity : class, IEntity<string>
    {
        protected ReadableAccountRightRepository(IRepositoryQueryHelper<THuxleyLLBLEntity, TApiEntity> queryHelper, IApiRequestLogWriter requestLogWriter)
        {
            QueryHelper = queryHelper;
            RequestLogWriter = requestLogWriter;
        }

        /// <summary>
        /// The internal setter lets code in the same assembly replace the helper after
        /// construction.
        /// </summary>
        protected internal IRepositoryQueryHelper<THuxleyLLBLEntity, TApiEntity> QueryHelper { get; internal set; }
        public IApiRequestLogWriter RequestLogWriter { get; set; }

        /// <summary>
        /// Unlike the Get overloads, this passes the OData options to the helper, together with a
        /// null filter.
        /// </summary>
        public virtual IQueryable<TApiEntity> GetRange(IApiCompanyFile companyFile, ODataQueryOptions options = null)
        {
            return companyFile.ExecuteOperation(a => QueryHelper.GetApiEntities(a, options, null));
        }

        /// <summary>
        /// The options are not passed on, so this behaves exactly like Get(companyFile, id).
        /// </summary>
        public TApiEntity Get(IApiCompanyFile companyFile, string id, ODataQueryOptions options)
        {
            return companyFile.ExecuteOperation(accountRightCompanyFile => QueryHelper.GetApiEntity(accountRightCompanyFile, id));
        }

        public virtual TApiEntity Get(IApiCompanyFile companyFile, string id)
        {
            return companyFile.ExecuteOperation(accountRightCompanyFile => QueryHelper.GetApiEntity(accountRightCompanyFile, id));
        }

        /// <summary>
        /// Requires RequestLogWriter to be non-null here; there is no null check, unlike
        /// ReadableAccountRightRepository2.
        /// </summary>
        public void SetApiRequestContext(IApiRequestContext apiRequestContext)
        {
            RequestLogWriter.ApiRequestContext = apiRequestContext;
        }
    }
}

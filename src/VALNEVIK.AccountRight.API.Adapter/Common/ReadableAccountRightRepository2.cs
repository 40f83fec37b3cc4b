/*
 * Read-only repository over an IRepositoryQueryHelper2, whose API entities carry a Guid UID. Each
 * call unwraps the IApiCompanyFile with ExecuteOperation and forwards to the helper. OData options
 * are accepted but never passed on. Every member is virtual, so subclasses can replace single
 * reads. Setting the request context is skipped when no log writer is present.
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
    public abstract class ReadableAccountRightRepository2<TIAccountRightEntity, THuxleyLLBLEntity, TApiEntity>
        : IReadableRepository<IApiCompanyFile, TApiEntity, string>, IApiRequestContextSupport
        where TIAccountRightEntity : class, IBusinessObject
        where THuxleyLLBLEntity : IEntityCore
        where TApiEntity : class, IEntityUid
    {
        protected ReadableAccountRightRepository2(IRepositoryQueryHelper2<THuxleyLLBLEntity, TApiEntity> queryHelper, IApiRequestLogWriter requestLogWriter)
        {
            QueryHelper = queryHelper;
            RequestLogWriter = requestLogWriter;
        }

        protected internal IRepositoryQueryHelper2<THuxleyLLBLEntity, TApiEntity> QueryHelper { get; internal set; }
        public IApiRequestLogWriter RequestLogWriter { get; set; }

        /// <summary>
        /// The options are not used: the helper receives a null filter and returns every row of its
        /// base query.
        /// </summary>
        public virtual IQueryable<TApiEntity> GetRange(IApiCompanyFile companyFile, ODataQueryOptions options = null)
        {
            return companyFile.ExecuteOperation(a => QueryHelper.GetApiEntities(a, null));
        }

        /// <summary>
        /// Same result as Get(companyFile, id); the options are ignored.
        /// </summary>
        public virtual TApiEntity Get(IApiCompanyFile companyFile, string id, ODataQueryOptions options)
        {
            return companyFile.ExecuteOperation(accountRightCompanyFile => QueryHelper.GetApiEntity(accountRightCompanyFile, id));
        }

        public virtual TApiEntity Get(IApiCompanyFile companyFile, string id)
        {
            return companyFile.ExecuteOperation(accountRightCompanyFile => QueryHelper.GetApiEntity(accountRightCompanyFile, id));
        }

        /// <summary>
        /// The null check allows a repository built without a log writer to accept a request
        /// context without error.
        /// </summary>
        public virtual void SetApiRequestContext(IApiRequestContext apiRequestContext)
        {
            if (RequestLogWriter != null)
            {
                RequestLogWriter.ApiRequestContext = apiRequestContext;
            }
        }
    }
}

/*
 * Read-only repository over an IQueryHelperEx that times each call under a "ReadableRepositoryEx"
 * label. Ids arrive as strings and are parsed into Guids before the helper is called.
 * SetApiRequestContext stores the context and passes it on to both the log writer and the query
 * helper. The later reads depend on that context having been passed on.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Domain;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public abstract class ReadableRepositoryEx<T> : IReadableRepository<IApiCompanyFile, T, string>, IApiRequestContextSupport
    {
        protected IQueryHelperEx<T> QueryHelper { get; private set; }

        protected ReadableRepositoryEx(IQueryHelperEx<T> queryHelperEx, IApiRequestLogWriter requestLogWriter)
        {
            QueryHelper = queryHelperEx;
            RequestLogWriter = requestLogWriter;
        }

        /// <summary>
        /// QueryHelperEx.GetEntities materialises its rows before returning, so this timing covers
        /// the database fetch.
        /// </summary>
        public IQueryable<T> GetRange(IApiCompanyFile context, ODataQueryOptions options = null)
        {
            using (new StopwatchProfiling(RequestLogWriter, $"ReadableRepositoryEx::GetRange({typeof(T).Name})"))
            {
                return context.ExecuteOperation(file => QueryHelper.GetEntities(file, options));
            }

        }

        /// <summary>
        /// new Guid(id) throws a FormatException for text that is not a Guid and an
        /// ArgumentNullException for null, before the helper runs.
        /// </summary>
        public T Get(IApiCompanyFile context, string id, ODataQueryOptions options)
        {
            using (new StopwatchProfiling(RequestLogWriter, $"ReadableRepositoryEx::Get({typeof(T).Name}, {id})"))
            {
                return context.ExecuteOperation(file => QueryHelper.GetEntity(file, new Guid(id), options));
            }
        }

        public T Get(IApiCompanyFile context, string id)
        {
            using (new StopwatchProfiling(RequestLogWriter, $"ReadableRepositoryEx::Get({typeof(T).Name}, {id})"))
            {
                return context.ExecuteOperation(file => QueryHelper.GetEntity(file, new Guid(id), null));
            }
        }

        /// <summary>
        /// The context goes to three places: this class, the log writer when one exists, and the
        /// query helper. The helper has no null check, so it must be set.
        /// </summary>
        public void SetApiRequestContext(IApiRequestContext apiRequestContext)
        {
            ApiRequestContext = apiRequestContext;
            if (RequestLogWriter != null)
            {
                RequestLogWriter.ApiRequestContext = apiRequestContext;
            }
            QueryHelper.ApiRequestContext = apiRequestContext;
        }

        protected Core.Interfaces.DTOs.IApiRequestContext ApiRequestContext { get; private set; }
        public IApiRequestLogWriter RequestLogWriter { get; private set; }
    }
}

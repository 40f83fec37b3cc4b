/*
 * Base repository for operations on a company file. Each public entry point (Execute, Get,
 * GetRange, Update) passes its matching virtual operation to the company file's ExecuteOperation,
 * wrapped in HuxleyCallHelper.Call with the request log writer. Subclasses override only the
 * operations they support, and the others throw NotSupportedException. SetApiRequestContext
 * attaches the request context to the log writer.
 */
using System;
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using SD.LLBLGen.Pro.ORMSupportClasses;
using ValidationResult = VALNEVIK.AccountRight.API.Core.Base.ValidationResult;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public abstract class OperationRepository<TRequest, TResponse> : IOperationRepositoryEx<IApiCompanyFile, TRequest, TResponse>, IApiRequestContextSupport
        where TRequest : class
        where TResponse : class
    {
        public IApiRequestLogWriter RequestLogWriter { get; }
        protected ICommandContext CommandContext { get; private set; }

        protected OperationRepository(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
        {
            RequestLogWriter = requestLogWriter;
            CommandContext = commandContext;
        }

        /// <summary>
        /// ExecuteOperation hands the lambda the ApiCompanyFile that the protected operations need;
        /// the request reaches the operation through the closure, not through
        /// HuxleyCallHelper.Call.
        /// </summary>
        public TResponse Execute(IApiCompanyFile apiCompanyFile, TRequest request)
        {
            return apiCompanyFile.ExecuteOperation(file =>
                HuxleyCallHelper.Call<TRequest, TResponse>(() => ExecuteOperation(file, request), null, default(TRequest), RequestLogWriter));
        }

        /// <summary>
        /// Virtual, so a subclass can replace the whole wrapper and not only GetOperation.
        /// </summary>
        public virtual TResponse Get(IApiCompanyFile companyFile, string id, string originalRequestUri = null)
        {
            return companyFile.ExecuteOperation(file =>
                HuxleyCallHelper.Call<TRequest, TResponse>(() => GetOperation(file, id, originalRequestUri), null, default(TRequest), RequestLogWriter));
        }

        /// <summary>
        /// oDataQueryOptions may be null and is passed unchanged to GetRangeOperation.
        /// </summary>
        public IQueryable<TResponse> GetRange(IApiCompanyFile companyFile, string originalRequestUri,
            ODataQueryOptions oDataQueryOptions = null)
        {
            return companyFile.ExecuteOperation(file =>
                HuxleyCallHelper.Call<TRequest, IQueryable<TResponse>>(() => GetRangeOperation(file, originalRequestUri, oDataQueryOptions), null, default(TRequest), RequestLogWriter));
        }

        public TResponse Update(IApiCompanyFile companyFile, TRequest request, OperationContext operationContext)
        {
            return companyFile.ExecuteOperation(file =>
                HuxleyCallHelper.Call<TRequest, TResponse>(() => UpdateOperation(file, request, operationContext), null, default(TRequest), RequestLogWriter));
        }

        /// <summary>
        /// Public, unlike GetOperation and ExecuteOperation, which are protected.
        /// </summary>
        public virtual TResponse UpdateOperation(ApiCompanyFile companyFile, TRequest request,
            OperationContext operationContext)
        {
            throw new NotSupportedException();
        }

        public virtual IQueryable<TResponse> GetRangeOperation(ApiCompanyFile file, string originalRequestUri, ODataQueryOptions oDataQueryOptions)
        {
            throw new NotSupportedException();
        }

        protected virtual TResponse GetOperation(ApiCompanyFile file, string id, string originalRequestUri)
        {
            throw new NotSupportedException();
        }

        protected virtual TResponse ExecuteOperation(ApiCompanyFile apiCompanyFile, TRequest request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With no log writer the context is silently dropped.
        /// </summary>
        public void SetApiRequestContext(IApiRequestContext apiRequestContext)
        {
            if (RequestLogWriter != null)
            {
                RequestLogWriter.ApiRequestContext = apiRequestContext;
            }
        }
    }
}

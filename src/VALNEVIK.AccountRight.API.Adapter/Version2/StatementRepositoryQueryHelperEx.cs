/*
 * Query helper for customer-form entities, built by the statement repositories with a separate
 * generic instance for each statement entity type.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class StatementRepositoryQueryHelperEx<TEntity> : ICustomerFormQueryHelper<TEntity>
        where TEntity : class, IEntityUid
    {
        public StatementRepositoryQueryHelperEx(IApiRequestLogWriter logWriter)
        {
        }

        /// <summary>
        /// Auto-property with no default, so it stays null until a caller assigns the request
        /// context.
        /// </summary>
        public IApiRequestContext ApiRequestContext { get; set; }
    }
}

using System;
using System.Linq;
using System.Linq.Expressions;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Constants;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using EntityCollection = SD.LLBLGen.Pro.ORMSupportClasses.EntityCollection;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <summary>
    ///     Provides a generic repository that enables functionality for entities with Uid as the Primary Key.
    ///     Our convention is that this Repository will be used when RESTful Create, Update and Delete HTTP verbs are required
    ///     to use an UID property in the URI.
    ///     Otherwise use the other version of AccountRightRepository that is for use when the record ID is the Primary Key.
    /// </summary>
    /// <typeparam name="THuxleyLLBLEntity">The entity framework class used to implement IAccountRightEntity.</typeparam>
    /// <typeparam name="TApiEntity">The type of entity that is returned from the repository.</typeparam>
    /// <typeparam name="TIAccountRightAggregateRoot">The System Framework Aggregate Root</typeparam>
    public abstract class AccountRightRepository2<TIAccountRightAggregateRoot, TAccountRightAggregateRepositoryCommandHelper, TIAccountRightAggregateService, THuxleyLLBLEntity, TApiEntity> :
        ReadableAccountRightRepository2<TIAccountRightAggregateRoot, THuxleyLLBLEntity, TApiEntity>,
        IRepository2<IApiCompanyFile, TApiEntity, string>
        where THuxleyLLBLEntity : IEntityCore
        where TApiEntity : class, IEntityUid
        where TAccountRightAggregateRepositoryCommandHelper : class, IRepositoryCommandHelper2<TIAccountRightAggregateRoot, TApiEntity, TIAccountRightAggregateService>
        where TIAccountRightAggregateRoot : class, IAggregateRoot
        where TIAccountRightAggregateService : Huxley.API.Services.Core.IBusinessObjectService<TIAccountRightAggregateRoot>
    {


        #region Queries
        protected AccountRightRepository2(IRepositoryQueryHelper2<THuxleyLLBLEntity, TApiEntity> queryHelper, TAccountRightAggregateRepositoryCommandHelper commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, requestLogWriter)
        {
            CommandHelper = commandHelper;
        }

        protected internal TAccountRightAggregateRepositoryCommandHelper CommandHelper { get; internal set; }

        #endregion
        #region Commands

        /// <summary>
        /// Updates only when the UID is not Guid.Empty and resolves to a non-zero primary key.
        /// Otherwise, including a UID not found in the company file, the instance is inserted.
        /// </summary>
        public virtual TApiEntity SaveByUid(IApiCompanyFile companyFile, TApiEntity instance)
        {
            // Lazy, so an empty UID skips the lookup entirely.
            var primaryKeyLazy = new Lazy<int?>(() => companyFile.ExecuteOperation(accountRightCompanyFile => QueryHelper.GetPrimaryKeyValue(accountRightCompanyFile, instance.UID.ToString())));

            return (instance.UID != default(Guid) && primaryKeyLazy.Value.HasValue && primaryKeyLazy.Value != 0)
                ? Update(companyFile, instance, primaryKeyLazy.Value.Value)
                : Insert(companyFile, instance);
        }

        protected TApiEntity Insert(IApiCompanyFile companyFile, TApiEntity apiEntity)
        {
            // Each command here gets its own new OperationContext; none is shared between calls.
            var returnEntity = CommandHelper.Insert(companyFile, apiEntity, new OperationContext(), Get);

            var entity = returnEntity as IBaseEntity;
            // Only inserted results are flagged new; Update leaves the flag alone.
            entity?.SetIsNew(true);
            return returnEntity;
        }

        public virtual void Delete(IApiCompanyFile companyFile, string id)
        {
            CommandHelper.Delete(companyFile, new OperationContext(), id, QueryHelper);
        }

        private TApiEntity Update(IApiCompanyFile companyFile, TApiEntity apiEntity, int primaryKey)
        {
            var returnEntity = CommandHelper.Update(companyFile, apiEntity, new OperationContext(), primaryKey, Get);

            return returnEntity;
        }

        #endregion
    }
}

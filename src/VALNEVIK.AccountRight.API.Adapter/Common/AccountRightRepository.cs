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
    ///     Provides a generic repository that enables functionality for entities with Id as the Primary Key.
    ///     Our convention is that this Repository will be used when RESTful Create, Update and Delete HTTP verbs are required
    ///     to use an ItemId property in the URI.
    ///     Otherwise use the other version of AccountRightRepository that is for use when the Uid is the Primary Key.
    /// </summary>
    /// <typeparam name="THuxleyLLBLEntity">The entity framework class used to implement IAccountRightEntity.</typeparam>
    /// <typeparam name="TApiEntity">The type of entity that is returned from the repository.</typeparam>
    /// <typeparam name="TIAccountRightAggregateRoot">The System Framework Aggregate Root</typeparam>
    public abstract class AccountRightRepository<TIAccountRightAggregateRoot, TAccountRightAggregateRepositoryCommandHelper, TIAccountRightAggregateService, THuxleyLLBLEntity, TApiEntity> :
        ReadableAccountRightRepository<TIAccountRightAggregateRoot, THuxleyLLBLEntity, TApiEntity>,
        IRepository<IApiCompanyFile, TApiEntity, string>
        where THuxleyLLBLEntity : IEntityCore
        where TApiEntity : class, IEntity<string>
        where TAccountRightAggregateRepositoryCommandHelper : class, IRepositoryCommandHelper<TIAccountRightAggregateRoot, TApiEntity, TIAccountRightAggregateService>
        where TIAccountRightAggregateRoot : class, IAggregateRoot
        where TIAccountRightAggregateService : Huxley.API.Services.Core.IBusinessObjectService<TIAccountRightAggregateRoot>
    {
        protected AccountRightRepository(IRepositoryQueryHelper<THuxleyLLBLEntity, TApiEntity> queryHelper, TAccountRightAggregateRepositoryCommandHelper commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, requestLogWriter)
        {
            CommandHelper = commandHelper;
        }

        #region Queries

        protected internal TAccountRightAggregateRepositoryCommandHelper CommandHelper { get; internal set; }

        #endregion

        #region Commands

        /// <summary>
        /// An id argument takes precedence over instance.Id. It updates only when the id resolves
        /// to a non-zero primary key. A blank id, an id not found, or one resolving to 0 all fall
        /// through to Insert rather than failing.
        /// </summary>
        public virtual TApiEntity Save(IApiCompanyFile companyFile, TApiEntity instance, string id = null)
        {
            // Lazy so that a blank id never triggers the key lookup; the && short-circuits before
            // Value is read.
            var primaryKeyLazy = new Lazy<int?>(() => companyFile.ExecuteOperation(accountRightCompanyFile => QueryHelper.GetPrimaryKeyValue(accountRightCompanyFile, id ?? instance.Id)));

            return (!string.IsNullOrWhiteSpace(id ?? instance.Id) && primaryKeyLazy.Value.HasValue && primaryKeyLazy.Value != 0)
                ? Update(companyFile, instance, primaryKeyLazy.Value.Value)
                : Insert(companyFile, instance);
        }

        public virtual void Delete(IApiCompanyFile companyFile, string id)
        {
            CommandHelper.Delete(companyFile, id, QueryHelper);
        }

        protected TApiEntity Insert(IApiCompanyFile companyFile, TApiEntity apiEntity)
        {
            var returnEntity = CommandHelper.Insert(companyFile, apiEntity, Get);

            var entity = returnEntity as IBaseEntity;
            // Only inserted results are flagged new; Update never sets the flag. Results that are
            // not IBaseEntity come back unmarked.
            entity?.SetIsNew(true);
            return returnEntity;
        }

        private TApiEntity Update(IApiCompanyFile companyFile, TApiEntity apiEntity, int primaryKey)
        {
            var returnEntity = CommandHelper.Update(companyFile, apiEntity, primaryKey, Get);

            return returnEntity;
        }

        #endregion
    }
}

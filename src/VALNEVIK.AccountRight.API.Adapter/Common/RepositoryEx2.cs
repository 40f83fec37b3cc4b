/*
 * Base repository for API entities backed by an aggregate-root business service: reads come from
 * the inherited readable repository, while saves and deletes are handed to a command helper. Save
 * picks insert or update by looking up the entity's primary key in the company file from its UID,
 * and both paths pass the Get method to the helper along with the entity and operation context.
 * Derived classes supply the query helper, command helper and request log writer through the
 * constructor.
 */
#region

using System;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;

#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public abstract class RepositoryEx2<TApiEntity, TIAccountRightAggregateService, TIAccountRightAggregateRoot>
        : ReadableRepositoryEx<TApiEntity>, IRepository3<IApiCompanyFile, TApiEntity, string>
        where TApiEntity : class, IEntityUid
        where TIAccountRightAggregateService : IBusinessObjectService<TIAccountRightAggregateRoot>
        where TIAccountRightAggregateRoot : class, IAggregateRoot
    {
        private readonly IRepositoryCommandHelper2<TIAccountRightAggregateRoot, TApiEntity,
            TIAccountRightAggregateService> _commandHelper;

        protected RepositoryEx2(IQueryHelperEx<TApiEntity> queryHelper,
            IRepositoryCommandHelper2<TIAccountRightAggregateRoot, TApiEntity, TIAccountRightAggregateService>
                commandHelper,
            IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, requestLogWriter)
        {
            _commandHelper = commandHelper;
        }

        public TApiEntity Save(IApiCompanyFile apiCompanyFile, OperationContext context, TApiEntity instance)
        {
            // The Lazy defers the key lookup so an empty UID short-circuits without querying the
            // company file; once evaluated, the same value serves the null and zero checks and the
            // Update call.
            var primaryKeyExec = new Lazy<int?>(() => apiCompanyFile.ExecuteOperation(accountRightCompanyFile => QueryHelper.GetPrimaryKeyValue(accountRightCompanyFile, instance.UID.ToString())));
            // An empty UID, a UID with no key (null) or a key of 0 is treated as new and inserted;
            // only a found non-zero key leads to an update with that key.
            return (instance.UID == Guid.Empty || primaryKeyExec.Value == null || primaryKeyExec.Value == 0)
                ? Insert(apiCompanyFile, instance, context)
                : Update(apiCompanyFile, instance, context, primaryKeyExec.Value.Value);
        }

        private TApiEntity Insert(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context)
        {
            var insertedItem = _commandHelper.Insert(companyFile, apiEntity, context, Get);

            // Only entities implementing IBaseEntity are flagged as new; other types are returned
            // without the flag.
            var entity = insertedItem as IBaseEntity;
            entity?.SetIsNew(true);

            return insertedItem;
        }

        private TApiEntity Update(IApiCompanyFile companyFile, TApiEntity apiEntity, OperationContext context,
            int primaryKey)
        {
            return _commandHelper.Update(companyFile, apiEntity, context, primaryKey, Get);
        }

        public virtual void Delete(IApiCompanyFile companyFile, OperationContext context, string id)
        {
            _commandHelper.Delete(companyFile, context, id, QueryHelper);
        }

        /// <summary>
        /// The overload without a company file has nothing to work against and always throws
        /// NotSupportedException.
        /// </summary>
        public void Delete(OperationContext context, string id)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Writable repositories built on ReadableRepositoryEx: SaveByUid chooses insert or update, and
 * Delete forwards to a command helper. An empty UID always means insert, with no lookup. Otherwise
 * the query helper looks up the RecordId for the UID, and null or 0 means insert while any other
 * value is the key passed to update. RepositoryEx always hands its Get method to the command
 * helper. RepositoryEx4 adds a returnEntity flag; when it is false, that callback is not passed
 * and the caller's own instance is returned.
 */
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Services.Core.OperationsCache;
using VALNEVIK.Huxley.API.Services.Core;
using System;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.AccountRight.API.Core.Utilities.Diagnostics;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public abstract class RepositoryEx<TApiEntity, TIAccountRightAggregateService, TIAccountRightAggregateRoot> : ReadableRepositoryEx<TApiEntity>, IRepository2<IApiCompanyFile, TApiEntity, string>
        where TApiEntity : class, IEntityUid
        where TIAccountRightAggregateService : IBusinessObjectService<TIAccountRightAggregateRoot>
        where TIAccountRightAggregateRoot : class, IAggregateRoot
    {
        /// <summary>
        /// Performs the insert, update and delete calls; reads go through the inherited
        /// QueryHelper.
        /// </summary>
        private readonly IRepositoryCommandHelper2<TIAccountRightAggregateRoot, TApiEntity, TIAccountRightAggregateService> _commandHelper;

        protected RepositoryEx(IQueryHelperEx<TApiEntity> queryHelper,
            IRepositoryCommandHelper2<TIAccountRightAggregateRoot, TApiEntity, TIAccountRightAggregateService> commandHelper, IApiRequestLogWriter requestLogWriter)
                : base(queryHelper, requestLogWriter)
        {
            _commandHelper = commandHelper;
        }

        /// <summary>
        /// Example: an empty UID makes the first test true, so the lookup never runs and the
        /// instance is inserted. A UID whose lookup returns 42 is updated with key 42, while a
        /// lookup result of null or 0 leads to an insert.
        /// </summary>
        public TApiEntity SaveByUid(IApiCompanyFile context, TApiEntity instance)
        {
            // Lazy makes the key lookup run at most once, although its Value is read up to three
            // times below, and not at all when the UID is empty.
            Lazy<int?> getExistingPrimaryKeyRecordId = new Lazy<int?>(() =>
            {
                return context.ExecuteOperation(accountRightCompanyFile =>
                    QueryHelper.GetPrimaryKeyValue(accountRightCompanyFile, instance.UID.ToString()));
            });


            // The cast is reached only after the null test has failed, so Value is non-null there.
            var createNewEntity = instance.UID == default(Guid) || getExistingPrimaryKeyRecordId.Value == null ||
                                  (int)getExistingPrimaryKeyRecordId.Value == 0;

            // Only the write runs inside this service operation scope; the key lookup has already
            // run above it.
            using (new ServiceOperationContext("instanceSaveByUid"))
            {
                TApiEntity entity = createNewEntity
                    ? Insert(context, instance)
                    : Update(context, instance, getExistingPrimaryKeyRecordId.Value.Value);
                return entity;
            }
        }

        private TApiEntity Insert(IApiCompanyFile companyFile, TApiEntity apiEntity)
        {
            // Passes this repository's Get method to the command helper as a callback.
            var entity = _commandHelper.Insert(companyFile, apiEntity, new OperationContext(), Get);
            // The new-entity flag is set only when the returned entity implements IBaseEntity; any
            // other entity is returned as it is.
            if (entity is IBaseEntity iBaseEntity)
            {
                iBaseEntity.SetIsNew(true);
            }
            return entity;
        }

        private TApiEntity Update(IApiCompanyFile companyFile, TApiEntity apiEntity, int primaryKey)
        {
            return _commandHelper.Update(companyFile, apiEntity, new OperationContext(), primaryKey, Get);
        }

        /// <summary>
        /// Passes the inherited query helper on to the command helper together with the string id.
        /// </summary>
        public virtual void Delete(IApiCompanyFile companyFile, string id)
        {
            _commandHelper.Delete(companyFile, new OperationContext(), id, QueryHelper);
        }
    }

    public abstract class RepositoryEx4<TApiEntity, TIAccountRightAggregateService, TIAccountRightAggregateRoot> : ReadableRepositoryEx<TApiEntity>, IRepository4<IApiCompanyFile, TApiEntity, string>
        where TApiEntity : class, IEntityUid
        where TIAccountRightAggregateService : IBusinessObjectService<TIAccountRightAggregateRoot>
        where TIAccountRightAggregateRoot : class, IAggregateRoot
    {
        private readonly IRepositoryCommandHelper4<TIAccountRightAggregateRoot, TApiEntity, TIAccountRightAggregateService> _commandHelper;

        protected RepositoryEx4(IQueryHelperEx<TApiEntity> queryHelper,
            IRepositoryCommandHelper4<TIAccountRightAggregateRoot, TApiEntity, TIAccountRightAggregateService> commandHelper, IApiRequestLogWriter requestLogWriter)
                : base(queryHelper, requestLogWriter)
        {
            _commandHelper = commandHelper;
        }

        /// <summary>
        /// Same insert-or-update decision as RepositoryEx.SaveByUid; returnEntity only chooses
        /// between the two command-helper forms.
        /// </summary>
        public TApiEntity SaveByUid(IApiCompanyFile context, TApiEntity instance, bool returnEntity)
        {
            Lazy<int?> getExistingPrimaryKeyRecordId = new Lazy<int?>(() =>
            {
                return context.ExecuteOperation(accountRightCompanyFile =>
                    QueryHelper.GetPrimaryKeyValue(accountRightCompanyFile, instance.UID.ToString()));
            });


            var createNewEntity = instance.UID == default(Guid) || getExistingPrimaryKeyRecordId.Value == null ||
                                  (int)getExistingPrimaryKeyRecordId.Value == 0;

            using (new ServiceOperationContext("instanceSaveByUid"))
            {
                TApiEntity entity = createNewEntity
                    ? Insert(context, instance, returnEntity)
                    : Update(context, instance, getExistingPrimaryKeyRecordId.Value.Value, returnEntity);
                return entity;
            }
        }

        private TApiEntity Insert(IApiCompanyFile companyFile, TApiEntity apiEntity, bool returnEntity)
        {
            // Here Insert returns the new UID, which is written back onto the caller's instance.
            // The cast is unchecked, so TApiEntity must implement IBaseEntity or an
            // InvalidCastException is thrown.
            if (!returnEntity)
            {
                apiEntity.UID = _commandHelper.Insert(companyFile, apiEntity, new OperationContext());
                ((IBaseEntity)apiEntity).SetIsNew(true);
                return apiEntity;
            }

            var entity = _commandHelper.Insert(companyFile, apiEntity, new OperationContext(), Get);
            if (entity is IBaseEntity iBaseEntity)
            {
                iBaseEntity.SetIsNew(true);
            }

            return entity;
        }

        private TApiEntity Update(IApiCompanyFile companyFile, TApiEntity apiEntity, int primaryKey, bool returnEntity)
        {
            // Without returnEntity, the caller's instance is returned as it was passed in.
            if (!returnEntity)
            {
                _commandHelper.Update(companyFile, apiEntity, new OperationContext(), primaryKey);
                return apiEntity;
            }

            return _commandHelper.Update(companyFile, apiEntity, new OperationContext(), primaryKey, Get);
        }

        /// <summary>
        /// Unlike RepositoryEx.Delete, the caller supplies the OperationContext.
        /// </summary>
        public virtual void Delete(IApiCompanyFile companyFile, OperationContext context, string id)
        {
            _commandHelper.Delete(companyFile, context, id, QueryHelper);
        }
    }
}

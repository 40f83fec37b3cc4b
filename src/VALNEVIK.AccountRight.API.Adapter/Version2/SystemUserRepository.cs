/*
 * Reads system users through the inherited query helper and saves or deletes them through a
 * command helper. Save looks up the record's database key from its UID, inserts when the UID is
 * empty or no key is found, and otherwise updates by that key. Both paths pass the inherited Get
 * so the command helper can reread the stored entity by UID. Delete hands the id and the query
 * helper to the command helper, which resolves the key itself.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class SystemUserRepository : ReadableRepositoryEx<SystemUser>, IRepository3<IApiCompanyFile, SystemUser, string>
    {
        private readonly IRepositoryCommandHelper2<VALNEVIK.Huxley.API.Entities.IUser, SystemUser,
            VALNEVIK.Huxley.API.Services.Entities.IUserService> _commandHelper;


        /// <summary>
        /// Builds the default query helper and a command helper with a new CommandContext, so
        /// callers need only a log writer.
        /// </summary>
        public SystemUserRepository(IApiRequestLogWriter requestLogWriter) :
            this(new SystemUserRepositoryQueryHelper(requestLogWriter),
                new SystemUserRepositoryCommandHelper(new CommandContext()),
                requestLogWriter)
        {
        }

        private SystemUserRepository(IQueryHelperEx<SystemUser> queryHelper,
            IRepositoryCommandHelper2<VALNEVIK.Huxley.API.Entities.IUser, SystemUser,
                VALNEVIK.Huxley.API.Services.Entities.IUserService> commandHelper, IApiRequestLogWriter requestLogWriter) :
            base(queryHelper, requestLogWriter)
        {
            _commandHelper = commandHelper;
        }


        public SystemUser Save(IApiCompanyFile apiCompanyFile, OperationContext context, SystemUser instance)
        {
            // Lazy so the database lookup runs only when needed: if the UID is Guid.Empty, the ||
            // stops before primaryKeyValue.Value is read.
            var primaryKeyValue = new Lazy<int?>(() =>
            {
                return apiCompanyFile.ExecuteOperation(cf =>
                    QueryHelper.GetPrimaryKeyValue(cf, instance.UID.ToString()));
            });

            // For example, a new UID with no matching row gives a null key and goes to Insert; an
            // existing UID whose key is 42 goes to Update with 42.
            bool idOrKeyEmpty = instance.UID == Guid.Empty || primaryKeyValue.Value == null ||
                                primaryKeyValue.Value == 0;
            if (idOrKeyEmpty)
            {
                return Insert(apiCompanyFile, instance, context);
            }

            // The double Value is reached only when the key is neither null nor zero, so it cannot
            // throw here.
            return Update(apiCompanyFile, instance, context, primaryKeyValue.Value.Value);
        }


        private SystemUser Insert(IApiCompanyFile companyFile, SystemUser apiEntity, OperationContext context)
        {
            var result = _commandHelper.Insert(companyFile, apiEntity, context, Get);
            // Flags the returned entity as new when it supports IBaseEntity, which separates a
            // created user from an updated one.
            if (result is IBaseEntity b)
            {
                b.SetIsNew(true);
            }

            return result;
        }

        private SystemUser Update(IApiCompanyFile companyFile, SystemUser apiEntity, OperationContext context,
            int primaryKey)
        {
            return _commandHelper.Update(companyFile, apiEntity, context, primaryKey, Get);
        }

        /// <summary>
        ///     Deletes the user.
        /// </summary>
        public void Delete(IApiCompanyFile apiCompanyFile, OperationContext context, string id)
        {
            _commandHelper.Delete(apiCompanyFile, context, id, QueryHelper);
        }
    }
}

/*
 * Exposes users through a repository: reads go through the inherited query helper, and Save
 * chooses between insert and update by looking up the user's primary key in the company file.
 * While saving, the thread principal is replaced by one that carries the caller's user id from the
 * request context. The original principal is put back afterwards, so the command helper runs under
 * that identity only for the duration of the save.
 */
using System;
using System.Security.Principal;
using System.Threading;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using Microsoft.IdentityModel.Claims;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class UserRepository : ReadableRepositoryEx<User>, IRepository3<IApiCompanyFile, User, string>
    {
        private readonly IRepositoryCommandHelper2<IUser, User, IUserService> _commandHelper;

        public UserRepository(
            IApiRequestLogWriter requestLogWriter)
            : this(

                new UserRepositoryQueryHelper(requestLogWriter),
                new UserRepositoryCommandHelper(requestLogWriter, new CommandContext()),
                requestLogWriter)
        {
        }

        internal UserRepository(
            IQueryHelperEx<User> queryHelper,
            IRepositoryCommandHelper2<IUser, User, IUserService> commandHelper,
            IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, requestLogWriter)
        {
            _commandHelper = commandHelper;
        }

        public User Save(IApiCompanyFile apiCompanyFile, OperationContext context, User instance)
        {
            // The current principal is captured first so that the finally block can restore it
            // whether Insert or Update returns or throws.
            var thread = Thread.CurrentPrincipal;
            SwitchTheadPrincipal();
            try
            {
                // Lazy defers the key lookup, and the condition short-circuits, so an empty UID
                // goes straight to Insert without querying the company file. Otherwise a null or 0
                // key also means Insert, and any other key, for example 42, means Update with 42.
                var primaryKey = new Lazy<int?>(() => apiCompanyFile.ExecuteOperation
                ((accountRightCompanyFile) => QueryHelper.GetPrimaryKeyValue(accountRightCompanyFile, instance.UID.ToString())));
                return instance.UID == Guid.Empty || primaryKey.Value == null || primaryKey.Value == 0
                    ? Insert(apiCompanyFile, instance, context)
                    : Update(apiCompanyFile, instance, context, primaryKey.Value.Value);
            }
            finally
            {
                Thread.CurrentPrincipal = thread;
            }
        }

        private User Insert(IApiCompanyFile companyFile, User apiEntity, OperationContext context)
        {
            // The inherited Get method is handed to the command helper as a delegate together with
            // the entity and context.
            var result = _commandHelper.Insert(
                companyFile,
                apiEntity,
                context,
                Get);

            // Only results that implement IBaseEntity are flagged as new, which marks them as
            // created by this call.
            if (result is IBaseEntity entity)
            {
                entity.SetIsNew(true);
            }
            return result;

        }


        private User Update(IApiCompanyFile companyFile, User apiEntity, OperationContext context, int primaryKey)
        {
            var result = _commandHelper.Update(
                companyFile,
                apiEntity,
                context,
                primaryKey,
                Get);

            return result;
        }

        public void Delete(IApiCompanyFile apiCompanyFile, OperationContext context, string id)
        {
            throw new NotImplementedException();
        }

        private void SwitchTheadPrincipal()
        {
            // With no request context or no user id, the principal is left as it was, and Save
            // restores the same value it captured.
            if (ApiRequestContext == null) return;

            if (ApiRequestContext.MyDotUserId == null) return;

            var userClaimIdentity = new ClaimsIdentity();
            // The identity carries a single claim: the caller's user id under the standard
            // name-identifier claim type.
            userClaimIdentity.Claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", ApiRequestContext.MyDotUserId.ToString()));

            var principal = new ClaimsPrincipal(new[] { userClaimIdentity });

            Thread.CurrentPrincipal = principal;
        }

    }
}

/*
 * Applies user create and update requests from the API model to the Huxley user service. Insert
 * and Update both run MapUser inside DoHuxleyCall, so Huxley validation results are converted to
 * API validation results by the translate methods below. MapUser first checks the request against
 * role lookups held in a DependentData instance. It then either creates a new user or updates the
 * stored one, sets the active flag, and returns the saved user re-read through the caller's
 * surrogate-key function.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Security.Principal;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Cryptography;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class UserRepositoryCommandHelper : IRepositoryCommandHelper2<IUser, User, IUserService>
    {
        private readonly IApiRequestLogWriter _requestLogWriter;
        private readonly ICommandContext _commandContext;

        public UserRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
        {
            _requestLogWriter = requestLogWriter;
            _commandContext = commandContext;
        }

        /// <summary>
        /// Passes 0 as the primary key, so MapUser creates a user when the service finds none for
        /// it; newItemFactory and args are not used.
        /// </summary>
        public User Insert(IApiCompanyFile companyFile, User apiEntity, OperationContext context, Func<IApiCompanyFile, string, User> getEntityFromSurrogateKeyFunc, Func<IUserService, IUser> newItemFactory = null, params object[] args)
        {
            return DoHuxleyCall(() => MapUser((ApiCompanyFile)companyFile, apiEntity, 0, context, getEntityFromSurrogateKeyFunc));
        }

        /// <summary>
        /// Follows the same path as Insert with the caller's key; if no stored user is found for
        /// that key, MapUser creates one instead of failing.
        /// </summary>
        public User Update(IApiCompanyFile companyFile, User apiEntity, OperationContext context, int primaryKey, Func<IApiCompanyFile, string, User> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            return DoHuxleyCall(() => MapUser((ApiCompanyFile)companyFile, apiEntity, primaryKey, context, getEntityFromSurrogateKeyFunc));
        }

        private static SecureString CreateNewUserPassword()
        {
            // New users get a generated random password rather than one taken from the request.
            return new RandomPasswordGenerator().GeneratePassword(15);
        }

        private User MapUser(ApiCompanyFile companyFile, User apiEntity, int primaryKey, OperationContext context, Func<IApiCompanyFile, string, User> getEntityFromSurrogateKeyFunc)
        {
            // Role lookups are memoized per request, so the validation rules and the save below
            // share one GetRoleIds call.
            var data = new DependentData(_commandContext, companyFile, apiEntity);

            // ToList forces the lazy Concat chain, so every rule runs and all errors are thrown
            // together before anything is written.
            var validationErrors = Validate(apiEntity, data).ToList();
            if (validationErrors.Any())
            {
                throw new ValidationException(validationErrors);
            }
            var service = companyFile.CreateService<IUserService>();

            var storageEntity = (ISAPIUser)service.GetItemById(primaryKey);

            if (storageEntity == null)
            {
                // The role ids passed are those resolved from the request's role UIDs, and
                // InviteUser and IsOnlineAdministrator become false when null.
                storageEntity = (ISAPIUser)service.CreateNewUser(
                    apiEntity.Name,
                    CreateNewUserPassword().ConvertToUnsecureString(),
                    null,
                    apiEntity.MYDOTIdentity,
                    apiEntity.IsAdvisor,
                    apiEntity.InviteUser.GetValueOrDefault(),
                    apiEntity.IsOnlineAdministrator.GetValueOrDefault(),
                    // ReSharper disable once ArgumentsStyleOther
                    data.RoleLookups().Values.Select(r => r.Id));
            }
            else
            {
                // Name and IsAdvisor are fixed once a user exists, and a mismatch on either throws
                // before any change is saved.
                if (storageEntity.Name != apiEntity.Name)
                {
                    throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.UserCannotChangeUserName, Core.Domain.Validation.JSonPath.PathFor<User, string>(u => u.Name)) });
                }
                if (storageEntity.IsAdvisor != apiEntity.IsAdvisor)
                {
                    throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.UserCannotChangeUserName, Core.Domain.Validation.JSonPath.PathFor<User, bool>(u => u.IsAdvisor)) });
                }

                // RowVersion is written back to ChangeCtr as bytes, the reverse of the ToLong
                // conversion used when users are read, so the service receives the version the
                // caller last saw.
                storageEntity.DecodedMydotIdentity = apiEntity.MYDOTIdentity;
                storageEntity.ChangeCtr = apiEntity.RowVersion.ToBytes();

                // Clearing first makes the request's roles replace the stored set rather than add
                // to it.
                storageEntity.RoleIds.Clear();
                foreach (var value in data.RoleLookups().Values)
                {
                    storageEntity.RoleIds.Add(value.Id);
                }

                service.UpdateUser(storageEntity, apiEntity.InviteUser.GetValueOrDefault());
            }

            // Active status is set by name after the create or update, on both paths.
            if (apiEntity.IsActive)
            {
                service.MakeUserActive(apiEntity.Name);
            }
            else
            {
                service.MakeUserInactive(apiEntity.Name);
            }

            // The saved entity's UID is used to re-read it in API form, so the response reflects
            // stored values.
            return getEntityFromSurrogateKeyFunc(companyFile, ((IIdentifiedBy)((IUser)storageEntity)).UID.ToString());
        }

        private static IEnumerable<ValidationResult> Validate(User user, DependentData data)
        {
            // Each rule yields zero or more results, and the chain stays lazy until the caller
            // enumerates it.
            return Enumerable.Empty<ValidationResult>()
                .Concat(ValidateAdministratorIsActive(user, data, Core.Domain.Validation.JSonPath.PathFor<User, bool>(t => t.IsActive)))
                .Concat(ValidateMydotIdentity(user, Core.Domain.Validation.JSonPath.PathFor<User, string>(t => t.MYDOTIdentity), 100))
                .Concat((user.Roles ?? Array.Empty<RoleLink>()).SelectMany((r, i) => new ValidateNullUidUsingKvp<IRoleLookup, int?>(r, i, Core.Domain.Validation.JSonPath.LinkUidPathFor(user), ValidationErrorCodes.RoleCouldNotBeFound, Severity.Severe, data.RoleLookups(), uid =>
                    {
                        // Resolves a UID to its role record id, or null when the lookups hold no
                        // such UID.
                        var foundValue = data.RoleLookups().TryGetValue(uid, out var result);
                        return foundValue ? (int?)result.Id : null;
                    })))
                ;
        }

        private static IEnumerable<ValidationResult> ValidateAdministratorIsActive(User user, DependentData data, string fullPath)
        {
            if (!user.IsActive)
            {
                // For example, IsActive false together with the system Administrator role among
                // the request's roles yields one error, while an inactive user without that role
                // passes.
                var isAdministrator = data.RoleLookups().Values.Any(r => r.IsSystem && r.SystemRoleId == SystemRoleId.Administrator);
                if (isAdministrator)
                {
                    yield return new ValidationResult(ValidationErrorCodes.AdministratorAccountMustBeActive, fullPath);
                }
            }
        }

        private static IEnumerable<ValidationResult> ValidateMydotIdentity(User user, string fullPath, int length)
        {
            // Null or empty identities pass; with a length of 100, a 101-character identity yields
            // one error and a 100-character one yields none.
            if (!string.IsNullOrEmpty(user.MYDOTIdentity) && user.MYDOTIdentity.Length > length)
            {
                yield return GeneralHuxleyValidationTranslator.CreateStringLengthExceededValidationResult(fullPath, length);
            }
        }

        protected T DoHuxleyCall<T>(Func<T> func)
        {
            // The translator handed to HuxleyCallHelper converts each Huxley validation result
            // through AggregateTranslateHuxleyValidation and ignores its second argument.
            return HuxleyCallHelper.Call<T, T>(func, (v, e) => AggregateTranslateHuxleyValidation(v));
        }

        private ValidationResult AggregateTranslateHuxleyValidation(Huxley.API.Core.Validation.IValidationResult result)
        {
            // User-specific mappings win, and anything they do not recognise falls back to the
            // general translator.
            return TranslateHuxleyValidation(result) ?? GeneralHuxleyValidationTranslator.Translate(result);
        }

        protected ValidationResult TranslateHuxleyValidation(Huxley.API.Core.Validation.IValidationResult result)
        {
            var severity = GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity);

            // Code 1000 on the UserName property of a business-layer User becomes an empty-name
            // error on the API Name path.
            if (result.BusinessObject is VALNEVIK.Huxley.BusinessLayer.Entities.User && result.PropertyName == "UserName" && (int)result.Code == 1000)
            {
                return new ValidationResult(ValidationErrorCodes.NameMustNotBeNullOrEmpty, Core.Domain.Validation.JSonPath.PathFor<User, string>(c => c.Name), severity, "Name must not be empty");
            }

            // Code 4189 maps to the duplicate-name error regardless of which object or property
            // raised it.
            if ((int)result.Code == 4189)
            {
                return new ValidationResult(ValidationErrorCodes.NameMustNotAlreadyExist, Core.Domain.Validation.JSonPath.PathFor<User, string>(c => c.Name), severity, "Name must not already exist");
            }

            // Null means there is no user-specific mapping, and the aggregate translator relies on
            // it to fall back.
            return null;
        }

        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, User apiEntity)
            {
                // A null Roles list is treated as empty, and the lookup runs only on the first
                // call to RoleLookups.
                RoleLookups = Extensions.Memoize(() => commandContext.SurrogateKeyHelper.GetRoleIds(apiCompanyFile, (apiEntity.Roles ?? Array.Empty<RoleLink>()).Select(r => r.UID).ToArray()));
            }

            public Func<IDictionary<Guid, IRoleLookup>> RoleLookups { get; }
        }
    }
}

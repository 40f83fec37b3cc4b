/*
 * Carries out system-user writes against the company file's user services and turns failures into
 * API errors. Insert, Update and Delete all run inside DoHuxleyCall, which passes service
 * validation results to TranslateHuxleyValidation first and falls back to the general translator
 * when that returns null. Insert creates the user from name and password. Update accepts only an
 * existing system user whose name is unchanged, then writes the row version and reactivates it.
 * Both reread the stored user by UID through the caller's lookup function. Delete resolves the
 * surrogate key and maps service exceptions to not-found or cannot-change errors.
 */
using System;
using System.Linq;
using System.Security.Principal;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class SystemUserRepositoryCommandHelper : IRepositoryCommandHelper2<IUser, SystemUser, IUserService>
    {
        private readonly ICommandContext _commandContext;

        public SystemUserRepositoryCommandHelper(ICommandContext commandContext)
        {
            _commandContext = commandContext;
        }

        public SystemUser Insert(IApiCompanyFile companyFile, SystemUser apiEntity, OperationContext context,
            Func<IApiCompanyFile, string, SystemUser> getEntityFromSurrogateKeyFunc,
            Func<IUserService, IUser> newItemFactory = null,
            params object[] args)
        {
            // The company file must be an ApiCompanyFile, or the cast throws before any service
            // call.
            return DoHuxleyCall(() => InsertImpl((ApiCompanyFile) companyFile, apiEntity, getEntityFromSurrogateKeyFunc));
        }

        public SystemUser Update(IApiCompanyFile companyFile, SystemUser apiEntity, OperationContext context,
            int primaryKey,
            Func<IApiCompanyFile, string, SystemUser> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            return DoHuxleyCall(() => UpdateImpl((ApiCompanyFile) companyFile, apiEntity, primaryKey,
                getEntityFromSurrogateKeyFunc));
        }

        private static SystemUser InsertImpl(ApiCompanyFile companyFile, SystemUser apiEntity,
            Func<IApiCompanyFile, string, SystemUser> getEntityFromSurrogateKeyFunc)
        {
            string username = apiEntity.Name;
            // The created user is cast to ISAPIUser to read its UID.
            var result = (VALNEVIK.Huxley.Services.API.Entities.ISAPIUser) companyFile.CreateService<IUserService>()
                .CreateSystemUser(username, apiEntity.Password);
            // Returns a fresh read of the stored user rather than the input, so fields set by the
            // store, such as the row version, are included.
            return getEntityFromSurrogateKeyFunc(companyFile, result.UID.ToString());
        }

        private static SystemUser UpdateImpl(ApiCompanyFile companyFile, SystemUser apiEntity, int primaryKey,
            Func<IApiCompanyFile, string, SystemUser> getEntityFromSurrogateKeyFunc)
        {
            string username = apiEntity.Name;
            var service = companyFile.CreateService<IUserService>();
            // Looks the user up by the database key resolved in the repository's Save.
            var user = (VALNEVIK.Huxley.Services.API.Entities.ISAPIUser) service.GetItemById(primaryKey);
            if (user == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFound);
            }

            // Only system users may be changed here; any other user is rejected as
            // BusinessRuleRejected on Name.
            if (!user.IsSystem)
            {
                throw new ValidationException(new[]
                {
                    new ValidationResult(ValidationErrorCodes.BusinessRuleRejected,
                        JSonPath.PathFor<SystemUser>(u => u.Name))
                });
            }

            // The user name is fixed once created; any difference, including case, under ordinal
            // string comparison fails as CannotChangeValue.
            if (((IIdentity) user).Name != username)
            {
                throw new ValidationException(new[]
                {
                    new ValidationResult(ValidationErrorCodes.CannotChangeValue,
                        JSonPath.PathFor<SystemUser>(u => u.Name))
                });
            }

            // The API row version is turned back into the change-counter bytes, the reverse of the
            // ToLong step in the query helper.
            user.ChangeCtr = apiEntity.RowVersion.ToBytes();
            // An update always leaves the user active.
            user.IsActive = true;
            service.UpdateUser(user, false);
            return getEntityFromSurrogateKeyFunc(companyFile, user.UID.ToString());
        }

        private T DoHuxleyCall<T>(Func<T> func)
        {
            // The handler uses only the validation result; the second argument is ignored.
            return HuxleyCallHelper.Call(func, (v, e) => AggregateTranslateHuxleyValidation(v));
        }

        private ValidationResult AggregateTranslateHuxleyValidation(VALNEVIK.Huxley.API.Core.Validation.IValidationResult result)
        {
            // Specific system-user translations win; anything they do not recognise falls through
            // to the general translator.
            return 
                TranslateHuxleyValidation(result) ??
                GeneralHuxleyValidationTranslator.Translate(result);
        }

        private ValidationResult TranslateHuxleyValidation(VALNEVIK.Huxley.API.Core.Validation.IValidationResult result)
        {
            var apiSeverity = GeneralHuxleyValidationTranslator.TranslateToApiSeverity(result.Severity);

            // An empty UserName on a User business object becomes ValueNotSpecified on the
            // contract's Name.
            if (result.BusinessObject is VALNEVIK.Huxley.BusinessLayer.Entities.User && result.PropertyName == "UserName" &&
                result.Code == HuxleyIDValidationErrorCodes.ValueNotSpecified)
                return new ValidationResult(
                    ValidationErrorCodes.ValueNotSpecified,
                    JSonPath.PathFor<SystemUser>(c => c.Name),
                    apiSeverity,
                    "User name cannot be empty");

            // A name already taken becomes DuplicateValueFound, with the path built from the User
            // contract's Name.
            if (result.Code == AccessRightErrorCodes.UserNameInUse)
                return new ValidationResult(
                    ValidationErrorCodes.DuplicateValueFound,
                    JSonPath.PathFor<VALNEVIK.AccountRight.API.Version2.Contracts.User>(c => c.Name),
                    apiSeverity,
                    "User with this name already exists");

            return null;
        }

        /// <summary>
        ///     Deletes the user.
        /// </summary>
        public void Delete(IApiCompanyFile companyFile, OperationContext context, string surrogateKey,
            IRepositoryQueryHelper queryHelper)
        {
            // DeleteInternal returns null only to fit the Func<T> that DoHuxleyCall expects; the
            // value is discarded.
            DoHuxleyCall(() =>
                DeleteInternal((ApiCompanyFile) companyFile, surrogateKey, queryHelper));
        }

        private SystemUser DeleteInternal(ApiCompanyFile companyFile, string surrogateKey,
            IRepositoryQueryHelper queryHelper)
        {
            int? primaryKeyValue = queryHelper.GetPrimaryKeyValue(companyFile, surrogateKey);

            // An unknown surrogate key fails as not found before any service is created.
            if (primaryKeyValue == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFound);
            }

            var deleteUserService = companyFile.CreateService<VALNEVIK.Huxley.Services.API.EntityServices.ISAPIUserService>();
            try
            {
                deleteUserService.DeleteSystemUser(primaryKeyValue.Value);
            }
            catch (HuxleyDataException)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFound);
            }
            catch (HuxleyValidationException e)
            {
                // A protected system user becomes CannotChangeValue; any other validation failure
                // is reported as not found.
                if (e.ValidationResults.Any(v =>
                    v.Code == ValidationErrorCode.ProtectedSystemUserCannotBeChanged))
                {
                    throw new ValidationException(new[]
                    {
                        new ValidationResult(ValidationErrorCodes.CannotChangeValue, "System user")
                    });
                }

                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFound);
            }

            return null;
        }
    }
}

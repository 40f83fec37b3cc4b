/*
 * Turns an API activity into a stored time-billing activity for inserts and updates. Both paths
 * first obtain an aggregate: an insert gets a fresh one from the factory, and an update loads the
 * stored one by id. ProcessContainer then validates the input, maps the API values onto the
 * aggregate, and passes it to the container service inside an ActivityDetailContainer. Finally it
 * reads the saved record back through its surrogate key. The class also turns domain validation
 * codes into API validation results tied to the JSON path of the offending property.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.API.Core.Validation;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using Severity = VALNEVIK.AccountRight.API.Core.Base.Severity;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ActivityRepositoryCommandHelper : CommandHelperBase2<IActivity, Activity, IActivityService, ICommandContext>
    {
        public ActivityRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        protected override Activity InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, Activity apiEntity, OperationContext context, Func<IApiCompanyFile, string, Activity> getEntityFromSurrogateKeyFunc, Func<IActivityService, IActivity> newItemFactory = null, params object[] args)
        {
            // Without a factory, the service's GetNewItem supplies a blank aggregate, so an insert
            // goes through the same mapping and save as an update.
            newItemFactory = newItemFactory ?? (a => a.GetNewItem());
            var existingAggregate = newItemFactory(apiCompanyFile.CreateService<IActivityService>());
            return ProcessContainer(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, existingAggregate);
        }

        protected override Activity UpdateInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, Activity apiEntity, OperationContext context, int primaryKey, Func<IApiCompanyFile, string, Activity> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            var service = apiCompanyFile.CreateService<IActivityService>();

            var existingAggregate = ProfileOperation(() => service.GetItemById(primaryKey), "UpdateInternal=>GetItemById");
            // A missing record is reported as deleted or merged by another user; it is not
            // created.
            if (existingAggregate == null) throw new ResourceNotFoundException(ResourceNotFoundErrorCode.MasterRecordDeletedOrMergedByAnotherUser);

            return ProcessContainer(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, existingAggregate);
        }

        private Activity ProcessContainer(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, Activity apiEntity, OperationContext context, Func<IApiCompanyFile, string, Activity> getEntityFromSurrogateKeyFunc, IActivity existingAggregate)
        {
            // Mapping runs first and throws ValidationException when the account or tax-code
            // checks fail, so a failed check means nothing is passed to the container service.
            var container = new ActivityDetailContainer
            {
                Activity = ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, existingAggregate), "ProcessContainer=>MapApiEntityToHuxleyAggregate")
            };

            var containerService = apiCompanyFile.CreateService<IActivityDetailContainerService>();

            // The container service reports the saved record's id through an out parameter; the
            // lambda writes it into this local, and the local is then turned into the activity's
            // UID.
            var updatedId = 0;
            // The caller's WarningsAsErrors setting is passed straight to the container service.
            ProfileOperation(() => containerService.ProcessContainer(container, context.WarningsAsErrors, out updatedId), "ProcessContainer=>ProcessContainer");

            var surrogateKey = CommandContext.SurrogateKeyHelper.GetActivityUid(apiCompanyFile, updatedId);

            // The result is read back with the supplied lookup, so the caller gets the stored
            // state of the record, not the input it sent.
            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, surrogateKey.ToString()), "ProcessContainer=>getEntityFromSurrogateKeyFunc");
        }

        public override IActivity MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, Activity apiEntity, IActivity huxleyAggregate, params object[] args)
        {
            // DependentData holds the lazy account and tax-code id lookups; they run only when
            // Validate or the chargeable block below reads them.
            var dependatData = new DependentData(CommandContext, apiCompanyFile, apiEntity);

            var validationErrors = Validate(apiEntity, dependatData).ToArray();
            if (validationErrors.Any())
                throw new ValidationException(validationErrors);
            // This reverses the read path, which turns ChangeCtr into RowVersion with ToLong.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.Identifier = apiEntity.DisplayID.Maybe(a => a.Trim());
            huxleyAggregate.Chargeable = apiEntity.Status == ActivityStatus.Chargeable;
            huxleyAggregate.IsVisible = apiEntity.IsActive;
            huxleyAggregate.UnitDescription = (apiEntity.UnitOfMeasurement);
            huxleyAggregate.ActivityUnitType = apiEntity.Type.ToActivityUnit();
            huxleyAggregate.Name = apiEntity.Name;
            huxleyAggregate.Description = apiEntity.Description;
            // Chargeable fields are written only when the status is Chargeable; for a
            // non-chargeable activity the aggregate keeps its existing account, tax code and rate,
            // or the new item's values.
            if (huxleyAggregate.Chargeable)
            {
                huxleyAggregate.UseDescriptionOnSales = apiEntity.ChargeableDetails.UseDescriptionOnSales;
                // Reading the Lazy's Value runs the lookup at most once; the id is then cached for
                // any later read, including reads made during validation.
                huxleyAggregate.IncomeAccountId = dependatData.IncomeAccountId.Value;
                huxleyAggregate.SoldTaxCodeId = dependatData.TaxCodeId.Value;
                // Item activities always get a flat rate, whatever Rate the request carries; Time
                // and Service activities use the requested Rate. Example: Type Item with Rate
                // PerCustomer is stored as Flatrate.
                huxleyAggregate.ActivityRateType = (apiEntity.Type == ActivityType.Item) ? Huxley.API.Entities.TimeBilling.ActivityRateSource.Flatrate : apiEntity.ChargeableDetails.Rate.ToActivityRateSource();
                // Only a flat rate stores an amount, and a missing ActivityRateExcludingTax
                // becomes 0. Example: Time with PerActivity and 120 stores 120; Time with
                // PerCustomer stores 0 even if 120 was sent.
                huxleyAggregate.Rate = huxleyAggregate.ActivityRateType == Huxley.API.Entities.TimeBilling.ActivityRateSource.Flatrate ? apiEntity.ChargeableDetails.ActivityRateExcludingTax.GetValueOrDefault() : 0m;
            }
            return huxleyAggregate;
        }

        /// <summary>
        /// Checks run only for chargeable activities and cover only the income account and tax code
        /// links. Each validator receives the lazy id lookup and the JSON path to report against.
        /// </summary>
        private IEnumerable<ValidationResult> Validate(Activity apiEntity, DependentData dependatData)
        {
            var validationErrors = Enumerable.Empty<ValidationResult>();
            if (apiEntity.Status == ActivityStatus.Chargeable)
            {
                validationErrors = validationErrors.Concat(AccountValidator.ValidateNonNullAccountExists(
                    apiEntity.ChargeableDetails.IncomeAccount,
                    guid => dependatData.IncomeAccountId.Value,
                    JSonPath.PathFor<Activity, Guid>(t => t.ChargeableDetails.IncomeAccount.UID)))
                .Concat(TaxCodeValidator.ValidateNonNullTaxCodeExists(
                    apiEntity.ChargeableDetails.TaxCode,
                    guid => dependatData.TaxCodeId.Value,
                    JSonPath.PathFor<Activity, Guid>(t => t.ChargeableDetails.TaxCode.UID)));
            }
            return validationErrors;
        }

        public override ValidationResult TranslateHuxleyValidation(IValidationResult result, Activity entity)
        {
            // Maps domain validation codes to an API error code, the JSON path of the offending
            // property and a fatal severity; any code that is not listed falls through to the base
            // translation.
            switch ((ValidationCodes)result.Code)
            {
                case ValidationCodes.ActivityWithProjectCannotBeDeleted:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.ConflictingStateToComplete, JSonPath.PathFor<Activity, Guid>(activity => activity.UID), Severity.Fatal, "Cannot delete an activity that is currently in use.");

                // Both type-change codes point at the Type property; the status-change code below
                // uses the same message but points at Status.
                case ValidationCodes.ActivityTypeCannotBeChangedIfActivityWasUsedForTimeBilling:
                case ValidationCodes.ActivityTypeCannotBeChangedIfActivityWasUsedForTimeTransaction:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.ConflictingStateToComplete, JSonPath.PathFor<Activity, ActivityType>(activity => activity.Type), Severity.Fatal, "Cannot change 'Type' or 'Status' of an activity that is currently in use.");

                case ValidationCodes.ActivityStatusCannotBeChangedIfActivityWasUsedForTimeBilling:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.ConflictingStateToComplete, JSonPath.PathFor<Activity, ActivityStatus>(activity => activity.Status), Severity.Fatal, "Cannot change 'Type' or 'Status' of an activity that is currently in use.");

                case ValidationCodes.TaxCodeCreditOrDebitOrExemptOrOutOfScope:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.CannotUseImportDuty, JSonPath.PathFor<Activity, Guid>(activity => activity.ChargeableDetails.TaxCode.UID), Severity.Fatal, "Cannot use 'Import Duty' or 'Input Taxed' tax codes on Activity");

                case ValidationCodes.RecordTypeToAccountTypeMapping:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.InvalidAccountType, JSonPath.PathFor<Activity, AccountLink>(activity => activity.ChargeableDetails.IncomeAccount), Severity.Fatal);

                case ValidationCodes.DisplayIDAlreadyExists:
                    return new ValidationResult(Core.Base.ValidationErrorCodes.DuplicateNumber, JSonPath.PathFor<Activity, string>(activity => activity.DisplayID), Severity.Fatal, "DisplayID already exists");

                default:
                    return base.TranslateHuxleyValidation(result, entity);
            }
        }

        /// <summary>
        /// The id lookups are wrapped in Lazy so that a non-chargeable activity, whose
        /// ChargeableDetails can be null, never has them dereferenced.
        /// </summary>
        private class DependentData
        {
            public Lazy<int?> IncomeAccountId { get; private set; }
            public Lazy<int?> TaxCodeId { get; private set; }
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, Activity activity)
            {
                // Each lambda captures the activity and resolves its link UID through the
                // surrogate key helper on the first access to Value.
                IncomeAccountId = new Lazy<int?>(() => commandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, activity.ChargeableDetails.IncomeAccount.UID));
                TaxCodeId = new Lazy<int?>(() => commandContext.SurrogateKeyHelper.GetTaxCodeId(apiCompanyFile, activity.ChargeableDetails.TaxCode.UID));
            }
        }
    }
}

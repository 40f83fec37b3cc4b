/*
 * Saves transfer-money API entities as domain transfer events, for both insert and update. Insert
 * paths get a blank event from the event service or a caller-supplied factory. Update paths load
 * the existing event by primary key and throw a not-found error when it is absent. Both then go
 * through the shared ProcessContainer, which maps and validates the API entity, saves it through
 * the container service, and converts the returned integer id into a business event Guid. The
 * overloads taking getEntityFromSurrogateKeyFunc then read the saved entity back by that Guid, and
 * certain domain validation codes are rewritten into API validation results aimed at specific
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
  
    /// <summary>
    /// Each service call and mapping step is wrapped in ProfileOperation with a label naming the
    /// calling method and the step being timed.
    /// </summary>
    public class TransferMoneyTxnRepositoryCommandHelper : CommandHelperBase4<ITransferMoneyEvent, TransferMoneyTxn, ITransferMoneyEventService, ICommandContext>
    {

        public TransferMoneyTxnRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        protected override TransferMoneyTxn InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TransferMoneyTxn apiEntity, OperationContext context, Func<IApiCompanyFile, string, TransferMoneyTxn> getEntityFromSurrogateKeyFunc, Func<ITransferMoneyEventService, ITransferMoneyEvent> newItemFactory = null, params object[] args)
        {
            // The caller's factory wins when supplied; otherwise the service's GetNewItem creates
            // the empty event that the mapping step fills in.
            ITransferMoneyEvent newTransferMoneyTxn = (newItemFactory ?? (s => s.GetNewItem()))
                (apiCompanyFile.CreateService<ITransferMoneyEventService>());

            return this.ProcessContainer(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, newTransferMoneyTxn);
        }

        private TransferMoneyTxn ProcessContainer(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TransferMoneyTxn apiEntity, OperationContext context, Func<IApiCompanyFile, string, TransferMoneyTxn> getEntityFromSurrogateKeyFunc, ITransferMoneyEvent existingAggregate)
        {
            // The Guid-returning overload does the mapping and saving; this overload then re-reads
            // the entity by that Guid, so the caller gets the stored state rather than the
            // submitted one.
            var surrogateKey = ProcessContainer(apiCompanyFile, apiEntity, context, existingAggregate);

            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, surrogateKey.ToString()), "ProcessContainer=>getEntityFromSurrogateKeyFunc");
        }

        protected override Guid InsertInternal(ApiCompanyFile apiCompanyFile, TransferMoneyTxn apiEntity, OperationContext context, Func<ITransferMoneyEventService, ITransferMoneyEvent> newItemFactory = null, params object[] args)
        {
            ITransferMoneyEvent newTransferMoneyTxn = (newItemFactory ?? (s => s.GetNewItem()))
                (apiCompanyFile.CreateService<ITransferMoneyEventService>());
            return this.ProcessContainer(apiCompanyFile, apiEntity, context, newTransferMoneyTxn);
        }

        private Guid ProcessContainer(ApiCompanyFile apiCompanyFile, TransferMoneyTxn apiEntity, OperationContext context, ITransferMoneyEvent existingAggregate)
        {
            // Mapping runs inside the initializer, so a ValidationException thrown during mapping
            // stops the operation before the container service is created.
            var container = new TransferMoneyEventContainer
            {
                TransferMoneyEvent = ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, existingAggregate, null), "ProcessContainer=>MapApiEntityToHuxleyAggregate")
            };

            var containerService = apiCompanyFile.CreateService<ITransferMoneyEventContainerService>();

            int? updatedId= null;

            // The container service reports the saved event's integer id through updatedId, and
            // the next step turns that id into the Guid the API exposes.
            ProfileOperation(() => containerService.ProcessContainer(container,
                context.WarningsAsErrors, out updatedId), "ProcessContainer=>ProcessContainer");
            
            return this.CommandContext.SurrogateKeyHelper.GetBusinessEventUid(apiCompanyFile, updatedId.Value);
        }

        public override ITransferMoneyEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, TransferMoneyTxn apiEntity, ITransferMoneyEvent huxleyAggregate, params object[] args)
        {
            // Both account UIDs are resolved in one call, and the resulting map is used twice: by
            // validation, and to read the domain account ids further down.
            var accountsFromTo = this.CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(apiCompanyFile, new[] { apiEntity.FromAccount.UID, apiEntity.ToAccount.UID });

            // The map is already fetched, so the Lazy only adapts it to the validator's signature.
            var validationResults = this.Validate(apiEntity, new Lazy<IDictionary<Guid, ILookup>>(() => accountsFromTo));

            int? transferCategoryId = null;

            // Category is optional; when it is null, CategoryId is set to null on the aggregate.
            if (apiEntity.Category != null)
            {
                transferCategoryId = this.CommandContext.SurrogateKeyHelper.GetCategoryId(apiCompanyFile, apiEntity.Category.UID);

                // An unknown category UID adds its error to any account errors, so every problem
                // is reported together in one exception.
                if (transferCategoryId.HasValue == false)
                {
                    validationResults = validationResults.Concat(
                        CategoryValidator.ValidateNonNullCategoryExists(apiEntity.Category, x => transferCategoryId, apiEntity.PathFor(tm => tm.Category.UID)));
                }
            }

            // Throwing before any assignment leaves the aggregate untouched when the input is
            // invalid.
            if (validationResults.Any())
                throw new ValidationException(validationResults);

            huxleyAggregate.Amount = apiEntity.Amount;
            ((Huxley.API.Core.IRowVersion)huxleyAggregate).ChangeCtr = apiEntity.RowVersion.ToBytes();
            ((Huxley.API.Entities.IBusinessDocument)huxleyAggregate).DateOccurred = apiEntity.Date;
            ((Huxley.API.Entities.IBusinessDocument)huxleyAggregate).Memo = apiEntity.Memo;
            // Domain account ids come from the UID-keyed map fetched at the start of this method.
            huxleyAggregate.FromAccountId = accountsFromTo[apiEntity.FromAccount.UID].Id;
            huxleyAggregate.ToAccountId = accountsFromTo[apiEntity.ToAccount.UID].Id;
            ((Huxley.API.Entities.IBusinessDocument)huxleyAggregate).EventId = apiEntity.TransferNumber.Maybe(a => a.Trim().NullIfWhiteSpace());
            ((Huxley.API.Entities.IBusinessDocument)huxleyAggregate).CategoryId = transferCategoryId;

            return huxleyAggregate;
        }

        protected override TransferMoneyTxn UpdateInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TransferMoneyTxn apiEntity, OperationContext context, int primaryKey, Func<IApiCompanyFile, string, TransferMoneyTxn> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            var transferMoneyEventService = apiCompanyFile.CreateService<ITransferMoneyEventService>();

            // The primary key is the integer id of the stored event, and it is looked up before
            // any mapping takes place.
            ITransferMoneyEvent existingTransferMoneyEvent = ProfileOperation(() => transferMoneyEventService.GetItemById(primaryKey), "UpdateInternal=>GetItemById");

            // A missing event is reported as TransferMoneyNotFound rather than treated as an
            // insert.
            if (existingTransferMoneyEvent == null)
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.TransferMoneyNotFound);

            return ProcessContainer(companyFile, apiCompanyFile, apiEntity, context, getEntityFromSurrogateKeyFunc, existingTransferMoneyEvent);
        }

        /// <summary>
        /// This is the same flow as the update overload above, except that it returns the saved
        /// Guid instead of re-reading the entity.
        /// </summary>
        protected override Guid UpdateInternal(ApiCompanyFile apiCompanyFile, TransferMoneyTxn apiEntity, OperationContext context, int primaryKey, params object[] args)
        {
            var transferMoneyEventService = apiCompanyFile.CreateService<ITransferMoneyEventService>();

            ITransferMoneyEvent existingTransferMoneyEvent = ProfileOperation(() => transferMoneyEventService.GetItemById(primaryKey), "UpdateInternal=>GetItemById");

            if (existingTransferMoneyEvent == null)
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.TransferMoneyNotFound);

            return ProcessContainer(apiCompanyFile, apiEntity, context, existingTransferMoneyEvent);
        }

        public override ValidationResult TranslateHuxleyValidation(Huxley.API.Core.Validation.IValidationResult result, TransferMoneyTxn entity)
        {
            // For code 6041, a result reported on FromAccountId is suppressed. Any other property
            // becomes a from-and-to-must-differ error pointing at ToAccount.
            if ((int)result.Code == 6041)
            {
                if (result.PropertyName == "FromAccountId")
                {
                    return ValidationResult.Suppressed;
                }

                return new ValidationResult(ValidationErrorCodes.TransferMoneyFromAndToAccountsMustDiffer, entity.PathFor(t => t.ToAccount));
            }

            // Code 6036 is reported as an invalid account against ToAccount.UID.
            if ((int)result.Code == 6036)
            {
                return new ValidationResult(ValidationErrorCodes.TransferMoneyAccountInvalid, entity.PathFor(t => t.ToAccount.UID));
            }

            // Code 6040 is reported as the same invalid-account error, but against
            // FromAccount.UID.
            if ((int)result.Code == 6040)
            {
                return new ValidationResult(ValidationErrorCodes.TransferMoneyAccountInvalid, entity.PathFor(t => t.FromAccount.UID));
            }

            // Every other code is left to the base class translation.
            return base.TranslateHuxleyValidation(result, entity);
        }

        /// <summary>
        /// Each account is checked against the map under its own path, so an error names which side
        /// of the transfer was not found.
        /// </summary>
        private IEnumerable<ValidationResult> Validate(TransferMoneyTxn apiEntity, Lazy<IDictionary<Guid, ILookup>> accountsFromTo)
        {
            return AccountValidator.ValidateNonNullAccountExists(apiEntity.FromAccount, accountsFromTo, apiEntity.PathFor(tm => tm.FromAccount.UID))
                .Concat(AccountValidator.ValidateNonNullAccountExists(apiEntity.ToAccount, accountsFromTo, apiEntity.PathFor(tm => tm.ToAccount.UID)));
        }
    }
}

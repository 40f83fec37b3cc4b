/*
 * Validates an incoming Job contract and copies it onto a Huxley job aggregate. Validate runs
 * first and throws a ValidationException that carries all results before any field is written. For
 * an empty UID, missing flags fall back to defaults. For any other UID, only the flags that are
 * supplied overwrite the aggregate. DependantData wraps the customer-card and parent-job surrogate
 * key lookups in Extensions.Memoize, and Validate and the mapping call the same delegates.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using Common;
    using Core;
    using Core.Base;
    using Core.Interfaces;
    using Core.Utilities.Extensions;
    using Huxley.API.Entities;
    using Huxley.API.Services.Entities;
    using Validation;
    using JSonPath = VALNEVIK.AccountRight.API.Core.Domain.Validation.JSonPath;

    public class JobRepositoryCommandHelper : CommandHelperBase4<IJob, Job, IJobService, ICommandContext>
    {
        public JobRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext) { }

        public override IJob MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, Job apiEntity, IJob huxleyAggregate, params object[] args)
        {
            var dependantData = new DependantData(apiCompanyFile, CommandContext, apiEntity);

            var validationResults = Validate(apiEntity, dependantData);
            if (validationResults.Any())
                throw new ValidationException(validationResults);

            // Reverse of ToLong in the register helper, so the RowVersion goes back to the
            // aggregate as change counter bytes.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.UID = apiEntity.UID;
            huxleyAggregate.Name = apiEntity.Name;
            // The number is trimmed before it is stored, so " 100 " is saved as "100".
            huxleyAggregate.Identifier = apiEntity.Number.Trim();
            huxleyAggregate.Description = apiEntity.Description;
            huxleyAggregate.PercentCompleted = apiEntity.PercentComplete;
            huxleyAggregate.StartDate = apiEntity.StartDate;
            huxleyAggregate.EndDate = apiEntity.FinishDate;
            huxleyAggregate.Contact = apiEntity.Contact;
            huxleyAggregate.Manager = apiEntity.Manager;
            // An empty UID takes this branch, where unset flags default to header true, active
            // true and tracking false.
            if (apiEntity.UID == Guid.Empty)
            {
                huxleyAggregate.IsHeader = apiEntity.IsHeader.GetValueOrDefault(true);
                huxleyAggregate.IsVisible = apiEntity.IsActive.GetValueOrDefault(true);
                huxleyAggregate.IsTrackingReimbursements = apiEntity.TrackReimbursables.GetValueOrDefault(false);
            }
            else
            {
                // For a non-empty UID, a null flag leaves the aggregate's current value unchanged.
                if (apiEntity.IsHeader.HasValue)
                {
                    huxleyAggregate.IsHeader = apiEntity.IsHeader.Value;
                }
                if (apiEntity.IsActive.HasValue)
                {
                    huxleyAggregate.IsVisible = apiEntity.IsActive.Value;
                }
                if (apiEntity.TrackReimbursables.HasValue)
                {
                    huxleyAggregate.IsTrackingReimbursements = apiEntity.TrackReimbursables.Value;
                }
            }

            // The customer card ID is assigned only when a link is supplied; a null link keeps the
            // existing CardId.
            if (apiEntity.LinkedCustomer != null)
                huxleyAggregate.CustomerCardId = dependantData.GetCardId();

            if (apiEntity.ParentJob != null)
                huxleyAggregate.ParentJobId = dependantData.GetParentJobId();

            return huxleyAggregate;
        }

        /// <summary>
        /// Both validators receive lookup delegates, and their results are concatenated into one
        /// list, so an empty list means both checks passed.
        /// </summary>
        private static IList<ValidationResult> Validate(Job apiEntity, DependantData context)
        {
            return Enumerable.Empty<ValidationResult>()
                .Concat(ContactValidator.ValidateNonNullCardExists(apiEntity.LinkedCustomer, c => context.GetCardId(), JSonPath.PathFor<Job>(j => j.LinkedCustomer.UID)))
                .Concat(JobValidator.ValidateNonNullJobExists(apiEntity.ParentJob, j => context.GetParentJobId(), JSonPath.PathFor<Job>(j => j.ParentJob.UID))).ToList();
        }

        protected override Guid? GetUidFromAggregate(IJob huxleyAggregate)
        {
            return huxleyAggregate.UID;
        }

        class DependantData
        {
            public Func<int?> GetCardId { get; private set; }

            public Func<int?> GetParentJobId { get; private set; }

            public DependantData(ApiCompanyFile companyFile, ICommandContext commandContext, Job entity)
            {
                // Maybe gives the lookup result only for a non-null customer, which is found by
                // UID and DisplayID as a CustomerPurchasesAndJob card.
                GetCardId = (Extensions.Memoize<int?>(() => entity.LinkedCustomer.Maybe(c => commandContext.SurrogateKeyHelper.GetCardId(companyFile, c.UID, c.DisplayID, CardType.CustomerPurchasesAndJob))));
                // ParentJob is dereferenced without a check, so this delegate must only be called
                // when ParentJob is set, as the mapping guard does.
                GetParentJobId = (Extensions.Memoize<int?>(() => commandContext.SurrogateKeyHelper.GetJobId(companyFile, entity.ParentJob.UID)));
            }
        }
    }
}

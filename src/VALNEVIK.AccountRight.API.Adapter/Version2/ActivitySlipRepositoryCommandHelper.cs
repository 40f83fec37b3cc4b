/*
 * Maps an incoming API activity slip onto a Huxley time-billing aggregate, and turns Huxley
 * validation results back into API errors that point at a JSON path. The write path first builds a
 * DependentData holder, whose lazy lookups resolve the slip's customer, provider, activity, job
 * and payroll category links through the command context's SurrogateKeyHelper. The mapper then
 * copies scalar fields and those resolved ids onto the aggregate. When Huxley rejects the
 * aggregate, TranslateHuxleyValidation maps each known code to an error on the offending property
 * and passes any other code to the base helper.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.TimeBilling;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System.Linq.Expressions;

	using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Domain.Validation;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.Services.API.TimeBilling;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using Severity = VALNEVIK.AccountRight.API.Core.Base.Severity;
    using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;

    /// <summary>
    /// <see cref="ISAPIActivitySlip"/>
    /// </summary>
    public class ActivitySlipRepositoryCommandHelper : CommandHelperBase4<IActivitySlip, ActivitySlip, IActivitySlipService, ICommandContext>
    {
        /// <summary>
        /// Groups the surrogate-key lookups for one slip, so each one is run at most once and only
        /// when first read; Lazy&lt;T&gt; caches the result after the first Value access.
        /// </summary>
        private class DependentData
        {
            /// <summary>
            /// No lookup runs here: each Lazy only captures the command context, company file and
            /// slip, and calls SurrogateKeyHelper on its first Value read.
            /// </summary>
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, ActivitySlip activitySlip)
            {
                Customer = new Lazy<CardEntity>(() => activitySlip.Customer.Maybe(c => 
					commandContext.SurrogateKeyHelper.GetCard(apiCompanyFile, c.UID)));

                Provider = new Lazy<CardEntity>(() => activitySlip.Provider.Maybe(c => 
					commandContext.SurrogateKeyHelper.GetCard(apiCompanyFile, c.UID)));

                // An activity link that does not resolve gives 0 rather than null, because the
                // aggregate's ActivityId is a non-nullable int; for example, an unknown activity
                // UID yields ActivityId 0.
                ActivityId = new Lazy<int>(() => activitySlip.Activity.Maybe(c => 
					commandContext.SurrogateKeyHelper.GetActivityId(apiCompanyFile, c.UID) ?? 0));

                JobId = new Lazy<int?>(() => activitySlip.Job.Maybe(c => 
					commandContext.SurrogateKeyHelper.GetJobId(apiCompanyFile, c.UID)));

                HourlySalaryPayrollCategoryId = new Lazy<int?>(() => activitySlip.HourlySalaryPayrollCategory.Maybe(c =>
                    commandContext.SurrogateKeyHelper.GetPayrollCategoryId(apiCompanyFile, c.UID)));
            }

            public Lazy<CardEntity> Customer { get; private set; }

            public Lazy<CardEntity> Provider { get; private set; }

            public Lazy<int> ActivityId { get; private set; }

            public Lazy<int?> JobId { get; private set; }

            public Lazy<int?> HourlySalaryPayrollCategoryId { get; private set; }
        }

        /// <summary>
        /// Passes the log writer and command context to the base helper; CommandContext, which the
        /// mapper later hands to DependentData, is read from that base.
        /// </summary>
        public ActivitySlipRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// The UID is read through ISAPIActivitySlip, so the explicit cast throws
        /// InvalidCastException for an aggregate that does not implement that interface.
        /// </summary>
        protected override Guid? GetUidFromAggregate(IActivitySlip huxleyAggregate)
        {
            return ((ISAPIActivitySlip)huxleyAggregate).UID;
        }

        /// <summary>
        /// Writes every mapped field onto the given aggregate and returns that same instance; args
        /// is not read here.
        /// </summary>
        public override IActivitySlip MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, ActivitySlip apiEntity, IActivitySlip huxleyAggregate, params object[] args)
        {
            // Built per call, so the lookups are scoped to this company file and this slip.
            var dependentData = new DependentData(CommandContext, apiCompanyFile, apiEntity);

            // RowVersion arrives as a number and is stored as ChangeCtr bytes; the query helper
            // turns ChangeCtr back with ToLong, so the two conversions must stay inverse.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            // The display ID is trimmed before storage, so " A1 " is saved as "A1".
            huxleyAggregate.Identifier = apiEntity.DisplayID.Maybe(a => a.Trim());
            huxleyAggregate.Date = apiEntity.Date;
            // The customer lookup is wrapped in a Maybe over apiEntity.Customer, so the lazy card
            // lookup is reached through that call; the record id is cast to int? to fit the
            // nullable CustomerId.
            huxleyAggregate.CustomerId = apiEntity.Customer.Maybe(c => (int?)dependentData.Customer.Value.Maybe(x => x.RecordId));
            // The provider's id is the RecordId of the card found by the Provider lookup.
            huxleyAggregate.ProviderCardId = dependentData.Provider.Value.Maybe(c => c.RecordId);

            huxleyAggregate.ActivityId = dependentData.ActivityId.Value;
            huxleyAggregate.JobId = dependentData.JobId.Value;
            // These four amounts fall back to 0 when the API sends null, so a slip with no
            // UnitCount is stored with UnitCount 0.
            huxleyAggregate.UnitCount = apiEntity.UnitCount ?? 0;
            huxleyAggregate.Rate = apiEntity.Rate ?? 0;
            huxleyAggregate.AdjustmentAmount = apiEntity.AdjustmentAmount ?? 0;
            huxleyAggregate.AlreadyBilledAmount = apiEntity.AlreadyBilledAmount ?? 0;
            // Unlike the amounts above, the counts and the remaining fields are copied as sent,
            // nulls included.
            huxleyAggregate.AdjustmentCount = apiEntity.AdjustmentCount;
            huxleyAggregate.AlreadyBilledCount = apiEntity.AlreadyBilledCount;
            huxleyAggregate.Notes = apiEntity.Notes;
            huxleyAggregate.StartStopDescription = apiEntity.StartStopDescription;
            huxleyAggregate.StartTime = apiEntity.StartTime;
            huxleyAggregate.EndTime = apiEntity.EndTime;
            huxleyAggregate.ElapsedTime = apiEntity.ElapsedTime;
            huxleyAggregate.PaidToEmployeeAmount = apiEntity.PaidToEmployeeAmount;
            huxleyAggregate.HourlySalaryPayrollCategoryId = dependentData.HourlySalaryPayrollCategoryId.Value;
            return huxleyAggregate;
        }

        /// <summary>
        /// Maps a Huxley validation code to an API error code and the JSON path of the property the
        /// client should fix.
        /// </summary>
        public override ValidationResult TranslateHuxleyValidation(IValidationResult result, ActivitySlip entity)
        {
            // Every listed case returns Severity.Error; paths are built from expressions, so
            // renaming an ActivitySlip property changes the reported path.
            switch (result.Code)
            {
                case ValidationCodes.ActivitySlipProviderShouldNotBeNull:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipProviderShouldNotBeNull, JSonPath.PathFor<ActivitySlip, Guid>(s => s.Provider.UID), Severity.Error);
                case ValidationCodes.ActivitySlipCustomerIsInvalid:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipCustomerIsInvalid, JSonPath.PathFor<ActivitySlip, Guid>(s => s.Customer.UID), Severity.Error);
                case ValidationCodes.ActivitySlipActivityShouldNotBeNull:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipActivityShouldNotBeNull, JSonPath.PathFor<ActivitySlip, Guid>(s => s.Activity.UID), Severity.Error);
                case ValidationCodes.ActivitySlipUnitCountShouldNotBeNull:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipUnitCountShouldNotBeNull, JSonPath.PathFor<ActivitySlip, decimal?>(s => s.UnitCount), Severity.Error);
                case ValidationCodes.ActivitySlipRateShouldNotBeNull:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipRateShouldNotBeNull, JSonPath.PathFor<ActivitySlip, decimal?>(s => s.Rate), Severity.Error);
                case ValidationCodes.ActivitySlipRateIsInvalid:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipRateIsInvalid, JSonPath.PathFor<ActivitySlip, decimal?>(s => s.UnitCount), Severity.Error);
                case ValidationCodes.ActivitySlipUIDShouldNotBeEmpty:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipUIDShouldNotBeEmpty, JSonPath.PathFor<ActivitySlip, Guid>(a => a.UID), Severity.Error);
                case ValidationCodes.ActivitySlipJobShouldNotBeNull:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipJobShouldNotBeNull, JSonPath.PathFor<ActivitySlip, Guid>(s => s.Job.UID), Severity.Error);
                case ValidationCodes.ActivitySlipJobIsInvalid:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipJobIsInvalid, JSonPath.PathFor<ActivitySlip, Guid>(s => s.Customer.UID), Severity.Error);
                case ValidationCodes.ActivitySlipJobActivityCustomerDoesNotMatch:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipJobActivityCustomerDoesNotMatch, JSonPath.PathFor<ActivitySlip, Guid>(s => s.Activity.UID), Severity.Error);
                case ValidationCodes.ActivitySlipActivityProviderDoesNotMatch:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipActivityProviderDoesNotMatch, JSonPath.PathFor<ActivitySlip, Guid>(s => s.Activity.UID), Severity.Error);
                case ValidationCodes.ActivitySlipRateMustBeSetToZero:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipRateMustBeSetToZero, JSonPath.PathFor<ActivitySlip, decimal?>(s => s.UnitCount), Severity.Error);
                case ValidationCodes.ActivitySlipUIDAlreadyExists:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipUIDAlreadyExists, JSonPath.PathFor<ActivitySlip, Guid>(s => s.UID), Severity.Error);
                case ValidationCodes.ActivitySlipJobIsInactive:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipJobIsInactive, JSonPath.PathFor<ActivitySlip, Guid>(s => s.Job.UID), Severity.Error);
                case ValidationCodes.ActivitySlipSalaryRateMustBeSetToZero:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipSalaryRateMustBeSetToZero, JSonPath.PathFor<ActivitySlip, Guid>(s => s.HourlySalaryPayrollCategory.UID), Severity.Error);
                case ValidationCodes.ActivitySlipSalaryPayrollCategoryDoesNotMatch:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipSalaryPayrollCategoryDoesNotMatch, JSonPath.PathFor<ActivitySlip, Guid>(s => s.HourlySalaryPayrollCategory.UID), Severity.Error);
                case ValidationCodes.ActivitySlipSalaryPayrollCategoryIsInvalid:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipSalaryPayrollCategoryIsInvalid, JSonPath.PathFor<ActivitySlip, Guid>(s => s.HourlySalaryPayrollCategory.UID), Severity.Error);
                case ValidationCodes.ActivitySlipUIDAlreadyUsed:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipUIDAlreadyUsed, JSonPath.PathFor<ActivitySlip, Guid>(s => s.UID), Severity.Error);
                case ValidationCodes.ActivitySlipProviderDoesNotMatch:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipProviderDoesNotMatch, JSonPath.PathFor<ActivitySlip, Guid>(s => s.Provider.UID), Severity.Error);
                case ValidationCodes.ActivitySlipActivityCustomerDoesNotMatch:
                    return new ValidationResult(ValidationErrorCodes.ActivitySlipActivityCustomerDoesNotMatch, JSonPath.PathFor<ActivitySlip, Guid>(s => s.Activity.UID), Severity.Error);

                // Codes not listed here, including any added to Huxley later, fall through to the
                // base translation.
                default:
                    return base.TranslateHuxleyValidation(result, entity);
            }
        }
    }
}

/*
 * Builds the version 2 queries for activity slips. One finds a slip's key from its UID. The other
 * reads each slip together with its activity, provider card, customer card, job and hourly salary
 * payroll category into a flat ActivitySlipDto. The card table is joined twice under separate
 * aliases so that provider and customer columns stay apart. After the caller's predicate is set,
 * the helper's AppendODataRelatedJoins and AppendODataRelatedWhereFilter add the joins and filter
 * that depend on OData. A small extension turns the payroll category UID, name and type read with
 * a slip into a link.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;

    using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;

    using CardType = VALNEVIK.Huxley.API.Entities.CardType;
    using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

    public partial class ActivitySlipRepositoryQueryHelperEx
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws FormatException when the text is not a GUID, so a malformed id
            // fails before any query is built. The slip is matched on Uid alone.
            return Common.Extensions.PrimaryKeyQuery<ActivitySlipEntity>(ActivitySlipFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>The activity slips with their activity, provider (employee or supplier), customer, job and payroll category, filtered.</summary>
        private DynamicQuery<ActivitySlipDto> ActivitySlipsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Activity and provider are inner joins, so a slip whose activity or provider card has
            // no matching row is not returned. Customer, job and payroll category are left joins,
            // so their DTO fields are null when the slip has none. The activity UID is read as a
            // non-null Guid, which the inner join makes possible. Unlike the provider link, the
            // customer link carries no card type. Joins added for OData go on through Call after
            // the fixed ones.
            var query = factory.Create()
                .From(factory.ActivitySlip
                    .InnerJoin(factory.Activity).On(ActivityFields.RecordId == ActivitySlipFields.ActivityId)
                    .InnerJoin(factory.Card.As(AliasProvider)).On(CardFields.RecordId.SetObjectAlias(AliasProvider) == ActivitySlipFields.ProviderCardId)
                    .LeftJoin(factory.Card.As(AliasCustomer)).On(CardFields.RecordId.SetObjectAlias(AliasCustomer) == ActivitySlipFields.CustomerId)
                    .LeftJoin(factory.Job).On(JobFields.RecordId == ActivitySlipFields.JobId)
                    .LeftJoin(factory.PayrollCategory).On(PayrollCategoryFields.RecordId == ActivitySlipFields.HourlySalaryPayrollCategoryId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new ActivitySlipDto
                {
                    RecordId = ActivitySlipFields.RecordId.ToValue<int>(),
                    UID = ActivitySlipFields.Uid.ToValue<Guid?>(),
                    ChangeCtr = ActivitySlipFields.ChangeCtr.ToValue<byte[]>(),
                    DisplayID = ActivitySlipFields.Identifier.ToValue<string>(),
                    Date = ActivitySlipFields.Date.ToValue<DateTime>(),
                    Activity = new ActivityLinkDto
                    {
                        UID = ActivityFields.Uid.ToValue<Guid>(),
                        Name = ActivityFields.Name.ToValue<string>()
                    },
                    Provider = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasProvider).ToValue<Guid?>(),
                        RecordId = CardFields.RecordId.SetObjectAlias(AliasProvider).ToValue<int?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasProvider).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasProvider).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasProvider).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasProvider).ToValue<bool?>(),
                        CardType = CardFields.CardType.SetObjectAlias(AliasProvider).ToValue<CardType?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasProvider).ToValue<string>()
                    },
                    Customer = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasCustomer).ToValue<Guid?>(),
                        RecordId = CardFields.RecordId.SetObjectAlias(AliasCustomer).ToValue<int?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasCustomer).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasCustomer).ToValue<string>()
                    },
                    Job = new JobLinkDto
                    {
                        UID = JobFields.Uid.ToValue<Guid?>(),
                        Number = JobFields.Identifier.ToValue<string>(),
                        Name = JobFields.Name.ToValue<string>()
                    },
                    UnitCount = ActivitySlipFields.UnitCount.ToValue<decimal>(),
                    Rate = ActivitySlipFields.Rate.ToValue<decimal>(),
                    Notes = ActivitySlipFields.Notes.ToValue<string>(),
                    AdjustmentCount = ActivitySlipFields.AdjustmentCount.ToValue<decimal>(),
                    AdjustmentAmount = ActivitySlipFields.AdjustmentAmount.ToValue<decimal>(),
                    AlreadyBilledCount = ActivitySlipFields.AlreadyBilledCount.ToValue<decimal>(),
                    AlreadyBilledAmount = ActivitySlipFields.AlreadyBilledAmount.ToValue<decimal>(),
                    StartStopDescription = ActivitySlipFields.StartStopDescription.ToValue<string>(),
                    StartTime = ActivitySlipFields.StartTime.ToValue<DateTime?>(),
                    EndTime = ActivitySlipFields.EndTime.ToValue<DateTime?>(),
                    ElapsedTime = ActivitySlipFields.ElapsedTime.ToValue<int?>(),
                    PayrollCategoryUID = PayrollCategoryFields.Uid.ToValue<Guid?>(),
                    PayrollCategoryName = PayrollCategoryFields.Description.ToValue<string>(),
                    PayrollCategoryType = PayrollCategoryFields.Type.ToValue<PayrollCategoryType?>(),
                    PaidToEmployeeAmount = ActivitySlipFields.PaidToEmployeeAmount.ToValue<decimal>(),
                    LastModified = ActivitySlipFields.LastModified.ToValue<DateTime>()
                })
                .Where(filterPredicate);
            // The OData-related filter is applied last, after the caller's predicate is already in
            // the Where.
            return AppendODataRelatedWhereFilter(query);
        }
    }

    /// <summary>
    /// Only forwards to Extensions.ConvertToPayrollCategoryLink, with the UID as the first
    /// argument, so a slip's UID can call it directly.
    /// </summary>
    internal static class PayrollCategoryLinkExtensions
    {
        /// <summary>The link to the payroll category read with a slip (null when the slip has none), as an extension of its UID.</summary>
        public static PayrollCategoryLink ConvertToPayrollCategoryLink(this Guid? payrollCategoryUID, string payrollCategoryName, PayrollCategoryType? payrollCategoryType)
            => Extensions.ConvertToPayrollCategoryLink(payrollCategoryUID, payrollCategoryName, payrollCategoryType);
    }
}

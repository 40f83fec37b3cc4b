/*
 * Query side of activities: it resolves an activity's primary key from its UID string and builds
 * the projection that lists activities. ActivityQuery passes the Activity source to
 * AppendODataRelatedJoins before selecting and applies the caller's predicate. It then hands the
 * query to AppendODataRelatedWhereFilter, and that result is what callers receive.
 */
using System;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class ActivityRepositoryQueryHelperEx
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws on a surrogate key that is not a GUID, before any query is built.
            return Common.Extensions.PrimaryKeyQuery<ActivityEntity>(ActivityFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>The activities, filtered.</summary>
        private DynamicQuery<ActivityDto> ActivityQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Call passes the Activity source through AppendODataRelatedJoins and uses what it
            // returns as the FROM operand, built from this same factory. IsVisible is read as
            // IsActive, and the stored unit and rate-source values are cast to the ActivityUnit
            // and ActivityRateSource enums.
            var query = factory.Create()
                .From(factory.Activity.Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new ActivityDto
                {
                    RecordId = ActivityFields.RecordId.ToValue<int>(),
                    UID = ActivityFields.Uid.ToValue<Guid>(),
                    ChangeCtr = ActivityFields.ChangeCtr.ToValue<byte[]>(),
                    DisplayID = ActivityFields.Identifier.ToValue<string>(),
                    Name = ActivityFields.Name.ToValue<string>(),
                    Description = ActivityFields.Description.ToValue<string>(),
                    IsActive = ActivityFields.IsVisible.ToValue<bool>(),
                    Type = ActivityFields.ActivityUnit.ToValue<ActivityUnit>(),
                    UnitDescription = ActivityFields.UnitDescription.ToValue<string>(),
                    Chargeable = ActivityFields.Chargeable.ToValue<bool>(),
                    UseDescriptionOnSales = ActivityFields.UseDescriptionOnSales.ToValue<bool>(),
                    IncomeAccountId = ActivityFields.IncomeAccountId.ToValue<int?>(),
                    TaxCodeId = ActivityFields.SoldTaxCodeId.ToValue<int?>(),
                    Rate = ActivityFields.RateToUse.ToValue<ActivityRateSource>(),
                    ActivityRate = ActivityFields.Rate.ToValue<decimal>(),
                    LastModified = ActivityFields.LastModified.ToValue<DateTime>()
                })
                .Where(filterPredicate);
            return AppendODataRelatedWhereFilter(query);
        }
    }
}

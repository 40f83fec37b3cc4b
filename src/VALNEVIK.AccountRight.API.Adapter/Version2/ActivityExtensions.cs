/*
 * Translates activity enums between the API contract and the time-billing entity model, in both
 * directions: unit kind to activity type and back, and rate source to chargeable rate and back.
 * Each method starts from a fallback value and overwrites it only for the cases its switch lists,
 * so an unlisted value falls back instead of throwing.
 */
using ModelType = VALNEVIK.AccountRight.API.Version2.Contracts.ActivityType;
using EntityType = VALNEVIK.Huxley.API.Entities.TimeBilling.ActivityUnit;
using ModelSourceType = VALNEVIK.AccountRight.API.Version2.Contracts.ChargeableDetailsRate;
using EntitySourceType = VALNEVIK.Huxley.API.Entities.TimeBilling.ActivityRateSource;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal static class ActivityExtensions
    {
        public static ModelType ToActivityType(this EntityType unit)
        {
            // Any unit other than Unit or Hour keeps this fallback and yields Service.
            var type = ModelType.Service;
            switch (unit)
            {
                case EntityType.Unit:
                    type = ModelType.Item;
                    break;

                case EntityType.Hour:
                    type = ModelType.Time;
                    break;
            }

            return type;
        }

        public static EntityType ToActivityUnit(this ModelType type)
        {
            // Only Item and Time are listed, so Service, or any other value, keeps the Hour
            // fallback; a Service activity written through here is read back as Time.
            var unit = EntityType.Hour;
            switch (type)
            {
                case ModelType.Item:
                    unit = EntityType.Unit;
                    break;

                case ModelType.Time:
                    unit = EntityType.Hour;
                    break;
            }

            return unit;
        }

        public static ModelSourceType ToChargeableDetailsRate(this EntitySourceType source)
        {
            // A source other than the three listed returns the enum's zero value instead of a
            // named rate.
            var rate = default(ModelSourceType);
            switch (source)
            {
                case EntitySourceType.CustomerProjectRate:
                    rate = ModelSourceType.PerCustomerAndProjectCombination;
                    break;
                case EntitySourceType.CustomerRate:
                    rate = ModelSourceType.PerCustomer;
                    break;
                case EntitySourceType.Flatrate:
                    rate = ModelSourceType.PerActivity;
                    break;
            }

            return rate;
        }

        public static EntitySourceType ToActivityRateSource(this ModelSourceType rate)
        {
            // A rate that is not listed is stored as Flatrate, the same result as PerActivity.
            var source = EntitySourceType.Flatrate;
            switch (rate)
            {
                case ModelSourceType.PerCustomerAndProjectCombination:
                    source = EntitySourceType.CustomerProjectRate;
                    break;
                case ModelSourceType.PerCustomer:
                    source = EntitySourceType.CustomerRate;
                    break;
                case ModelSourceType.PerActivity:
                    source = EntitySourceType.Flatrate;
                    break;

            }

            return source;
        }
    }
}

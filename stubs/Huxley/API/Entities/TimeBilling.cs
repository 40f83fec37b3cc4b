// Stand-in for Huxley's time billing entity codes: where an activity's rate comes from (Activity.RateToUse).
namespace VALNEVIK.Huxley.API.Entities.TimeBilling
{
    /// <summary>Where a time billing line's rate comes from: none, the activity's own rate, or the customer's billing rate.</summary>
    public enum ActivityRateSource
    {
        NoRate = 0,
        OcsRate = 1,
        CustomerRate = 2,
        // The same sources as the order and quote command helpers name them.
        None = NoRate,
        Activity = OcsRate,
        UseActivityRate = OcsRate,
        Customer = CustomerRate,
        UseCustomerRate = CustomerRate
    }
}

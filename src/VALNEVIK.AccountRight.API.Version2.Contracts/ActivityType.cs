namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>What an activity counts: hours (Time), units of an item (Item), or a service.</summary>
    public enum ActivityType
    {
        Service,
        Item,
        Time
    }
}

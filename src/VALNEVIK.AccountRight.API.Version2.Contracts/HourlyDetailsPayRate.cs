namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// Whether an hourly wage is paid at a multiple of the regular rate or at a fixed hourly rate.
    /// </summary>
    public enum HourlyDetailsPayRate
    {
        Regular,
        Fixed,
        RegularRateMultiplier = Regular,
        FixedHourlyRate = Fixed
    }
}

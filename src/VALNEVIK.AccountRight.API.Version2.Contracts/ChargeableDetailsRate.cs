namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>Where a chargeable activity's rate comes from.</summary>
    public enum ChargeableDetailsRate
    {
        PerActivity,
        PerCustomer,
        PerCustomerAndProjectCombination
    }
}

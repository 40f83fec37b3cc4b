namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What a line of an item invoice sells: an item or a service (an account); Default when the request names neither.
    /// </summary>
    public enum HybridType
    {
        Default,
        Item,
        Service
    }
}

namespace VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces
{
    /// <summary>
    /// A payment that is paid from an account or from the electronic payments clearing account.
    /// </summary>
    public interface IPayFromAccount
    {
        PayFrom PayFrom { get; }

        AccountLink Account { get; }
    }
}

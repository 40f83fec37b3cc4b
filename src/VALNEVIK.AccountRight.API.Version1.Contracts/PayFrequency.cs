namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// How often an employee is paid, carried as the company file's code.
    /// </summary>
    public enum PayFrequency
    {
    }
}

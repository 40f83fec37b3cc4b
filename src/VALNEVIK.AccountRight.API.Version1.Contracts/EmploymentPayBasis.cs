namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// Whether an employee is paid a salary or hourly, carried as the company file's code.
    /// </summary>
    public enum EmploymentPayBasis
    {
    }
}

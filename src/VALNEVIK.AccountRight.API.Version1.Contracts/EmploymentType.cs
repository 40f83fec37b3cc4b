namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// An employee's employment basis, carried as the company file's code.
    /// </summary>
    public enum EmploymentType
    {
    }
}

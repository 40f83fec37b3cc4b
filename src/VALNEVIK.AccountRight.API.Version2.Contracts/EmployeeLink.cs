namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to an employee card.
    /// </summary>
    public class EmployeeLink : CardLink
    {

    }
}

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A personal card: a contact that is neither customer, supplier nor employee.
    /// </summary>
    public class PersonalCard : Contact
    {

    }
}

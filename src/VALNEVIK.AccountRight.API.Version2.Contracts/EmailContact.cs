namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sender or recipient of an email: a name and an email address.
    /// </summary>
    public class EmailContact
    {
        public string Name { get; set; }

        public string Email { get; set; }
    }
}

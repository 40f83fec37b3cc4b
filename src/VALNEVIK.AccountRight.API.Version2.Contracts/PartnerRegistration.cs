namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A partner's subscription to (or unsubscription from) a service of the company file, with the partner's key.
    /// </summary>
    public class PartnerRegistration
    {
        public PartnerServiceCategory ServiceCategory { get; set; }

        public RegistrationAction Action { get; set; }

        public string APIKey { get; set; }
    }
}

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The company that issues an invoice: its name and contact details, the company file's serial number, product version and region, and how it sends email.
    /// </summary>
    public class CompanyMeta
    {
        public string CompanyName { get; set; }

        public string TradingName { get; set; }

        public string Address { get; set; }

        public string PhoneNumber { get; set; }

        public string EmailAddress { get; set; }

        public string ClientCode { get; set; }

        public string SerialNumber { get; set; }

        public string ProductVersion { get; set; }

        public string ComplianceRegion { get; set; }

        public CompanySendEmailProfile SendEmailProfile { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A request to email a sale (EntityUid) to up to five recipients, with the form template its document is printed on.
    /// </summary>
    public class SaleEmail
    {
        public Guid EntityUid { get; set; }

        public EmailContact From { get; set; }

        public List<EmailContact> To { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }

        public string FormTemplate { get; set; }
    }
}

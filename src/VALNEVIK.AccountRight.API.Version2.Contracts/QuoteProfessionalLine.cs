using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a professional quote: a dated charge to an account.
    /// </summary>
    public class QuoteProfessionalLine : QuoteLine
    {
        public DateTime? Date { get; set; }

        public AccountLink Account { get; set; }
    }
}

using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a professional order: a dated charge to an account.
    /// </summary>
    public class OrderProfessionalLine : OrderLine
    {
        public DateTime? Date { get; set; }

        public AccountLink Account { get; set; }
    }
}

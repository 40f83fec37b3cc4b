using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a professional bill: an amount to an account for work of a date.
    /// </summary>
    public class BillProfessionalLine : BillLine
    {
        /// <summary>
        /// The date of the work; nullable, so a line may have none.
        /// </summary>
        public DateTime? Date { get; set; }

        public AccountLink Account { get; set; }
    }
}

using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The email subject and message of a sale quote (UID), and whether the subject includes the quote number.
    /// </summary>
    public class SaleQuoteEmailContent : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public bool IncludeNumberInSubject { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }
    }
}

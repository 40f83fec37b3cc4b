using System;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The invoice statement of a customer (a customer's unpaid invoices), identified by the customer's UID; it is read as a document.
    /// </summary>
    public class StatementInvoice : IEntityUid
    {
        public Guid UID { get; set; }
    }
}

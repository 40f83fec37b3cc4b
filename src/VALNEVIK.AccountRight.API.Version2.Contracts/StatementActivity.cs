using System;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The activity statement of a customer (a customer's activity in a date range), identified by the customer's UID; it is read as a document.
    /// </summary>
    public class StatementActivity : IEntityUid
    {
        public Guid UID { get; set; }
    }
}

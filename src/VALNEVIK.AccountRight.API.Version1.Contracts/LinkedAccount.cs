using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// One of the company file's default (linked) accounts; its id is the linked account's index.
    /// </summary>
    public class LinkedAccount : IEntity<string>
    {
        public string Id { get; set; }

        public long RowVersion { get; set; }

        public string Description { get; set; }

        public string LinkedAccountId { get; set; }
    }
}

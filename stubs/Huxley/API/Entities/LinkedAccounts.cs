// Stand-in for Huxley's linked (default) account business object: which account the company file uses for one kind.
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface ILinkedAccount : IAggregateRoot
    {
        /// <summary>The kind of linked account (CompanyDefaultAccount.AccountIndex).</summary>
        DefaultAccountSettingType AccountType { get; set; }

        /// <summary>The RecordId of the account it points at; null for none.</summary>
        int? AccountId { get; set; }
    }
}
